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
        // The gameplay data that a unit's landing reads (the auto-gib distance off the NavMesh and its damage).
        if (Scene.CommonData.GameData == null)
        {
            Scene.CommonData.GameData = ScriptableObject.CreateInstance<GameData>();
            Scene.CommonData.GameData.AutoGibDamage = new GameData.TakeDamageInfo();
        }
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
        // Not the Tower Destroyer, a unit card whose prefab is a tower (the hand can't aim it): it has a tower spawn point.
        decks.HumanCardList.UnitCards.RemoveAll(card => card.Data.EntityPrefabs[0] is Tower);
        var netManager = roomSystems.GetComponentInChildren<NetManager>(true);
        netManager.Entities = ScriptableObject.CreateInstance<NetEntityList>();
        netManager.Entities.EntityPrefabs = s_netPrefabs.ToArray();
        return roomSystems;
    }

    // The viewer's map systems: the arena's, with the status effects' index for the network, the effects and summoned
    // formations of the entities' own parts, and the kinds' rows in the impact sound table.
    static GameObject MapSystems(Transform prefabs)
    {
        var mapSystems = Object.Instantiate(Scene.Room.MapSystemsPrefab, prefabs);
        mapSystems.name = "UnitViewerMapSystems";
        Add<StatusEffectClientManager>("StatusEffectClientManager", mapSystems.transform);
        mapSystems.GetComponentInChildren<ExplosionManager>(true).ExplosionPrefabs.AddRange(s_explosions);
        var formations = mapSystems.GetComponentInChildren<FormationManager>(true);
        var all = new List<GameObject>(formations.Formations);
        foreach (var prefab in s_netPrefabs)
        {
            var summon = prefab.GetComponent<SummonProperties>();
            if (summon != null)
                all.Add(summon.Formation);
        }
        formations.Formations = all.ToArray();
        var impacts = mapSystems.GetComponentInChildren<RALRENOR.Audio.CombatImpactAudioManager>(true);
        impacts.EntityTypes = new Dictionary<EntityType, RALRENOR.Audio.CombatImpactAudioManager.EntityAudioHitPair>(impacts.EntityTypes);
        foreach (var kind in Kinds)
            impacts.EntityTypes[(EntityType)System.Enum.Parse(typeof(EntityType), kind[0].ToString() == "ScatterSpikes" ? "SpikesTrap" : kind[0].ToString())] = new RALRENOR.Audio.CombatImpactAudioManager.EntityAudioHitPair();
        return mapSystems;
    }

    // The entities' own parts: the cards' prefabs (Arena.CardPrefab) get them, and the kinds' prefabs are made, with
    // the sheet values of their kindred cards.
    static void EntityPrefabs(Transform prefabs)
    {
        s_explosions = new List<GameObject>();
        s_netPrefabs = new List<NetEntity>(Arena.NetPrefabs);
        foreach (var prefab in Arena.NetPrefabs)
        {
            Parts(prefab, prefabs, s_explosions);
            if (prefab is RALRENOR.Units.Unit)
                Moves((RALRENOR.Units.Unit)prefab);
            if (prefab is Entity)
                Specials((Entity)prefab);
        }
        // What the parts spawn: the Necromancer's minions, the Risen Crypt's skeletons, Fortify's beams.
        Arena.NetPrefabs[(int)CardName.Necromancer].GetComponent<SummonProperties>().Minion = Arena.NetPrefabs[(int)CardName.Necro_Spawn];
        ((RisenCrypt)Arena.NetPrefabs[(int)CardName.RisenCrypt]).UnitToSpawn = (Entity)Arena.NetPrefabs[(int)CardName.Skeleton];
        ((FortifySpell)Arena.NetPrefabs[(int)CardName.Fortify]).SpawnedEntity = Arena.NetPrefabs[(int)CardName.FortifyAttacker];
        foreach (var kind in Kinds)
        {
            var prefab = KindPrefab((string)kind[0], (System.Type)kind[1], prefabs, s_explosions);
            var kin = (Entity)Arena.NetPrefabs[(int)(CardName)kind[2]];
            var entity = (Entity)prefab;
            entity.AllBattleStats = ScriptableObject.CreateInstance<RALRENOR.Units.Data.BattleStatLevels>();
            foreach (var stats in kin.AllBattleStats.BattleStats)
                entity.AllBattleStats.BattleStats.Add(Object.Instantiate(stats));
            if (entity is RALRENOR.Units.Unit)
                Moves((RALRENOR.Units.Unit)entity);
            Specials(entity);
            s_netPrefabs.Add(prefab);
        }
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

    // A kind's prefab: what every card's entity prefab holds (Arena.CardPrefab), under the kind's name, and the kind's
    // own parts.
    internal static NetEntity KindPrefab(string name, System.Type type, Transform prefabs, List<GameObject> explosions)
    {
        var entity = Arena.CardPrefab(CardName.Invalid, type, prefabs);
        entity.name = name;
        var asEntity = (Entity)entity;
        asEntity.SpreadsheetName = name.ToLower();
        var projectileUnit = entity as ProjectileUnit;
        if (projectileUnit != null)
            Rename(projectileUnit.ProjectilePrefab, name + "Projectile");
        var projectileTower = entity as ProjectileTower;
        if (projectileTower != null)
            Rename(projectileTower.ProjectilePrefab, name + "Projectile");
        var tower = entity as Tower;
        if (tower != null)
            tower.DestroyedVisualsPrefab.name = name + "Destroyed";
        Parts(entity, prefabs, explosions);
        return entity;
    }

    // A projectile prefab under its kind's name: ProjectileManager loads it from Resources by name.
    static void Rename(GameObject projectile, string name)
    {
        projectile.name = name;
        Resources.Register(name, projectile);
    }

    // What an entity class reads of its own prefab beyond what every card's prefab holds: effects, projectiles,
    // beams, status effects, the minions it summons. Explosions that ExplosionManager plays by name go into its list.
    public static void Parts(NetEntity entity, Transform prefabs, List<GameObject> explosions)
    {
        var go = entity.gameObject;
        var renderer = go.GetComponent<RALRENOR.Units.Renderers.BasicUnitRenderer>();
        if (renderer != null)
            renderer.ExplosionPrefab = Blast(entity.name + "Explosion", prefabs, explosions); // where its shot lands, or it blows up
        var warCleric = entity as WarCleric;
        if (warCleric != null)
        {
            warCleric.PulseVisual = Pulse(go.transform, 4f);
            warCleric.WarClericHeal = NewObject("WarClericHeal", prefabs);
        }
        var bomber = entity as Bomber;
        if (bomber != null)
            bomber.BomberDeath = NewObject("BomberDeath", prefabs);
        var lich = entity as Lich;
        if (lich != null)
        {
            lich.LichBeam = Add<ArcReactor_Arc>("LichBeam", prefabs);
            lich.BeamCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            lich.ParticleAttractPoint = go.transform;
            lich.DeathSpawnLocation = go.transform;
            lich.LichDeath = Add<ParticleSystem>("LichDeath", go.transform);
        }
        var demonMage = entity as DemonMage;
        if (demonMage != null)
        {
            demonMage.OrbVisuals = NewObject("Orb", prefabs);
            demonMage.ChannelingPosition = NewObject("ChannelingPosition", go.transform).transform;
            demonMage.ChannelingEffect = Add<ParticleSystem>("ChannelingEffect", prefabs);
            demonMage.DemonLightning = Add<ArcReactor_Arc>("DemonLightning", prefabs);
            demonMage.TeleportArc = Add<ArcReactor_Arc>("TeleportArc", prefabs);
            demonMage.ChargeUpCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            demonMage.CastedScaleInCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            demonMage.BeamCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        }
        var demonLord = entity as DemonLord;
        if (demonLord != null)
        {
            demonLord.SwipeEffect = Add<ParticleSystem>("Swipe", prefabs);
            demonLord.LandingExplosion = Blast<Explosion>("DemonLanding", prefabs, explosions);
            demonLord.DivebombOffsetCurve = AnimationCurve.Constant(0f, 1f, 0f);
            demonLord.DiveSpeed = 4f;
            demonLord.SpawnRiseSpeed = 2f;
            demonLord.SpawnRiseDeceleration = 1f;
        }
        var necromancer = entity as Necromancer;
        if (necromancer != null)
        {
            var summon = go.AddComponent<SummonProperties>();
            summon.Formation = FormationPrefab("Formation_Necro", prefabs, Vector3.zero, new Vector3(-0.3f, 0f, -0.3f), new Vector3(0.3f, 0f, -0.3f), new Vector3(0f, 0f, -0.6f),
                new Vector3(-0.6f, 0f, -0.6f), new Vector3(0.6f, 0f, -0.6f), new Vector3(-0.3f, 0f, -0.9f), new Vector3(0.3f, 0f, -0.9f), new Vector3(0f, 0f, -1.2f), new Vector3(-0.6f, 0f, -1.2f), new Vector3(0.6f, 0f, -1.2f));
            necromancer.MovementFormation = summon.Formation;
        }
        var horror = entity as UndyingHorror;
        if (horror != null)
        {
            var cocoon = Add<UndyingHorrorCocoon>("Cocoon", prefabs);
            cocoon.CocoonAnimator = cocoon.gameObject.AddComponent<Animator>();
            cocoon.CocoonAnimator.runtimeAnimatorController = CocoonAnimations();
            cocoon.SpawnCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            cocoon.ScaleUpTime = 0.2f;
            cocoon.HatchExplosion = Blast<Explosion>("CocoonHatch", prefabs, explosions);
            cocoon.PopInEffect = Blast<Explosion>("CocoonPopIn", prefabs, explosions);
            cocoon.ExplosionPoint = cocoon.transform;
            horror.HorrorCocoon = cocoon;
            horror.HorrorBody = Add<UndyingHorrorBody>("HorrorBody", prefabs);
            horror.HorrorBody.FlightTime = 0.4f;
            horror.CocoonExplosion = Blast<Explosion>("CocoonBurst", prefabs, explosions);
            horror.DripEffect = Add<ParticleSystem>("Drip", go.transform);
            horror.RisingDripEffect = Add<ParticleSystem>("RisingDrip", go.transform);
            horror.SpawnRiseSpeed = 1f;
            horror.RiseDecelearation = 4f;
        }
        var witch = entity as Witch;
        if (witch != null)
        {
            witch.WitchSpawnEffect = Blast("WitchRise", prefabs, explosions);
            witch.WitchDeath = NewObject("WitchDeath", prefabs);
            var skull = Projectile<WitchSkull>("WitchSkull", prefabs);
            skull.Visuals = NewObject("SkullVisuals", skull.transform);
            skull.FlySpeed = 2f;
            witch.ProjectilePrefab = skull.gameObject;
            witch.AttackStatusEffect = Effect("Hexed", 5f, AttributeModifier.ModifierType.Slow, 0.5f, prefabs);
        }
        var golem = entity as IceGolem;
        if (golem != null)
        {
            golem.UnbrokenIceSpike = NewObject("IceSpike", prefabs);
            RuntimePerformanceConfigs.Instance.Desktop.IceGolemBrokenSpike = NewObject("IceSpikeBroken", prefabs);
            golem.DeathGibs = NewObject("IceGibs", prefabs);
            golem.ProjectilePrefab = Projectile<IceGolemAttack>("IceShot", prefabs).gameObject;
            var aura = go.AddComponent<StatusEffectArea>();
            aura.Status = Effect("Chilled", 1f, AttributeModifier.ModifierType.Slow, 0.5f, prefabs);
            aura.Indefinite = true;
        }
        var warBot = entity as WarBot;
        if (warBot != null)
        {
            warBot.SpineTransform = NewObject("Spine", go.transform).transform;
            warBot.ProjectileLaunchPoint = warBot.SpineTransform;
            var laser = Projectile<Laser>("Laser", prefabs);
            laser.LaserBeam = Add<ArcReactor_Arc>("LaserBeam", prefabs);
            laser.BeamCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            laser.LaserRadius = 0.1f;
            warBot.ProjectilePrefab = laser.gameObject;
            warBot.WarbotVisuals = Add<WarBotTargettingVisuals>("Reticle", prefabs);
            warBot.WarbotVisuals.particleEffect = warBot.WarbotVisuals.gameObject.AddComponent<ParticleSystem>();
            warBot.ChargeUpEffect = Add<ParticleSystem>("ChargeUp", go.transform);
            warBot.OverheatEffect = Add<ParticleSystem>("Overheat", go.transform);
            warBot.SparkEffect = Add<ParticleSystem>("Sparks", go.transform);
            warBot.SmokeEffectLarge = Add<ParticleSystem>("SmokeLarge", go.transform);
            warBot.SmokeEffectSmall = Add<ParticleSystem>("SmokeSmall", go.transform);
            warBot.DeathExplosion = Blast<Explosion>("WarBotBlast", prefabs, explosions);
            warBot.LanceTime = 0.1f;
            warBot.LineOfSightTimer = 1f;
            warBot.TrackingSpeedMultiplier = 1f;
            warBot.UpperTargetAngleLimit = 60f;
            warBot.LowerTargetAngleLimit = 60f;
            warBot.TargetInFrontAngleLimit = 10f;
            warBot.MinInterval = 5f;
            warBot.MaxInterval = 5f;
        }
        var hammerKnight = entity as HammerKnight;
        if (hammerKnight != null)
            hammerKnight.attackParticleEffect = Add<ParticleSystem>("HammerImpact", go.transform);
        var fleshLobber = entity as FleshLobber;
        if (fleshLobber != null)
        {
            fleshLobber.RocksPrefab = NewObject("LobberRocks", prefabs);
            go.AddComponent<DeathOMaticScript>();
        }
        var demonWorm = entity as DemonWorm;
        if (demonWorm != null)
        {
            demonWorm.RocksPrefab = NewObject("WormRocks", prefabs);
            go.AddComponent<DeathOMaticScript>();
            demonWorm.AttackStatusEffect = Effect("Burning", 3f, AttributeModifier.ModifierType.DamageOverTime, 1f, prefabs);
        }
        if (entity is TowerDestroyer)
            ((TowerDestroyer)entity).Target = ProjectileTower.TargetType.Tower; // it shoots at towers
        var riftBombard = entity as RiftBombard;
        if (riftBombard != null)
            riftBombard.VoidEffect = Add<ParticleSystem>("Void", go.transform);
        var fortifyAttacker = entity as FortifyAttacker;
        if (fortifyAttacker != null)
        {
            fortifyAttacker.ChildParticles = new[] { Add<ParticleSystem>("Shield", go.transform) };
            go.AddComponent<RALRENOR.Pathfinding.ImmoblePathFinder>(); // it hangs over its tower
        }
        var crypt = entity as RisenCrypt;
        if (crypt != null)
        {
            crypt.SpawnPositions = new List<Transform> { NewObject("SpawnPosition", go.transform).transform };
            crypt.SpawnPositions[0].localPosition = new Vector3(0f, 0f, 0.4f);
            crypt.EffectToScale = NewObject("Glow", go.transform);
            crypt.EffectMinScale = 0.5f;
            crypt.EffectMaxScale = 1f;
        }
        var totem = entity as RageTotem;
        if (totem != null)
        {
            totem.StatusEffectToUse = Effect("Enraged", 5f, AttributeModifier.ModifierType.DamageIncrease, 0f, prefabs);
            totem.StatusEffectToUse.AttributeModifiers.Add(new AttributeModifier { TypeOfModifier = AttributeModifier.ModifierType.MoveSpeedIncrease });
            totem.StatusEffectToUse.AttributeModifiers.Add(new AttributeModifier { TypeOfModifier = AttributeModifier.ModifierType.AttackSpeedIncrease });
            totem.VisualField = NewObject("Field", go.transform);
            totem.FireMesh = Add<MeshRenderer>("Fire", go.transform);
            totem.FireMesh.sharedMaterial = new Material(Shader.Find("Standard"));
            totem.TotemMesh = Add<MeshRenderer>("Totem", go.transform);
            totem.TotemMesh.sharedMaterial = new Material(Shader.Find("Standard"));
            totem.FireColors = new RageTotemColorSet();
            totem.VoidColors = new RageTotemColorSet();
            totem.BurstEffect = Add<ParticleSystem>("Burst", go.transform);
            totem.UsesRoot = NewObject("TotemUses", go.transform).transform;
            totem.UsesText = Add<TMPro.TextMeshPro>("UsesText", totem.UsesRoot);
        }
        var electricity = entity as ElectricityTower;
        if (electricity != null)
        {
            electricity.LightningEmitters = new[] { NewObject("Emitter", go.transform).transform };
            electricity.LightningPrefab = Add<DigitalRuby.ThunderAndLightning.LightningBoltPrefabScript>("ElectricBolt", prefabs).gameObject;
        }
        var lightning = entity as LightningTrap;
        if (lightning != null)
        {
            lightning.LightningPrefab = Add<DigitalRuby.ThunderAndLightning.LightningBoltPrefabScript>("LightningStrike", prefabs).gameObject;
            lightning.LightningParticleEffect = NewObject("LightningSparks", prefabs);
        }
        var trigger = go.GetComponentInChildren<TrapTrigger>(true);
        if (trigger != null)
            trigger.GetComponent<Collider>().isTrigger = true; // an enemy walking into it sets the trap off
        var statusTrap = entity as StatusEffectTrap;
        if (statusTrap != null)
            statusTrap.StatusEffectToApply = Effect("ManaCatalysed", 5f, AttributeModifier.ModifierType.ManaCatalyst, 0f, prefabs);
        var catalyst = entity as ManaCatalyst;
        if (catalyst != null)
        {
            catalyst.TriggerEffect = Add<ParticleSystem>("CatalystTrigger", prefabs);
            catalyst.ExplosionEffect = Add<ParticleSystem>("CatalystBurst", prefabs);
        }
        var scatter = entity as ScatterSpikeTrap;
        if (scatter != null)
        {
            scatter.ScatterObject = Add<MegaScatterObject>("Scatter", go.transform);
            scatter.ScatterObject.shape = NewObject("ScatterShape", scatter.ScatterObject.transform);
            for (int i = 0; i < 4; i++)
                Add<Spike>("Spike" + i, scatter.ScatterObject.transform).gameObject.AddComponent<Animator>();
            scatter.SpecialHitSpike = Add<Spike>("HitSpike", prefabs);
            scatter.SpecialHitSpike.gameObject.AddComponent<Animator>();
        }
        var fireFromSky = entity as FireFromSkySpell;
        if (fireFromSky != null)
        {
            fireFromSky.FireballPrefab = Add<FireFromSkyFireball>("Fireball", prefabs).gameObject;
            fireFromSky.FireballPrefab.GetComponent<FireFromSkyFireball>().AudioEvent = new AK.Wwise.Event();
            fireFromSky.FireballPrefab.AddComponent<SphereCollider>().radius = 0.2f;
            fireFromSky.FireballPrefab.AddComponent<Rigidbody>();
        }
        var fortify = entity as FortifySpell;
        if (fortify != null)
        {
            fortify.PulseVisual = Pulse(go.transform, 5f);
            fortify.PulseDelay = 0.5f;
            fortify.DestroyDelay = 3f; // the pulse outlives the spell's own effect
        }
        if (fortify != null)
            fortify.FriendlyStatus = Effect("Fortified", 5f, AttributeModifier.ModifierType.DamageReduction, 0f, prefabs);
        var statusSpell = entity as StatusEffectSpell;
        if (statusSpell != null && fortify == null)
        {
            statusSpell.EnemyStatus = Effect("Shrouded", 5f, AttributeModifier.ModifierType.Slow, 0f, prefabs);
            statusSpell.EnemyStatus.AttributeModifiers.Add(new AttributeModifier { TypeOfModifier = AttributeModifier.ModifierType.DamageOverTime });
        }
    }

    // The moves of a unit's own goals in its animator (Arena.CardPrefab's, which spawns, idles and attacks): each a state
    // that the renderer's trigger enters, whose clip sends the events that the goal waits for.
    static void Moves(RALRENOR.Units.Unit unit)
    {
        var animator = unit.GetComponent<Animator>();
        if (animator == null || animator.runtimeAnimatorController == null)
            return;
        var controller = animator.runtimeAnimatorController;
        var spawn = System.Array.Find(controller.animationClips, clip => clip.name == "Spawn");
        if (unit is Witch)
            spawn.events = new[] { UnitEvent("bobStarted", 0.5f), UnitEvent("cackle", 0.6f), UnitEvent("SpawnComplete", 1f) };
        if (unit is DemonLord)
        {
            spawn.events = new[] { UnitEvent("leaveGround", 0.1f), UnitEvent("riseFinished", 0.8f), UnitEvent("SpawnComplete", 1f) };
            Move(controller, "Launch", 1f, UnitEvent("leaveGround", 0.2f), UnitEvent("launchComplete", 0.8f));
            Move(controller, "Divebomb", 0.5f, UnitEvent("divebombStart", 0.1f));
            Move(controller, "EndDivebomb", 0.5f, UnitEvent("landingComplete", 0.4f));
            Move(controller, "Land", 0.6f, UnitEvent("landingStart", 0.1f), UnitEvent("landingComplete", 0.5f));
            Move(controller, "EndLand", 0.3f);
        }
        if (unit is IceGolem)
        {
            unit.GetComponent<RALRENOR.Units.Renderers.BasicUnitRenderer>().AttackAnimNames = new[] { "Attack", "Attack2" };
            Move(controller, "Attack2", 0.6f, UnitEvent("meleeAttack", 0.3f), UnitEvent("attackFinished", 0.6f));
        }
        if (unit is Necromancer)
            Move(controller, "Summon", 1f, UnitEvent("summonStarted", 0.3f), UnitEvent("summonFinished", 0.8f));
        // A charge (a Skeleton's leap too) and its blow.
        Move(controller, "Charge", 0.5f);
        Move(controller, "ChargeAttack", 0.6f, UnitEvent("meleeAttack", 0.3f), UnitEvent("attackFinished", 0.6f));
    }

    // A move that a trigger of its name enters from any state, back to idle when its clip ends.
    static void Move(RuntimeAnimatorController controller, string name, float length, params AnimationEvent[] events)
    {
        var clip = new AnimationClip { name = name, length = length };
        clip.events = events;
        controller.AddParameter(name, AnimatorControllerParameterType.Trigger);
        controller.AddState(name, 0f, false, clip);
        controller.AddTransition(null, name, -1f, name, AnimatorConditionMode.If, 0f);
        controller.AddTransition(name, "Idle", 1f);
    }

    // An animation event that the unit's renderer passes on to the goals listening for it.
    static AnimationEvent UnitEvent(string name, float time)
    {
        return new AnimationEvent { functionName = "OnAnimEventTriggered", stringParameter = name, time = time };
    }

    // The values that an entity's own moves read and the shipped sheet leaves empty (the viewer reads its own sheet,
    // "UnitViewer", which the shipped data lacks, so its entities keep their prefabs' values): the keywords of the
    // chargers, the crypt's spawning, the totem's rage, the catalyst's uses and mana, the horror's cocoon, the demon
    // lord's dive, and the kinds' own attacks.
    static void Specials(Entity entity)
    {
        if (entity is Skeleton || entity is HammerKnight)
            entity.KeywordStats.Charger = true;
        if (entity is FortifyAttacker)
            entity.KeywordStats.NoPathfinder = true;
        foreach (var stats in entity.AllBattleStats.BattleStats)
        {
            if (entity is Skeleton || entity is HammerKnight)
            {
                stats.UnitChargeRange = 2.5f;
                stats.UnitChargeRangeMin = 1f;
                stats.ChargeModifier = 2f;
            }
            if (entity is RisenCrypt)
            {
                stats.MinionSpawnTime = 8f;
                stats.MinionSpawnCap = 2;
            }
            if (entity is RageTotem)
            {
                stats.UnitAttackStrengthMin = stats.UnitAttackStrengthMax = 10f;
                stats.EnrageMovement = 0.3f;
                stats.EnrageAttackSpeed = 0.3f;
                stats.EnrageDamageIncrease = 0.5f;
                stats.StatusEffectDuration = 5f;
            }
            if (entity is ManaCatalyst)
            {
                stats.NumUses = 2;
                stats.ResetTime = 2f;
                stats.UnitAttackMaxRange = 1f;
                stats.ManaPerUnit = 1f;
                stats.StatusEffectDuration = 5f;
            }
            if (entity is UndyingHorror)
            {
                stats.CocoonHealth = 10f;
                stats.RespawnTime = 5f;
                stats.SecondaryAttackRadius = 1f;
                stats.SecondaryAttackStrength = 3f;
            }
            if (entity is DemonLord)
            {
                stats.UnitChargeRange = 3f;
                stats.ChargeModifier = 2f;
                stats.SecondaryAttackRange = 5f;
                stats.SecondaryAttackRadius = 1.5f;
                stats.SecondaryAttackStrength = 5f;
            }
            if (entity is IceGolem)
            {
                stats.UnitAttackMaxRange = stats.UnitEngagementRange = 2.5f;
                stats.SecondaryAttackRange = 1f;
                stats.SecondaryAttackStrength = 3f;
                stats.SecondaryAttackStartup = stats.SecondaryAttackTime = 0.5f;
                stats.HealthDrainTime = 60f;
                stats.RadiusIncreaseMin = 0.5f;
                stats.RadiusIncreaseMax = 1.5f;
                stats.RadiusIncreaseTime = 5f;
            }
            if (entity is WarBot)
            {
                stats.SecondaryAttackRadius = 3f;
                stats.FiringTimer = 2f;
                stats.DamageRadius = 0.1f;
                stats.MaxTargets = 2;
                stats.FlightTurnSpeed = 360f;
            }
            if (entity is FortifyAttacker)
                stats.HealthDrainTime = 8f; // it fades with the spell
            if (entity is Bomber)
            {
                stats.UnitAttackStrengthMin = stats.UnitAttackStrengthMax = 4f;
                stats.TowerAttackStrengthMin = stats.TowerAttackStrengthMax = 4f;
            }
            if (entity is WarCleric)
                stats.UnitAttackMaxRange = 1.5f; // the healing pulse's reach
            if (entity is TowerDestroyer)
                stats.UnitAttackMaxRange = stats.TowerAttackMaxRange = 6f;
            if (entity is Trap && stats.UnitAttackMinRange <= 0f)
                stats.UnitAttackMinRange = stats.UnitAttackMaxRange; // the trigger's reach
        }
    }

    // The cocoon's animator: it idles, and hatching plays the clip whose event tells the cocoon it has hatched.
    static RuntimeAnimatorController CocoonAnimations()
    {
        var hatch = new AnimationClip { name = "Hatch", length = 0.5f };
        hatch.events = new[] { new AnimationEvent { functionName = "_onAnimEventTriggered", time = 0.4f } };
        var controller = new RuntimeAnimatorController();
        controller.AddParameter("Hatch", AnimatorControllerParameterType.Trigger);
        controller.AddState("Idle", 1f, true);
        controller.AddState("Hatch", 0f, false, hatch);
        controller.AddTransition("Idle", "Hatch", -1f, "Hatch", AnimatorConditionMode.If, 0f);
        return controller;
    }

    // A healing or shielding pulse: the ring that grows from the caster at its speed.
    static PulseVisual Pulse(Transform parent, float speed)
    {
        var ring = Add<MeshRenderer>("HealAOE", parent);
        ring.sharedMaterial = new Material(Shader.Find("Standard"));
        return new PulseVisual { LowQualityObject = ring.gameObject, PulseSpeed = speed, FadeOutCurve = AnimationCurve.Constant(0f, 1f, 1f), SpeedSlowCurve = AnimationCurve.Constant(0f, 1f, 1f) };
    }

    // A formation template whose children are its slots (the first where the leader stands).
    static GameObject FormationPrefab(string name, Transform prefabs, params Vector3[] slots)
    {
        var formation = Add<Formation>(name, prefabs);
        formation.CatchUpSpeedRatio = 1.5f;
        formation.SlowDownAmount = 0.5f;
        formation.CatchUpDistanceCutoff = 5f;
        formation.SpawnTarget = RALRENOR.Units.Formation.PreferredSpawnTarget.Tower;
        foreach (var slot in slots)
            NewObject("Slot", formation.transform).transform.localPosition = slot;
        return formation.gameObject;
    }

    // A projectile that ProjectileManager loads from Resources by name.
    static T Projectile<T>(string name, Transform prefabs) where T : RALRENOR.Projectiles.Projectile
    {
        var projectile = Add<SphereCollider>(name, prefabs);
        projectile.radius = 0.05f;
        projectile.gameObject.AddComponent<Rigidbody>();
        var component = projectile.gameObject.AddComponent<T>();
        Resources.Register(name, component);
        return component;
    }

    // An effect that ExplosionManager plays by name.
    static GameObject Blast(string name, Transform prefabs, List<GameObject> explosions)
    {
        var blast = NewObject(name, prefabs);
        explosions.Add(blast);
        return blast;
    }

    static T Blast<T>(string name, Transform prefabs, List<GameObject> explosions) where T : Component
    {
        return Blast(name, prefabs, explosions).AddComponent<T>();
    }

    // A status effect that an attack or an area gives: one attribute modifier, on units and towers alike.
    static StatusEffect Effect(string name, float seconds, AttributeModifier.ModifierType type, float amount, Transform prefabs)
    {
        var effect = Add<StatusEffect>(name, prefabs);
        effect.EffectName = name;
        effect.Time = seconds;
        effect.AttributeModifiers = new List<AttributeModifier> { new AttributeModifier { TypeOfModifier = type, Amount = amount } };
        effect.TowerAttributeModifiers = new List<AttributeModifier> { new AttributeModifier { TypeOfModifier = type, Amount = amount } };
        return effect;
    }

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
