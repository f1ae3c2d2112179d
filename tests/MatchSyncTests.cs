// Match state replication (GameManager's bit-packed state, round, timers, queue and per-seat state with hashed
// god ids) and god identity and sync (God.OnPhotonInstantiate's instantiation data on the start's god prefab,
// OnPhotonSerializeView).
// The master and a client are played one after the other in the TestArena of EntityTests: what the master's GameManager
// serializes is handed to the GameManager of a fresh arena whose gods carry the same GUIDs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using RALRENOR;
using RALRENOR.Net;
using RALRENOR.OptNet;
using UnityEngine;
using Xunit;

public class MatchSyncTests
{
    // An arena whose gods got their GUIDs as God.OnPhotonInstantiate gives them (id and hash), the map chosen.
    private static TestArena MatchRoom(params string[] guids)
    {
        // Building a TestArena replaces GameManager.Instance, so SeatState, Queue and Serialize
        // act on the arena built last. That is why each test takes the master's bytes before it
        // builds the client's arena.
        var arena = new TestArena();
        MethodInfo setGuid = typeof(God).GetMethod("_setGUID", BindingFlags.Instance | BindingFlags.NonPublic);
        for (int i = 0; i < guids.Length; ++i)
        {
            // _setGUID is private and is reached by reflection. Guid i goes to god i, and seat
            // state i gets the same id, so each master seat names its god.
            setGuid.Invoke(arena.Gods[i], new object[] { guids[i] });
            TestArena.SetPrivate(SeatState(i), "GodID", guids[i]);
        }
        // Both sides start on this map. When the map received differs from the client's, the
        // client pends ChangingArenas instead of the sent state, as the collision test shows.
        TestArena.SetPrivate(GameManager.Instance, "m_finalMapChoice", (byte)Faction.Undead);
        // God 0's seat comes first and god 1's second, so seat numbers 0 and 1 match the gods'
        // indexes.
        TestArena.SetPrivate(GameManager.Instance, "m_seats", new[] { arena.Gods[0].Seat, arena.Gods[1].Seat });
        return arena;
    }

    /// <summary>
    /// The entry is read through Array because its element type isn't public. Tests write per-seat
    /// fields by calling SetPrivate on what this returns.
    /// </summary>
    private static object SeatState(int seat)
    {
        return ((Array)TestArena.GetPrivate(GameManager.Instance, "m_playingGods")).GetValue(seat);
    }

