// Achievement tracking on the in-memory stat store (NullStatsAndAchievements, the store used where
// Steam is absent), the evaluator's thresholds and progress, and the reset. The achievement classes are internal
// to Assembly-CSharp, so they are reached by name.
using System;
using System.Reflection;
using RALRENOR;
using RALRENOR.Achievement;
using UnityEngine;
using Xunit;

public class AchievementTests
{
    /// <summary>
    /// The game's assembly, reached through PlayerProfile, from which the achievement types are
    /// fetched by their full names because the test cannot name them directly.
    /// </summary>
    private static readonly Assembly s_game = typeof(PlayerProfile).Assembly;
    private static readonly Type s_manager = s_game.GetType("RALRENOR.Achievement.AchievementManager");
    /// <summary>
    /// The manager every test talks to, only by reflection; it is read in the constructor after the
    /// fresh store exists.
    /// </summary>
    private readonly object m_manager;

    public AchievementTests()
    {
        Engine.Reset();
        // Destroy is static and is invoked with a single null argument, so the previous test's
        // manager is gone before the next store is added.
        s_manager.GetMethod("Destroy").Invoke(null, new object[] { null });
        new GameObject("Achievements").AddComponent(s_game.GetType("RALRENOR.Achievement.StorageImpl.NullStatsAndAchievements"));
        // Instance is read only after the store component is added, so the test holds whatever
        // manager the fresh store gives.
        m_manager = s_manager.GetProperty("Instance").GetValue(null);
    }

    /// <summary>
    /// Looks the method up by name on the target's runtime type and returns the boxed result, or
    /// null for a void method.
    /// </summary>
    private static object _call(object target, string method, params object[] args)
    {
        return target.GetType().GetMethod(method).Invoke(target, args);
    }

    /// <summary>
    /// TryGetStat reports through an out parameter: reflection writes it back into args, so args[1]
    /// holds the stat after Invoke and the 0 is only a placeholder; the bool result is discarded.
    /// </summary>
    private int _stat(EStatId stat)
    {
        object query = _call(m_manager, "GetStats");
        object[] args = { stat, 0 };
        // The method is taken from the IStatQuery interface type, so the call works even if the
        // query implements it explicitly.
        query.GetType().GetInterface("IStatQuery").GetMethod("TryGetStat").Invoke(query, args);
        return (int)args[1];
    }

    private bool _ready()
    {
        object query = _call(m_manager, "GetStats");
        return (bool)query.GetType().GetInterface("IStatQuery").GetMethod("IsStatsReady").Invoke(query, null);
    }

    [Fact]
    public void InMatchHooksUpdateStatsThatUnlockAchievementsOnceTheStoreIsReady()
    {
        // Fired before the store is ready: maskChanges ends at 1 after two firings, so this early
        // one is not counted.
        _call(m_manager, "FireMaskChanged");
        bool readyAtOnce = _ready();
        // Enough whole frames to cover 2.1 seconds at the engine's frame time; the cast truncates.
        Engine.RunFrames((int)(2.1f / Engine.FrameTime));

        _call(m_manager, "FireMaskChanged");
        // Three kills, a StasisCast, then one more: the expected maximum of 3 means the cast ends
        // the run and the later kill starts a new count.
        _call(m_manager, "FireStasisKill");
        _call(m_manager, "FireStasisKill");
        _call(m_manager, "FireStasisKill");
        _call(m_manager, "StasisCast");
        _call(m_manager, "FireStasisKill");
        // Sprees of 16 and then 4 leave the stat at 16, the larger one, rather than the sum 20 or
        // the last value 4.
        _call(m_manager, "FireSpikeTrapMurderSpree", 16);
        _call(m_manager, "FireSpikeTrapMurderSpree", 4);
        _call(m_manager, "FireFlagTowerByFireball");

        object evaluator = _call(m_manager, "GetEvaluator");
        // The id followed by two out slots that Invoke fills: progress[1] comes back as 3 and
        // progress[2] as 10, which is why the achievement is still locked.
        object[] progress = { EAchievementId.YouAreAlreadyDefeated, 0, 0 };
        _call(evaluator, "GetAchievementProgress", progress);
        Assert.False(readyAtOnce);
        Assert.Equal(1, _stat(EStatId.maskChanges));
        Assert.Equal(3, _stat(EStatId.maxStasisKills));
        Assert.Equal(16, _stat(EStatId.mostKilledBySpikeTrap));
        Assert.True((bool)_call(evaluator, "CheckForAchievement", EAchievementId.ChangeYourFace));
        Assert.True((bool)_call(evaluator, "CheckForAchievement", EAchievementId.Acupunctured));
        Assert.True((bool)_call(evaluator, "CheckForAchievement", EAchievementId.VictoryFromAbove));
        Assert.False((bool)_call(evaluator, "CheckForAchievement", EAchievementId.YouAreAlreadyDefeated));
        Assert.Equal(3, (int)progress[1]);
        Assert.Equal(10, (int)progress[2]);
    }

    [Fact]
    public void ResetClearsStatsAndTransientAchievements()
    {
        Engine.RunFrames((int)(2.1f / Engine.FrameTime));
        _call(m_manager, "FireMaskChanged");
        _call(m_manager, "FireFlagTowerByFireball");

        // After the reset the store reports not ready again, so frames are run once more before
        // the stats are read.
        bool reset = (bool)_call(m_manager, "ResetStatsAndAchievements");
        bool readyAfterReset = _ready();
        Engine.RunFrames((int)(2.1f / Engine.FrameTime));

        object evaluator = _call(m_manager, "GetEvaluator");
        Assert.True(reset);
        Assert.False(readyAfterReset);
        Assert.Equal(0, _stat(EStatId.maskChanges));
        // VictoryFromAbove was unlocked by the fireball hook above and is expected to be cleared
        // by the reset.
        Assert.False((bool)_call(evaluator, "CheckForAchievement", EAchievementId.VictoryFromAbove));
    }
}
