// J71 unit rendering and animation (BasicUnitRenderer on a spawned unit, its events from RALRENORAnimationBehaviour,
// hit flashes; the baked SimpleAnimator from LoadFromStream), J73 visual effect utilities (ObjectPool/ObjectPoolManager,
// LootShooter.Fire, DelayedActionBehaviour.AddAction, Explosion), J157 ambient creatures (pigs turned demonic through
// FireFromSkyManager.OnSpellTriggered) and J158 ambient effects and scene look (AmbientEffectManager.Update,
// TransitionMaskFX.TransitionIn/TransitionOut).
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
    public WorldEffectsTests()
    {
        Engine.Reset();
        AkSoundEngine.PostedEvents.Clear();
        var pools = (System.Collections.IDictionary)typeof(ObjectPoolManager).GetField("m_pools", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        pools.Clear();
    }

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

    // ---- J71 ----

    [Fact]
    public void AnimatorStateExitEndsTheSpawnThroughTheRendererAndAHitFlashesItRedForAMoment()
    {
        var arena = new UnitArena();
        var bars = new GameObject("HealthBars");
        bars.SetActive(false);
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
        renderer.DontUseAnimInstance = true;
        renderer.SkinnedRoot = model;
        arena.Arena.StartFighting();
        Giant giant = arena.Arena.Spawn(arena.Gods(0), prefab, new Vector3(0, 0, -3));
        var spawnEnd = ScriptableObject.CreateInstance<RALRENORAnimationBehaviour>();
        spawnEnd.EventName = "SpawnComplete";
        spawnEnd.OnExit = true;
        Animator spawnedAnimator = giant.GetComponentInChildren<Animator>();

        bool spawningBefore = giant.GetGoalSelector().CurrentGoal is SpawnGoal;
        spawnEnd.OnStateEnter(spawnedAnimator, spawnedAnimator.GetCurrentAnimatorStateInfo(0), 0);
        bool spawningAfterEnter = giant.GetGoalSelector().CurrentGoal is SpawnGoal;
        spawnEnd.OnStateExit(spawnedAnimator, default(AnimatorStateInfo), 0);
        Engine.Step();
        bool spawningAfterExit = giant.GetGoalSelector().CurrentGoal is SpawnGoal;
        Renderer visual = giant.GetComponentInChildren<MeshRenderer>();
        Material before = visual.sharedMaterial; // the god's cached team-coloured copy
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

    private class Listener : SimpleAnimator.IEventListener
    {
        public readonly List<string> Log = new List<string>();
        public void HandleEvent(string eventName, string param) { Log.Add(eventName + ":" + param); }
        public void HandleBehaviourOnEnter(string eventName) { Log.Add("enter " + eventName); }
        public void HandleBehaviourOnExit(string eventName) { Log.Add("exit " + eventName); }
    }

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
        var idle = State("Idle", 0, 1f, true, new[]
        {
            new SimpleAnimator.AnimationTransition { Length = 0.1f, NextState = 1, Conditions = new[]
            {
                new SimpleAnimator.TransitionCondition { Parameter = "Attack", ParameterHash = attack, Type = SimpleAnimator.TransitionCondition.ConditionType.Bool, ComparatorBoolValue = true },
            } },
        }, new SimpleAnimator.AnimationEvent { Name = "step", StringParam = "left", NormalizedTimeOfEvent = 0.5f });
        idle.ExitEvent = new SimpleAnimator.AnimationEvent { Name = "idleDone" };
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
        AppContext.SetSwitch("System.Runtime.Serialization.EnableUnsafeBinaryFormatterSerialization", true);
        var stream = new MemoryStream();
#pragma warning disable SYSLIB0011
        new BinaryFormatter().Serialize(stream, data);
#pragma warning restore SYSLIB0011
        stream.Position = 0;
        var inst = new GameObject("Baked").AddComponent<AnimInst>();
        inst.Animations = new List<AnimationInfo> { new AnimationInfo { totalFrame = 31 }, new AnimationInfo { totalFrame = 11 } };
        var listener = new Listener();
        var animator = new SimpleAnimator(SimpleAnimator.LoadFromStream(stream), inst, listener);

        animator.Update(0.3f); // paused until begun
        animator.Begin();
        for (int i = 0; i < 7; ++i) { animator.Update(0.25f); } // 1.75 s of idle: two steps
        float idleFrame = inst.CurrentFrame;
        animator.SetTrigger("Attack");
        animator.Update(0.05f);
        animator.Update(0.1f); // transition done: swinging
        int swinging = animator.GetCurrentStateHash();
        for (int i = 0; i < 12; ++i) { animator.Update(0.05f); }

        Assert.Equal(new[] { "step:left", "step:left", "enter swingStart", "exit idleDone", "meleeAttack:" }, listener.Log.GetRange(0, 5).ToArray());
        Assert.Equal(22.5f, idleFrame, 3); // 0.75 of 30 frames
        Assert.Equal(Animator.StringToHash("Swing"), swinging);
        Assert.Equal(Animator.StringToHash("Idle"), animator.GetCurrentStateHash()); // back at its exit time
        Assert.Throws<Exception>(() => animator.SetTrigger("Jump"));
    }

    // ---- J73 ----

    [Fact]
    public void PoolFillsOverFramesThenLendsReusesAndGrowsItsObjects()
    {
        ObjectPool pool = Pool("Sparks", 3, 2);

        Engine.Step();
        Assert.Throws<Exception>(() => { bool r; pool.Alloc(Vector3.zero, Quaternion.identity, out r); });
        Engine.RunFrames(2);
        ObjectPool found = ObjectPoolManager.GetPool("SPARKS");
        bool again;
        GameObject a = found.Alloc(Vector3.one, Quaternion.identity, out again);
        bool firstReincarnated = again;
        found.Free(a);
        GameObject b = found.Alloc(Vector3.up, Quaternion.identity, out again);
        bool secondReincarnated = again;
        var taken = new HashSet<GameObject> { b };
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
        Assert.Throws<Exception>(() => { ObjectPoolManager.RegisterPool(Pool("sparks", 1, 1)); Engine.Step(); });
    }

    [Fact]
    public void LootFliesFromItsStartToTheMovingTargetAndIsGoneOnArrival()
    {
        var target = new GameObject("Camera").transform;
        target.position = new Vector3(0, 2, 4);
        var coin = new GameObject("Coin");
        var flight = ScriptableObject.CreateInstance<LootShooterData>();
        flight.MinTime = flight.MaxTime = 1f;
        AnimationCurve zero = AnimationCurve.Constant(0f, 1f, 0f);
        flight.SpeedCurve = new List<AnimationCurve> { AnimationCurve.Linear(0f, 0f, 1f, 1f) };
        flight.XOffsetCurve = flight.ZOffsetCurve = new List<AnimationCurve> { zero };
        flight.YOffsetCurve = new List<AnimationCurve> { zero };
        flight.ScaleOutCurve = AnimationCurve.Constant(0f, 1f, 1f);

        LootShooter.Fire(coin, Vector3.zero, target, flight, Vector3.zero);
        LootShooter shot = UnityEngine.Object.FindObjectOfType<LootShooter>();
        bool aClone = shot.gameObject != coin;
        Engine.Step(); // the start delay (none) passes
        float half = 0f;
        while (half < 0.5f) { Engine.Step(); half += Time.deltaTime; }
        Vector3 midway = shot.transform.position;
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
        delays.AddAction(() => runs++, 0.5f);
        var blastGo = new GameObject("Blast");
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
        Assert.True(blast == null);
        Assert.Contains(AkSoundEngine.PostedEvents, e => e.EventName == "Play_Explosion" && e.GameObject == blastGo);
    }

    // ---- J157 ----

    private static AmbientPig Pig(string name, Vector3 pos, BoxCollider pen, GameObject mate)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        go.transform.position = pos;
        var agent = go.AddComponent<UnityEngine.AI.NavMeshAgent>();
        var walk = go.AddComponent<AmbientNavMeshWalkMovement>();
        walk.Agent = agent;
        walk.BoundsCollider = pen;
        var pig = go.AddComponent<AmbientPig>();
        pig.AmbientMovement = walk;
        pig.Animator = go.AddComponent<Animator>();
        pig.PigModel = new GameObject("Pig");
        pig.PigModel.transform.SetParent(go.transform, false);
        pig.DemonPigModel = new GameObject("DemonPig");
        pig.DemonPigModel.transform.SetParent(go.transform, false);
        pig.DemonPigModel.SetActive(false);
        pig.DemonPigAnimator = pig.DemonPigModel.AddComponent<Animator>();
        pig.MutatePFX = new GameObject("Mutate");
        pig.MutatePFX.SetActive(false);
        pig.PigMate = mate;
        pig.IdleTimeRange = pig.SplootTimeRange = pig.RollTimeRange = new Vector2(5f, 5f);
        pig.RoastedWwiseEvent = "Play_Pig_Mutate";
        go.SetActive(true);
        return pig;
    }

    [Fact]
    public void FireFromSkyTurnsThePigsInItsBlastDemonicAndStopsTheAmbienceOnlyWhenAllAre()
    {
        UnityEngine.AI.NavMesh.RemoveAllNavMeshData();
        var pen = new GameObject("Pen").AddComponent<BoxCollider>();
        pen.size = new Vector3(0.2f, 0.2f, 0.2f);
        pen.transform.position = new Vector3(0f, 0f, 0f);
        var mate = new GameObject("Mate");
        mate.transform.position = new Vector3(50f, 0f, 0f);
        AmbientPig near = Pig("Near", Vector3.zero, pen, mate);
        AmbientPig far = Pig("Far", Vector3.zero, pen, mate);
        var listenerGo = new GameObject("Pigs");
        listenerGo.SetActive(false);
        var listener = listenerGo.AddComponent<AmbientPigListener>();
        listener.PigList = new List<AmbientPig> { near, far };
        listener.PigAmbWwiseEventStart = "Play_Pigs";
        listener.PigAmbWwiseEventStop = "Stop_Pigs";
        listenerGo.SetActive(true);
        Engine.RunFrames(2);
        far.transform.position = new Vector3(20f, 0f, 0f);

        FireFromSkyManager.Instance.TriggerSpell(Vector3.zero, 3f);
        bool facing = near.CurrentBehaviour == AmbientPig.PigBehaviour.FacingDestiny && near.MutatePFX.activeSelf;
        bool stoppedAfterFirst = AkSoundEngine.PostedEvents.Exists(e => e.EventName == "Stop_Pigs");
        Engine.RunFrames(120); // 1.5 s of facing its destiny
        far.transform.position = Vector3.zero;
        FireFromSkyManager.Instance.TriggerSpell(Vector3.zero, 3f);

        Assert.True(facing);
        Assert.False(stoppedAfterFirst);
        Assert.True(near.IsDemon);
        Assert.True(near.DemonPigModel.activeSelf);
        Assert.False(near.PigModel.activeSelf);
        Assert.Same(near.DemonPigAnimator, near.Animator);
        Assert.Equal(AmbientPig.PigBehaviour.FacingDestiny, far.CurrentBehaviour);
        Assert.Contains(AkSoundEngine.PostedEvents, e => e.EventName == "Play_Pig_Mutate" && e.GameObject == near.gameObject);
        Assert.Contains(AkSoundEngine.PostedEvents, e => e.EventName == "Stop_Pigs");
    }

    // ---- J158 ----

    private class Ember : AmbientEffect
    {
        public Vector3 Rotation;
        public override void SetupEffect(Vector3 rotation) { Rotation = rotation; }
        public void End() { _endEffect(); Destroy(gameObject); }
    }

    [Fact]
    public void AmbientEffectsAppearAtTheOneSpawnPointEachSpawnTimeAndOnlyWhenItIsFree()
    {
        var root = new GameObject("Effects");
        root.SetActive(false);
        var manager = root.AddComponent<AmbientEffectManager>();
        var point = new GameObject("Point").transform;
        point.position = new Vector3(1, 0, 2);
        var prefabGo = new GameObject("EmberPrefab");
        prefabGo.SetActive(false);
        manager.SpawnPositions = new List<Transform> { point };
        manager.EffectsToInstantiate = new List<AmbientEffect> { prefabGo.AddComponent<Ember>() };
        manager.MinSpawnTime = manager.MaxSpawnTime = 0.5f;
        manager.MaxRotationY = 90f;
        root.SetActive(true);

        Engine.RunFrames(15);
        int beforeTime = point.childCount;
        Engine.RunFrames(60);
        int whileTaken = point.childCount;
        var first = point.GetComponentInChildren<Ember>(true);
        first.End();
        Engine.RunFrames(60);

        Assert.Equal(0, beforeTime);
        Assert.Equal(1, whileTaken);
        Assert.InRange(first.Rotation.y, 0f, 90f);
        Assert.Equal(0f, first.Rotation.x);
        Assert.Equal(1, point.childCount);
        Assert.NotSame(first, point.GetComponentInChildren<Ember>(true));
    }

    [Fact]
    public void TransitionMaskFadesOverItsTimeEachWayAndSaysWhenDone()
    {
        var go = new GameObject("Mask");
        go.SetActive(false);
        var fx = go.AddComponent<TransitionMaskFX>();
        fx.MaskObject = new GameObject("MaskMesh");
        MeshRenderer mesh = fx.MaskObject.AddComponent<MeshRenderer>();
        mesh.sharedMaterial = new Material(Shader.Find("Standard"));
        fx.MaxTime = 1f;
        go.SetActive(true);
        int done = 0;
        fx.OnTransitionComplete += () => done++;

        fx.TransitionOut();
        float elapsed = 0f;
        while (elapsed < 0.5f) { Engine.Step(); elapsed += Time.deltaTime; }
        float halfway = mesh.sharedMaterial.GetFloat("_EffectAmount");
        Engine.RunFrames(60);
        float outEnd = mesh.sharedMaterial.GetFloat("_EffectAmount");
        int doneOut = done;
        fx.TransitionIn();
        Engine.RunFrames(60);

        Assert.Equal(elapsed, halfway, 3);
        Assert.Equal(1, doneOut);
        Assert.True(outEnd >= 1f);
        Assert.Equal(2, done);
        Assert.True(mesh.sharedMaterial.GetFloat("_EffectAmount") <= 0f);
    }
}
