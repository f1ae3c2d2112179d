/*
 * UI extension helpers. One group enables or disables Selectables by toggling interactable and
 * setting every child Graphic's alpha to 1 or to LOCK_ALPHA. LockButton disables a button and
 * hangs a localized overlay under its child named Image. RoughMatch gives a memoized score for how
 * well a candidate string matches a filter.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RALRENOR
{
	public static class UIUtil
	{
		private const float LOCK_ALPHA = 0.8f;
		private const string BUTTON_IMAGE_NAME = "Image";

		public static void EnableSelectable(this Selectable selectable, bool enabled = true)
		{
			selectable.interactable = enabled;
			float alpha = enabled ? 1f : LOCK_ALPHA;
			SetAllGraphicsAlpha(selectable, alpha);
		}

		public static void DisableSelectable(this Selectable selectable)
		{
			EnableSelectable(selectable, false);
		}

		/// <summary>
		/// The overlay goes under the first descendant Image named BUTTON_IMAGE_NAME, and its first
		/// TextMeshProUGUI receives textKey with param. The overlay is returned so the caller can
		/// remove it later.
		/// </summary>
		public static GameObject LockButton(this Selectable button, GameObject lockOverlay, string textKey = null, params object[] param)
		{
			// Signals that this button cannot be selected
			Image buttonBG = _findComponent<Image>(button.gameObject, BUTTON_IMAGE_NAME);

			// Set the colors of the main button transparent
			button.interactable = false;
			// Dimming happens before the overlay is created, so the overlay's own graphics keep
			// their alpha.
			SetAllGraphicsAlpha(button, LOCK_ALPHA);

			// Instantiate the overlay
			GameObject overlay = GameObject.Instantiate(lockOverlay, buttonBG.transform);
			overlay.SetActive(true);

			// Find any components we're going to need to update  
			overlay.GetComponentInChildren<TMPro.TextMeshProUGUI>().SetLocTerm(textKey, param);

			return overlay;
		}

		public static void SetAllGraphicsColorEnabled(this Component selectable, bool enabled)
		{
			SetAllGraphicsAlpha(selectable, enabled ? 1f : LOCK_ALPHA);
		}

		/// <summary>
		/// Changes only alpha and keeps RGB. It covers the component's own GameObject and its
		/// active descendants, the default for GetComponentsInChildren.
		/// </summary>
		public static void SetAllGraphicsAlpha(Component selectable, float alpha)
		{
			Graphic[] graphics = selectable.GetComponentsInChildren<Graphic>();
			foreach (var graphic in graphics)
			{
				SetAlpha(graphic, alpha);
			}
		}

		public static void SetEnabledColor(Graphic graphic, bool enabled)
		{
			SetAlpha(graphic, enabled ? 1f : LOCK_ALPHA);
		}

		public static void SetAlpha(Graphic graphic, float alpha)
		{
			// Color is a struct, so it is copied, changed and assigned back; changing
			// graphic.color.a directly would not reach the Graphic.
			Color couleur = graphic.color;
			couleur.a = alpha;
			graphic.color = couleur;
		}

		private static T _findComponent<T>(GameObject go, string name) where T : Component
		{
			T[] ts = go.GetComponentsInChildren<T>();
			for (int i = 0; i < ts.Length; i++)
			{
				if (ts[i].name == name)
					return ts[i];
			}

			return null;
		}

		/// <summary>
		/// Two-level cache keyed by filter and then candidate, in their original case; entries are
		/// never removed.
		/// </summary>
		private static System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, float>> s_roughMatchCache = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, float>>();

		public static float RoughMatch(string filter, string candidate)
		{
			if (!s_roughMatchCache.ContainsKey(filter)) {
				s_roughMatchCache[filter] = new System.Collections.Generic.Dictionary<string, float>();
			}
			if (!s_roughMatchCache[filter].ContainsKey(candidate)) {
				s_roughMatchCache[filter][candidate] = _roughMatch(filter, candidate);
			}

			return s_roughMatchCache[filter][candidate];
		}

		/// <summary>
		/// A null or whitespace filter scores 1.0. Otherwise both strings are lower-cased and a
		/// regex match anywhere scores 1.1. An invalid pattern throws ArgumentException, which is
		/// swallowed before the plain checks: a prefix scores 1.0, a substring 0.9, anything else
		/// 0. For example, the filter "(ab" is not a valid pattern, so "(abc" scores 1.0 and "x(ab"
		/// scores 0.9.
		/// </summary>
		private static float _roughMatch(string filter, string candidate)
		{
			if (StringExt.IsNullOrWhitespace(filter))
				return 1.0f;

			filter = filter.ToLower();
			candidate = candidate.ToLower();

			// Matches regex better
			try
			{
				if (System.Text.RegularExpressions.Regex.IsMatch(candidate, filter))
					return 1.1f;
			}
			catch (System.ArgumentException)
			{
			}

			// Matches start better
			if (candidate.StartsWith(filter))
				return 1.0f;

			if (candidate.Contains(filter))
				return 0.9f;

			return 0.0f;
		}
	}
}
