// The unit viewer's developer scene (start --scene unitviewer): the boot scene's systems, UI and prefabs (Scene.cs,
// Arena.cs), but at its root the unit viewer's state (UnitViewerState, an offline room on a table with the viewer
// opponent god), with its maps and shadow presets, and the spawn points that put the entity kinds without a card on
// the table, each started by its button. Missing art is a blank placeholder.
using System.Collections.Generic;
using RALRENOR;
using RALRENOR.AI;
using RALRENOR.Data;
using RALRENOR.Entities;
using RALRENOR.GameStates;
using RALRENOR.Net;
using RALRENOR.OptNet;
using RALRENOR.Projectiles;
using RALRENOR.Units;
using RALRENOR.Util;
using RALRENOR.UI.Tutorial;
using UnityEngine;
using UnityEngine.UI;
using Utilities;

public static class UnitViewer
{
    // The table the viewer loads.
    const Faction Table = Faction.Human;

    // While Build runs Scene.Build, which then calls BuildScene in place of starting the boot scene's states.
    public static bool Building { get; private set; }

    public static GameState Build()
    {
        Building = true;
        try
        {
            return Scene.Build();
        }
        finally
        {
            Building = false;
        }
    }

    // The scene's root state with the unit viewer under it, the viewer opponent god, the spawn points and their buttons.
    internal static GameState BuildScene()
    {
        EntityPrefabs(Scene.Prefabs);
        var statesObject = NewObject("GameStates", null);
        statesObject.SetActive(false);
        var root = statesObject.AddComponent<GameState>();
        var viewer = Add<UnitViewerState>("UnitViewerState", root.transform);
        root.InitialSubState = viewer;
        viewer.Maps = ScriptableObject.CreateInstance<UnitViewerMaps>();
        viewer.Maps.MapsPerFaction = new Dictionary<Faction, SceneField>();
        foreach (var faction in new[] { Faction.Human, Faction.Undead, Faction.Demon })
            viewer.Maps.MapsPerFaction[faction] = Scene.Room.FactionInfoList.GetFactionInfoForFaction(faction).SceneData.MapScene;
        viewer.presets = ScriptableObject.CreateInstance<ShadowPresets>();
        viewer.ShadowPresetsData = viewer.presets;
        viewer.TableToLoad = Table;
        viewer.PlayerPrefab = Scene.LocalPlayerPrefab;
        viewer.UnitViewerOpponentGodPrefab = ViewerGodPrefab(Scene.Prefabs);
        viewer.RoomSystemsPrefab = RoomSystems(Scene.Prefabs);
        viewer.MapSystemsPrefab = MapSystems(Scene.Prefabs);
        viewer.MaskList = Scene.Room.MaskList;
        viewer.FactionInfoList = Scene.Room.FactionInfoList;

        SpawnPoints(Scene.Canvas2D);
        statesObject.SetActive(true);
        if (!s_watchingFrames)
            Engine.FrameEnded += FrameEnded;
        s_watchingFrames = true;
        return root;
    }

