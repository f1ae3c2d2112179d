// The start's scenes: the ambient world, the scenes' look and the sound hooks, as the scenes and their prefabs hold them. Missing art is a blank placeholder.
// The realm holds its flocks, lake, fisherman, ghost and ambient effects; an arena's table its pigs and chicken in the
// no man's land; each scene's data its sky, fog, bloom and transition mask; the systems, map systems and card prefabs
// their music, narrator lines, sound hooks and combat impact table (Wwise event names or silent clips). After each
// frame the start logs what the audio and Wwise stand-ins recorded and what the ambient life chose.
using System;
using System.Collections.Generic;
using System.Reflection;
using RALRENOR;
using RALRENOR.Audio;
using RALRENOR.Gfx;
using RALRENOR.OptNet;
using RALRENOR.UI;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using AnimationEvent = UnityEngine.AnimationEvent;
using Impact = RALRENOR.Audio.CombatImpactAudioManager.EntityAudioType;
using Object = UnityEngine.Object;

public static class Ambient
{
    const int NoMansLandArea = 5; // the table's middle strip, where its animals walk (AmbientNavMeshWalkMovement.NavAreaName)
    const int ChickenAgent = 1384937541; // the animals' agent type (AmbientNavMeshWalkMovement.AgentName)
    const int IgnoreRaycastLayer = 2;

    public static void Build()
    {
        Music(Scene.Systems.GetComponentInChildren<MusicManager>(true));
        var narrator = Scene.Systems.GetComponentInChildren<Narrator>(true);
        // The narrator's audio source is made here, on its own object. LogSound recognises
        // narrator lines by that object.
        narrator.AudioSource = narrator.gameObject.AddComponent<AudioSource>();
        NarratorLines(narrator.AudioPlayer);
        foreach (var prefab in Arena.NetPrefabs)
            CardSounds(prefab);
        var cardLines = CardLines();
        foreach (var card in Scene.CommonData.AllCards)
            card.AudioClips = cardLines;
        Arena.MapSystems.GetComponentInChildren<CombatImpactAudioManager>(true).EntityTypes = ImpactTable();

        SceneLooks(Scene.Realm.FactionInfoList, TransitionMaskPrefab(Scene.Prefabs));
        Bloom(Scene.MainCamera.gameObject);

        // This drops the creatures of an earlier Build, so only this build's realm life is logged.
        s_realmLife.Clear();
        RealmLife(Scene.Realm3D.transform);
        s_table = TableLife(Scene.Prefabs); // the arena's ambient life, active while an arena scene is loaded
        var factions = Scene.Realm.FactionInfoList;
        // The handlers read s_table when the event fires, not when the handler is added. A later
        // Build's table is therefore the one switched.
        SceneManager.sceneLoaded += (scene, mode) =>
        {
            if (IsArena(factions, scene.name))
                s_table.SetActive(true);
        };
        SceneManager.sceneUnloaded += scene =>
        {
            if (IsArena(factions, scene.name))
                s_table.SetActive(false);
        };
        SceneManager.activeSceneChanged += (previous, scene) => ApplyLook(factions, scene.name);
        // Build can run more than once, but FrameEnded is added only on the first run, so it runs
        // once a frame.
        if (!s_watchingFrames)
            Engine.FrameEnded += FrameEnded;
        s_watchingFrames = true;
    }

    // ---- Sounds ----

    static AK.Wwise.Event Wwise(string name)
    {
        return new AK.Wwise.Event { Name = name };
    }

    // The music manager's events, one for each category.
    public static void Music(MusicManager music)
    {
        music.PeacetimeMusicEvent = Wwise("Play_Music_Peacetime");
        music.PrepareForWarMusicEvent = Wwise("Play_Music_PrepareForWar");
        music.WarMusicEvent = Wwise("Play_Music_War");
        music.WinMusicEvent = Wwise("Play_Music_Win");
        music.LostMusicEvent = Wwise("Play_Music_Lost");
        music.SuddenDeathMusicEvent = Wwise("Play_Music_SuddenDeath");
    }

    // The narrator's line for each hook: a Wwise event named after it.
    public static void NarratorLines(NarratorAudioPlayer player)
    {
        Hooks(player, typeof(NarratorAudioPlayer.Hook), hook => WwiseEvent("Play_VO_" + hook));
    }

    // What the narrator says of a card in the hand: when it is selected, when it can't be cast for the population cap,
    // the spell limit or its recharge, and when population is free again.
    static ChooserWidgetAudio CardLines()
    {
        var lines = ScriptableObject.CreateInstance<ChooserWidgetAudio>();
        lines.SelectedAudio = Wwise("Play_VO_Card_Selected");
        lines.PopCapReachedAudio = Wwise("Play_VO_PopCap_Reached");
        lines.PopulationAvailableAudio = Wwise("Play_VO_Population_Available");
        lines.SpellLimitReachedAudio = Wwise("Play_VO_Spell_Limit");
        lines.SpellRechargnigAudio = Wwise("Play_VO_Spell_Recharging");
        return lines;
    }

