/*
 * Holds global game settings as serializable data: announcements, competitions with start and end
 * strings, a minimum version for online play and a message of the day. One shared instance lives
 * in the static Config, and Create replaces it. Helper methods read announcements and competition
 * dates and tolerate missing or malformed data. Prizes wraps mask prizes and turns itself into
 * JSON.
 */
using UnityEngine;
using PlayFab.ClientModels;
using System;
using Photon;
using RALRENOR;
using RALRENOR.Util;
using I2.Loc;
using SSTP;
using I2.Loc.SimpleJSON;
using RALRENOR.Net;
using RALRENOR.UI;

[Serializable]
public class PlayfabConfigAnnouncement
{
    public int ID = -1;
    public string Body = "";
}
[Serializable]
public class CompetitionData
{
    public int MaskID = -1;
    public int TopX = -1;
}
[Serializable]
//Static PlayfabConfig - Global Settings Object
public class PlayfabConfig
{
    public string MinVersionForOnline;
    public bool EnableNetTelemetry;
    public PlayfabConfigAnnouncement[] Announcements;
    public CompetitionData[] Competitions;
    public string CompStart;
    public string CompEnd;

    public string MessageOfTheDay = "";

    public string MODDateTime = "";

    public static PlayfabConfig Config;

    public static void Create()
    {
        Config = new PlayfabConfig();
    }

    /// <summary>
    /// Only the first announcement is checked, so the array must lead with the newest one. An ID of
    /// -1, the field default, counts as unseen. Otherwise, with a first ID of 5,
    /// lastAnnouncementSeen 4 gives true and 5 gives false.
    /// </summary>
    public bool HasUnseenAnnouncement(int lastAnnouncementSeen)
    {
        if (Announcements == null)
            return false;

        if (Announcements.Length == 0)
            return false;

        if (Announcements[0].ID == -1)
            return true;

        return Announcements[0].ID > lastAnnouncementSeen;
    }

    /// <summary>
    /// A null or unparsable CompStart falls back to a fixed date that lies after the end fallback.
    /// So if both strings are bad, the start comes after the end.
    /// </summary>
    public DateTime GetCompStartDate()
    {
        try
        {
            return DateTime.Parse(CompStart);
        }
        catch (Exception)
        {
            return DateTime.Parse("2031-03-26 00:00");
        }
    }

    public DateTime GetCompEndDate()
    {
        try
        {
            return DateTime.Parse(CompEnd);
        }
        catch (Exception)
        {
            return DateTime.Parse("1981-03-26 00:00");
        }
    }
}
//End Static PlayfabConfig

[Serializable]
public class Prizes
{
    public MaskPrizes MaskPrizes = new MaskPrizes();

    public string toJson()
    {
        return JsonUtil.Serialize(this, false);
    }
}
