using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

/// <summary>
/// The game's error and critical log. Messages that contain a suppressed tag (for example "#Trace#"
/// or "#AI#") are filtered out, here and by RALRENORDebug's header logs.
/// </summary>
public static class RALRENORLog
{
	/// <summary>Tags (or any text) whose messages are not logged.</summary>
	public static readonly List<string> SuppressedTags = new List<string>();

	public static bool ShouldSuppress(string message)
	{
		if (string.IsNullOrEmpty(message))
		{
			return false;
		}
		for (int i = 0; i < SuppressedTags.Count; i++)
		{
			string tag = SuppressedTags[i];
			if (!string.IsNullOrEmpty(tag) && message.Contains(tag))
			{
				return true;
			}
		}
		return false;
	}

	public static void Error(string message)
	{
		if (ShouldSuppress(message))
		{
			return;
		}
		Debug.LogError(message);
	}

	[StringFormatMethod("format")]
	public static void Error(string format, params object[] args)
	{
		Error(args != null && args.Length > 0 ? string.Format(format, args) : format);
	}

	/// <summary>Milestones and failures that are always logged, in release builds too.</summary>
	public static void Critical(string message)
	{
		Debug.Log("#CRITICAL# " + message);
	}
}