    // A card's sound hooks: its units' and towers' Wwise events, its traps' silent clips; a unit's attack clip posts
    // its swing (AudioAnimationEvent); Fire From Sky's fireball with its whoosh and its Wwise event.
    static void CardSounds(NetEntity prefab)
    {
        string card = prefab.name;
        var unit = prefab as RALRENOR.Units.Unit;
        if (unit != null)
        {
            Hooks(unit.AudioPlayer, typeof(UnitAudioPlayer.Hook), hook => WwiseEvent("Play_" + card + "_" + hook));
            // An animation event calls its function on the Animator's GameObject, so the receiver
            // goes on the prefab itself.
            prefab.gameObject.AddComponent<AudioAnimationEvent>();
            foreach (var clip in prefab.GetComponent<Animator>().runtimeAnimatorController.animationClips)
            {
                if (clip.name == "Attack")
                {
                    var events = new List<AnimationEvent>(clip.events);
                    // AnimationClip.events hands back a copy, so the list is grown and then
                    // assigned back. The swing is posted 0.1 s into the clip.
                    events.Add(new AnimationEvent { functionName = "PostWwiseEvent", stringParameter = "Play_" + card + "_Swing", time = 0.1f });
                    clip.events = events.ToArray();
                }
            }
        }
        var tower = prefab as Tower;
        if (tower != null)
            Hooks(tower.AudioPlayer, typeof(TowerAudioPlayer.Hook), hook => WwiseEvent("Play_" + card + "_" + hook));
        var trap = prefab as Trap;
        if (trap != null)
            Hooks(trap.AudioPlayer, typeof(TrapAudioPlayer.Hook), hook => ClipEvent(card + "_" + hook));
        var fire = prefab as FireFromSkySpell;
        if (fire != null)
        {
            fire.Clips = new[] { new AudioClip("FireFromSky_Whoosh", 2f) };
            // One fireball prefab is made for each Fire From Sky card prefab.
            var fireball = Scene.Add<FireFromSkyFireball>("Fireball", Scene.Prefabs);
            fireball.AudioSource = fireball.gameObject.AddComponent<AudioSource>();
            fireball.AudioEvent = Wwise("Play_FireFromSky_Fireball");
            // The collider and the Rigidbody are what Fall needs. A fireball without a Rigidbody
            // is never moved.
            fireball.gameObject.AddComponent<SphereCollider>().radius = 0.3f;
            fireball.gameObject.AddComponent<Rigidbody>();
            fire.FireballPrefab = fireball.gameObject;
        }
    }

    static AudioEvent WwiseEvent(string name)
    {
        var audioEvent = ScriptableObject.CreateInstance<AudioEvent>();
        audioEvent.UseWwiseEvent = true;
        audioEvent.WwiseEvent = Wwise(name);
        return audioEvent;
    }

    // A hook's silent clips: three takes, played in a random order that doesn't repeat one.
    static AudioEvent ClipEvent(string name)
    {
        var audioEvent = ScriptableObject.CreateInstance<AudioEvent>();
        audioEvent.Clips = new[] { new AudioClip(name + "_1", 0.5f), new AudioClip(name + "_2", 0.5f), new AudioClip(name + "_3", 0.5f) };
        // With MinValue equal to MaxValue, every take plays at full volume.
        audioEvent.Volume = new RangedFloat { MinValue = 1f, MaxValue = 1f };
        return audioEvent;
    }

    // An audio player's hook table: every hook of its enum, each with its event.
    static void Hooks(AudioPlayer player, Type hooks, Func<object, AudioEvent> audioEvent)
    {
        var values = Enum.GetValues(hooks);
        var ids = new int[values.Length];
        var events = new AudioEvent[values.Length];
        for (int i = 0; i < values.Length; i++)
        {
            // Unboxing a boxed enum to int works only while the hook enum's underlying type is
            // int. Any other underlying type throws InvalidCastException here.
            ids[i] = (int)values.GetValue(i);
            events[i] = audioEvent(values.GetValue(i));
        }
        // AudioPlayer exposes no setter for its hook table, so both private fields are filled by
        // reflection. If either field is renamed, GetField returns null and this call throws a
        // NullReferenceException. The two arrays are parallel: ids[i] is the hook whose event is
        // events[i].
        s_hooks.SetValue(player, ids);
        s_events.SetValue(player, events);
    }

