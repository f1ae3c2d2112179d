namespace SSTP
{
using System;

/// <summary>The text chat preferences saved in LocalSettings.json.</summary>
[Serializable]
public class ChatSettingsData
{
	// Whether the chat canvas starts open (and the chat connects).
	public bool Enabled = true;
	// Whether messages show their time stamps.
	public bool TimestampsEnabled = false;
}
}
