/*
 * Shows one trial as a list row with name, chapter, earned medal, star progress and an action
 * button that raises ActionButtonPressed. SetTrial fills every field from a TrialInstance and
 * stores it in Trial, which listeners read when the button fires.
 */
using System;
using I2.Loc;
using TMPro;
using RALRENOR.GameModes.Trials;
using UnityEngine;
using UnityEngine.UI;

namespace RALRENOR.UI.Controllers
{
	public class TrialInfoController : Controller
	{
		public TrialInstance Trial
        {
			get; private set;
        }

		public TextMeshProUGUI TrialNameTextField;
		public TextMeshProUGUI ChapterTextField;
		public TextMeshProUGUI ProgressTextField;
		public TextMeshProUGUI ActionButtonText;
		public Image MedalImage;
		public Button ActionButton;

		/// <summary>
		/// Reads the button's current text, or "unknown" when no text field is assigned; writing
		/// sets the ACTION localization parameter rather than the text itself.
		/// </summary>
		public string ButtonText
		{
			get
			{
				if(!ActionButtonText)
				{
					return "unknown";
				}
				return ActionButtonText.text;
			}
			set
			{
				ParamsManager.SetParameterValue("ACTION", value);
			}
		}

		public override void Awake()
        {
			base.Awake();
			if (ActionButton != null)
			{
				ActionButton.onClick.AddListener(_actionButtonPressed);
			}
		}

		public enum Event
		{
			ActionButtonPressed
		}

		public I2.Loc.LocalizationParamsManager ParamsManager;

		public void SetTrial(TrialInstance trial)
		{
			Trial = trial;
			TrialNameTextField.SetLocTerm(trial.TrialData.Title);
			ChapterTextField.SetLocTerm("MNU_ChapterX", "X", trial.TrialData.Chapter);

			int medalIndex = trial.EarnedMedalIndex;
			// -1 means no medal earned, so the image is hidden; otherwise the index selects a
			// sprite from the trials data's Medals.
			if (medalIndex == -1)
			{
				MedalImage.gameObject.SetActive(false);
			}
			else
			{
				var medals = TheTrialsInstance.Instance.Data.Medals;
				MedalImage.sprite = medals[medalIndex];
			}
			// A trial whose data is not enabled has its graphics put in the disabled colour state
			// and its button made unselectable.
			bool enabled = trial.TrialData.Enabled;
			this.SetAllGraphicsColorEnabled(enabled);
			ActionButton.EnableSelectable(enabled);

			int totalStars = Trial.TrialData.TotalStars;
			int earnedStars = Trial.StarsEarned;
			// Shown as earned over total, e.g. 4/9.
			ProgressTextField.text = earnedStars + "/" + totalStars;
		}

		public void AddEventHandler(Event evt, Action<Controller> handler)
        {
			_addEventHandler((int) evt, handler);
        }

        private void _actionButtonPressed()
        {
			_triggerHandlerIfPresent((int)Event.ActionButtonPressed);
        }
    }
}