    // What each kind of entity strikes with and sounds like when struck (Play_<Attack>_Hits_<Hit>): units swing swords
    // and are flesh unless listed, towers shoot and are stone, traps are never struck.
    public static Dictionary<EntityType, CombatImpactAudioManager.EntityAudioHitPair> ImpactTable()
    {
        var attacks = new Dictionary<EntityType, Impact>
        {
            { EntityType.Giant, Impact.Punch }, { EntityType.Hulk, Impact.Punch }, { EntityType.UndyingHorror, Impact.Punch },
            { EntityType.IceGolem, Impact.Ice }, { EntityType.Archer, Impact.Arrow }, { EntityType.ArcherGuard, Impact.Arrow },
        };
        var hits = new Dictionary<EntityType, Impact>
        {
            { EntityType.Warrior, Impact.Metal }, { EntityType.HammerKnight, Impact.Metal }, { EntityType.FortifyAttacker, Impact.Metal },
            { EntityType.WarBot, Impact.Metal }, { EntityType.Skeleton, Impact.Bone }, { EntityType.Lich, Impact.Bone },
            { EntityType.Necromancer, Impact.Bone }, { EntityType.NecroSpawn, Impact.Bone }, { EntityType.Hulk, Impact.Ooze },
            { EntityType.UndyingHorror, Impact.Ooze }, { EntityType.IceGolem, Impact.Ice },
        };
        var table = new Dictionary<EntityType, CombatImpactAudioManager.EntityAudioHitPair>();
        foreach (EntityType type in Enum.GetValues(typeof(EntityType)))
        {
            // The ranges below rely on the enum's order. Units come before FlagTower, towers run
            // from FlagTower up to SpikesTrap, and traps run from SpikesTrap up to TypeMask.
            // TypeMask and anything above it gets no entry.
            if (type >= EntityType.TypeMask)
                continue;
            // For example, Hulk takes Punch and Ooze from the lists, and Archer takes Arrow and
            // the default Flesh. An unlisted tower takes Default and Stone, and a trap takes
            // Default and Ignore.
            bool unit = type < EntityType.FlagTower, tower = type >= EntityType.FlagTower && type < EntityType.SpikesTrap;
            Impact attack, hit;
            if (!attacks.TryGetValue(type, out attack))
                attack = unit ? Impact.Sword : Impact.Default;
            if (!hits.TryGetValue(type, out hit))
                hit = unit ? Impact.Flesh : tower ? Impact.Stone : Impact.Ignore;
            // The indexer, unlike Add, tolerates an enum value that GetValues yields twice through
            // an alias.
            table[type] = new CombatImpactAudioManager.EntityAudioHitPair { AttackAudioType = attack, HitAudioType = hit };
        }
        return table;
    }

    // ---- The scenes' look ----

    // Each scene's data: the sky its scene type or faction takes (SkyData), its fog, bloom and transition mask.
    static void SceneLooks(FactionInfoList factions, TransitionMaskFX mask)
    {
        var skies = ScriptableObject.CreateInstance<SkyData>();
        skies.SkyMatList = new List<SkyType>();
        // The online arenas' neutral table has no scene type of its own: it is listed as a Human arena.
        var sceneTypes = new[] { SkyType.SceneType.PlayerRealm, SkyType.SceneType.HumanArena, SkyType.SceneType.UndeadArena, SkyType.SceneType.DemonArena, SkyType.SceneType.HumanArena };
        var sceneFactions = new[] { Faction.Invalid, Faction.Human, Faction.Undead, Faction.Demon, Faction.Neutral };
        var fogColours = new[] { new Color(0.6f, 0.7f, 0.8f), new Color(0.7f, 0.75f, 0.6f), new Color(0.3f, 0.4f, 0.35f), new Color(0.5f, 0.2f, 0.1f), new Color(0.6f, 0.6f, 0.6f) };
        for (int i = 0; i < sceneTypes.Length; i++)
        {
            // The fifth entry is named "NeutralSky". The others are named after their scene type,
            // for example "HumanArenaSky".
            var sky = new Material(Shader.Find("Skybox/6 Sided")) { name = (sceneFactions[i] == Faction.Neutral ? "Neutral" : sceneTypes[i].ToString()) + "Sky" };
            skies.SkyMatList.Add(new SkyType { SkyMaterial = sky, sceneType = sceneTypes[i], Faction = sceneFactions[i] });
        }
        // HashSet.Add returns false for a scene already styled, which is how the first faction's
        // look is kept.
        var done = new HashSet<SceneData>(); // a scene that several factions share takes the first one's look
        foreach (var pair in factions.FactionInfos)
        {
            var data = pair.Value.SceneData;
            if (!done.Add(data))
                continue;
            // A faction missing from sceneFactions keeps its scene data untouched. For example,
            // Neutral gives 4, which means grey fog.
            int look = Array.IndexOf(sceneFactions, pair.Key);
            if (look < 0)
                continue;
            // Invalid, the realm, has no faction of its own in the sky list, so its sky is fetched
            // by scene type.
            data.SkyMaterial = pair.Key == Faction.Invalid ? skies.FetchSkyMaterial(SkyType.SceneType.PlayerRealm) : skies.FetchSkyMaterial(pair.Key);
            data.fogColour = fogColours[look];
            data.fogMode = pair.Key == Faction.Undead ? FogMode.ExponentialSquared : FogMode.Linear;
            // The realm sees much farther than an arena: 3000 m of fog against 600 m, with weaker
            // bloom (0.5 against 0.8).
            data.fogEndDistance = pair.Key == Faction.Invalid ? 3000f : 600f;
            data.Intensity = pair.Key == Faction.Invalid ? 0.5f : 0.8f;
            data.TransitionMaskPrefab = mask;
        }
    }

