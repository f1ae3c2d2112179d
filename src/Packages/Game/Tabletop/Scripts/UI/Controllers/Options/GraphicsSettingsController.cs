/*
 * Turns the graphics settings screen's button clicks into numbered events for handlers registered
 * through AddEventHandler. Awake connects each button that is present to a private method, which
 * passes its Event value, cast to int, to the base Controller's _triggerHandlerIfPresent. No
 * setting is changed here, so the registered handlers do the work of applying values and updating
 * the text fields. The two windowed buttons also switch the on and off images after their handler
 * runs.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RALRENOR.UI.Controllers
{
	/// <summary>
	/// Controller for the graphics settings screen.
	/// </summary>
	public class GraphicsSettingsController : Controller
	{
		/// <summary>
		/// Each value is cast to int both when a handler is added and when it is triggered, so the
		/// same member reaches the same handler slot on both sides.
		/// </summary>
		public enum Event
		{
			ApplyPressed,
			RevertPressed,
			BackPressed,
			DefaultPressed,
			EnableWindowedPressed,
			DisableWindowedPressed,
			ResolutionIncreasePressed,
			ResolutionDecreasePressed,
			AntiAliasingIncreasePressed,
			AntiAliasingDecreasePressed,
			TextureQualityIncreasePressed,
			TextureQualityDecreasePressed,
			ShadowQualityIncreasePressed,
			ShadowQualityDecreasePressed,
			FXQualityIncreasePressed,
			FXQualityDecreasePressed,
			RenderScaleIncreasePressed,
			RenderScaleDecreasePressed,
		}

		public Button BackButton;
		public Button ApplyButton;
		public Button RevertButton;
		public Button DefaultButton;

		[Header ("Windowed Mode")]
		public Button EnableWindowedButton;
		public Button DisableWindowedButton;
		public Image WindowedOnImage;
		public Image WindowedOffImage;

		[Header ("Resolution")]
		public Button ResolutionIncreaseButton;
		public Button ResolutionDecreaseButton;
		public TextMeshProUGUI ResolutionText;

		[Header ("Anti-Aliasing")]
		public Button AntiAliasingIncreaseButton;
		public Button AntiAliasingDecreaseButton;
		public TextMeshProUGUI AAText;

		[Header ("Texture Quality")]
		public Button TextureQualityIncreaseButton;
		public Button TextureQualityDecreaseButton;
		public TextMeshProUGUI TextQualityText;

		[Header ("Shadow Quality")]
		public Button ShadowQualityIncreaseButton;
		public Button ShadowQualityDecreaseButton;
		public TextMeshProUGUI ShadowQualityText;

		[Header ("FX Quality")]
		public Button FXQualityIncreaseButton;
		public Button FXQualityDecreaseButton;
		public TextMeshProUGUI FXQualityText;

		[Header ("Render Scale")]
		public Button RenderScaleIncreaseButton;
		public Button RenderScaleDecreaseButton;
		public TextMeshProUGUI RenderScaleText;

		public override void Awake ()
		{
			base.Awake ();

			// Every button is null-checked, so a layout can leave out any row and the rest still
			// work.
			if(BackButton != null)
			{
				BackButton.onClick.AddListener(OnBackPressed);
			}

			if(ApplyButton != null)
			{
				ApplyButton.onClick.AddListener(_applyPresseed);
			}

			if(RevertButton != null)
			{
				RevertButton.onClick.AddListener(_revertPressed);
			}

			if(DefaultButton != null)
			{
				DefaultButton.onClick.AddListener(_defaultPressed);
			}

			if(EnableWindowedButton != null)
			{
				EnableWindowedButton.onClick.AddListener(_enableWindowedPressed);
			}

			if(DisableWindowedButton != null)
			{
				DisableWindowedButton.onClick.AddListener(_disableWindowedPressed);
			}

			if(ResolutionIncreaseButton != null)
			{
				ResolutionIncreaseButton.onClick.AddListener(_resolutionIncreasePressed);
			}

			if(ResolutionDecreaseButton != null)
			{
				ResolutionDecreaseButton.onClick.AddListener(_resolutionDecreasePressed);
			}

			if(AntiAliasingIncreaseButton != null)
			{
				AntiAliasingIncreaseButton.onClick.AddListener(_antiAliasingIncreasePressed);
			}

			if(AntiAliasingDecreaseButton != null)
			{
				AntiAliasingDecreaseButton.onClick.AddListener(_antiAliasingDecreasePressed);
			}

			if(TextureQualityIncreaseButton != null)
			{
				TextureQualityIncreaseButton.onClick.AddListener(_textureQualityIncreasePressed);
			}

			if(TextureQualityDecreaseButton != null)
			{
				TextureQualityDecreaseButton.onClick.AddListener(_textureQualityDecreasePressed);
			}

			if(ShadowQualityIncreaseButton != null)
			{
				ShadowQualityIncreaseButton.onClick.AddListener(_shadowQualityIncreasePressed);
			}

			if(ShadowQualityDecreaseButton != null)
			{
				ShadowQualityDecreaseButton.onClick.AddListener(_shadowQualityDecreasePressed);
			}

			if(FXQualityIncreaseButton != null)
			{
				FXQualityIncreaseButton.onClick.AddListener(_fxQualityIncreasePressed);
			}

			if(FXQualityDecreaseButton != null)
			{
				FXQualityDecreaseButton.onClick.AddListener(_fxQualityDecreasePressed);
			}

			if(RenderScaleIncreaseButton != null)
			{
				RenderScaleIncreaseButton.onClick.AddListener(_renderScaleIncreasePressed);
			}

			if(RenderScaleDecreaseButton != null)
			{
				RenderScaleDecreaseButton.onClick.AddListener(_renderScaleDecreasePressed);
			}
		}

		/// <summary>
		/// Stores the handler in the base Controller under the event's int value.
		/// </summary>
		public void AddEventHandler(Event evt, System.Action<Controller> handler)
		{
			_addEventHandler((int)evt, handler);
		}

		/// <summary>
		/// Enables exactly one of the two images, skipping any reference that is missing or
		/// destroyed.
		/// </summary>
		public void SetWindowedImages(bool windowedOn)
		{
			if(WindowedOffImage)
			{
				WindowedOffImage.enabled = !windowedOn;
			}
			if(WindowedOnImage)
			{
				WindowedOnImage.enabled = windowedOn;
			}
		}

		/// <summary>
		/// The Back button reaches the BackPressed handler through this override.
		/// </summary>
		public override void OnBackPressed ()
		{
			_triggerHandlerIfPresent((int)Event.BackPressed);
		}

		private void _applyPresseed()
		{
			_triggerHandlerIfPresent((int)Event.ApplyPressed);
		}

		private void _revertPressed()
		{
			_triggerHandlerIfPresent((int)Event.RevertPressed);
		}

		private void _defaultPressed()
		{
			_triggerHandlerIfPresent((int)Event.DefaultPressed);
		}

		/// <summary>
		/// The handler runs first and the images are set afterwards, so any image change the
		/// handler makes is overwritten by this call.
		/// </summary>
		private void _enableWindowedPressed()
		{
			_triggerHandlerIfPresent((int)Event.EnableWindowedPressed);
			SetWindowedImages(true);
		}

		private void _disableWindowedPressed()
		{
			_triggerHandlerIfPresent((int)Event.DisableWindowedPressed);
			SetWindowedImages(false);
		}

		/// <summary>
		/// The remaining methods differ only in the Event they send; no value travels with them, so
		/// stepping and limits are left to the handler.
		/// </summary>
		private void _resolutionIncreasePressed()
		{
			_triggerHandlerIfPresent((int)Event.ResolutionIncreasePressed);
		}

		private void _resolutionDecreasePressed()
		{
			_triggerHandlerIfPresent((int)Event.ResolutionDecreasePressed);
		}

		private void _antiAliasingIncreasePressed()
		{
			_triggerHandlerIfPresent((int)Event.AntiAliasingIncreasePressed);
		}

		private void _antiAliasingDecreasePressed()
		{
			_triggerHandlerIfPresent((int)Event.AntiAliasingDecreasePressed);
		}

		private void _textureQualityIncreasePressed()
		{
			_triggerHandlerIfPresent((int)Event.TextureQualityIncreasePressed);
		}

		private void _textureQualityDecreasePressed()
		{
			_triggerHandlerIfPresent((int)Event.TextureQualityDecreasePressed);
		}

		private void _shadowQualityIncreasePressed()
		{
			_triggerHandlerIfPresent((int)Event.ShadowQualityIncreasePressed);
		}

		private void _shadowQualityDecreasePressed()
		{
			_triggerHandlerIfPresent((int)Event.ShadowQualityDecreasePressed);
		}

		private void _fxQualityIncreasePressed()
		{
			_triggerHandlerIfPresent((int)Event.FXQualityIncreasePressed);
		}

		private void _fxQualityDecreasePressed()
		{
			_triggerHandlerIfPresent((int)Event.FXQualityDecreasePressed);
		}

		private void _renderScaleIncreasePressed()
		{
			_triggerHandlerIfPresent((int)Event.RenderScaleIncreasePressed);
		}

		private void _renderScaleDecreasePressed()
		{
			_triggerHandlerIfPresent((int)Event.RenderScaleDecreasePressed);
		}
	}
}