    // After each frame, in the viewer: what its log shows and the game doesn't log itself — each entity that comes onto
    // the table and whose it is, the damage it takes and the healing it gets, a trap's triggering, the status effects it
    // gains and loses, its death, and each spell cast.
    static void FrameEnded()
    {
        if (UnitViewerState.Instance == null)
            return;
        foreach (var entity in Object.FindObjectsOfType<Entity>())
        {
            Watched seen;
            if (entity.OwnerGod == null)
                continue;
            if (!s_entities.TryGetValue(entity, out seen) || seen.NetId != entity.NetId)
            {
                s_entities[entity] = seen = new Watched { NetId = entity.NetId, Health = Health(entity), Uses = Uses(entity), Effects = new HashSet<string>(), Lost = new Dictionary<string, float>() };
                var unit = entity as RALRENOR.Units.Unit;
                Log(entity, "comes onto the table at " + Where(entity.transform.position) + (unit != null ? " (level " + unit.GetLevel() + ")" : ""));
                continue;
            }
            // What a unit is doing: its goal when it changes, and whom it aims at.
            var asUnit = entity as RALRENOR.Units.Unit;
            var goal = asUnit != null && asUnit.GetGoalSelector() != null ? asUnit.GetGoalSelector().CurrentGoal : null;
            if (goal != null && goal.GetType().Name != seen.Goal && goal.GetType().Name != "SpawnGoal" && !goal.GetType().Name.EndsWith("DieGoal"))
            {
                seen.Goal = goal.GetType().Name;
                var target = goal is RALRENOR.Units.Goals.ITargetEntityGoal ? ((RALRENOR.Units.Goals.ITargetEntityGoal)goal).Target : null;
                Log(entity, "turns to " + seen.Goal + (target != null ? " (" + Whose(target.OwnerGod) + "'s " + target.name.Replace("(Clone)", "") + ")" : ""));
            }
            // What a tower aims at.
            var aimed = LockedOnto(entity);
            if (aimed != seen.Aim && !entity.IsDestroyed())
            {
                seen.Aim = aimed;
                if (aimed != null)
                    Log(entity, "aims at " + Whose(aimed.OwnerGod) + "'s " + aimed.name.Replace("(Clone)", ""));
            }
            // Damage and healing, summed over a second or so (a drain or a channel ticks every frame).
            float health = Health(entity);
            if (health < seen.Health)
                seen.Damage += seen.Health - health;
            else if (!seen.Dead)
                seen.Healing += health - seen.Health;
            seen.Health = health;
            bool dead = entity.IsDestroyed();
            if (dead || Time.time >= seen.NextReport)
            {
                if (seen.Damage >= 0.05f)
                    Log(entity, "takes " + seen.Damage.ToString("0.#") + " damage (" + health.ToString("0.#") + " left)");
                if (seen.Healing >= 0.05f)
                    Log(entity, "is healed " + seen.Healing.ToString("0.#") + " (" + health.ToString("0.#") + ")");
                seen.Damage = seen.Healing = 0f;
                seen.NextReport = Time.time + 1f;
            }
            int uses = Uses(entity);
            if (uses < seen.Uses)
                Log(entity, "triggers (" + uses + " uses left)");
            seen.Uses = uses;
            var manager = (StatusEffectManager)s_statusEffects.GetValue(entity);
            var effects = new HashSet<string>();
            if (manager != null && manager.ActiveStatusEffects != null)
            {
                foreach (var effect in manager.ActiveStatusEffects)
                    effects.Add(effect.EffectName);
            }
            // An effect lost is told once it has stayed lost a second (an aura takes and gives it again as it ticks).
            foreach (string effect in effects)
            {
                if (!seen.Effects.Contains(effect) && !seen.Lost.Remove(effect))
                    Log(entity, "gains the status effect " + effect);
            }
            foreach (string effect in seen.Effects)
            {
                if (!effects.Contains(effect))
                    seen.Lost[effect] = Time.time;
            }
            foreach (var lost in new List<KeyValuePair<string, float>>(seen.Lost))
            {
                if (dead || Time.time >= lost.Value + 1f)
                {
                    Log(entity, "loses the status effect " + lost.Key);
                    seen.Lost.Remove(lost.Key);
                }
            }
            seen.Effects = effects;
            if (dead && !seen.Dead)
                Log(entity, entity is Tower ? "is destroyed" : "dies");
            seen.Dead = dead;
        }
        foreach (var spell in Object.FindObjectsOfType<Spell>())
        {
            if (s_spells.Add(spell))
                Debug.Log("#GM# " + Whose(spell.OwnerGod) + " casts " + spell.name.Replace("(Clone)", "") + " at " + Where(spell.transform.position));
        }
    }

    // The target a shooting tower has locked onto (ProjectileTower's and ElectricityTower's own field), if any.
    static Entity LockedOnto(Entity entity)
    {
        for (var type = entity.GetType(); type != null && entity is Tower; type = type.BaseType)
        {
            var field = type.GetField("m_thingLockedOnto", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly);
            if (field != null)
                return field.GetValue(entity) as Entity;
        }
        return null;
    }

    static void Log(Entity entity, string what)
    {
        Debug.Log("#GM# " + Whose(entity.OwnerGod) + "'s " + entity.name.Replace("(Clone)", "") + " " + what);
    }

    static string Whose(God god)
    {
        return god == null ? "No god" : god is ViewerGod ? "The opponent" : "The local god";
    }

