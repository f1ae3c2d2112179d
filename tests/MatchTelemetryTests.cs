// Match telemetry: GameManager._setupMatchTelemetry begins end_of_match and counts each god's deploys per round
// through the entity lifecycle callbacks; _sendMatchTelemetry fills in scores, packed per-player MatchPlayerData, the
// last round and the winner's faction, ends the event and dispatches it to PlayFab.
using System;
using System.Collections.Generic;
using System.Reflection;
using PlayFab;
using RALRENOR;
using RALRENOR.Entities;
using RALRENOR.Net;
using UnityEngine;
using Xunit;

/// <summary>
/// xUnit builds a new instance for each test, so the arena, the sign-in, the SpellManager and both
/// tower prefabs are rebuilt before every test.
/// </summary>
public class MatchTelemetryTests
{
    private readonly TestArena m_arena;
    /// <summary>
    /// "Cannon" as SpreadsheetName is the unit id in the deploy lists, as the "Cannonx2" check
    /// shows; m_crypt is also an EntityType.CannonTower and differs only by "RisenCrypt".
    /// </summary>
    private readonly StatusEffectTower m_cannon;
    private readonly StatusEffectTower m_crypt;

    public MatchTelemetryTests()
    {
        m_arena = new TestArena();
        ProgressSignIn.SignIn("match-telemetry-tester");
        // Sets the static SpellManager.Instance to null through its non-public setter before a new
        // SpellManager is added, so the one an earlier test left does not stay in the static.
        typeof(SpellManager).GetProperty("Instance").GetSetMethod(true).Invoke(null, new object[] { null });
        new GameObject("SpellManager").AddComponent<SpellManager>();
        m_cannon = m_arena.TowerPrefab<StatusEffectTower>("Tower_Cannon", EntityType.CannonTower, 100f);
        m_cannon.SpreadsheetName = "Cannon";
        m_crypt = m_arena.TowerPrefab<StatusEffectTower>("Tower_Crypt", EntityType.CannonTower, 100f);
        m_crypt.SpreadsheetName = "RisenCrypt";
        m_arena.StartFighting();
    }

    /// <summary>
    /// Returns element seat of GameManager's private m_playingGods array; the tests write Faction,
    /// Score and Winner into it by reflection.
    /// </summary>
    private static object SeatState(int seat)
    {
        return ((Array)TestArena.GetPrivate(GameManager.Instance, "m_playingGods")).GetValue(seat);
    }

    /// <summary>
    /// Invokes a parameterless, non-public GameManager instance method by name; a name that does
    /// not exist makes GetMethod return null and the call throw.
    /// </summary>
    private static void Call(string method)
    {
        typeof(GameManager).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(GameManager.Instance, null);
    }

    /// <summary>
    /// Counts the written events first, so exactly one new event must appear after the send and two
    /// frames: with three earlier events it expects four and returns index 3.
    /// </summary>
    private static PlayFabLocalService.PlayerEvent SendEndOfMatch()
    {
        int before = PlayFabLocalService.WrittenEvents.Count;
        Call("_sendMatchTelemetry");
        Engine.RunFrames(2);
        Assert.Equal(before + 1, PlayFabLocalService.WrittenEvents.Count);
        return PlayFabLocalService.WrittenEvents[before];
    }

    /// <summary>
    /// Formats each entry as id, "x", count, comma-joined: two Cannon deploys read "Cannonx2", and
    /// a round with no deploys gives the empty string.
    /// </summary>
    private static string Deploys(MatchRoundData round)
    {
        var parts = new List<string>();
        foreach (RoundUnitData unit in round.units_deployed)
        {
            parts.Add(unit.unit_id + "x" + unit.count);
        }
        return string.Join(",", parts);
    }

    [Fact]
    public void EndOfMatchCarriesScoresWinnerAndEachGodsDeploysPerRound()
    {
        TestArena.SetPrivate(SeatState(0), "Faction", Faction.Undead);
        TestArena.SetPrivate(SeatState(1), "Faction", Faction.Demon);
        Call("_setupMatchTelemetry");
        m_arena.Spawn(m_arena.Gods[0], m_cannon, new Vector3(0, 0, -5), 0);
        m_arena.Spawn(m_arena.Gods[0], m_cannon, new Vector3(1, 0, -5), 0);
        m_arena.Spawn(m_arena.Gods[1], m_crypt, new Vector3(0, 0, 5), 1);
        // Changing RoundNumber between spawns moves god 0's crypt into round_data[1] while the
        // three earlier spawns stay in round_data[0].
        GameManager.Instance.RoundNumber = 1;
        m_arena.Spawn(m_arena.Gods[0], m_crypt, new Vector3(2, 0, -5), 0);
        TestArena.SetPrivate(SeatState(0), "Score", 1);
        TestArena.SetPrivate(SeatState(1), "Score", 2);
        // Seat 1 is Demon and the winner, so "wf" must carry Demon while "p0cf" carries seat 0's
        // Undead.
        TestArena.SetPrivate(SeatState(1), "Winner", true);

        PlayFabLocalService.PlayerEvent sent = SendEndOfMatch();
        MatchPlayerData first = MatchPlayerData.Unpack((string)sent.Body["p0d"]);
        MatchPlayerData second = MatchPlayerData.Unpack((string)sent.Body["p1d"]);

        Assert.Equal(TelemetryHelper.END_OF_MATCH_EVENT, sent.EventName);
        Assert.Equal(1, sent.Body["p0s"]);
        Assert.Equal(2, sent.Body["p1s"]);
        Assert.Equal((byte)Faction.Undead, sent.Body["p0cf"]);
        Assert.Equal((byte)Faction.Demon, sent.Body["wf"]);
        // "lr" is compared as the string "1", while the scores are compared as ints.
        Assert.Equal("1", sent.Body["lr"]);
        Assert.IsType<TimeSpan>(sent.Body["md"]);
        Assert.Equal("Cannonx2", Deploys(first.round_data[0]));
        Assert.Equal("RisenCryptx1", Deploys(first.round_data[1]));
        Assert.Equal("RisenCryptx1", Deploys(second.round_data[0]));
        Assert.Equal("", Deploys(second.round_data[1]));
    }

    [Fact]
    public void ANewMatchCountsOnlyItsOwnDeploys()
    {
        Call("_setupMatchTelemetry");
        m_arena.Spawn(m_arena.Gods[0], m_cannon, new Vector3(0, 0, -5), 0);
        SendEndOfMatch();
        // Spawned after the first send and before the next setup, so this Cannon belongs to
        // neither match.
        m_arena.Spawn(m_arena.Gods[0], m_cannon, new Vector3(1, 0, -5), 0);

        // If setup kept the earlier counts, round 0 would also list a Cannon instead of only
        // "RisenCryptx1".
        Call("_setupMatchTelemetry");
        m_arena.Spawn(m_arena.Gods[0], m_crypt, new Vector3(2, 0, -5), 0);
        PlayFabLocalService.PlayerEvent second = SendEndOfMatch();

        Assert.Equal("RisenCryptx1", Deploys(MatchPlayerData.Unpack((string)second.Body["p0d"]).round_data[0]));
    }
}
