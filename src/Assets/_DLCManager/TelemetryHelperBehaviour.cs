/*
 * Gives two inspector-button entry points for exercising telemetry by hand. One sends star-attempt
 * counts from the current player's profile straight to the telemetry singleton. The other builds a
 * fixed two-player match record and logs it three ways: as JSON, in packed form, and as JSON again
 * after unpacking. Neither method keeps state between calls or depends on the other, so the
 * buttons can be pressed in any order. Both need the game's singletons and profile data to be
 * live, so they only do useful work while the game is running.
 */
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;
using RALRENOR;

/// <summary>
/// MonoBehaviour so it can be attached to a scene object and show its buttons in the inspector; it
/// holds no fields.
/// </summary>
public class TelemetryHelperBehaviour : MonoBehaviour
{
    /// <summary>
    /// Odin Inspector's Button attribute draws a button for this method in the inspector, and
    /// pressing it invokes the method.
    /// </summary>
    [Button]
    public void Earn1StarMatch1() {
        // Every event below reads from this one TelemetryData; if PlayerProfile.CurrentPlayer is
        // null, this line throws before any event is sent.
        TelemetryData d = PlayerProfile.CurrentPlayer.Telemetry;
        // Each event is sent through SendEventImmediate with a one-entry payload keyed "attempts";
        // the value is the M member of an spwar1sa entry, so spwar1sa needs at least two entries
        // for the next call to work.
        SingletonBehaviour<RALRENOR.Telemetry>.Instance.SendEventImmediate("sp_war1_match_1_1_star_attempts", new Dictionary<string,object>() { { "attempts", d.spwar1sa[0].M } });
        SingletonBehaviour<RALRENOR.Telemetry>.Instance.SendEventImmediate("sp_war1_match_2_1_star_attempts", new Dictionary<string,object>() { { "attempts", d.spwar1sa[1].M } });
        SingletonBehaviour<RALRENOR.Telemetry>.Instance.SendEventImmediate("sp_war1_match_1_2_star_attempts", new Dictionary<string,object>() { { "attempts", d.spwar1sa[0].M } });
        // This event reads from spktksa, so that array only needs one entry.
        SingletonBehaviour<RALRENOR.Telemetry>.Instance.SendEventImmediate("sp_ktk_match_1_1_star_attempts", new Dictionary<string,object>() { { "attempts", d.spktksa[0].M } });
    }