    // The scene transition mask: a mask mesh whose "_EffectAmount" it fades.
    public static TransitionMaskFX TransitionMaskPrefab(Transform prefabs)
    {
        var fx = Scene.Add<TransitionMaskFX>("TransitionMask", prefabs);
        fx.MaskObject = Scene.Add<MeshRenderer>("MaskMesh", fx.transform).gameObject;
        fx.MaskObject.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
        fx.MaxTime = 1f;
        return fx;
    }

    // The main camera's bloom, which PostProcessingSwitcher sets: in the realm by how far the view turns from the
    // scroll, in a match the in-game preset.
    static void Bloom(GameObject camera)
    {
        camera.AddComponent<AmplifyBloom.AmplifyBloomEffect>();
        camera.AddComponent<AmplifyColorEffect>();
        var switcher = camera.AddComponent<PostProcessingSwitcher>();
        switcher.RealmPostProcessingData = PostProcess(0.8f, 0.53f);
        switcher.RealmScrollPostProcessingData = PostProcess(0.3f, 0.8f);
        switcher.IngamePostProcessingData = PostProcess(1f, 0.5f);
        switcher.ScrollStartAngle = 20f;
        switcher.ScrollEndAngle = 40f;
    }

    static CustomPostProcessData PostProcess(float intensity, float threshold)
    {
        var data = ScriptableObject.CreateInstance<CustomPostProcessData>();
        data.Intensity = intensity;
        data.Threshold = threshold;
        return data;
    }

    static bool IsArena(FactionInfoList factions, string sceneName)
    {
        foreach (var pair in factions.FactionInfos)
        {
            // The realm's entry (Invalid) is skipped, so loading the realm scene never switches
            // the table on.
            if (pair.Key != Faction.Invalid && pair.Value.SceneData.ArenaScene.SceneName == sceneName)
                return true;
        }
        return false;
    }

    // The engine's part of a scene becoming the active one: its lighting (the sky and fog its data lists) applies.
    static void ApplyLook(FactionInfoList factions, string sceneName)
    {
        foreach (var pair in factions.FactionInfos)
        {
            var data = pair.Value.SceneData;
            // The first faction whose arena scene has this name wins. A scene that no faction
            // lists leaves the skybox as it was.
            if (data.ArenaScene.SceneName != sceneName)
                continue;
            RenderSettings.skybox = data.SkyMaterial;
            Debug.Log("#LOOK# " + sceneName + ": sky " + data.SkyMaterial.name + ", fog " + (data.fogEnabled ? data.fogMode + " " + data.fogColour + " to " + data.fogEndDistance + " m" : "off")
                + ", bloom " + data.Intensity + " above " + data.Threshold);
            return;
        }
    }

    // ---- The ambient life ----

    // The realm's life: birds flocking over it, a lake with fish, an eel and a ray, a fisherman on its shore, a ghost
    // over the graveyard, and ambient effects at its spawn points.
    static void RealmLife(Transform realm)
    {
        var sky = Volume("Sky", realm, new Vector3(0f, 24f, 0f), 8f, 14f, 4f);
        // The flocks hold 6 birds and 8 fish.
        Flock("Birds", realm, sky, Boid<AmbientBoid, AmbientFlightMovement>("Bird", Scene.Prefabs, 2f), 6);
        var lake = Volume("Lake", realm, new Vector3(0f, 12f, 12f), 2f, 6f, 1f);
        Flock("Fish", realm, lake, Boid<AmbientFish, AmbientSwimMovement>("Fish", Scene.Prefabs, 1f), 8);
        Lone(Boid<AmbientEel, AmbientSwimMovement>("Eel", realm, 0.8f), lake);
        Lone(Boid<AmbientRay, AmbientSwimMovement>("Ray", realm, 0.6f), lake);
        var fisherman = Scene.Add<AmbientFisherman>("Fisherman", realm);
        fisherman.transform.position = new Vector3(6.5f, 12f, 12f);
        fisherman.Animator = fisherman.gameObject.AddComponent<Animator>();
        s_realmLife.Add(fisherman);
        var graveyard = Volume("Graveyard", realm, new Vector3(-12f, 14f, 4f), 1f, 4f, 3f);
        graveyard.Next = lake;
        Lone(Boid<AmbientGhost, AmbientFlightMovement>("Ghost", realm, 0.5f), graveyard);
        s_effects = Effects(realm, Scene.Prefabs);
    }