    static string Where(Vector3 position)
    {
        return "(" + position.x.ToString("0.#") + ", " + position.z.ToString("0.#") + ")";
    }

    static float Health(Entity entity)
    {
        var unit = entity as RALRENOR.Units.Unit;
        if (unit != null)
            return unit.Health;
        var tower = entity as Tower;
        return tower != null ? tower.Health : 0f;
    }

    static int Uses(Entity entity)
    {
        var trap = entity as Trap;
        return trap != null ? trap.NumUsesLeft : 0;
    }

    // What the log last saw of an entity.
    class Watched
    {
        public int NetId;
        public float Health;
        public int Uses;
        public bool Dead;
        public float Damage;
        public float Healing;
        public float NextReport;
        public string Goal;
        public Entity Aim;
        public HashSet<string> Effects;
        public Dictionary<string, float> Lost;
    }

    static List<GameObject> s_explosions;
    static List<NetEntity> s_netPrefabs;
    static bool s_watchingFrames;
    static readonly Dictionary<Entity, Watched> s_entities = new Dictionary<Entity, Watched>();
    static readonly HashSet<Spell> s_spells = new HashSet<Spell>();
    static readonly System.Reflection.FieldInfo s_statusEffects = typeof(Entity).GetField("m_statusEffectManager", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

    // The spawn points on the table, for the local god (the unit points' Ally team, the tower and trap points' Red team):
    // each kind without a card, and the towers and traps of the decks (the viewer's hand holds only the war's units
    // and spells, as it passes straight into war). Each point has its button on the 2D canvas that starts it.
    static void SpawnPoints(Transform canvas2D)
    {
        var points = NewObject("SpawnPoints", null);
        var buttons = NewObject("SpawnPointButtons", canvas2D);
        var formation = Arena.NetPrefabs[(int)CardName.Necromancer].GetComponent<SummonProperties>().Formation;
        foreach (var point in s_points)
        {
            var prefab = s_netPrefabs.Find(p => p.name == (string)point[0]);
            var at = new Vector3((float)point[1], 0f, (float)point[2]);
            System.Action enable;
            if (prefab is RALRENOR.Units.Unit)
            {
                var unitPoint = Add<UnitViewerUnitSpawnPoint>(prefab.name + "SpawnPoint", points.transform);
                unitPoint.Team = TeamColor.Ally;
                unitPoint.UnitPrefab = prefab;
                unitPoint.FormationPrefab = formation;
                unitPoint.NumToSpawn = (int)point[3];
                unitPoint.ForceLevel = (int)point[4];
                unitPoint.Invulnerable = (bool)point[5];
                unitPoint.ShouldRepeat = (float)point[6] > 0f;
                unitPoint.RepeatTime = (float)point[6];
                unitPoint.transform.position = at;
                enable = unitPoint.Enable;
            }
            else if (prefab is Tower)
            {
                var towerPoint = Add<UnitViewerTowerSpawnPoint>(prefab.name + "SpawnPoint", points.transform);
                towerPoint.Team = TeamColor.Red;
                towerPoint.TowerPrefab = prefab;
                towerPoint.Respawn = (float)point[6] > 0f;
                towerPoint.DelayBeforeRespawn = (float)point[6];
                towerPoint.transform.position = at;
                enable = towerPoint.Enable;
            }
            else
            {
                var trapPoint = Add<UnitViewerTrapSpawnPoint>(prefab.name + "SpawnPoint", points.transform);
                trapPoint.Team = TeamColor.Red;
                trapPoint.TrapPrefab = prefab;
                trapPoint.transform.position = at;
                enable = trapPoint.Enable;
            }
            var button = Add<Button>("Spawn" + prefab.name, buttons.transform);
            button.onClick.AddListener(() => enable());
        }
    }

    // Each spawn point: its prefab's name, where it stands (x, z), and for units the count, forced level, whether they
    // are invulnerable, and the repeat time (0: once); for towers the respawn delay (0: none).
    static readonly object[][] s_points =
    {
        new object[] { "Witch", -2.5f, -1.5f, 1, 0, false, 0f },
        new object[] { "IceGolem", -1.5f, -1.2f, 1, 0, false, 0f },
        new object[] { "WarBot", -0.5f, -1.6f, 1, 0, false, 0f },
        new object[] { "Archer", 0.5f, -1.6f, 1, 0, false, 20f },
        new object[] { "Reaver", 1.5f, -1.2f, 2, 1, false, 0f },
        new object[] { "HammerKnight", 2.5f, -1.5f, 1, 0, true, 0f },
        new object[] { "Behemoth", -2f, -2.6f, 1, 0, false, 0f },
        new object[] { "FleshLobber", -1f, -2.8f, 1, 0, false, 0f },
        new object[] { "DemonWorm", 1f, -2.8f, 1, 0, false, 0f },
        new object[] { "UndyingHorror", 2f, -2.6f, 1, 0, false, 0f },
        new object[] { "Cannon", -3f, -2.2f, 0, 0, false, 0f },
        new object[] { "PestilenceLauncher", -1.5f, -2.2f, 0, 0, false, 10f },
        new object[] { "RageTotem", -0.2f, -2.4f, 0, 0, false, 0f },
        new object[] { "TowerDestroyer", 0.6f, -2.2f, 0, 0, false, 0f },
        new object[] { "RiftBombard", 1.5f, -2.2f, 0, 0, false, 0f },
        new object[] { "CoffinCannon", 3f, -2.2f, 0, 0, false, 0f },
        new object[] { "Electricity", -0.6f, -1f, 0, 0, false, 0f },
        new object[] { "RisenCrypt", 2.2f, -1f, 0, 0, false, 0f },
        new object[] { "ScatterSpikes", -1.5f, -0.3f, 0, 0, false, 0f },
        new object[] { "ManaCatalyst", -0.5f, -0.3f, 0, 0, false, 0f },
        new object[] { "Lightning", 0.5f, -0.3f, 0, 0, false, 0f },
        new object[] { "Spikes", 1.5f, -0.3f, 0, 0, false, 0f },
    };

    // The viewer's room systems: the arena's, but the deck that the local god's hand draws (the Human one, as the viewer
    // makes the local god Human) holds every card of the three decks, and the net prefab list holds the kinds too.
    static GameObject RoomSystems(Transform prefabs)
    {
        var roomSystems = Object.Instantiate(Scene.Room.RoomSystemsPrefab, prefabs);
        roomSystems.name = "UnitViewerRoomSystems";
        var decks = roomSystems.GetComponentInChildren<DeckRepository>(true);
        decks.HumanCardList = CardList.Merge(Arena.Decks[Faction.Human], CardList.Merge(Arena.Decks[Faction.Undead], Arena.Decks[Faction.Demon]));
        var netManager = roomSystems.GetComponentInChildren<NetManager>(true);
        netManager.Entities = ScriptableObject.CreateInstance<NetEntityList>();
        netManager.Entities.EntityPrefabs = s_netPrefabs.ToArray();
        return roomSystems;
    }

    // The viewer's map systems: the arena's, with the effects of the kinds' own parts and the kinds' rows in the impact
    // sound table.
    static GameObject MapSystems(Transform prefabs)
    {
        var mapSystems = Object.Instantiate(Scene.Room.MapSystemsPrefab, prefabs);
        mapSystems.name = "UnitViewerMapSystems";
        mapSystems.GetComponentInChildren<ExplosionManager>(true).ExplosionPrefabs.AddRange(s_explosions);
        var impacts = mapSystems.GetComponentInChildren<RALRENOR.Audio.CombatImpactAudioManager>(true);
        impacts.EntityTypes = new Dictionary<EntityType, RALRENOR.Audio.CombatImpactAudioManager.EntityAudioHitPair>(impacts.EntityTypes);
        foreach (var kind in Kinds)
            impacts.EntityTypes[(EntityType)System.Enum.Parse(typeof(EntityType), kind[0].ToString() == "ScatterSpikes" ? "SpikesTrap" : kind[0].ToString())] = new RALRENOR.Audio.CombatImpactAudioManager.EntityAudioHitPair();
        return mapSystems;
    }

    // The kinds' prefabs, made as the cards' are (Arena.CardPrefab: with their own parts), with the sheet values of their
    // kindred cards and their own special values.
    static void EntityPrefabs(Transform prefabs)
    {
        s_explosions = new List<GameObject>();
        s_netPrefabs = new List<NetEntity>(Arena.NetPrefabs);
        foreach (var kind in Kinds)
        {
            var prefab = Arena.CardPrefab(CardName.Invalid, (System.Type)kind[1], prefabs, s_explosions, (string)kind[0]);
            var kin = (Entity)Arena.NetPrefabs[(int)(CardName)kind[2]];
            var entity = (Entity)prefab;
            entity.AllBattleStats = ScriptableObject.CreateInstance<RALRENOR.Units.Data.BattleStatLevels>();
            foreach (var stats in kin.AllBattleStats.BattleStats)
                entity.AllBattleStats.BattleStats.Add(Object.Instantiate(stats));
            Arena.Specials(entity);
            s_netPrefabs.Add(prefab);
        }
    }

    // The viewer's NetManager, in its room systems: it wakes as the viewer's room loads (the boot scene's systems hold it
    // for the realm, Online.cs; woken before the viewer's room, it seats the gods after they have entered the game).
    internal static void NetManagerInRoom()
    {
        var netManager = Scene.Systems.GetComponentInChildren<NetManager>(true);
        netManager.transform.SetParent(Scene.Room.RoomSystemsPrefab.transform, false);
        netManager.transform.SetAsFirstSibling();
    }

    // The entity kinds that have a class and an EntityType but no card, so that no match casts them: the viewer's spawn
    // points take their prefabs. Each prefab holds the sheet values of a kindred card (the shipped sheet has no row
    // for these kinds).
    internal static readonly object[][] Kinds =
    {
        new object[] { "Witch", typeof(Witch), CardName.Wizard },
        new object[] { "IceGolem", typeof(IceGolem), CardName.Giant },
        new object[] { "WarBot", typeof(WarBot), CardName.Wizard },
        new object[] { "Archer", typeof(Archer), CardName.Wizard },
        new object[] { "Reaver", typeof(Reaver), CardName.Warrior },
        new object[] { "HammerKnight", typeof(HammerKnight), CardName.Warrior },
        new object[] { "Behemoth", typeof(Behemoth), CardName.Hulk },
        new object[] { "FleshLobber", typeof(FleshLobber), CardName.Wizard },
        new object[] { "DemonWorm", typeof(DemonWorm), CardName.Demon_Mage },
        new object[] { "PestilenceLauncher", typeof(PestilenceLauncher), CardName.Cannon },
        new object[] { "RiftBombard", typeof(RiftBombard), CardName.CoffinCannon },
        new object[] { "ScatterSpikes", typeof(ScatterSpikeTrap), CardName.Spikes },
    };

    // The opponent god that the viewer spawns through the network (PhotonNetwork.Instantiate loads it by name).
    static ViewerGod ViewerGodPrefab(Transform prefabs)
    {
        var god = NewObject("ViewerGod", prefabs);
        god.AddComponent<PhotonView>();
        var viewerGod = god.AddComponent<ViewerGod>();
        // Where the mana it wins flies to, and the orbs that fly.
        viewerGod.ChestLocator = NewObject("Chest", god.transform);
        viewerGod.ChestLocator.transform.localPosition = new Vector3(0f, 1f, 0f);
        viewerGod.ManaFloatingEffect = NewObject("ManaOrb", prefabs);
        viewerGod.ManaFloatingData = ScriptableObject.CreateInstance<LootShooterData>();
        viewerGod.ManaFloatingData.MinTime = viewerGod.ManaFloatingData.MaxTime = 1f;
        var flat = new List<AnimationCurve> { AnimationCurve.Constant(0f, 1f, 0f) };
        viewerGod.ManaFloatingData.SpeedCurve = viewerGod.ManaFloatingData.XOffsetCurve = viewerGod.ManaFloatingData.YOffsetCurve = viewerGod.ManaFloatingData.ZOffsetCurve = flat;
        viewerGod.ManaFloatingData.ScaleOutCurve = AnimationCurve.Constant(0f, 1f, 0f);
        Resources.Register(god.name, god);
        return viewerGod;
    }

    static GameObject NewObject(string name, Transform parent)
    {
        return Scene.NewObject(name, parent);
    }

    static T Add<T>(string name, Transform parent) where T : Component
    {
        return Scene.Add<T>(name, parent);
    }
}