    /// <summary>
    /// Second inspector button; it reads no profile data and works only on the objects it builds
    /// itself.
    /// </summary>
    [Button]
    public void EndRound() {
        // Two fresh records; every DeployUnit call below indexes round_data 0 to 2, so the default
        // MatchPlayerData constructor must leave at least three round entries in place, or this
        // method throws.
        MatchPlayerData[] players = new MatchPlayerData[]{
            new MatchPlayerData(),
            new MatchPlayerData(),
        };

        // Player 0, round 0: ids "1" to "20" with 1 as the second argument, except "19" with 0;
        // "20" is deployed twice, so the data includes both a zero argument and a repeated id.
        players[0].round_data[0].DeployUnit("1", 1);
        players[0].round_data[0].DeployUnit("2", 1);
        players[0].round_data[0].DeployUnit("3", 1);
        players[0].round_data[0].DeployUnit("4", 1);
        players[0].round_data[0].DeployUnit("5", 1);
        players[0].round_data[0].DeployUnit("6", 1);
        players[0].round_data[0].DeployUnit("7", 1);
        players[0].round_data[0].DeployUnit("8", 1);
        players[0].round_data[0].DeployUnit("9", 1);
        players[0].round_data[0].DeployUnit("10", 1);
        players[0].round_data[0].DeployUnit("11", 1);
        players[0].round_data[0].DeployUnit("12", 1);
        players[0].round_data[0].DeployUnit("13", 1);
        players[0].round_data[0].DeployUnit("14", 1);
        players[0].round_data[0].DeployUnit("15", 1);
        players[0].round_data[0].DeployUnit("16", 1);
        players[0].round_data[0].DeployUnit("17", 1);
        players[0].round_data[0].DeployUnit("18", 1);
        players[0].round_data[0].DeployUnit("19", 0);
        players[0].round_data[0].DeployUnit("20", 1);
        players[0].round_data[0].DeployUnit("20", 1);

        // Player 0, round 1: "19" gets 1 and "20" is deployed three times with 2, so the repeat
        // count and the argument both differ from round 0.
        players[0].round_data[1].DeployUnit("1", 1);
        players[0].round_data[1].DeployUnit("2", 1);
        players[0].round_data[1].DeployUnit("3", 1);
        players[0].round_data[1].DeployUnit("4", 1);
        players[0].round_data[1].DeployUnit("5", 1);
        players[0].round_data[1].DeployUnit("6", 1);
        players[0].round_data[1].DeployUnit("7", 1);
        players[0].round_data[1].DeployUnit("8", 1);
        players[0].round_data[1].DeployUnit("9", 1);
        players[0].round_data[1].DeployUnit("10", 1);
        players[0].round_data[1].DeployUnit("11", 1);
        players[0].round_data[1].DeployUnit("12", 1);
        players[0].round_data[1].DeployUnit("13", 1);
        players[0].round_data[1].DeployUnit("14", 1);
        players[0].round_data[1].DeployUnit("15", 1);
        players[0].round_data[1].DeployUnit("16", 1);
        players[0].round_data[1].DeployUnit("17", 1);
        players[0].round_data[1].DeployUnit("18", 1);
        players[0].round_data[1].DeployUnit("19", 1);
        players[0].round_data[1].DeployUnit("20", 2);
        players[0].round_data[1].DeployUnit("20", 2);
        players[0].round_data[1].DeployUnit("20", 2);

        // Player 0, round 2: "19" gets 2, and "20" is deployed six times, five with 2 and the last
        // with 4. This is the longest and most varied round in the fixture.
        players[0].round_data[2].DeployUnit("1", 1);
        players[0].round_data[2].DeployUnit("2", 1);
        players[0].round_data[2].DeployUnit("3", 1);
        players[0].round_data[2].DeployUnit("4", 1);
        players[0].round_data[2].DeployUnit("5", 1);
        players[0].round_data[2].DeployUnit("6", 1);
        players[0].round_data[2].DeployUnit("7", 1);
        players[0].round_data[2].DeployUnit("8", 1);
        players[0].round_data[2].DeployUnit("9", 1);
        players[0].round_data[2].DeployUnit("10", 1);
        players[0].round_data[2].DeployUnit("11", 1);
        players[0].round_data[2].DeployUnit("12", 1);
        players[0].round_data[2].DeployUnit("13", 1);
        players[0].round_data[2].DeployUnit("14", 1);
        players[0].round_data[2].DeployUnit("15", 1);
        players[0].round_data[2].DeployUnit("16", 1);
        players[0].round_data[2].DeployUnit("17", 1);
        players[0].round_data[2].DeployUnit("18", 1);
        players[0].round_data[2].DeployUnit("19", 2);
        players[0].round_data[2].DeployUnit("20", 2);
        players[0].round_data[2].DeployUnit("20", 2);
        players[0].round_data[2].DeployUnit("20", 2);
        players[0].round_data[2].DeployUnit("20", 2);
        players[0].round_data[2].DeployUnit("20", 2);
        players[0].round_data[2].DeployUnit("20", 4);

        // Player 1, round 0: each id from "1" to "20" once, all with 1, a plain baseline to
        // compare the busier rounds against.
        players[1].round_data[0].DeployUnit("1", 1);
        players[1].round_data[0].DeployUnit("2", 1);
        players[1].round_data[0].DeployUnit("3", 1);
        players[1].round_data[0].DeployUnit("4", 1);
        players[1].round_data[0].DeployUnit("5", 1);
        players[1].round_data[0].DeployUnit("6", 1);
        players[1].round_data[0].DeployUnit("7", 1);
        players[1].round_data[0].DeployUnit("8", 1);
        players[1].round_data[0].DeployUnit("9", 1);
        players[1].round_data[0].DeployUnit("10", 1);
        players[1].round_data[0].DeployUnit("11", 1);
        players[1].round_data[0].DeployUnit("12", 1);
        players[1].round_data[0].DeployUnit("13", 1);
        players[1].round_data[0].DeployUnit("14", 1);
        players[1].round_data[0].DeployUnit("15", 1);
        players[1].round_data[0].DeployUnit("16", 1);
        players[1].round_data[0].DeployUnit("17", 1);
        players[1].round_data[0].DeployUnit("18", 1);
        players[1].round_data[0].DeployUnit("19", 1);
        players[1].round_data[0].DeployUnit("20", 1);

        // Player 1, round 1: every id once, with "19" at 2 and "20" at 3 as the only values other
        // than 1.
        players[1].round_data[1].DeployUnit("1", 1);
        players[1].round_data[1].DeployUnit("2", 1);
        players[1].round_data[1].DeployUnit("3", 1);
        players[1].round_data[1].DeployUnit("4", 1);
        players[1].round_data[1].DeployUnit("5", 1);
        players[1].round_data[1].DeployUnit("6", 1);
        players[1].round_data[1].DeployUnit("7", 1);
        players[1].round_data[1].DeployUnit("8", 1);
        players[1].round_data[1].DeployUnit("9", 1);
        players[1].round_data[1].DeployUnit("10", 1);
        players[1].round_data[1].DeployUnit("11", 1);
        players[1].round_data[1].DeployUnit("12", 1);
        players[1].round_data[1].DeployUnit("13", 1);
        players[1].round_data[1].DeployUnit("14", 1);
        players[1].round_data[1].DeployUnit("15", 1);
        players[1].round_data[1].DeployUnit("16", 1);
        players[1].round_data[1].DeployUnit("17", 1);
        players[1].round_data[1].DeployUnit("18", 1);
        players[1].round_data[1].DeployUnit("19", 2);
        players[1].round_data[1].DeployUnit("20", 3);

        // Player 1, round 2 repeats round 0 exactly, so two rounds of the same player hold
        // identical input.
        players[1].round_data[2].DeployUnit("1", 1);
        players[1].round_data[2].DeployUnit("2", 1);
        players[1].round_data[2].DeployUnit("3", 1);
        players[1].round_data[2].DeployUnit("4", 1);
        players[1].round_data[2].DeployUnit("5", 1);
        players[1].round_data[2].DeployUnit("6", 1);
        players[1].round_data[2].DeployUnit("7", 1);
        players[1].round_data[2].DeployUnit("8", 1);
        players[1].round_data[2].DeployUnit("9", 1);
        players[1].round_data[2].DeployUnit("10", 1);
        players[1].round_data[2].DeployUnit("11", 1);
        players[1].round_data[2].DeployUnit("12", 1);
        players[1].round_data[2].DeployUnit("13", 1);
        players[1].round_data[2].DeployUnit("14", 1);
        players[1].round_data[2].DeployUnit("15", 1);
        players[1].round_data[2].DeployUnit("16", 1);
        players[1].round_data[2].DeployUnit("17", 1);
        players[1].round_data[2].DeployUnit("18", 1);
        players[1].round_data[2].DeployUnit("19", 1);
        players[1].round_data[2].DeployUnit("20", 1);

        {
            // Output is logged in three stages, marked 1, 2 and 3 in the prefix: plain JsonUtility
            // output, the strings returned by Pack, and JsonUtility output of the objects rebuilt
            // by Unpack. When the round trip holds, each stage 3 line matches the stage 1 line for
            // the same player.
            var jsonStr = JsonUtility.ToJson(players[0]);
            Debug.Log($"#TELEMETRY#1) {jsonStr}");
            jsonStr = JsonUtility.ToJson(players[1]);
            Debug.Log($"#TELEMETRY#1) {jsonStr}");
            var packedStr1 = players[0].Pack();
            Debug.Log($"#TELEMETRY#2) {packedStr1}");
            var packedStr2 = players[1].Pack();
            Debug.Log($"#TELEMETRY#2) {packedStr2}");
            // Unpack receives the exact string that was logged in stage 2, so any difference
            // between stage 1 and stage 3 comes from Pack or Unpack and not from the fixture.
            jsonStr = JsonUtility.ToJson(MatchPlayerData.Unpack(packedStr1));
            Debug.Log($"#TELEMETRY#3) {jsonStr}");
            jsonStr = JsonUtility.ToJson(MatchPlayerData.Unpack(packedStr2));
            Debug.Log($"#TELEMETRY#3) {jsonStr}");
        }
    }
}