    static AmbientDonutVolume Volume(string name, Transform parent, Vector3 position, float minRadius, float maxRadius, float height)
    {
        var volume = Scene.Add<AmbientDonutVolume>(name, parent);
        volume.transform.position = position;
        volume.MinRadius = minRadius;
        volume.MaxRadius = maxRadius;
        volume.Height = height;
        return volume;
    }

    // A boid (bird, fish, eel, ray or ghost): its body with its animator and the way it moves.
    static T Boid<T, TMovement>(string name, Transform parent, float speed) where T : AmbientBoid where TMovement : AmbientMovement
    {
        var boid = Scene.Add<T>(name, parent);
        Scene.Add<Animator>("Body", boid.transform);
        var movement = boid.gameObject.AddComponent<TMovement>();
        movement.Speed = speed;
        movement.WobbleObject = true;
        movement.YAmplitude = 0.2f;
        boid.AmbientMovement = movement;
        return boid;
    }

    static void Flock(string name, Transform parent, AmbientVolume volume, AmbientBoid boid, int count)
    {
        var flock = Scene.Add<AmbientFlock>(name, parent);
        flock.BoidPrefabs = new List<AmbientBoid> { boid };
        flock.TotalFlockNumber = count;
        flock.FlockVolume = volume;
        flock.BoidData = new AmbientBoidData();
        flock.MinScaleRange = 0.8f;
        flock.MaxScaleRange = 1.2f;
        s_realmLife.Add(flock);
    }

    static void Lone(AmbientBoid boid, AmbientVolume volume)
    {
        boid.MainAmbientVolume = volume;
        boid.transform.position = volume.transform.position;
        s_realmLife.Add(boid);
    }

    // Risen crypt effects appear now and then at the spawn points around the graveyard; each lasts a few seconds.
    public static AmbientEffectManager Effects(Transform parent, Transform prefabs)
    {
        var manager = Scene.Add<AmbientEffectManager>("AmbientEffects", parent);
        manager.SpawnPositions = new List<Transform>();
        for (int i = 0; i < 3; i++)
        {
            var point = Scene.NewObject("EffectPoint" + i, manager.transform).transform;
            // The three points stand 2 apart, at x = −14, −12 and −10.
            point.position = new Vector3(-14f + 2f * i, 12f, 6f);
            manager.SpawnPositions.Add(point);
        }
        var effect = Scene.Add<RisenCryptAmbientEffect>("RisenCryptEffect", prefabs);
        effect.RootForRotation = Scene.NewObject("Root", effect.transform).transform;
        var life = effect.gameObject.AddComponent<Explosion>();
        life.TimeToLive = 4f;
        life.AudioEvent = Wwise("Play_Ambient_RisenCrypt");
        manager.EffectsToInstantiate = new List<AmbientEffect> { effect };
        manager.MinSpawnTime = 2f;
        manager.MaxSpawnTime = 5f;
        manager.MaxRotationY = 360f;
        return manager;
    }

