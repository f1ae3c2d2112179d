using System;
using UnityEngine;

/// <summary>
/// Developer and launch overrides, read at boot and in play. The defaults are an ordinary player's:
/// every switch is off and no id, key or script is forced. FileLoader's init scripts reach this
/// object as "CurrentUser" and set its fields by name.
/// </summary>
public class UserInfo : ScriptableObject
{
	/// <summary>
	/// The switches as flags, for objects that show only when one of them is on (DisableWithUserSetting).
	/// </summary>
	[Flags]
	public enum Settings
	{
		None = 0,
		DevAccount = 1 << 0,
		UnlockAll = 1 << 1,
		UnlockButtons = 1 << 2,
		HideNames = 1 << 3,
		NoDamage = 1 << 4,
		TraceStates = 1 << 5,
		IgnorePlayfab = 1 << 6,
		IgnoreSteam = 1 << 7,
		UseDevPlayFab = 1 << 8,
	}

	private static UserInfo s_current;

	/// <summary>
	/// The user settings in force. Boot code may set an asset; when none is set, an ordinary player's
	/// settings are created.
	/// </summary>
	public static UserInfo Current
	{
		get
		{
			if (s_current == null)
			{
				s_current = CreateInstance<UserInfo>();
				s_current.name = "CurrentUser";
			}
			return s_current;
		}
		set { s_current = value; }
	}

	// Backends
	public bool IgnorePlayfab = false;
	public bool IgnoreSteam = false;
	public bool UseDevPlayFab = false;
	public bool ForceLiveBackend = false;
	public bool SimulatePlayfabStatError = false;
	public bool CreateAccount = false;
	public bool DevAccount = false;
	public string PlayFabCustomID = "";
	public string PlayerGUID = "";

	// Stats and config
	public bool ForceUseStatAssets = false;
	public bool AllowMismatchedStats = false;
	public bool SkipMinVersionCheck = false;
	public string CustomStatKey = "";
	public string CustomConfigKey = "";

	// Profile
	public bool UnlockAll = false;
	public bool UnlockButtons = false;
	public bool ForceFirstTimeUser = false;
	public bool DontMergeProfile = false;

	// Play
	public bool HideNames = false;
	public bool NoDamage = false;
	public bool TraceStates = false;

	// Init
	public string InitScript = "";

	/// <summary>The switches that are on, as flags.</summary>
	public Settings BoolSettings
	{
		get
		{
			Settings settings = Settings.None;
			if (DevAccount) settings |= Settings.DevAccount;
			if (UnlockAll) settings |= Settings.UnlockAll;
			if (UnlockButtons) settings |= Settings.UnlockButtons;
			if (HideNames) settings |= Settings.HideNames;
			if (NoDamage) settings |= Settings.NoDamage;
			if (TraceStates) settings |= Settings.TraceStates;
			if (IgnorePlayfab) settings |= Settings.IgnorePlayfab;
			if (IgnoreSteam) settings |= Settings.IgnoreSteam;
			if (UseDevPlayFab) settings |= Settings.UseDevPlayFab;
			return settings;
		}
	}
}
