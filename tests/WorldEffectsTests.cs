// Unit rendering and animation (BasicUnitRenderer on a spawned unit, its events from RALRENORAnimationBehaviour,
// hit flashes; the baked SimpleAnimator from LoadFromStream), visual effect utilities (ObjectPool/ObjectPoolManager,
// LootShooter.Fire, DelayedActionBehaviour.AddAction, Explosion), ambient creatures (the start's table: pigs turned
// demonic and a chicken roasted through FireFromSkyManager.OnSpellTriggered) and ambient effects and scene look
// (the start's AmbientEffectManager.Update, TransitionMaskFX.TransitionIn/TransitionOut).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using RALRENOR;
using RALRENOR.Gfx;
using RALRENOR.Units;
using RALRENOR.Units.Goals;
using RALRENOR.Units.Renderers;
using UnityEngine;
using Xunit;

public class WorldEffectsTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so this constructor runs before every test.
    /// Clearing the engine, the recorded sound events and the pool manager's private static pool
    /// table keeps pools and events left by one test from showing up in the next. The
    /// duplicate-name check at the end of the pool test depends on that table starting empty.
    /// </summary>
    public WorldEffectsTests()
    {
        Engine.Reset();
        AkSoundEngine.PostedEvents.Clear();
        var pools = (System.Collections.IDictionary)typeof(ObjectPoolManager).GetField("m_pools", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        pools.Clear();
    }

    /// <summary>
    /// The pool's GameObject stays inactive while its fields are set. Unity defers a component's
    /// Awake and OnEnable on an inactive object until activation, so the pool sees its prefab, size
    /// and rates only when SetActive(true) runs.
    /// </summary>
    private static ObjectPool Pool(string name, int size, int perFrame)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        var pool = go.AddComponent<ObjectPool>();
        pool.Prefab = new GameObject(name + "Prefab");
        pool.InitialPoolSize = size;
        pool.InsantiatesPerFrame = perFrame;
        pool.GrowStepSize = 2;
        go.SetActive(true);
        return pool;
    }

    // ---- unit rendering and animation ----

    [Fact]
    public void AnimatorStateExitEndsTheSpawnThroughTheRendererAndAHitFlashesItRedForAMoment()
    {
        var arena = new UnitArena();
        var bars = new GameObject("HealthBars");
        bars.SetActive(false);
        // HealthBarBuilder.Instance has a non-public setter, so reflection installs a builder. Its
        // object stays inactive, so the builder's own startup never runs.
        typeof(HealthBarBuilder).GetProperty("Instance").GetSetMethod(true).Invoke(null, new object[] { bars.AddComponent<HealthBarBuilder>() });
        Giant prefab = arena.UnitPrefab<Giant>("Giant_Rendered", UnitArena.Stats(20f, 2f));
        var model = new GameObject("Model");
        model.transform.SetParent(prefab.transform, false);
        Animator animator = model.AddComponent<Animator>();
        MeshRenderer mesh = model.AddComponent<MeshRenderer>();
        Material shared = new Material(Shader.Find("Standard"));
        mesh.sharedMaterial = shared;
        BasicUnitRenderer renderer = prefab.gameObject.AddComponent<BasicUnitRenderer>();
        renderer.Visuals = new Renderer[] { mesh };
        renderer.AttackAnimNames = new[] { "Attack" };
        renderer.HealthBarPosition = prefab.transform;
        // With DontUseAnimInstance set, the renderer works from the Animator on SkinnedRoot rather
        // than a baked animation instance.
        renderer.DontUseAnimInstance = true;
        renderer.SkinnedRoot = model;
        arena.Arena.StartFighting();
        Giant giant = arena.Arena.Spawn(arena.Gods(0), prefab, new Vector3(0, 0, -3));
        // With OnExit set, the SpawnComplete event is meant to fire only when the state is left.
        // The goal is still SpawnGoal after OnStateEnter and has changed after OnStateExit.
        var spawnEnd = ScriptableObject.CreateInstance<RALRENORAnimationBehaviour>();
        spawnEnd.EventName = "SpawnComplete";
        spawnEnd.OnExit = true;
        Animator spawnedAnimator = giant.GetComponentInChildren<Animator>();

        bool spawningBefore = giant.GetGoalSelector().CurrentGoal is SpawnGoal;
        spawnEnd.OnStateEnter(spawnedAnimator, spawnedAnimator.GetCurrentAnimatorStateInfo(0), 0);
        bool spawningAfterEnter = giant.GetGoalSelector().CurrentGoal is SpawnGoal;
        spawnEnd.OnStateExit(spawnedAnimator, default(AnimatorStateInfo), 0);
        // One engine step lets the goal selector act on SpawnComplete before the goal is read
        // again.
        Engine.Step();
        bool spawningAfterExit = giant.GetGoalSelector().CurrentGoal is SpawnGoal;
        Renderer visual = giant.GetComponentInChildren<MeshRenderer>();
        Material before = visual.sharedMaterial; // the god's cached team-coloured copy
        // A single point of damage triggers the hit flash. The flash swaps in its own material
        // copy with a red status colour, and 30 frames later the earlier shared material is back.
        giant.TakeDamage(arena.Gods(1), Vector3.zero, 1f, false);
        Material flashed = visual.sharedMaterial;
        Color flashColour = flashed.GetColor(TeamColors.StatusColorProperty);
        Engine.RunFrames(30);

        Assert.True(spawningBefore);
        Assert.True(spawningAfterEnter);
        Assert.False(spawningAfterExit);
        Assert.NotSame(before, flashed); // a copy of its own while it flashes
        Assert.Equal(Color.red, flashColour);
        Assert.Same(before, visual.sharedMaterial);
    }

    /// <summary>
    /// Records each callback as one string in arrival order, so the animator test can compare the
    /// exact event sequence. An event with no parameter logs as "name:".
    /// </summary>
    private class Listener : SimpleAnimator.IEventListener
    {
        public readonly List<string> Log = new List<string>();
        public void HandleEvent(string eventName, string param) { Log.Add(eventName + ":" + param); }
        public void HandleBehaviourOnEnter(string eventName) { Log.Add("enter " + eventName); }
        public void HandleBehaviourOnExit(string eventName) { Log.Add("exit " + eventName); }
    }

    /// <summary>
    /// NameHash uses Animator.StringToHash, so GetCurrentStateHash can be compared with hashes of
    /// the state names. The clip index chooses the entry in the AnimInst.Animations list.
    /// </summary>
    private static SimpleAnimator.AnimationState State(string name, int clip, float length, bool loop, SimpleAnimator.AnimationTransition[] transitions, params SimpleAnimator.AnimationEvent[] events)
    {
        return new SimpleAnimator.AnimationState
        {
            Name = name,
            NameHash = Animator.StringToHash(name),
            Clip = new SimpleAnimator.AnimationClip { Name = name, AnimationIndex = clip, Length = length, Loop = loop, Events = events },
            Transitions = transitions,
        };
    }

    [Fact]
    public void BakedAnimatorLoadedFromItsStreamLoopsFiresEventsOncePerPassAndTakesItsTransitions()
    {
        int attack = Animator.StringToHash("Attack");
        // Idle is a 1 s loop with a step event at normalized 0.5. It moves to state 1 (Swing) over
        // 0.1 s once the Attack bool is true.
        var idle = State("Idle", 0, 1f, true, new[]
        {
            new SimpleAnimator.AnimationTransition { Length = 0.1f, NextState = 1, Conditions = new[]
            {
                new SimpleAnimator.TransitionCondition { Parameter = "Attack", ParameterHash = attack, Type = SimpleAnimator.TransitionCondition.ConditionType.Bool, ComparatorBoolValue = true },
            } },
        }, new SimpleAnimator.AnimationEvent { Name = "step", StringParam = "left", NormalizedTimeOfEvent = 0.5f });
        idle.ExitEvent = new SimpleAnimator.AnimationEvent { Name = "idleDone" };
        // Swing is a 0.5 s clip that does not loop, with meleeAttack at normalized 0.4. Its only
        // transition has no conditions and waits for exit time 1 before returning to state 0.
        var swing = State("Swing", 1, 0.5f, false, new[]
        {
            new SimpleAnimator.AnimationTransition { Length = 0.1f, NextState = 0, HasExitTime = true, ExitTime = 1f, Conditions = new SimpleAnimator.TransitionCondition[0] },
        }, new SimpleAnimator.AnimationEvent { Name = "meleeAttack", NormalizedTimeOfEvent = 0.4f });
        swing.EnterEvent = new SimpleAnimator.AnimationEvent { Name = "swingStart" };
        var data = new SimpleAnimator.AnimatorData
        {
            EntryState = 0,
            Parameters = new[] { new SimpleAnimator.Parameter { Name = "Attack", NameHash = attack, Type = SimpleAnimator.ParameterType.Bool } },
            States = new[] { idle, swing },
            AnyTransitions = new SimpleAnimator.AnimationTransition[0],
        };
        // Newer .NET runtimes refuse BinaryFormatter unless this switch is on. The data is
        // serialized so that LoadFromStream reads it the way it reads baked animator data.
        AppContext.SetSwitch("System.Runtime.Serialization.EnableUnsafeBinaryFormatterSerialization", true);
        var stream = new MemoryStream();
#pragma warning disable SYSLIB0011
        new BinaryFormatter().Serialize(stream, data);
#pragma warning restore SYSLIB0011
        stream.Position = 0;
        var inst = new GameObject("Baked").AddComponent<AnimInst>();
        // Entries of 31 and 11 frames give Idle 30 frame intervals. At 1.75 s Idle is at
        // normalized 0.75 of its second loop, so the frame is 0.75 × 30 = 22.5.
        inst.Animations = new List<AnimationInfo> { new AnimationInfo { totalFrame = 31 }, new AnimationInfo { totalFrame = 11 } };
        var listener = new Listener();
        var animator = new SimpleAnimator(SimpleAnimator.LoadFromStream(stream), inst, listener);

        // Before Begin, an Update does not advance time or fire events. Otherwise the 0.3 s here
        // would shift every count below.
        animator.Update(0.3f); // paused until begun
        animator.Begin();
        // Seven updates of 0.25 s cross normalized 0.5 at 0.5 s and at 1.5 s, so step fires once
        // per pass: two times.
        for (int i = 0; i < 7; ++i) { animator.Update(0.25f); } // 1.75 s of idle: two steps
        float idleFrame = inst.CurrentFrame;
        // SetTrigger is used on a Bool parameter, and the transition's condition expects true. Two
        // updates of 0.05 s and 0.1 s cover the 0.1 s blend, so Swing is current afterwards.
        animator.SetTrigger("Attack");
        animator.Update(0.05f);
        animator.Update(0.1f); // transition done: swinging
        int swinging = animator.GetCurrentStateHash();
        // Twelve updates of 0.05 s (0.6 s) take Swing past its 0.5 s length and through the 0.1 s
        // exit transition, back to Idle.
        for (int i = 0; i < 12; ++i) { animator.Update(0.05f); }

        // The expected order has Swing's enter event logged before Idle's exit event.
        Assert.Equal(new[] { "step:left", "step:left", "enter swingStart", "exit idleDone", "meleeAttack:" }, listener.Log.GetRange(0, 5).ToArray());
        Assert.Equal(22.5f, idleFrame, 3); // 0.75 of 30 frames
        Assert.Equal(Animator.StringToHash("Swing"), swinging);
        Assert.Equal(Animator.StringToHash("Idle"), animator.GetCurrentStateHash()); // back at its exit time
        // xUnit's Assert.Throws matches the exact type, so an unknown parameter name must raise
        // exactly System.Exception.
        Assert.Throws<Exception>(() => animator.SetTrigger("Jump"));
    }

    // ---- visual effect utilities ----

    [Fact]
    public void PoolFillsOverFramesThenLendsReusesAndGrowsItsObjects()
    {
        ObjectPool pool = Pool("Sparks", 3, 2);

        // After one frame, with 2 instantiations per frame toward a size of 3, Alloc still throws.
        // Two more frames are run before the pool is used.
        Engine.Step();
        Assert.Throws<Exception>(() => { bool r; pool.Alloc(Vector3.zero, Quaternion.identity, out r); });
        Engine.RunFrames(2);
        // The pool was created as "Sparks", so lookup by name does not depend on case.
        ObjectPool found = ObjectPoolManager.GetPool("SPARKS");
        bool again;
        GameObject a = found.Alloc(Vector3.one, Quaternion.identity, out again);
        bool firstReincarnated = again;
        // Freeing and allocating again hands back the same object with the reincarnated flag set.
        // It is also reactivated and placed at the new position.
        found.Free(a);
        GameObject b = found.Alloc(Vector3.up, Quaternion.identity, out again);
        bool secondReincarnated = again;
        var taken = new HashSet<GameObject> { b };
        // b plus three more allocations need four objects from a pool of three. The fourth is made
        // by growing by GrowStepSize 2, which gives the five children checked below.
        for (int i = 0; i < 3; ++i) { taken.Add(found.Alloc(Vector3.zero, Quaternion.identity, out again)); }

        Assert.Same(pool, found);
        Assert.Null(ObjectPoolManager.GetPool("Smoke"));
        Assert.False(firstReincarnated);
        Assert.Same(a, b);
        Assert.True(secondReincarnated);
        Assert.True(b.activeSelf);
        Assert.Equal(Vector3.up, b.transform.position);
        Assert.Equal(4, taken.Count); // the fourth came from growing the pool
        Assert.Equal(5, pool.transform.childCount);
        // A second pool named "sparks" throws once the step registers it. Names clash regardless
        // of case.
        Assert.Throws<Exception>(() => { ObjectPoolManager.RegisterPool(Pool("sparks", 1, 1)); Engine.Step(); });
    }

    [Fact]
    public void LootFliesFromItsStartToTheMovingTargetAndIsGoneOnArrival()
    {
        var target = new GameObject("Camera").transform;
        target.position = new Vector3(0, 2, 4);
        var coin = new GameObject("Coin");
        var flight = ScriptableObject.CreateInstance<LootShooterData>();
        // Equal min and max times fix the flight at 1 s. The linear speed curve and zero offset
        // curves make the position a straight interpolation from start to target.
        flight.MinTime = flight.MaxTime = 1f;
        AnimationCurve zero = AnimationCurve.Constant(0f, 1f, 0f);
        flight.SpeedCurve = new List<AnimationCurve> { AnimationCurve.Linear(0f, 0f, 1f, 1f) };
        flight.XOffsetCurve = flight.ZOffsetCurve = new List<AnimationCurve> { zero };
        flight.YOffsetCurve = new List<AnimationCurve> { zero };
        flight.ScaleOutCurve = AnimationCurve.Constant(0f, 1f, 1f);

        // Fire flies a new LootShooter object rather than the coin passed in. The coin itself
        // stays.
        LootShooter.Fire(coin, Vector3.zero, target, flight, Vector3.zero);
        LootShooter shot = UnityEngine.Object.FindObjectOfType<LootShooter>();
        bool aClone = shot.gameObject != coin;
        Engine.Step(); // the start delay (none) passes
        float half = 0f;
        // Steps are added up using Time.deltaTime until at least 0.5 s has passed, so the expected
        // position uses the exact elapsed time. With the target at z = 4, z is elapsed × 4,
        // roughly 2.
        while (half < 0.5f) { Engine.Step(); half += Time.deltaTime; }
        Vector3 midway = shot.transform.position;
        // Moving the target mid-flight checks that the shot follows it. It must still arrive and
        // destroy itself within 200 frames.
        target.position = new Vector3(0, 2, 8);
        bool gone = UnitArena.RunUntil(() => shot == null, 200);

        Assert.True(aClone);
        Assert.Equal(half * 4f, midway.z, 1);
        Assert.True(gone);
        Assert.True(coin != null); // the original stays
    }

    [Fact]
    public void DelayedActionRunsOnceAfterItsTimeAndExplosionPostsItsSoundThenGoes()
    {
        var go = new GameObject("Delays");
        var delays = go.AddComponent<DelayedActionBehaviour>();
        int runs = 0;
        // The action is due 0.5 s from now. It has not run after one step, and after 60 more
        // frames it has run exactly once.
        delays.AddAction(() => runs++, 0.5f);
        var blastGo = new GameObject("Blast");
        // The explosion is configured while inactive, so it already has TimeToLive and AudioEvent
        // when its startup runs on activation.
        blastGo.SetActive(false);
        var blast = blastGo.AddComponent<Explosion>();
        blast.TimeToLive = 0.5f;
        blast.AudioEvent = new AK.Wwise.Event { Name = "Play_Explosion" };
        blastGo.SetActive(true);

        Engine.Step();
        int early = runs;
        bool blastEarly = blast != null;
        Engine.RunFrames(60);

        Assert.Equal(0, early);
        Assert.Equal(1, runs);
        Assert.True(blastEarly);
        // Unity's overloaded == reports a destroyed object as null, so this checks that the
        // explosion removed itself after its 0.5 s.
        Assert.True(blast == null);
        Assert.Contains(AkSoundEngine.PostedEvents, e => e.EventName == "Play_Explosion" && e.GameObject == blastGo);
    }

    // ---- ambient creatures ----

    // The start's table: two pigs and a chicken in their pen in the no man's land, with their listeners.
    [Fact]
    public void FireFromSkyTurnsThePigsInItsBlastDemonicRoastsTheChickenAndStopsEachAmbienceOnlyWhenAllAreCaught()
    {
        UnityEngine.AI.NavMesh.RemoveAllNavMeshData();
        var prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        // Ambient.TableLife builds the table under an inactive parent, and it only starts once
        // activated. The two frames let the pigs and chicken set themselves up.
        GameObject table = Ambient.TableLife(prefabs.transform);
        table.SetActive(true);
        Engine.RunFrames(2);
        var pigs = table.GetComponentInChildren<AmbientPigListener>().PigList;
        AmbientPig near = pigs[0], far = pigs[1];
        AmbientChicken chicken = table.GetComponentInChildren<AmbientChicken>();
        Vector3 blast = near.transform.position;
        // The far pig is warped 20 units away, outside the 3 unit blast radius. The chicken is
        // placed at the centre.
        far.GetComponent<UnityEngine.AI.NavMeshAgent>().Warp(blast + new Vector3(20f, 0f, 0f));
        chicken.GetComponent<UnityEngine.AI.NavMeshAgent>().Warp(blast);

        FireFromSkyManager.Instance.TriggerSpell(blast, 3f);
        // The first spell catches only the near pig, so the pig ambience must not stop yet. The
        // chicken was the only chicken, so the chicken ambience does stop.
        bool facing = near.CurrentBehaviour == AmbientPig.PigBehaviour.FacingDestiny && near.MutatePFX.activeSelf;
        bool pigsStoppedAfterFirst = AkSoundEngine.PostedEvents.Exists(e => e.EventName == "Stop_Pigs_Ambience");
        // After facing its destiny the near pig mutates. It becomes a demon, swaps to the demon
        // model and animator, and posts its mutate sound.
        Engine.RunFrames(120); // 1.5 s of facing its destiny
        far.GetComponent<UnityEngine.AI.NavMeshAgent>().Warp(blast);
        // The second spell catches the last free pig. Only then is Stop_Pigs_Ambience expected
        // among the posted events.
        FireFromSkyManager.Instance.TriggerSpell(blast, 3f);

        Assert.True(facing);
        Assert.False(pigsStoppedAfterFirst);
        Assert.True(near.IsDemon);
        Assert.True(near.DemonPigModel.activeSelf);
        Assert.False(near.PigModel.activeSelf);
        Assert.Same(near.DemonPigAnimator, near.Animator);
        Assert.Equal(AmbientPig.PigBehaviour.FacingDestiny, far.CurrentBehaviour);
        Assert.Contains(AkSoundEngine.PostedEvents, e => e.EventName == "Play_Pig_Mutate" && e.GameObject == near.gameObject);
        Assert.Contains(AkSoundEngine.PostedEvents, e => e.EventName == "Stop_Pigs_Ambience");
        Assert.Equal(AmbientChicken.ChickenBehaviour.Roasted, chicken.CurrentBehaviour);
        Assert.False(chicken.ChickenModel.activeSelf);
        Assert.Contains(AkSoundEngine.PostedEvents, e => e.EventName == "Play_Chicken_Roast" && e.GameObject == chicken.gameObject);
        Assert.Contains(AkSoundEngine.PostedEvents, e => e.EventName == "Stop_Chickens_Ambience");
    }

    // ---- ambient effects and scene look ----

    // The start's realm effects: risen crypt effects at three spawn points, each lasting a few seconds.
    [Fact]
    public void AmbientEffectsAppearAtFreeSpawnPointsAfterTheirSpawnTimeAndFreeThemWhenTheyEnd()
    {
        var prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        var root = new GameObject("Realm");
        root.SetActive(false);
        // The manager is built under an inactive root and starts on activation.
        AmbientEffectManager manager = Ambient.Effects(root.transform, prefabs.transform);
        root.SetActive(true);

        // No effect may exist before the shortest spawn time has passed.
        Engine.RunFrames(90); // 1.8 s, within the shortest spawn time
        int early = root.GetComponentsInChildren<AmbientEffect>().Length;
        var seen = new HashSet<AmbientEffect>();
        int mostAtAPoint = 0;
        // Over 1500 frames each spawn point is checked for never holding more than one effect.
        // Every effect seen is collected.
        for (int frame = 0; frame < 1500; frame++)
        {
            Engine.Step();
            foreach (Transform point in manager.SpawnPositions)
                mostAtAPoint = Math.Max(mostAtAPoint, point.GetComponentsInChildren<AmbientEffect>().Length);
            seen.UnionWith(root.GetComponentsInChildren<AmbientEffect>());
        }

        Assert.Equal(0, early);
        Assert.Equal(1, mostAtAPoint);
        // More distinct effects than spawn points can only happen if points freed by ended effects
        // were used again.
        Assert.True(seen.Count > manager.SpawnPositions.Count); // points freed by ended effects were taken again
        foreach (var effect in seen)
        {
            // The yaw of each spawned effect's RootForRotation may vary, but its pitch and roll
            // stay at zero.
            Vector3 turn = ((RisenCryptAmbientEffect)effect).RootForRotation.localEulerAngles;
            Assert.Equal(0f, turn.x, 3);
            Assert.Equal(0f, turn.z, 3);
        }
    }

    [Fact]
    public void TransitionMaskFadesOverItsTimeEachWayAndSaysWhenDone()
    {
        var prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        TransitionMaskFX fx = UnityEngine.Object.Instantiate(Ambient.TransitionMaskPrefab(prefabs.transform));
        MeshRenderer mesh = fx.MaskObject.GetComponent<MeshRenderer>();
        int done = 0;
        fx.OnTransitionComplete += () => done++;

        // TransitionOut raises _EffectAmount in step with elapsed time. At about 0.5 s the amount
        // equals the elapsed seconds, and after 60 more frames it is at least 1 with one
        // completion raised.
        fx.TransitionOut();
        float elapsed = 0f;
        while (elapsed < 0.5f) { Engine.Step(); elapsed += Time.deltaTime; }
        float halfway = mesh.sharedMaterial.GetFloat("_EffectAmount");
        Engine.RunFrames(60);
        float outEnd = mesh.sharedMaterial.GetFloat("_EffectAmount");
        int doneOut = done;
        // TransitionIn runs the amount back down to 0 or below and raises the same completion
        // event a second time.
        fx.TransitionIn();
        Engine.RunFrames(60);

        Assert.Equal(elapsed, halfway, 3);
        Assert.Equal(1, doneOut);
        Assert.True(outEnd >= 1f);
        Assert.Equal(2, done);
        Assert.True(mesh.sharedMaterial.GetFloat("_EffectAmount") <= 0f);
    }
}