    // The table's life: two pigs (each the other's mate) and a chicken walking in a pen in the no man's land, each
    // kind with its listener for Fire From Sky.
    public static GameObject TableLife(Transform prefabs)
    {
        // The project's navigation settings name the animals' agent type and the area they walk in, the table's middle.
        NavMesh.SetAgentType(ChickenAgent, "ChickenAgent");
        NavMesh.SetAreaName(NoMansLandArea, "NoMansLand");
        // The area is 8 by 1 and centred on the origin (x from −4 to 4). The pen below, at x = 2
        // and 2 wide (x from 1 to 3), lies inside it.
        NavMesh.AddNavMeshData(new NavMeshData(new Bounds(Vector3.zero, new Vector3(8f, 0f, 1f)), NoMansLandArea));
        var table = Scene.NewObject("AmbientTable", null);
        // The table is inactive when built, so the animals' Awake and OnEnable wait until an arena
        // scene loads and the fields are already set.
        table.SetActive(false);
        var pen = Scene.Add<BoxCollider>("Pen", table.transform);
        pen.transform.position = new Vector3(2f, 0f, 0f);
        pen.size = new Vector3(2f, 0.1f, 1f);
        pen.isTrigger = true;
        // Layer 2 is Unity's Ignore Raycast layer. The pen trigger lies outside
        // Physics.DefaultRaycastLayers, so a falling fireball's ray passes through it.
        pen.gameObject.layer = IgnoreRaycastLayer;
        var pigs = Scene.Add<AmbientPigListener>("Pigs", table.transform);
        pigs.PigList = new List<AmbientPig> { Pig("Pig", pigs.transform, pen), Pig("Sow", pigs.transform, pen) };
        // Both pigs must exist before either can name the other as its mate.
        pigs.PigList[0].PigMate = pigs.PigList[1].gameObject;
        pigs.PigList[1].PigMate = pigs.PigList[0].gameObject;
        pigs.PigAmbWwiseEventStart = "Play_Pigs_Ambience";
        pigs.PigAmbWwiseEventStop = "Stop_Pigs_Ambience";
        var chickens = Scene.Add<AmbientChickenListener>("Chickens", table.transform);
        chickens.ChickenList = new List<AmbientChicken> { Chicken("Chicken", chickens.transform, pen, prefabs) };
        chickens.ChickenAmbWwiseEventStart = "Play_Chickens_Ambience";
        chickens.ChickenAmbWwiseEventStop = "Stop_Chickens_Ambience";
        return table;
    }

    // An animal's walk: a NavMesh agent of the animals' type kept to the no man's land, picking points in its pen.
    static AmbientNavMeshWalkMovement Walk(GameObject animal, BoxCollider pen)
    {
        var agent = animal.AddComponent<NavMeshAgent>();
        agent.agentTypeID = ChickenAgent;
        // This masks area 5 alone (value 32), so the agents never leave the no man's land.
        agent.areaMask = 1 << NoMansLandArea;
        agent.speed = 0.5f;
        var walk = animal.AddComponent<AmbientNavMeshWalkMovement>();
        walk.Agent = agent;
        walk.BoundsCollider = pen;
        walk.DistanceToInterceptPoint = 0.1f;
        animal.transform.position = pen.transform.position;
        return walk;
    }

    // A pig: its model and its demon model (hidden), the mutation effect, how long it idles, sploots and rolls.
    static AmbientPig Pig(string name, Transform parent, BoxCollider pen)
    {
        var go = Scene.NewObject(name, parent);
        var walk = Walk(go, pen);
        var pig = go.AddComponent<AmbientPig>();
        pig.AmbientMovement = walk;
        pig.Animator = go.AddComponent<Animator>();
        pig.PigModel = Scene.NewObject("PigModel", go.transform);
        pig.DemonPigModel = Scene.NewObject("DemonPigModel", go.transform);
        pig.DemonPigModel.SetActive(false);
        pig.DemonPigAnimator = pig.DemonPigModel.AddComponent<Animator>();
        pig.MutatePFX = Scene.NewObject("MutatePFX", go.transform);
        pig.MutatePFX.SetActive(false);
        pig.IdleTimeRange = new Vector2(3f, 6f);
        pig.SplootTimeRange = new Vector2(4f, 8f);
        pig.RollTimeRange = new Vector2(2f, 4f);
        pig.RoastedWwiseEvent = "Play_Pig_Mutate";
        return pig;
    }

    // A chicken: its model, animated by its (blank) instanced animation, and the roast it leaves.
    static AmbientChicken Chicken(string name, Transform parent, BoxCollider pen, Transform prefabs)
    {
        var go = Scene.NewObject(name, parent);
        var walk = Walk(go, pen);
        var chicken = go.AddComponent<AmbientChicken>();
        chicken.AmbientMovement = walk;
        chicken.Animator = go.AddComponent<Animator>();
        chicken.ChickenModel = Scene.NewObject("ChickenModel", go.transform);
        chicken.SkinnedRoot = chicken.ChickenModel;
        chicken.ChickenModel.AddComponent<AnimInst>();
        var roast = Scene.NewObject("RoastChicken", prefabs);
        Scene.Add<MeshRenderer>("Mesh", roast.transform);
        chicken.RoastChickenPrefab = roast;
        chicken.RoastedWwiseEvent = "Play_Chicken_Roast";
        return chicken;
    }

    // ---- The Witches Tower's spirits (--scene spirits) ----

