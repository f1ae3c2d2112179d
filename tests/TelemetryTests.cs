// Queued PlayFab player events with parameters and counters, dispatched to PlayFab; session_end
// with the session times when the game asks to quit.
using System;
using System.Collections.Generic;
using System.Linq;
using PlayFab;
using RALRENOR;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test uses the one Telemetry singleton and checks PlayFabLocalService.WrittenEvents to see
/// what reached PlayFab.
/// </summary>
public class TelemetryTests
{
    public TelemetryTests()
    {
        // xUnit builds a new instance of the class for every test, so this reset and the sign-in
        // below run before each one.
        Engine.Reset();
        // The sign-in supplies the PlayfabAuthenticator.PlayFabID that the written event must
        // carry.
        ProgressSignIn.SignIn("telemetry-tester");
    }

    [Fact]
    public void QueuedEventIsWrittenWithItsParametersOnDispatch()
    {
        Telemetry telemetry = SingletonBehaviour<Telemetry>.Instance;
        telemetry.BeginEvent("quick_match", new Dictionary<string, object> { { "time_to_find", 0 }, { "deploys", 1 } });
        // SetParam replaces the starting 0 with 12. IncrementNumericParam adds to the starting 1,
        // so deploys becomes 1 + 2 = 3.
        telemetry.SetParam("time_to_find", 12);
        telemetry.IncrementNumericParam("deploys", 2);

        telemetry.EndEvent("quick_match");
        Engine.RunFrames(2);
        // This is read after EndEvent and two frames, and must still be 0, because an ended event
        // is only queued until DispatchEvents.
        int writtenBeforeDispatch = PlayFabLocalService.WrittenEvents.Count;
        telemetry.DispatchEvents();
        Engine.RunFrames(2);

        Assert.Equal(0, writtenBeforeDispatch);
        PlayFabLocalService.PlayerEvent written = Assert.Single(PlayFabLocalService.WrittenEvents);
        Assert.Equal("quick_match", written.EventName);
        Assert.Equal(PlayfabAuthenticator.PlayFabID, written.PlayFabId);
        Assert.Equal(12, written.Body["time_to_find"]);
        Assert.Equal(3, written.Body["deploys"]);
    }

    [Fact]
    public void QuittingSendsSessionEndBeforeTheGameStops()
    {
        Telemetry telemetry = SingletonBehaviour<Telemetry>.Instance;
        // As Player.Start begins it.
        telemetry.BeginEvent(TelemetryHelper.SESSION_END_EVENT, new Dictionary<string, object>
        {
            { "session_end_time", "" }, { "session_time", TimeSpan.Zero }, { "realm_time", TimeSpan.Zero },
            { "mp_arena_time", TimeSpan.Zero }, { "mp_play_time", TimeSpan.Zero }, { "mp_ai_time", TimeSpan.Zero },
            { "mp_wait_time", TimeSpan.Zero }, { "mp_spectate_time", TimeSpan.Zero },
            { "sp_practice_mode_time", TimeSpan.Zero }, { "sp_war_mode_time", TimeSpan.Zero },
            { "sp_ftf_mode_time", TimeSpan.Zero }, { "sp_od_mode_time", TimeSpan.Zero }, { "sp_ktk_mode_time", TimeSpan.Zero },
        });
        // These are seconds: 3725 s is 1 h 2 min 5 s, written as "01:02:05", and 61 s is written
        // as "00:01:01".
        SessionEndData.SessionTime = 3725f;
        SessionEndData.RealmTime = 61f;

        Application.Quit();
        // This is sampled straight after Quit. False means the quit is held until session_end has
        // been written over the next frames.
        bool stoppedAtOnce = Engine.QuitRequested;
        Engine.RunFrames(2);

        Assert.False(stoppedAtOnce);
        PlayFabLocalService.PlayerEvent written = Assert.Single(PlayFabLocalService.WrittenEvents);
        Assert.Equal(TelemetryHelper.SESSION_END_EVENT, written.EventName);
        Assert.Equal("01:02:05", written.Body["session_time"]);
        Assert.Equal("00:01:01", written.Body["realm_time"]);
        Assert.True(Engine.QuitRequested);
    }
}
