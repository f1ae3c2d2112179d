/*
 * Provides session telemetry helpers and the serialisable data shapes that go into events.
 * SessionEndData accumulates per-mode timings in static fields that SendSessionEndTelemetry
 * formats into the open session_end event before ending and dispatching it. SetDuration turns a
 * stored start time into an elapsed TimeSpan. MatchPlayerData, MatchRoundData and RoundUnitData
 * record units deployed per round and pack them into a compact Base64 string through the network
 * writer and reader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PlayFab;
using RALRENOR.AI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.UI;

namespace RALRENOR {
/// <summary>
/// Each field is read as seconds by SendSessionEndTelemetry, with the fraction dropped.
/// </summary>
public static class SessionEndData
{
    public static float SessionTime;
    public static float RealmTime;
    public static float MPArenaTime;
    public static float MPPlayTime;
    public static float MPAITime;
    public static float MPWaitTime;
    public static float MPSpectateTime;
    public static float SPPracticeModeTime;
    public static float SPWarTime;
    public static float SPFTFTime;
    public static float SPODTime;
    public static float SPKTKTime;
}

public class TelemetryHelper
{
    public const string SESSION_START_EVENT = "session_start";
    public const string SESSION_END_EVENT = "session_end";
    public const string END_OF_MATCH_EVENT = "end_of_match";
    
    public static string SetDuration(string param, DateTime now)
    {
        TimeSpan timeDif = TimeSpan.Zero;
        
        try
        {
            // Unboxing throws when GetParam returns null or the value is anything other than a
            // DateTime; the catch then leaves the duration at zero.
            DateTime starttime = (DateTime)SingletonBehaviour<Telemetry>.Instance.GetParam(param);
            timeDif = now - starttime;

        }
        catch (Exception e)
        {
            Debug.Log("#TELEMETRY#" + __FUNCTION_._ + "cannot cast param: " + param + " which is type - " + param.GetType() + " to DateTime - e = " + e);
        }

        // The DateTime is replaced by the TimeSpan, so a second call on the same param finds no
        // DateTime and writes zero.
        SingletonBehaviour<Telemetry>.Instance.SetParam(param, timeDif);
        // TimeSpan's default format, e.g. 1 h 5 min 3 s gives 01:05:03.
        return timeDif.ToString();
    }

    /// <summary>
    /// Helper function since we'll be triggering this one for normal reasons and on quit
    /// </summary>
    public static void SendSessionEndTelemetry()
    {
        Debug.Log("#TELEMETRY#" + __FUNCTION_._);
        
        // Does nothing unless a session_end event was begun and is still open, so a second call
        // after it has ended returns here.
        if (SingletonBehaviour<Telemetry>.Instance.GetEventBundle(TelemetryHelper.SESSION_END_EVENT) == null)
        {
            Debug.Log("#TELEMETRY#" + __FUNCTION_._ + " session_end not found");
            return; 
        }
        
        // 12-hour clock with the current culture's AM/PM designator, e.g. 03:07:09 PM; no date is
        // included.
        SingletonBehaviour<Telemetry>.Instance.SetParam("session_end_time", DateTime.Now.ToString("hh:mm:ss tt"));
        // Seconds are truncated and shown as a TimeSpan, e.g. 3725.8 becomes 01:02:05. Each
        // SetParam only changes keys that the open events already have.
        SingletonBehaviour<Telemetry>.Instance.SetParam("session_time", new TimeSpan(0, 0, 0, (int)SessionEndData.SessionTime).ToString());
        SingletonBehaviour<Telemetry>.Instance.SetParam("realm_time", new TimeSpan(0, 0, 0, (int)SessionEndData.RealmTime).ToString());
        SingletonBehaviour<Telemetry>.Instance.SetParam("mp_arena_time", new TimeSpan(0, 0, 0, (int)SessionEndData.MPArenaTime).ToString());
        SingletonBehaviour<Telemetry>.Instance.SetParam("mp_play_time", new TimeSpan(0, 0, 0, (int)SessionEndData.MPPlayTime).ToString());
        SingletonBehaviour<Telemetry>.Instance.SetParam("mp_ai_time", new TimeSpan(0, 0, 0, (int)SessionEndData.MPAITime).ToString());
        SingletonBehaviour<Telemetry>.Instance.SetParam("mp_wait_time", new TimeSpan(0, 0, 0, (int)SessionEndData.MPWaitTime).ToString());
        SingletonBehaviour<Telemetry>.Instance.SetParam("mp_spectate_time", new TimeSpan(0, 0, 0, (int)SessionEndData.MPSpectateTime).ToString());
        SingletonBehaviour<Telemetry>.Instance.SetParam("sp_practice_mode_time", new TimeSpan(0, 0, 0, (int)SessionEndData.SPPracticeModeTime).ToString());
        SingletonBehaviour<Telemetry>.Instance.SetParam("sp_war_mode_time", new TimeSpan(0, 0, 0, (int)SessionEndData.SPWarTime).ToString());
        SingletonBehaviour<Telemetry>.Instance.SetParam("sp_ftf_mode_time", new TimeSpan(0, 0, 0, (int)SessionEndData.SPFTFTime).ToString());
        SingletonBehaviour<Telemetry>.Instance.SetParam("sp_od_mode_time", new TimeSpan(0, 0, 0, (int)SessionEndData.SPODTime).ToString());
        SingletonBehaviour<Telemetry>.Instance.SetParam("sp_ktk_mode_time", new TimeSpan(0, 0, 0, (int)SessionEndData.SPKTKTime).ToString());

        // Moves the event onto the dispatch queue; it is written by the DispatchEvents call below.
        SingletonBehaviour<Telemetry>.Instance.EndEvent(TelemetryHelper.SESSION_END_EVENT);

        // Quit must be set before dispatching: a write that settles synchronously, such as the
        // not-authenticated case, runs _successfullWrite inside DispatchEvents and quits only if
        // the flag is already true.
        SingletonBehaviour<Telemetry>.Instance.Quit = true;
        SingletonBehaviour<Telemetry>.Instance.DispatchEvents();

    }

}

[Serializable]
public class TelemetryData
{

    /// <summary>
    /// Each array has eight slots, and the constructor fills every one, so all slots hold an object
    /// after construction.
    /// </summary>
    public StarAttempts[] spwar1sa = new StarAttempts[8];
    public StarAttempts[] spwar2sa = new StarAttempts[8];
    public StarAttempts[] spktksa = new StarAttempts[8];
    public StarAttempts[] spodsa = new StarAttempts[8];

    public TelemetryData()
    {
        for (int i = 0; i < 8; i++)
        {
            spwar1sa[i] = new StarAttempts();
            spwar2sa[i] = new StarAttempts();
            spktksa[i] = new StarAttempts();
            spodsa[i] = new StarAttempts();
        }
    }
}

[Serializable]
public class StarAttempts
{
    public int M;
}

[Serializable]
public class MatchPlayerData
{
    /// <summary>
    /// The constructor creates exactly three rounds, and Unpack fills those in order instead of
    /// adding new ones.
    /// </summary>
    public List<MatchRoundData> round_data;

    public MatchPlayerData()
    {
        round_data = new List<MatchRoundData>();
        round_data.Add(new MatchRoundData());
        round_data.Add(new MatchRoundData());
        round_data.Add(new MatchRoundData());
    }

    public string Pack()
    {
        RALRENOR.OptNet.NetWriter writer = new RALRENOR.OptNet.NetWriter(0);
        // Layout: one byte with the round count, then each round as written by
        // MatchRoundData.Pack.
        writer.Write((byte)round_data.Count);
        for(int i = 0; i < round_data.Count; ++i)
        {
            round_data[i].Pack(writer);
        }
        // Base64 turns the binary buffer into text for the returned string.
        string buffer = Convert.ToBase64String(writer.ToArray());
        Debug.Log("#TELEMETRY#Packed MatchPlayerData size = " + writer.Size);
        return buffer;
    }

    public static MatchPlayerData Unpack(string data)
    {
        MatchPlayerData resultData = new MatchPlayerData();
        RALRENOR.OptNet.NetReader reader = new RALRENOR.OptNet.NetReader(Convert.FromBase64String(data));
        // Each round read is decoded into the matching pre-created round, whose UnPack appends to
        // its still-empty unit list.
        byte roundCount = reader.ReadByte();
        for(int i = 0; i < roundCount; ++i)
        {
            resultData.round_data[i].UnPack(reader);
        }
        return resultData;
    }
}

[Serializable]
public class MatchRoundData
{
    public List<RoundUnitData> units_deployed = new List<RoundUnitData>();

    /// <summary>
    /// A repeat deployment of the same id raises its count and keeps the highest level seen; a new
    /// id starts at count 1.
    /// </summary>
    public void DeployUnit(string id, int maxLevel)
    {
        for(int i = 0; i < units_deployed.Count; ++i)
        {
            if(units_deployed[i].unit_id == id)
            {
                units_deployed[i].AddToCount(maxLevel);
                return;
            }
        }
        units_deployed.Add(new RoundUnitData { unit_id = id, count = 1, max_level = maxLevel });
    }

    public void Pack(RALRENOR.OptNet.NetWriter writer)
    {
         writer.Write((byte)units_deployed.Count);
        for(int i = 0; i < units_deployed.Count; ++i)
        {
            var element = units_deployed[i];
            // The id is stored as its CardName value in one byte, so only members numbered 0 to
            // 255 survive packing.
            int cardName = (int)AIUtil.GetCardName(element.unit_id);
            writer.Write((byte)cardName);
            // Count goes in the upper bits and level in the lowest two, so levels 0 to 3 and
            // counts up to 8191 round-trip; count 5 and level 3 give 5 << 2 | 3 = 23.
            short packedCountAndLevel = (short)(element.count << 2 | (short)element.max_level);
            writer.Write(packedCountAndLevel);
        }
    }

    public void UnPack(RALRENOR.OptNet.NetReader reader)
    {
        byte count = reader.ReadByte();
        for(int i = 0; i < count; ++i)
        {
            RoundUnitData element = new RoundUnitData();
            byte unitID = reader.ReadByte();
            short packedData = reader.ReadInt16();
            // The shift recovers the count, e.g. 23 >> 2 = 5, and XOR with the count shifted back
            // leaves the low two bits, 23 ^ 20 = 3.
            short unPackedCount = (short)(packedData >> 2);
            element.count = unPackedCount;
            element.max_level = (packedData ^ (unPackedCount << 2));
            // The id comes back as the enum member's name, whatever string was given to
            // DeployUnit.
            element.unit_id = ((RALRENOR.AI.CardName)unitID).ToString();
            units_deployed.Add(element);
        }
    }
}


[Serializable]
public class RoundUnitData
{
    public string unit_id;
    public int count;
    public int max_level;

    /// <summary>
    /// Called for repeat deployments; through this method the level can only rise.
    /// </summary>
    public void AddToCount(int maxLevel)
    {
        ++count;
        max_level = Math.Max(max_level, maxLevel);
    }
}
}