    // The spirits' own scene: the Witches Tower's floor and ceiling, the spirit that wanders between them, the marker of
    // its next waypoint, and the camera that the spirit manager keeps turned to the spirit (it takes the main camera,
    // so it stands in a scene of its own). Returns the scene's root state, which has no sub-states.
    public static RALRENOR.GameStates.GameState BuildSpirits()
    {
        var scene = Scene.NewObject("WitchesTowerScene", null);
        // The scene stays inactive while it is filled. This way the components' Awake and OnEnable
        // run only at the SetActive(true) below, after their fields are set.
        scene.SetActive(false);
        var camera = Scene.Add<Camera>("Main Camera", scene.transform);
        camera.tag = "MainCamera";
        camera.transform.position = new Vector3(0f, 6f, -20f);
        var manager = Scene.Add<SpiritManager>("SpiritManager", scene.transform);
        manager.WitchesTower = Scene.NewObject("WitchesTower", scene.transform).transform;
        manager.WitchesTowerCeiling = Scene.NewObject("WitchesTowerCeiling", manager.WitchesTower).transform;
        manager.WitchesTowerCeiling.localPosition = new Vector3(0f, 12f, 0f);
        manager.MinRadius = 4f;
        manager.MaxRadius = 8f;
        manager.WaypoinyVisualization = Scene.NewObject("Waypoint", scene.transform);
        manager.path = new List<Transform>();
        var spirit = Scene.Add<Spirit>("Spirit", scene.transform);
        spirit.SpiritOverlord = manager;
        spirit.Speed = 3f;
        spirit.SinSpeed = 0.02f;
        spirit.transform.position = new Vector3(6f, 4f, 0f);
        spirit.WaypointDistance = 1f;
        manager.Spirit = spirit.transform;
        scene.SetActive(true);
        // Once a second: where the spirit is, the waypoint it heads for, and whether the camera looks at it.
        Engine.FrameEnded += () =>
        {
            // This assumes 50 frames a second. It logs on frames 50, 100, 150 and so on.
            if (Time.frameCount % 50 == 0)
                Debug.Log("#SPIRIT# at " + spirit.transform.position + ", heading for " + manager.WaypoinyVisualization.transform.position + ", camera on it: " + (Vector3.Angle(camera.transform.forward, spirit.transform.position - camera.transform.position) < 1f));
        };
        // This is a bare state with no sub-states. The spirits run on the scene built above.
        return Scene.NewObject("GameStates", null).AddComponent<RALRENOR.GameStates.GameState>();
    }

    // ---- After each frame ----

    // While the start's scene is there: a fireball falls under gravity (the engine's physics, which the stand-in
    // doesn't simulate) until it strikes a collider; then the start logs what the stand-ins recorded and what the
    // ambient life and the bloom chose.
    static void FrameEnded()
    {
        // The check returns until Build has made the table. It also returns once the table is
        // destroyed, since Unity compares a destroyed object equal to null.
        if (s_table == null)
            return;
        foreach (var fireball in Object.FindObjectsOfType<FireFromSkyFireball>())
            Fall(fireball);
        var posted = AkSoundEngine.PostedEvents;
        // The indices mark how far each record has been logged. If a record is now shorter,
        // logging starts over from its beginning.
        if (s_posted > posted.Count)
            s_posted = 0; // a test cleared the record
        for (; s_posted < posted.Count; s_posted++)
            LogSound("Wwise " + (posted[s_posted].EventName ?? posted[s_posted].EventId.ToString()), posted[s_posted].GameObject);
        var played = AudioSource.Played;
        if (s_played > played.Count)
            s_played = 0;
        for (; s_played < played.Count; s_played++)
            LogSound("clip " + played[s_played].Value.name, played[s_played].Key != null ? played[s_played].Key.gameObject : null);
        foreach (var life in s_realmLife)
            LogRealmLife(life);
        if (s_effects != null && s_effects.isActiveAndEnabled)
        {
            foreach (var effect in s_effects.GetComponentsInChildren<AmbientEffect>())
            {
                // Each effect instance is logged once, when it first appears.
                if (s_seen.Add(effect))
                    Debug.Log("#AMBIENT# " + effect.name + " appears at " + effect.transform.parent.name + ", turned " + effect.GetComponent<RisenCryptAmbientEffect>().RootForRotation.localEulerAngles);
            }
        }
        if (s_table.activeInHierarchy)
        {
            foreach (var pig in s_table.GetComponentsInChildren<AmbientPig>())
                LogAnimal(pig, pig.CurrentBehaviour + (pig.IsDemon ? " (demon)" : ""));
            foreach (var chicken in s_table.GetComponentsInChildren<AmbientChicken>())
                LogAnimal(chicken, chicken.CurrentBehaviour.ToString());
        }
        var bloom = Scene.MainCamera != null ? Scene.MainCamera.GetComponent<AmplifyBloom.AmplifyBloomEffect>() : null;
        // s_bloom starts at −1, so the first reading of −0.95 or more is always logged. After
        // that, only a change of 0.05 or more is logged.
        if (bloom != null && Player.LocalPlayer != null && Mathf.Abs(bloom.OverallIntensity - s_bloom) >= 0.05f)
        {
            s_bloom = bloom.OverallIntensity;
            Debug.Log("#LOOK# Bloom " + s_bloom.ToString("0.00") + " above " + bloom.OverallThreshold.ToString("0.00") + (Player.LocalPlayer.State == Player.PlayerState.InRealm ? " (realm view)" : " (in game)"));
        }
    }

