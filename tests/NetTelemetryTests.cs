// Net telemetry: SessionNetTelemetry, set on NetManager as InRoomState does, counts what NetManager sends (entity
// creation bytes, serialization bytes, RPC bytes and uses by recipient type) per match and outside matches, and
// NetTelemetryRequestManager.PostTelemetry posts only when the title config enables it, backing off after a failure
// (there is no network here, so every post fails at the end of its frame); a match ended before its id came still closes.
using System;
using System.Reflection;
using Newtonsoft.Json.Linq;
using RALRENOR;
using RALRENOR.Entities;
using RALRENOR.Net;
using RALRENOR.OptNet;
using UnityEngine;
using Xunit;

public class NetTelemetryTests : IDisposable
{
    private readonly TestArena m_arena;

    public NetTelemetryTests()
    {
        m_arena = new TestArena();
        // With Config null no telemetry is posted, as the second test shows with zero failed posts
        // in that state; Dispose clears the config that test creates.
        PlayfabConfig.Config = null;
    }

    public void Dispose()
    {
        PlayfabConfig.Config = null;
    }

    // The JSON a SessionInfo or MatchInfo would post, read before it is posted.
    private static JObject Json(SessionNetTelemetry telemetry, bool currentMatch)
    {
        // The session info is private, so it and its ToJson method are reached through reflection;
        // currentMatch selects the object that GetCurrentMatch returns instead of the session.
        object session = TestArena.GetPrivate(telemetry, "m_SessionInfo");
        object target = currentMatch ? session.GetType().GetMethod("GetCurrentMatch").Invoke(session, null) : session;
        return JObject.Parse((string)target.GetType().GetMethod("ToJson").Invoke(target, new object[] { false }));
    }

    private static int FailedPosts()
    {
        // m_ErrorCount counts failed posts, and with no network each post attempted adds one.
        return (int)TestArena.GetPrivate(NetManager.Instance.NetTelemetryRequestManager, "m_ErrorCount");
    }

    [Fact]
    public void MatchCountsBytesEntitiesAndRpcsByRecipient()
    {
        var prefab = m_arena.TowerPrefab<StatusEffectTower>("Tower_Test", EntityType.CannonTower, 100f);
        Guid room = Guid.NewGuid();
        Guid match = Guid.NewGuid();
        // The room string is a real Guid here and comes back as RoomGuid; a string that is not a
        // Guid becomes Guid.Empty, as the next test checks.
        var telemetry = new SessionNetTelemetry(Guid.NewGuid(), room.ToString());
        NetManager.Instance.Telemetry = telemetry;
        // This spawn comes before OnMatchBegin, so its creation bytes land in the session's
        // non-match Lifecycle total, which then serves as the cost of one creation.
        m_arena.Spawn(m_arena.Gods[0], prefab, new Vector3(0, 0, -5), 0);
        // Counts the entities that exist before the match, the base for the match's entity totals.
        int entitiesAtBegin = NetManager.Instance.GetNumEntities();

        telemetry.OnMatchBegin();
        // Seat 1, the factions Undead and Demon and the flag true come back as SeatNo, FactionUse
        // (Human 0, Undead 1, Demon 1) and IsMc.
        telemetry.SetMatchParameters(new SessionNetTelemetry.MatchParameters(match, 1, Faction.Undead, Faction.Demon, true));
        m_arena.Spawn(m_arena.Gods[1], prefab, new Vector3(0, 0, 5), 1);
        // There are two spawns in the match and one is killed at once; both count towards NeTotal
        // and NePeak, and the match's Lifecycle comes to exactly twice one creation.
        StatusEffectTower doomed = m_arena.Spawn(m_arena.Gods[1], prefab, new Vector3(0, 0, 5), 1);
        doomed.Die();
        // The two queue calls send two RPCs to GameManager, giving UseCount 2 and all of the
        // match's RPC bytes, with an average of half of them.
        GameManager.Instance.AddGodToQueue(m_arena.Gods[0]);
        GameManager.Instance.AddGodToQueue(m_arena.Gods[1]);
        // Five frames let the sends and serialization go out, so Sern ends above zero.
        Engine.RunFrames(5);
        // The match is read while it is still current, before OnMatchEnd closes it.
        JObject played = Json(telemetry, true);
        telemetry.OnMatchEnd();
        JObject session = Json(telemetry, false);

        int lifecycleOfOne = (int)session["BytesXferNonMatch"]["Lifecycle"];
        Assert.True(lifecycleOfOne > 0);
        Assert.Equal(match.ToString("D"), (string)played["MatchGuid"]);
        Assert.Equal(room.ToString("D"), (string)played["RoomGuid"]);
        Assert.Equal(1, (int)played["SeatNo"]);
        Assert.True((bool)played["IsMc"]);
        Assert.Equal(new[] { 0, 1, 1 }, new[] { (int)played["FactionUse"]["Human"], (int)played["FactionUse"]["Undead"], (int)played["FactionUse"]["Demon"] });
        Assert.Equal(entitiesAtBegin + 2, (int)played["NeTotal"]);
        Assert.Equal(entitiesAtBegin + 2, (int)played["NePeak"]);
        Assert.Equal(2 * lifecycleOfOne, (int)played["BytesXfer"]["Lifecycle"]);
        Assert.True((int)played["BytesXfer"]["Sern"] > 0);
        JToken toGameManager = played["RpcUseByType"]["GameManager"];
        Assert.Equal(2, (int)toGameManager["UseCount"]);
        Assert.Equal((int)played["BytesXfer"]["Rpc"], (int)toGameManager["NumBytes"]);
        Assert.Equal((int)toGameManager["NumBytes"] / 2, (int)toGameManager["AvgBytes"]);
        Assert.Equal(1, (int)session["NumMatches"]);
        Assert.Equal(match.ToString("D"), (string)session["MatchGuids"][0]);
        // With only one match completed, the session's completed-match totals equal that match's
        // byte totals.
        Assert.True(JToken.DeepEquals(played["BytesXfer"], session["BytesXferCompletedMatches"]));
    }