    private static void Queue(God god, float sinceLastInvite)
    {
        typeof(GameManager).GetMethod("_addGodToQueue", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(GameManager.Instance, new object[] { god });
        // The god just added is the list's last entry. TimeSinceLastInvite is set after the add,
        // so it replaces whatever the add put there.
        IList queue = (IList)TestArena.GetPrivate(GameManager.Instance, "m_playerQueue");
        TestArena.SetPrivate(queue[queue.Count - 1], "TimeSinceLastInvite", sinceLastInvite);
    }

    private static byte[] Serialize()
    {
        var writer = new GameNetWriter();
        // NetSerialize must report success; a false return fails the test before the bytes are
        // used.
        Assert.True(GameManager.Instance.NetSerialize(writer));
        return writer.ToArray();
    }

    [Fact]
    public void MasterMatchStateIsRebuiltOnAClient()
    {
        TestArena master = MatchRoom("god-ares", "god-hera");
        GameManager gm = GameManager.Instance;
        TestArena.SetPrivate(gm, "m_currState", GameManager.State.War);
        gm.RoundNumber = 2;
        TestArena.SetPrivate(gm, "m_stateTimer", 37.5f);
        TestArena.SetPrivate(gm, "m_arenaAge", 120.25f);
        TestArena.SetPrivate(gm, "m_winningSeatNumber", 1);
        TestArena.SetPrivate(gm, "m_numMatchesPlayed", 5);
        TestArena.SetPrivate(gm, "m_numUniqueVisitors", 7);
        TestArena.SetPrivate(gm, "m_numTotalBluePoints", 300);
        TestArena.SetPrivate(gm, "m_numTotalRedPoints", 450);
        TestArena.SetPrivate(SeatState(0), "Faction", Faction.Undead);
        TestArena.SetPrivate(SeatState(0), "ReadyToPlay", true);
        TestArena.SetPrivate(SeatState(1), "Faction", Faction.Demon);
        TestArena.SetPrivate(SeatState(1), "Score", 2);
        TestArena.SetPrivate(SeatState(1), "Winner", true);
        TestArena.SetPrivate(SeatState(1), "XPAtMatchStart", 1234);
        TestArena.SetPrivate(SeatState(1), "Name", "Hera");
        Queue(master.Gods[0], 4f);
        Queue(master.Gods[1], 9f);
        byte[] sent = Serialize();

        TestArena client = MatchRoom("god-ares", "god-hera");
        // The client's seat ids are cleared, so any god found in a client seat can only have come
        // from the sent bytes.
        TestArena.SetPrivate(SeatState(0), "GodID", null);
        TestArena.SetPrivate(SeatState(1), "GodID", null);
        gm = GameManager.Instance;
        Assert.True(gm.NetDeserialize(new GameNetReader(sent)));

        // The received state is not entered at once; it waits in m_pendState.
        Assert.Equal(GameManager.State.War, TestArena.GetPrivate(gm, "m_pendState"));
        Assert.Equal(2, gm.RoundNumber);
        Assert.Equal(37.5f, (float)TestArena.GetPrivate(gm, "m_stateTimer"));
        // The 120.25 s arena age sent is reported back as 120.
        Assert.Equal(120, gm.GetArenaAge());
        Assert.Equal(new[] { 1, 5, 7, 300, 450 }, new[] { gm.GetWinnerSeatNumber(), gm.GetNumMatchesPlayed(), gm.GetNumUniqueVisitors(), gm.GetTotalBluePoints(), gm.GetTotalRedPoints() });
        // The client seats its own gods, found by the GUIDs they share with the master's gods.
        Assert.Same(client.Gods[0], gm.GetGodInSeat(0));
        Assert.Same(client.Gods[1], gm.GetGodInSeat(1));
        Assert.Equal(Faction.Undead, gm.GetPlayerFaction(0));
        Assert.Equal(Faction.Demon, gm.GetPlayerFaction(1));
        Assert.True(gm.IsGodReadyToPlay(client.Gods[0]));
        Assert.Same(client.Gods[1], gm.GetWinner());
        Assert.Equal(2, gm.GetScoreForSeat(1));
        Assert.Equal(1234, (int)TestArena.GetPrivate(SeatState(1), "XPAtMatchStart"));
        Assert.Equal("Hera", gm.GetNameInSeat(1));
        Assert.Equal(2, gm.GetNumQueuedGods());
        // Gods[0] was queued first with 4 s and Gods[1] second with 9 s, yet Gods[1] is at queue
        // position 0 on the client.
        Assert.Same(client.Gods[1], gm.GetGodAtQueuePosition(0));
    }

    [Fact]
    public void CollidingHashesSendFullIdsAndEmptyOrUnknownSeatsStayEmpty()
    {
        // "god-jgwv" and "god-qkca" have the same God.StringToHash.
        Assert.Equal(God.StringToHash("god-jgwv"), God.StringToHash("god-qkca"));
        TestArena master = MatchRoom("god-jgwv", "god-qkca");
        // Seat 0 names Gods[1]'s id, and its hash also matches Gods[0]. The client must still seat
        // Gods[1], which the hash alone couldn't settle.
        TestArena.SetPrivate(SeatState(0), "GodID", "god-qkca");
        // This id belongs to no god in either arena, so the client leaves seat 1 without an id.
        TestArena.SetPrivate(SeatState(1), "GodID", "god-gone");
        Queue(master.Gods[1], 1f);
        byte[] sameMap = Serialize();
        // The second message differs in two ways: seat 1 is empty and the final map is Demon.
        TestArena.SetPrivate(SeatState(1), "GodID", null);
        TestArena.SetPrivate(GameManager.Instance, "m_finalMapChoice", (byte)Faction.Demon);
        byte[] newMap = Serialize();

        TestArena client = MatchRoom("god-jgwv", "god-qkca");
        GameManager gm = GameManager.Instance;
        // The return values of both NetDeserialize calls go unchecked here; only the state they
        // leave behind is asserted.
        gm.NetDeserialize(new GameNetReader(sameMap));
        God seated = gm.GetGodInSeat(0);
        string unknown = (string)TestArena.GetPrivate(SeatState(1), "GodID");
        God queued = gm.GetGodAtQueuePosition(0);
        object pendingOnSameMap = TestArena.GetPrivate(gm, "m_pendState");
        gm.NetDeserialize(new GameNetReader(newMap));

        Assert.Same(client.Gods[1], seated);
        Assert.Same(client.Gods[1], queued);
        Assert.Null(unknown);
        // No faction was set for seat 0 on either side, so after the second message it reads
        // Invalid.
        Assert.Equal(Faction.Invalid, gm.GetPlayerFaction(0));
        Assert.Equal(GameManager.State.WaitingForArenaChoices, pendingOnSameMap);
        Assert.Equal(GameManager.State.ChangingArenas, TestArena.GetPrivate(gm, "m_pendState"));
    }

    [Fact]
    public void InstantiationDataGivesTheGodItsIdentity()
    {
        var arena = new TestArena();
        // Registers the god prefab, so PhotonNetwork.Instantiate can build "God" by name.
        Arena.GodPrefab(arena.PrefabRoot.transform); // the start's

        // As Player.OnEnterRoom sends it: GUID, mask, XP, level, name, controller platform, hands.
        GameObject go = PhotonNetwork.Instantiate("God", Vector3.zero, Quaternion.identity, 0,
            new object[] { "player-athena", 3, 1500, 6, "Athena", (int)ControllerSetup.ControllerPlatform.SteamVR, false });
        God god = go.GetComponent<God>();

        // The GUID at index 0 becomes both GodID and GodIDString, and GodIDHash is StringToHash of
        // it.
        Assert.Equal("player-athena", god.GodID);
        Assert.Equal("player-athena", god.GodIDString);
        Assert.Equal(God.StringToHash("player-athena"), god.GodIDHash);
        // Values are taken by position in the data: index 1 gives MaskIndex 3, index 2 XP 1500,
        // index 3 Level 6 and index 4 the name. The platform and hands entries are passed but not
        // checked.
        Assert.Equal(3, god.MaskIndex);
        Assert.Equal(1500, god.XP);
        Assert.Equal(6, god.Level);
        Assert.Equal("Athena", god.Name);
        // A freshly instantiated god starts spectating with no seat.
        Assert.Equal(God.GodState.Spectating, god.State);
        Assert.Null(god.Seat);
    }

    [Fact]
    public void SerializeViewCarriesMagicSeatStateXpAndHooksInIndexOrder()
    {
        var arena = new TestArena();
        var players = ScriptableObject.CreateInstance<PlayerDataList>();
        players.Colors = new List<TeamColors> { new TeamColors { PrimaryColor = Color.blue }, new TeamColors { PrimaryColor = Color.red } };
        // Each mask holds one bit. Seat 1's mask 1 << 9 turns up as EntityLayer 9, so the god
        // keeps the bit's index rather than the mask.
        players.EntityLayers = new List<LayerMask> { 1 << 8, 1 << 9 };
        players.AttackLayers = new List<LayerMask> { 1 << 10, 1 << 11 };
        GameManager.Instance.PlayerDataList = players;
        TestArena.SetPrivate(GameManager.Instance, "m_seats", new[] { arena.Gods[0].Seat, arena.Gods[1].Seat });
        God sender = arena.Gods[1];
        sender.SetMagic(42.5f);
        sender.SetXPandLevel(2200, 8);
        sender.State = God.GodState.AutoJoinedGame;
        // The hooks are registered as index 1 then index 0, but the stream still carries "first"
        // before "second".
        sender.RegisterSerializerHook(1, s => s.SendNext("second"));
        sender.RegisterSerializerHook(0, s => s.SendNext("first"));
        // The receiver starts with no seat. The seat it ends with, and the seat's colour and
        // layers, come only from the stream.
        God receiver = new GameObject("RemoteGod").AddComponent<God>();
        var read = new List<object>();
        receiver.RegisterDeserializerHook(0, s => read.Add(s.ReceiveNext()));
        receiver.RegisterDeserializerHook(1, s => read.Add(s.ReceiveNext()));
        var info = new PhotonMessageInfo(PhotonNetwork.player, PhotonNetwork.ServerTimestamp, null);

        var first = new PhotonStream(true, null);
        sender.OnPhotonSerializeView(first, info);
        receiver.OnPhotonSerializeView(new PhotonStream(false, first.ToArray()), info);
        // The state is captured after the first pass, because the second pass overwrites it.
        God.GodState joined = receiver.State;
        sender.State = God.GodState.War;
        sender.SetMagic(7f);
        var second = new PhotonStream(true, null);
        sender.OnPhotonSerializeView(second, info);
        receiver.OnPhotonSerializeView(new PhotonStream(false, second.ToArray()), info);

        Assert.Equal(God.GodState.AutoJoinedGame, joined);
        Assert.Same(arena.Gods[1].Seat, receiver.Seat);
        Assert.Equal(Color.red, receiver.Color);
        Assert.Equal(9, receiver.EntityLayer);
        Assert.Equal(God.GodState.War, receiver.State);
        // Magic reflects the last value sent, 7, not the earlier 42.5.
        Assert.Equal(7f, receiver.MagicPool);
        Assert.Equal(2200, receiver.XP);
        Assert.Equal(8, receiver.Level);
        // Each of the two passes runs the hooks in index order, so the four reads alternate first,
        // second.
        Assert.Equal(new object[] { "first", "second", "first", "second" }, read.ToArray());
        // Registering a serializer hook on an index already in use throws.
        Assert.Throws<Exception>(() => sender.RegisterSerializerHook(0, s => { }));
    }
}