    static void Fall(FireFromSkyFireball fireball)
    {
        var body = fireball.GetComponent<Rigidbody>();
        // Once a fireball has struck, it is made kinematic, and that marks it as landed so it
        // never falls again.
        if (body == null || body.isKinematic)
            return;
        // Velocity is stepped before position. With gravity at −9.81 and a 0.02 s frame, it gains
        // −0.196 a frame, and the fireball then moves velocity × 0.02.
        body.velocity += Physics.gravity * Time.deltaTime;
        Vector3 step = body.velocity * Time.deltaTime;
        RaycastHit hit;
        // The ray is as long as this frame's step, and triggers are ignored. A collider farther
        // than one step away is met on a later frame.
        if (Physics.Raycast(fireball.transform.position, step.normalized, out hit, step.magnitude, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore))
        {
            fireball.transform.position = hit.point;
            body.isKinematic = true;
            // The collision is raised by hand because nothing here simulates physics.
            fireball.OnCollisionEnter(new Collision(hit.collider, body.velocity, null));
        }
        else
            fireball.transform.position += step;
    }

    // Music and the narrator's lines are logged each time; any other sound the first time it plays.
    static void LogSound(string sound, GameObject source)
    {
        // Music and narrator lines are told apart by their source object. Every other sound is
        // logged once, keyed by its text.
        bool always = source != null && ((MusicManager.Instance != null && source == MusicManager.Instance.gameObject) || (Narrator.Instance != null && source == Narrator.Instance.gameObject));
        if (!always && !s_heard.Add(sound))
            return;
        if (sound.EndsWith("Play_VO_Mana_Cost"))
            sound += " (" + AkSoundEngine.GetSwitchState("Mana_Item", source) + ", " + AkSoundEngine.GetSwitchState("Mana_Number", source) + ")";
        Debug.Log("#AUDIO# " + sound + (source != null ? " on " + source.name : ""));
    }

    // A flock once it has spawned its boids; a lone creature or the fisherman once it is under way.
    static void LogRealmLife(MonoBehaviour life)
    {
        // The life is marked as seen first. If it isn't under way yet, the mark is removed below,
        // so it is tried again next frame.
        if (life == null || !life.isActiveAndEnabled || !s_seen.Add(life))
            return;
        var flock = life as AmbientFlock;
        var entity = life as AmbientEntity;
        if (flock != null && flock.TotalFlock != null && flock.TotalFlock.Count > 0)
            Debug.Log("#AMBIENT# " + flock.name + ": a flock of " + flock.TotalFlock.Count + " " + flock.TotalFlock[0].GetType().Name + " in " + flock.FlockVolume.name);
        else if (entity != null && entity.AmbientMovement != null && entity.MainAmbientVolume != null)
            Debug.Log("#AMBIENT# " + entity.name + " (" + entity.GetType().Name + ") heads for " + entity.AmbientMovement.GetEndPoint() + " in " + entity.MainAmbientVolume.name);
        else if (flock == null && entity is AmbientFisherman)
            Debug.Log("#AMBIENT# " + entity.name + " fishes at " + entity.transform.position);
        else
            s_seen.Remove(life); // not under way yet
    }

    // An animal's behaviour, each kind the first time it takes it.
    static void LogAnimal(MonoBehaviour animal, string behaviour)
    {
        // The key is the name joined with the behaviour, so each animal logs each behaviour once.
        // s_seen holds these strings alongside the objects.
        if (s_seen.Add(animal.name + behaviour))
            Debug.Log("#AMBIENT# " + animal.name + " on the table: " + behaviour + " at " + animal.transform.position);
    }

    static bool s_watchingFrames;
    static int s_posted;
    static int s_played;
    static float s_bloom = -1f;
    static AmbientEffectManager s_effects;
    static GameObject s_table;
    static readonly HashSet<string> s_heard = new HashSet<string>();
    static readonly HashSet<object> s_seen = new HashSet<object>();
    static readonly List<MonoBehaviour> s_realmLife = new List<MonoBehaviour>();
    static readonly FieldInfo s_hooks = typeof(AudioPlayer).GetField("m_hooks", BindingFlags.NonPublic | BindingFlags.Instance);
    static readonly FieldInfo s_events = typeof(AudioPlayer).GetField("m_events", BindingFlags.NonPublic | BindingFlags.Instance);
}
