namespace SSTP
{
using System;
using RALRENOR;

/// <summary>
/// A player's published presence: where they are, in which room and on which map, with which stat version.
/// FriendsManager stores it as the PlayFab user data "status" and as the Steam rich presence; the friends list
/// reads it back, and the Steam "-joingame" connect string carries it to join a friend's arena.
/// </summary>
[Serializable]
public class FriendStatus
{
	/// <summary>
	/// Stored by name, so renaming a value stops it matching statuses published under the old name.
	/// </summary>
	public enum eStatus
	{
		Offline,
		InRealm,
		InSinglePlayerPractice,
		InTrials,
		InArena
	}

	// How long a published status stays valid: FriendsManager.TimeStampDuration's default; the status is
	// published again well within it (ActiveRoomState and InRealmState refresh theirs every 600 s).
	public const int DEFAULT_TIMESTAMP_DURATION = 15 * 60;

	// The name of an eStatus value.
	public string Status;
	public string RoomName;
	// The map's faction name (Faction.GetString()).
	public string Map;
	// The stat version the player's room plays with.
	public int? SV;
	// When the status was published, in seconds since 1970 (UTC).
	public long TimeStamp;

	/// <summary>
	/// TimeStamp stays 0 here, so ValidateTimeStamp treats this status as stale until SetTimeStamp
	/// runs.
	/// </summary>
	public FriendStatus()
	{
		Status = eStatus.Offline.ToString();
	}

	public FriendStatus(eStatus status, string roomName, Faction? map, int? statVersion)
	{
		Status = status.ToString();
		RoomName = roomName;
		Map = map.HasValue ? map.Value.GetString() : null;
		SV = statVersion;
	}

	/// <summary>Stamps the status with the current time; done each time it is published.</summary>
	public void SetTimeStamp()
	{
		TimeStamp = _now();
	}

	/// <summary>
	/// A status that was not refreshed within the duration (in seconds) belongs to a player who left without
	/// saying so: it counts as offline. Returns whether the status is still current.
	/// </summary>
	public bool ValidateTimeStamp(int duration = DEFAULT_TIMESTAMP_DURATION)
	{
		long age = _now() - TimeStamp;
		// Too far in the future counts as stale too. With 900 s, an age of 901 or -901 goes
		// offline, while 900 stays valid.
		if (age > duration || age < -duration)
		{
			// SV and TimeStamp are kept; only where the player is gets cleared.
			Status = eStatus.Offline.ToString();
			RoomName = null;
			Map = null;
			return false;
		}
		return true;
	}

	public override string ToString()
	{
		return string.Format("{0} room: {1} map: {2} SV: {3} time stamp: {4}",
			Status, RoomName, Map, SV.HasValue ? SV.Value.ToString() : "-", TimeStamp);
	}

	static long _now()
	{
		// UTC seconds, so stamps from players in different time zones compare directly.
		return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
	}
}
}
