/*
 * Serializable HUD preferences for minimap size, minimap corner and expanded tooltips; the field
 * defaults match the DEFAULT_ constants (Small, TopLeft, true).
 */
namespace SSTP
{
using UnityEngine;

[System.Serializable]
public class HUDSettingsData
{
	public enum MinimapState
	{
		Off,
		Small,
		Large
	}

	public enum MinimapLocation
	{
		TopLeft,
		TopRight,
		BottomLeft,
		BottomRight
	}

	const MinimapState DEFAULT_MINIMAP_STATE = MinimapState.Small;
	const MinimapLocation DEFAULT_MINIMAP_LOCATION = MinimapLocation.TopLeft;
	const bool DEFAULT_EXPANDED_TOOLTIPS = true;

	public MinimapState minimapState = HUDSettingsData.MinimapState.Small;
	public MinimapLocation minimapLocation = MinimapLocation.TopLeft;
	public bool expanded_tooltips = true;
}
}
