using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The word lists for random room names ("adjective noun"): InRealmState hands them to Room, which picks one
/// word of each list and translates it through the localization manager. The asset's own lists are not part of
/// the scripts; the defaults below are what a RoomNameData holds when it is created without one.
/// </summary>
[CreateAssetMenu(menuName = "RALRENOR/RoomNameData")]
public class RoomNameData : ScriptableObject
{
	public List<string> RoomAdjectives = new List<string>
	{
		"Ancient", "Burning", "Crimson", "Frozen", "Golden", "Hidden", "Iron", "Silent", "Sunken", "Wild",
	};

	public List<string> RoomNouns = new List<string>
	{
		"Altar", "Citadel", "Crown", "Forge", "Grove", "Keep", "Realm", "Spire", "Throne", "Vale",
	};
}