    [Fact]
    public void PostsOnlyWhenTheTitleConfigEnablesItAndBacksOffAfterAFailure()
    {
        // This room string is not a Guid and ends up as Guid.Empty in the session JSON.
        var telemetry = new SessionNetTelemetry(Guid.NewGuid(), "not-a-room-guid");
        NetManager.Instance.Telemetry = telemetry;
        telemetry.OnMatchBegin();
        telemetry.SetMatchParameters(new SessionNetTelemetry.MatchParameters(Guid.NewGuid(), 0, Faction.Human, Faction.Undead, true));
        telemetry.OnMatchEnd();
        // Config is still null, so ending the match posts nothing and the failure count stays at
        // 0.
        Engine.RunFrames(2);
        int whileDisabled = FailedPosts();

        PlayfabConfig.Create();
        // Once enabled, the next match end posts, and that post fails, bringing the count to 1.
        PlayfabConfig.Config.EnableNetTelemetry = true;
        telemetry.OnMatchBegin();
        telemetry.SetMatchParameters(new SessionNetTelemetry.MatchParameters(Guid.NewGuid(), 0, Faction.Human, Faction.Undead, true));
        telemetry.OnMatchEnd();
        Engine.RunFrames(2);
        int afterPost = FailedPosts();
        // A match that ends before its id arrives from the room still closes.
        telemetry.OnMatchBegin();
        telemetry.OnMatchEnd();
        Engine.RunFrames(2);
        // Two frames after that failure, the third match's end adds no further failure while the
        // back-off lasts.
        int duringBackoff = FailedPosts();
        // After 150 frames the back-off has passed, and the post that Commit makes fails, bringing
        // the count to 2.
        Engine.RunFrames(150);
        telemetry.Commit();
        Engine.RunFrames(2);

        Assert.Equal(0, whileDisabled);
        Assert.Equal(1, afterPost);
        Assert.Equal(1, duringBackoff);
        Assert.Equal(2, FailedPosts());
        JObject session = Json(telemetry, false);
        // All three matches are counted, including the one closed without match parameters.
        Assert.Equal(3, (int)session["NumMatches"]);
        Assert.Equal(Guid.Empty.ToString("D"), (string)session["RoomGuid"]);
    }
}
