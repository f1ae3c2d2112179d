// The arena part of the first scene: the practice menu states, the offline room's states and system prefabs, the
// tables that the arena scenes hold (one for each faction's map and the neutral table of a versus room: two seats
// with four regions each, flag-tower spots, camera anchors), each faction's stronghold, the AI god prefab, and the card
// prefabs and data that the decks name (Decks.txt). Missing art is a blank placeholder.
using System;
using System.Collections.Generic;
using System.IO;
using RALRENOR;
using RALRENOR.AI;
using RALRENOR.AI.Sim;
using RALRENOR.Data;
using RALRENOR.Entities;
using RALRENOR.GameModes;
using RALRENOR.GameModes.Trials;
using RALRENOR.GameStates;
using RALRENOR.Maps;
using RALRENOR.Net;
using RALRENOR.OptNet;
using RALRENOR.Pathfinding;
using RALRENOR.Projectiles;
using RALRENOR.Rules;
using RALRENOR.UI;
using RALRENOR.UI.Controllers;
using RALRENOR.Units;
using RALRENOR.Units.Data;
using RALRENOR.Units.Renderers;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Builds the arena setup into existing scene objects and prefab roots. Build is the entry point
/// and the only member that fills the public properties. The other static members are helpers. Each
/// one creates new GameObjects under the transform it is given and returns the part the caller
/// wires up. The static fields after FrameEnded keep their values across Build calls, so a second
/// Build reuses the baked path bytes and does not hook the frame callback again.
/// </summary>
public static class Arena
{
    // The tables: one for each faction's map (the practice setup's map toggles and the arena choice pick among them),
    // and the neutral table where a versus room waits for the seats to choose.
    static readonly Faction[] Tables = { Faction.Human, Faction.Undead, Faction.Demon, Faction.Neutral };
    /// <summary>
    /// Used twice: the table's ground box is put on this layer, and PlayerParts sets the player's
    /// input ray mask to 1 &lt;&lt; GroundLayer. The placement ray therefore hits only the table
    /// ground, not regions or entities.
    /// </summary>
    const int GroundLayer = 12; // the table mesh layer (Player, DemonLordPathfinder)
    /// <summary>
    /// Each region's box collider goes on this layer, and RegionManager gets the mask 1 &lt;&lt;
    /// RegionLayer. That mask works out to 1 &lt;&lt; 14 = 16384, the value named in the note on
    /// MediumAgent.
    /// </summary>
    const int RegionLayer = 14;
    /// <summary>
    /// Agent type ids are offsets from this constant. Navigation names id 1 "Medium", 2
    /// "MediumFormation" and 3 "LargeFormation". Unit agents use MediumAgent itself, and
    /// Formation_Single prefers MediumAgent + 1 and falls back to MediumAgent.
    /// </summary>
    const int MediumAgent = 1; // the AI reads the regions on layer mask 16384 (GameRegionManager)
    /// <summary>
    /// The table is 2 * HalfWidth by 2 * HalfDepth, that is 8 by 8, centred on the origin. The
    /// ground box, the NavMesh bounds, the region layout, the camera anchors and the AI grid count
    /// are all derived from these two values. Changing them moves everything together.
    /// </summary>
    const float HalfWidth = 4f;
    /// <summary>
    /// For example, the four regions of a seat sit at x = (i - 1.5) * HalfWidth / 2, which gives
    /// -3, -1, 1 and 3. Each region is 2 wide and 4 deep, so the four tile one half of the table
    /// exactly.
    /// </summary>
    const float HalfDepth = 4f;

    // Each card: its entity class, its specific entity type and its card type (CardName order).
    internal static readonly object[][] Cards =
    {
        new object[] { CardName.Warrior, typeof(Warrior), EntityType.Warrior, CardType.Unit },
        new object[] { CardName.Wizard, typeof(Wizard), EntityType.Wizard, CardType.Unit },
        new object[] { CardName.WarCleric, typeof(WarCleric), EntityType.WarCleric, CardType.Unit },
        new object[] { CardName.Giant, typeof(Giant), EntityType.Giant, CardType.Unit },
        new object[] { CardName.Bomber, typeof(Bomber), EntityType.Bomber, CardType.Unit },
        new object[] { CardName.FortifyAttacker, typeof(FortifyAttacker), EntityType.FortifyAttacker, CardType.Unit },
        new object[] { CardName.TowerDestroyer, typeof(TowerDestroyer), EntityType.TowerDestroyer, CardType.Tower },
        new object[] { CardName.Skeleton, typeof(Skeleton), EntityType.Skeleton, CardType.Unit },
        new object[] { CardName.Necromancer, typeof(Necromancer), EntityType.Necromancer, CardType.Unit },
        new object[] { CardName.Necro_Spawn, typeof(NecroSpawn), EntityType.NecroSpawn, CardType.Unit },
        new object[] { CardName.Lich, typeof(Lich), EntityType.Lich, CardType.Unit },
        new object[] { CardName.Hulk, typeof(Hulk), EntityType.Hulk, CardType.Unit },
        new object[] { CardName.UndyingHorror, typeof(UndyingHorror), EntityType.UndyingHorror, CardType.Unit },
        new object[] { CardName.Demon_Lord, typeof(DemonLord), EntityType.DemonLord, CardType.Unit },
        new object[] { CardName.Demon_Mage, typeof(DemonMage), EntityType.DemonMage, CardType.Unit },
        new object[] { CardName.FlagTower, typeof(FlagTower), EntityType.FlagTower, CardType.Tower },
        new object[] { CardName.Cannon, typeof(CannonTower), EntityType.Cannon, CardType.Tower },
        new object[] { CardName.CoffinCannon, typeof(CoffinCannon), EntityType.CoffinCannon, CardType.Tower },
        new object[] { CardName.Electricity, typeof(ElectricityTower), EntityType.ElectricityTower, CardType.Tower },
        new object[] { CardName.RisenCrypt, typeof(RisenCrypt), EntityType.RisenCrypt, CardType.Tower },
        new object[] { CardName.RageTotem, typeof(RageTotem), EntityType.RageTotem, CardType.Tower },
        new object[] { CardName.Spikes, typeof(SpikesTrap), EntityType.SpikesTrap, CardType.Trap },
        new object[] { CardName.Lightning, typeof(LightningTrap), EntityType.LightningTrap, CardType.Trap },
        new object[] { CardName.ManaCatalyst, typeof(ManaCatalyst), EntityType.ManaCatalystTrap, CardType.Trap },
        new object[] { CardName.FireFromSky, typeof(FireFromSkySpell), EntityType.None, CardType.MajorSpell },
        new object[] { CardName.Fortify, typeof(FortifySpell), EntityType.None, CardType.MinorSpell },
        new object[] { CardName.DarkShroud, typeof(StatusEffectSpell), EntityType.None, CardType.MinorSpell },
    };

    // What the other areas' files build on: the single-player page's state, the room and map systems prefabs, the decks
    // and the card prefabs.
    public static SinglePlayerNavState SinglePlayer { get; private set; }
    /// <summary>
    /// Null until Build has run. Build assigns these last, after every prefab under them has been
    /// wired.
    /// </summary>
    public static GameObject RoomSystems { get; private set; }
    public static GameObject MapSystems { get; private set; }
    /// <summary>
    /// One CardList per faction named in Decks.txt. The AI's default cards and the DeckRepository
    /// are filled from the same dictionary.
    /// </summary>
    public static Dictionary<Faction, CardList> Decks { get; private set; }
    /// <summary>
    /// The first Cards.Length entries are in Cards row order, one prefab per row. That is what
    /// makes netPrefabs[(int)CardName.X] valid, as long as Cards stays in CardName order. The three
    /// strongholds follow after them.
    /// </summary>
    public static List<NetEntity> NetPrefabs { get; private set; }

    /// <summary>
    /// Wires everything in dependency order: menu states, room states, the shared map config and
    /// player parts, the HUD, navigation, the four tables, the card prefabs and hand cards, the
    /// decks, the faction infos, the room systems, the map systems and the AI player. The
    /// parameters are scene objects that are filled in place. Only the public properties and the
    /// registered resources expose what is built here.
    /// </summary>
    public static void Build(Transform prefabs, InRealmState realm, MainMenuState mainMenu, ActiveRoomState room, CommonData data, StaticNavMesh staticNavMesh, Player player, Transform canvas2D, ControllerProviderSO controllers)
    {
        // Both menu states are added as children of the realm state's transform. The ReturnState
        // links below make back from practice setup lead to the single-player page, and back from
        // there lead to the main menu.
        var single = Add<SinglePlayerNavState>("SinglePlayerNavState", realm.transform);
        var practice = Add<SetupPracticeModeState>("SetupPracticeModeState", realm.transform);
        mainMenu.SinglePlayerNavState = single;
        single.ReturnState = mainMenu;
        single.SetupPracticeModeState = practice;
        // The controller prefab lives under prefabs, and its two buttons are its children, so
        // instantiating the prefab copies the buttons with it.
        single.SinglePlayerControllerPrefab = Add<SinglePlayerController>("SinglePlayer", prefabs);
        single.SinglePlayerControllerPrefab.BackButton = Add<Button>("BackButton", single.SinglePlayerControllerPrefab.transform);
        single.SinglePlayerControllerPrefab.PracticeButton = Add<Button>("PracticeButton", single.SinglePlayerControllerPrefab.transform);
        single.SinglePlayerControllerPrefab.AutoDestroy = true; // cleared from the menu scroll as an arena loads, the state makes a new one
        practice.ReturnState = single;
        // PracticeSetup builds the page with its map, opponent and difficulty controls; see that
        // helper.
        practice.ControllerPrefab = PracticeSetup(prefabs);

        // A new room goes creating → in room on success, or to the realm's shared error state on
        // failure.
        var creating = Add<CreatingRoomState>("CreatingRoomState", room.transform);
        var inRoom = Add<InRoomState>("InRoomState", room.transform);
        creating.SuccessState = inRoom;
        creating.ErrorState = realm.ErrorState;
        room.CreateRoomState = creating;
        room.FactionInfoList = realm.FactionInfoList;
        // The mask list is loaded once here and handed on to the AI player and the results page,
        // so all three read the same object.
        room.MaskList = Scene.Data<MaskData>("MaskData.json");

        // A single MapConfig is shared by every table built below. It carries the radius indicator
        // prefab, and the same prefab is also given to the Player by PlayerParts, which is why
        // this has to happen before that call.
        var config = ScriptableObject.CreateInstance<MapConfig>();
        config.RadiusIndicatorPrefab = NewObject("RadiusIndicator", prefabs);
        config.RadiusIndicatorPrefab.AddComponent<RadiusIndicator>();
        // PlayerParts also creates the God prefab and through it the shared ManaOrb object. The AI
        // player's ManaOrbs call later finds that object and reuses it.
        PlayerParts(player, prefabs, config.RadiusIndicatorPrefab);
        var playerData = ScriptableObject.CreateInstance<PlayerDataList>();
        // One colour set per seat, index 0 for seat 0 and index 1 for seat 1, both left at the
        // TeamColors defaults.
        playerData.Colors = new List<TeamColors> { new TeamColors(), new TeamColors() };
        // The layer lists are crossed: seat 0's entities are on layer 10 and it attacks layer 11,
        // and seat 1 the reverse. Each seat's attack mask therefore covers only the other seat's
        // entities.
        playerData.EntityLayers = new List<LayerMask> { 1 << 10, 1 << 11 };
        playerData.AttackLayers = new List<LayerMask> { 1 << 11, 1 << 10 };
        // The HUD is created inactive under the 2D canvas; see Hud.
        Hud(canvas2D, playerData);
        // Registers the agent type and area names and adds the shared NavMesh data before any
        // table or unit prefab refers to them.
        Navigation();
        // One seat scroll prefab is shared by both seats of all four tables.
        var seatScroll = SeatScroll(prefabs);
        // aiCommon is shared by every table's AIMap. Its TacticsData is filled in much later in
        // Build, and the maps see it by reference. aiMaps collects one AIMapData per faction map
        // in Tables order (Human, Undead, Demon); the Neutral table adds none.
        var aiCommon = ScriptableObject.CreateInstance<AIMapCommonData>();
        var aiMaps = new List<AIMapData>();
        var tables = new Dictionary<Faction, SceneData>();
        foreach (var faction in Tables)
            tables[faction] = Table(faction, config, seatScroll, aiCommon, aiMaps, prefabs);
        // The static NavMesh gets the three faction maps' AI data. Neutral is not among them.
        staticNavMesh.MapDatas = aiMaps.ToArray();

        // Filled at the end of the card section with the final prefab list, strongholds included.
        var netList = ScriptableObject.CreateInstance<NetEntityList>();
        var netPrefabs = new List<NetEntity>();
        // Every effect that CardPrefab and Parts create through Blast lands here. The list is
        // later added to the ExplosionManager so it can play those effects by name.
        var explosions = new List<GameObject>();
        foreach (var card in Cards)
        {
            // The prefab's index in netPrefabs equals the row index in Cards, which the lookups by
            // (int)CardName below rely on.
            var prefab = CardPrefab((CardName)card[0], (Type)card[1], prefabs, explosions);
            netPrefabs.Add(prefab);
            // Every row adds its entity type, the flag tower and the spells included (spells add
            // EntityType.None). CardToEntityMap therefore stays aligned with the Cards rows, while
            // the hand card lists below skip the flag tower.
            data.CardToEntityMap.Add((EntityType)card[2]);
            // The flag tower gets a network prefab and a map entry but no hand card.
            // data.EntityData and data.AllCards end up one entry shorter than Cards.
            if ((CardName)card[0] == CardName.FlagTower)
                continue;
            // The hand card object is named "card_" plus the card name, for example
            // "card_Warrior". It has a CursorModel child.
            var element = Add<ChooserWidgetElement>("card_" + card[0], prefabs);
            element.CursorModel = NewObject("CursorModel", element.transform);
            element.Data = ScriptableObject.CreateInstance<ChooserWidgetElementData>();
            element.Data.name = card[0].ToString();
            // The lowercased card name matches the entity's SpreadsheetName, which CardPrefab also
            // lowercases from the same name. For example, "Demon_Lord" becomes "demon_lord" in
            // both places.
            element.Data.GoogleSheetsName = card[0].ToString().ToLower();
            // The specific type and the category from Category are combined with a bitwise or, for
            // example Warrior | Unit. For spells both operands are None.
            element.Data.EntityType = (EntityType)card[2] | Category((CardType)card[3]);
            element.Data.CardType = (CardType)card[3];
            element.Data.EntityPrefabs = new[] { prefab };
            element.Data.NumUnits = 1;
            element.Data.TooltipStatsToShow = TooltipStats((CardType)card[3]);
            // Only unit cards are restricted to spawning on the NavMesh. Towers, traps and spells
            // keep the default spawn behaviour.
            element.Data.SpawningOptions = (CardType)card[3] == CardType.Unit ? ChooserWidgetElementData.SpawnOptions.OnlySpawnOnNavMesh : ChooserWidgetElementData.SpawnOptions.DefaultSpawnBehaviour;
            // EntityData and AllCards are appended together, so their indices stay paired card for
            // card.
            data.EntityData.Add(element.Data);
            data.AllCards.Add(element);
        }
        // What the entities' parts spawn: the Necromancer's minions, the Risen Crypt's skeletons, Fortify's beams.
        netPrefabs[(int)CardName.Necromancer].GetComponent<SummonProperties>().Minion = netPrefabs[(int)CardName.Necro_Spawn];
        ((RisenCrypt)netPrefabs[(int)CardName.RisenCrypt]).UnitToSpawn = (Entity)netPrefabs[(int)CardName.Skeleton];
        ((FortifySpell)netPrefabs[(int)CardName.Fortify]).SpawnedEntity = netPrefabs[(int)CardName.FortifyAttacker];
        // Only the three playable factions get a stronghold. The Neutral table's FactionStronghold
        // is left null further down.
        var strongholds = new Dictionary<Faction, NetEntity>();
        foreach (var faction in new[] { Faction.Human, Faction.Undead, Faction.Demon })
        {
            // Each faction's stronghold: the flag tower that God.OnEnterGame places on each of its seat's regions.
            strongholds[faction] = Object.Instantiate(netPrefabs[(int)CardName.FlagTower], prefabs);
            // For example "HumanStronghold". The three copies are otherwise identical clones of
            // the flag tower prefab.
            strongholds[faction].name = faction + "Stronghold";
            // The strongholds are appended after the card prefabs, so the CardName indices into
            // netPrefabs stay valid. They occupy the last three slots.
            netPrefabs.Add(strongholds[faction]);
        }
        // ToArray takes a snapshot. Prefabs added to netPrefabs after this line would not reach
        // the NetManager's entity list.
        netList.EntityPrefabs = netPrefabs.ToArray();
        // CardVisuals builds the 2D card face and its tooltips, which the desktop hand clones for
        // each card.
        data.ChooserWidget2DVisuals = CardVisuals(prefabs);
        data.BattleSimInfo = Scene.Data<BattleSimInfo>("BattleSimInfo.json");
        // The battle sim info points back at the common data it was loaded into, so it can reach
        // the card data.
        data.BattleSimInfo.CommonData = data;
        data.FactionInfoList = realm.FactionInfoList;
        // War is the only mode with a GameModeData entry.
        data.GameModeDatas = new Dictionary<GameMode, GameModeData> { { GameMode.War, ScriptableObject.CreateInstance<GameModeData>() } };

        var decks = new Dictionary<Faction, CardList>();
        // Each line has the form "Faction: Card Card …". For example, "Undead: Skeleton Lich" maps
        // Faction.Undead to a list of Skeleton and Lich. Lines that begin with '#' and lines that
        // are blank or whitespace are skipped. A line without a colon fails at parts[1], and an
        // unknown faction or card name makes Enum.Parse throw. A later line for the same faction
        // replaces the earlier deck.
        foreach (string line in File.ReadAllLines(Path.Combine(Scene.DataFolder, "Decks.txt")))
        {
            if (line.StartsWith("#") || line.Trim().Length == 0)
                continue;
            string[] parts = line.Split(':');
            var names = new List<CardName>();
            // Splitting on single spaces with RemoveEmptyEntries allows runs of spaces between
            // card names. Other whitespace is passed to Enum.Parse as part of a name.
            foreach (string card in parts[1].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                names.Add((CardName)Enum.Parse(typeof(CardName), card));
            // Only the text before the first colon names the faction, and only the text between
            // the first and second colons is read as cards.
            decks[(Faction)Enum.Parse(typeof(Faction), parts[0])] = CardList.Create(names, data);
        }

        // Each table, Neutral included, gets a faction info that points at its scene data.
        foreach (var faction in Tables)
        {
            var info = new FactionInfoList.FactionInfo();
            info.SceneData = tables[faction];
            // The Neutral table is excluded from random picks. The three faction maps can be
            // chosen at random.
            info.RandomlyChosen = faction != Faction.Neutral;
            // TryGetValue's out argument is set to null when no stronghold exists, which is the
            // case for Neutral.
            strongholds.TryGetValue(faction, out info.FactionStronghold);
            // The entry is written by key, so an existing entry for the faction is replaced.
            realm.FactionInfoList.FactionInfos[faction] = info;
        }

        // Everything under this object lives as long as the room; ActiveRoomState gets it below as
        // RoomSystemsPrefab.
        var roomSystems = NewObject("RoomSystems", prefabs);
        // The NetManager sits on the same object as its PhotonView and holds the entity list that
        // network spawns index into.
        Add<PhotonView>("NetManager", roomSystems.transform).gameObject.AddComponent<NetManager>().Entities = netList;
        Add<NetworkManager>("NetworkManager", roomSystems.transform);
        // Indexing decks by faction throws KeyNotFoundException if Decks.txt has no line for that
        // faction, so all three decks must be present.
        var deckRepository = Add<DeckRepository>("DeckRepository", roomSystems.transform);
        deckRepository.HumanCardList = decks[Faction.Human];
        deckRepository.UndeadCardList = decks[Faction.Undead];
        deckRepository.DemonCardList = decks[Faction.Demon];
        // The reserves list is an empty CardList.
        deckRepository.ReservesCardList = ScriptableObject.CreateInstance<CardList>();
        // GameManager runs the room's matches: it lives as long as the room, while each arena load (an arena choice, a
        // trial's restart) replaces the map systems under it.
        var gm = Add<GameManager>("GameManager", roomSystems.transform);
        // The GameManager gets its own PhotonView so it can take part in room networking.
        gm.gameObject.AddComponent<PhotonView>();
        gm.PlayerDataList = playerData;
        gm.FactionInfoList = realm.FactionInfoList;
        gm.Rewards = ScriptableObject.CreateInstance<XpRewards>();
        // The Choose Faction page is laid out like ChooseArenaPage: one button per faction plus
        // Random, and an AutoPressController with a countdown text.
        gm.ChooseFactionControllerPrefab = Add<ChooseFactionController>("ChooseFaction", prefabs);
        gm.ChooseFactionControllerPrefab.FactionInfoList = realm.FactionInfoList;
        gm.ChooseFactionControllerPrefab.HumanButton = Add<Button>("HumanFactionButton", gm.ChooseFactionControllerPrefab.transform);
        gm.ChooseFactionControllerPrefab.UndeadButton = Add<Button>("UndeadFactionButton", gm.ChooseFactionControllerPrefab.transform);
        gm.ChooseFactionControllerPrefab.DemonButton = Add<Button>("DemonFactionButton", gm.ChooseFactionControllerPrefab.transform);
        gm.ChooseFactionControllerPrefab.RandomButton = Add<Button>("RandomFactionButton", gm.ChooseFactionControllerPrefab.transform);
        // The AutoPressController sits on the page's root object; its countdown text is a child.
        gm.ChooseFactionControllerPrefab.gameObject.AddComponent<AutoPressController>().CountDownTimerText = Add<TextMeshProUGUI>("CountDown", gm.ChooseFactionControllerPrefab.transform);
        gm.ChooseArenaControllerPrefab = ChooseArenaPage(prefabs, realm.FactionInfoList);
        gm.WaitingForPlayersControllerPrefab = Add<Controller>("WaitingForPlayers", prefabs);
        gm.BeginRoundControllerPrefab = BeginNextRoundPage(prefabs);
        // JsonUtility.FromJsonOverwrite replaces only the fields that GameManager.json names and
        // leaves all others as they are. The JSON therefore overrides what was assigned above, but
        // only for the fields it contains.
        JsonUtility.FromJsonOverwrite(File.ReadAllText(Path.Combine(Scene.DataFolder, "GameManager.json")), gm);
        // The room instantiates this prefab. A GameManager created from it is what FrameEnded
        // finds through GameManager.Instance.
        room.RoomSystemsPrefab = roomSystems;
        // Everything under MapSystems is replaced with each arena load; see the note on
        // GameManager.
        var mapSystems = NewObject("MapSystems", prefabs);
        // A card's units spawn in the formation that fits their number (one unit a card here).
        var oneUnit = Add<Formation>("Formation_Single", prefabs);
        // These three settings match the ones FormationPrefab gives the summoners' formations,
        // except that CatchUpDistanceCutoff is not set here.
        oneUnit.CatchUpSpeedRatio = 1.5f;
        oneUnit.SlowDownAmount = 0.5f;
        oneUnit.SpawnTarget = Formation.PreferredSpawnTarget.Tower;
        // MediumAgent + 1 is agent type 2, which Navigation names "MediumFormation". The fallback,
        // type 1, is "Medium".
        oneUnit.PrefferedAgentType = MediumAgent + 1;
        oneUnit.FallbackAgentType = MediumAgent;
        // A single child named "Slot" means the formation holds exactly one unit.
        NewObject("Slot", oneUnit.transform);
        // The same FormationManager is referenced from aiCommon and, further down, from the AI's
        // tactics data.
        aiCommon.FormationManager = Add<FormationManager>("FormationManager", mapSystems.transform);
        var formations = new List<GameObject> { oneUnit.gameObject }; // and the formations that the summoners' minions take
        foreach (var prefab in netPrefabs)
        {
            // Among the parts shown, Parts adds SummonProperties only to the Necromancer. Its
            // Formation_Necro is added after Formation_Single.
            var summon = prefab.GetComponent<SummonProperties>();
            if (summon != null)
                formations.Add(summon.Formation);
        }
        // The formations are stored in list order, so Formation_Single is always entry 0.
        aiCommon.FormationManager.Formations = formations.ToArray();
        // One of each manager is created per map systems copy.
        Add<UnitGroupManager>("UnitGroupManager", mapSystems.transform);
        Add<EntityManager>("EntityManager", mapSystems.transform);
        Add<FortificationManager>("FortificationManager", mapSystems.transform);
        Add<UnitLevelingManager>("UnitLevelingManager", mapSystems.transform);
        Add<ProjectileManager>("ProjectileManager", mapSystems.transform);
        Add<SpellManager>("SpellManager", mapSystems.transform);
        Add<StatusAreaEffectManager>("StatusAreaEffectManager", mapSystems.transform);
        var explosionManager = Add<ExplosionManager>("ExplosionManager", mapSystems.transform);
        // prefabs.Find returns the first direct child named "FlagTowerExplosion", which CardPrefab
        // creates while building the flag tower. It throws if the flag tower row is missing from
        // Cards.
        explosionManager.ExplosionPrefabs.Add(prefabs.Find("FlagTowerExplosion").gameObject);
        // All the named effects collected during the card loop go after the flag tower explosion.
        explosionManager.ExplosionPrefabs.AddRange(explosions);
        Add<StatusEffectClientManager>("StatusEffectClientManager", mapSystems.transform); // the status effects' index for the network
        var impacts = Add<RALRENOR.Audio.CombatImpactAudioManager>("CombatImpactAudio", mapSystems.transform);
        // Every card's entity type gets a default audio pair. The three spells all use
        // EntityType.None, so they share one entry, which later rows overwrite.
        impacts.EntityTypes = new Dictionary<EntityType, RALRENOR.Audio.CombatImpactAudioManager.EntityAudioHitPair>(); // each card's entity: the default hit sounds
        foreach (var card in Cards)
            impacts.EntityTypes[(EntityType)card[2]] = new RALRENOR.Audio.CombatImpactAudioManager.EntityAudioHitPair();
        // This also builds a second seat scroll, a private one for the results page; see
        // EndOfMatch. FrameEnded reads the level table through
        // Scene.Controllers.EndOfMatchController.
        controllers.EndOfMatchController = EndOfMatch(prefabs, playerData, realm.FactionInfoList, room.MaskList);
        room.MapSystemsPrefab = mapSystems;

        // The AI player prefab carries its own PhotonView, a move controller and the AIPlayer
        // component.
        var ai = NewObject("AIPlayer", prefabs);
        ai.AddComponent<PhotonView>();
        ai.AddComponent<AIMoveController>();
        var aiPlayer = ai.AddComponent<AIPlayer>();
        // ManaOrbs finds the ManaOrb object that GodPrefab already created under prefabs, so the
        // player's god and the AI god share one orb prefab.
        ManaOrbs(aiPlayer, prefabs);
        // The same difficulty list is handed to the tactics data below.
        aiPlayer.DifficultyList = Scene.Data<DifficultyList>("DifficultyList.json");
        aiPlayer.TacticsData = ScriptableObject.CreateInstance<AITacticsData>();
        aiPlayer.TacticsData.BrainOptions = ScriptableObject.CreateInstance<AIBrainOptions>();
        // SleepMs is the brain option set to 1; FrameEnded's wait loop also sleeps 1 ms at a time.
        aiPlayer.TacticsData.BrainOptions.SleepMs = 1;
        aiPlayer.TacticsData.EntityExtraData = ScriptableObject.CreateInstance<EntityExtraDataList>();
        // One entry per Cards row, in row order, which is how the list lines up with CardName
        // values.
        aiPlayer.TacticsData.EntityExtraData.Data = new List<EntityExtraData>(); // one per card, indexed by CardName; no attack clips (-1)
        foreach (var card in Cards)
            aiPlayer.TacticsData.EntityExtraData.Data.Add(new EntityExtraData { CardNameForRef = (CardName)card[0], AvgAttackLength = -1f, AvgAttackTime = -1f });
        // The cache is the one the shared AICache asset holds; AIPlayer gets the same object on
        // the next lines.
        aiPlayer.TacticsData.AICache = AICacheAsset();
        aiPlayer.TacticsData.FactionInfos = new List<AITacticsData.FactionInfo>();
        aiPlayer.AICache = aiPlayer.TacticsData.AICache;
        aiPlayer.TacticsData.CommonData = data;
        aiPlayer.TacticsData.FormationManager = aiCommon.FormationManager;
        aiPlayer.TacticsData.DifficultyList = aiPlayer.DifficultyList;
        // The AIMaps on the tables were built earlier but hold aiCommon by reference, so they see
        // this tactics data as well.
        aiCommon.TacticsData = aiPlayer.TacticsData;
        aiPlayer.MaskList = room.MaskList;
        // GodArena has an Animated child and a separate Portal prefab, both given to the AI as the
        // prefab its god enters the arena with.
        var godArena = Add<GodEnterArena>("GodArena", prefabs);
        godArena.AnimatedObject = NewObject("Animated", godArena.transform);
        godArena.PortalPrefab = NewObject("Portal", prefabs);
        aiPlayer.GodArenaBehaviourPrefab = godArena.gameObject;
        aiPlayer.Opponents = ScriptableObject.CreateInstance<TrialOpponents>();
        // A single opponent, named by the "AI_Opponent" localisation term and wearing the AIMask
        // object.
        aiPlayer.Opponents.Opponents = new[] { new TrialOpponents.Opponent { NameTerm = "AI_Opponent", Mask = NewObject("AIMask", prefabs) } };
        aiPlayer.DefaultCards = new List<AIPlayer.DefaultCardsForFaction>();
        // Every faction read from Decks.txt gets its deck as the AI's default cards.
        foreach (var pair in decks)
            aiPlayer.DefaultCards.Add(new AIPlayer.DefaultCardsForFaction { Faction = pair.Key, Cards = pair.Value });
        // s_bakedPaths is static, so only the first Build bakes. Later Builds in the same run
        // register the bytes already held.
        if (s_bakedPaths == null)
        {
            // The AI's path tables, baked once per run by the game's own baking code: the tables share one shape, so
            // each map loads the same tables.
            var ground = new GameGroundTester();
            // The temporary file is named after the first map's id and is overwritten by each
            // bake. Only its bytes are kept.
            string baked = Path.Combine(Path.GetTempPath(), aiMaps[0].MapDataID + ".bytes");
            // aiMaps[0] is the Human map, because Tables lists Human first and only the faction
            // maps add entries.
            new StaticPathFinder(aiMaps[0], new PathCacheUtil(ground, new GamePathFinder()), ground).Save(baked);
            s_bakedPaths = File.ReadAllBytes(baked);
        }
        // Every faction map's id is registered with the same baked bytes, each time in a new
        // TextAsset.
        foreach (var aiMapData in aiMaps)
            Resources.Register(aiMapData.MapDataID, new TextAsset(s_bakedPaths));
        room.AIPlayerPrefab = ai;
        // The AI prefab is registered under its object name, "AIPlayer".
        Resources.Register(ai.name, ai);
        Resources.Register("CommonData", data);
        Resources.Register("AIMapCommonData", aiCommon);
        SinglePlayer = single;
        RoomSystems = roomSystems;
        MapSystems = mapSystems;
        Decks = decks;
        NetPrefabs = netPrefabs;
        // s_watchingFrames guards against subscribing FrameEnded again, so repeated Build calls do
        // not log each frame twice.
        if (!s_watchingFrames)
            Engine.FrameEnded += FrameEnded;
        s_watchingFrames = true;
    }

    // After each frame: what the match log shows and GameManager doesn't log itself (the phase when it changes, each
    // card a god casts, each tower destroyed, the score when a flag tower falls, the winner, the XP the profile
    // gains), then the AI brain's thread takes the frame's game state before the next frame runs, for at most a
    // frame's time, as it would between the engine's frames.
    static void FrameEnded()
    {
        // Every block below checks for null, so frames before a room exists, with no GameManager
        // or profile, log nothing and only record state.
        var gm = GameManager.Instance;
        // s_phase starts at INVALID, so the first frame that has a GameManager logs its phase.
        // After that, a line is logged only when the phase changes.
        if (gm != null && gm.GameState != s_phase)
        {
            // The assignment inside the expression updates s_phase and logs the new value in one
            // step.
            Debug.Log("#GM# Phase: " + (s_phase = gm.GameState));
            // The winner is read before the check because both branches of the message use it.
            var winner = gm.GetWinner(); // null once the winning god has left the room: then named by its seat
            // The winner is logged only on entering Results and only with a seat number of 0 or
            // more. For example, if seat 1 won, the line is "Winner: <name> (seat 1)", or "Winner:
            // Seat 1" when the god is gone or has no name.
            if (s_phase == GameManager.State.Results && gm.GetWinnerSeatNumber() >= 0)
                Debug.Log("#GM# Winner: " + (winner == null || string.IsNullOrEmpty(winner.Name) ? "Seat " + gm.GetWinnerSeatNumber() : winner.Name + " (seat " + gm.GetWinnerSeatNumber() + ")"));
        }
        if (gm != null)
        {
            // The scene is scanned for gods on every frame while a GameManager exists.
            foreach (var god in Object.FindObjectsOfType<God>())
                LogCasts(god);
            foreach (var tower in Object.FindObjectsOfType<Tower>())
            {
                // HashSet.Add returns false for a tower that was already recorded, so each
                // destroyed tower is logged once. The set is not cleared anywhere in Arena.
                if (tower.IsDestroyed() && s_destroyed.Add(tower))
                    Debug.Log("#GM# " + (tower.OwnerGod != null ? "Seat " + tower.OwnerGod.SeatNumber + "'s " : "") + tower.CardName + " was destroyed");
            }
            // The score string is seat 0's score, then a dash, then seat 1's score, for example
            // "1-0".
            string score = gm.GetScoreForSeat(0) + "-" + gm.GetScoreForSeat(1);
            // Sequence example: "0-0" to "1-0" logs; "2-1" to "0-0" (a new match) does not; "0-0"
            // to "0-1" logs again. The first frame only records, because s_score is still null
            // then.
            if (s_score != null && score != s_score && score != "0-0") // a new match resets the score
                Debug.Log("#GM# A flag tower fell. Score: " + score);
            // Stored on every frame with a GameManager, so each change is compared against the
            // previous frame only.
            s_score = score;
        }
        var profile = PlayerProfile.CurrentPlayer;
        // s_xp >= 0 means the previous frame had a profile. The first frame a profile appears only
        // records its points and level.
        if (profile != null && s_xp >= 0 && (profile.DivinityPoints != s_xp || profile.Level != s_level))
        {
            // Worked example: at level 3 with 80 points, the next frame shows level 4 with 30
            // points. awarded starts at 30 - 80 = -50. The loop then adds level 4's
            // XpRequiredPerLevel; if that is 100, the line reports 50.
            int awarded = profile.DivinityPoints - s_xp; // and what each level gained took (the points start again at 0)
            for (int level = s_level + 1; level <= profile.Level; level++)
                awarded += Scene.Controllers.EndOfMatchController.GodLevels.GetLevel(level).XpRequiredPerLevel;
            Debug.Log("#GM# XP awarded: " + awarded + " (total " + profile.DivinityPoints + ", level " + profile.Level + ")");
        }
        // -1 marks a frame without a profile, so a profile that appears later is recorded first
        // rather than logged.
        s_xp = profile != null ? profile.DivinityPoints : -1;
        // The level is reset to 0 together with s_xp, so both are taken fresh the next time a
        // profile appears.
        s_level = profile != null ? profile.Level : 0;

        // The AI's brain and its thread are private fields, read through the FieldInfo handles
        // resolved once in the static fields.
        var ai = gm != null ? Object.FindObjectOfType<AIPlayer>() : null;
        // No AI player in the scene means no brain and no wait, so frames without an AI return
        // straight away.
        var brain = ai != null ? s_brain.GetValue(ai) : null;
        var thread = brain != null ? (System.Threading.Thread)s_thread.GetValue(brain) : null;
        var watch = System.Diagnostics.Stopwatch.StartNew();
        // The wait gives up after 5 ms, or earlier once the thread has ended or
        // AIPlayer.BrainKeepalive is off. It polls every 1 ms.
        while (thread != null && thread.IsAlive && AIPlayer.BrainKeepalive && watch.ElapsedMilliseconds < 5)
            System.Threading.Thread.Sleep(1);
    }

    // A god's cards whose uses went up this frame (CardInstanceList keeps them by card name).
    static void LogCasts(God god)
    {
        // CardInstanceList keeps its instances in a private dictionary, which the s_instances
        // handle reads.
        var instances = (Dictionary<int, CardInstance>)s_instances.GetValue(god.GetCardInstanceList());
        foreach (var instance in instances.Values)
        {
            // The key joins the god id and the card name, so the same card held by two gods is
            // counted separately.
            string key = god.GodID + instance.GetData().CardName;
            int uses;
            // A key not seen before leaves uses at 0, so a card already used before its first
            // sighting logs one line.
            s_uses.TryGetValue(key, out uses);
            // One line per card per frame, however much NumUses rose; two casts of the same card
            // in one frame give a single line.
            if (instance.NumUses > uses)
                Debug.Log("#GM# " + (string.IsNullOrEmpty(god.Name) ? "Seat " + god.SeatNumber : god.Name) + " cast " + instance.GetData().CardName);
            // The count is stored on every call, a drop included, so the next comparison starts
            // from the current value.
            s_uses[key] = instance.NumUses;
        }
    }

    /// <summary>
    /// INVALID is the "not yet seen" value that makes the first real phase differ.
    /// </summary>
    static GameManager.State s_phase = GameManager.State.INVALID;
    static bool s_watchingFrames;
    /// <summary>
    /// Kept for the rest of the run so that later Builds skip baking.
    /// </summary>
    static byte[] s_bakedPaths;
    /// <summary>
    /// Null until the first frame with a GameManager, which is what suppresses a log on that frame.
    /// </summary>
    static string s_score;
    /// <summary>
    /// -1 means no profile was present on the last frame.
    /// </summary>
    static int s_xp = -1;
    static int s_level;
    /// <summary>
    /// Keyed by god id plus card name; holds the last NumUses seen for each key.
    /// </summary>
    static readonly Dictionary<string, int> s_uses = new Dictionary<string, int>();
    /// <summary>
    /// Holds every tower already logged as destroyed.
    /// </summary>
    static readonly HashSet<Tower> s_destroyed = new HashSet<Tower>();
    /// <summary>
    /// The three FieldInfo handles are looked up once, when the type is initialised, and reused on
    /// every frame.
    /// </summary>
    static readonly System.Reflection.FieldInfo s_instances = typeof(CardInstanceList).GetField("m_nameInstanceMap", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
    static readonly System.Reflection.FieldInfo s_brain = typeof(AIPlayer).GetField("m_aiBrain", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
    static readonly System.Reflection.FieldInfo s_thread = typeof(AIBrain).GetField("m_thread", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

    // A seat's Choose Arena page: a button for each faction's table and Random (among the tables a random pick may land
    // on), pressed for the god when its countdown ends.
    public static ChooseArenaController ChooseArenaPage(Transform prefabs, FactionInfoList factions)
    {
        // The page's FactionInfoList tells the buttons which tables exist, and which of them
        // Random may land on.
        var page = Add<ChooseArenaController>("ChooseArena", prefabs);
        page.FactionInfoList = factions;
        page.HumanButton = Add<Button>("HumanArenaButton", page.transform);
        page.UndeadButton = Add<Button>("UndeadArenaButton", page.transform);
        page.DemonButton = Add<Button>("DemonArenaButton", page.transform);
        page.RandomButton = Add<Button>("RandomArenaButton", page.transform);
        // The AutoPressController sits on the page root; its countdown text is a child of the
        // page.
        page.gameObject.AddComponent<AutoPressController>().CountDownTimerText = Add<TextMeshProUGUI>("CountDown", page.transform);
        return page;
    }

    // A seat's Begin Next Round page, pressed for the god when its countdown ends.
    public static BeginNextRoundController BeginNextRoundPage(Transform prefabs)
    {
        // Only one button, plus the same countdown arrangement as the other seat pages.
        var page = Add<BeginNextRoundController>("BeginNextRound", prefabs);
        page.BeginButton = Add<Button>("BeginNextRoundButton", page.transform);
        page.gameObject.AddComponent<AutoPressController>().CountDownTimerText = Add<TextMeshProUGUI>("CountDown", page.transform);
        return page;
    }

    // The AI's object pools as the saved asset holds them: pooling off (each pool allocates), a pool info for each
    // pool it names; its Awake sets the pools up.
    public static AICache AICacheAsset()
    {
        // The lambda fills in the loaded AICache; its four assignments make up the cache's whole
        // setup here.
        return Engine.LoadAsset<AICache>(cache =>
        {
            // With pooling off, the pool infos below are empty placeholders.
            cache.NoPooling = true;
            cache.PoolInfos = new List<AICache.PoolInfo>();
            cache.PathPoolInfo = new AICache.PoolInfo();
            cache.AttributeModifierInfoPoolInfo = new AICache.PoolInfo();
            cache.EntityStatPositionsPoolInfo = new AICache.PoolInfo();
        });
    }

    static SetupPracticeModeController PracticeSetup(Transform prefabs)
    {
        // The practice page is created under prefabs, and every control below is its direct child.
        var setup = Add<SetupPracticeModeController>("SetupPracticeMode", prefabs);
        // The practice defaults come from PracticeDefaults.json through Scene.Data.
        setup.Defaults = Scene.Data<PracticeDefaults>("PracticeDefaults.json");
        // Only the three faction maps can be picked for practice; the Neutral table is left out.
        setup.MapFactions = new[] { Faction.Human, Faction.Undead, Faction.Demon };
        setup.Header = Add<TextMeshProUGUI>("Header", setup.transform);
        setup.PlayButton = Add<Button>("CreateButton", setup.transform);
        setup.BackButton = Add<Button>("BackButton", setup.transform);
        setup.EasyButton = Add<Button>("EasyButton", setup.transform);
        setup.MediumButton = Add<Button>("MediumButton", setup.transform);
        setup.HardButton = Add<Button>("HardButton", setup.transform);
        setup.MapToggle = Add<ToggleGroup>("MapToggle", setup.transform);
        setup.OpponentToggle = Add<ToggleGroup>("OpponentToggle", setup.transform);
        setup.DifficultyButtonImages = new List<Image>();
        // Each map faction gets one toggle in each group, named for example "HumanMap" and
        // "HumanOpponent", in MapFactions order.
        foreach (var faction in setup.MapFactions)
        {
            Add<Toggle>(faction + "Map", setup.MapToggle.transform);
            Add<Toggle>(faction + "Opponent", setup.OpponentToggle.transform);
        }
        // Each difficulty button gets its own Image, appended in Easy, Medium, Hard order, so
        // index 0 is Easy.
        foreach (var button in new[] { setup.EasyButton, setup.MediumButton, setup.HardButton })
            setup.DifficultyButtonImages.Add(button.gameObject.AddComponent<Image>());
        return setup;
    }

    // The project's navigation settings (the agent types and areas that the pathfinders look up by name) and the tables'
    // NavMesh surface: the tables have one shape, so one surface serves whichever is loaded.
    static void Navigation()
    {
        // These names are what UnitSlotConfig's AgentType strings ("Small", "Medium") and other
        // lookups by name resolve to.
        NavMesh.SetAgentType(0, "Small");
        NavMesh.SetAgentType(MediumAgent, "Medium");
        NavMesh.SetAgentType(MediumAgent + 1, "MediumFormation");
        NavMesh.SetAgentType(MediumAgent + 2, "LargeFormation");
        // NavMesh area 3 is named "Slow".
        NavMesh.SetAreaName(3, "Slow");
        // The NavMesh bounds match the table: 8 by 8, flat, centred on the origin. One data set
        // serves whichever table is loaded.
        NavMesh.AddNavMeshData(new NavMeshData(new Bounds(Vector3.zero, new Vector3(2f * HalfWidth, 0f, 2f * HalfDepth))));
    }

    // A faction's arena: its scenes (loading the arena scene makes a fresh copy of its table, unloading it destroys the
    // copy, as a scene's objects are) and, for a faction's map, the AI's grid over the table.
    static SceneData Table(Faction faction, MapConfig config, PaperScroll seatScroll, AIMapCommonData aiCommon, List<AIMapData> aiMaps, Transform prefabs)
    {
        // The scene data asset is named for example "UndeadArena".
        var sceneData = ScriptableObject.CreateInstance<SceneData>();
        sceneData.name = faction + "Arena";
        // The arena scene and the map scene are named after the faction, for example "DemonArena"
        // and "DemonMap".
        sceneData.ArenaScene = new Utilities.SceneField { SceneName = faction + "Arena" };
        sceneData.MapScene = new Utilities.SceneField { SceneName = faction + "Map" };
        sceneData.MapConfig = config;
        // The map built here stays under prefabs as a template. The scene handlers below create
        // and remove the live copies.
        var map = BuildMap(faction + "Table", config, seatScroll, prefabs);
        GameObject loaded = null;
        // Every call subscribes a new pair of handlers that capture this table's map and its
        // loaded copy. Nothing unsubscribes them, so each Build adds another pair per table.
        SceneManager.sceneLoaded += (scene, mode) =>
        {
            // The map != null test also covers a template that has since been destroyed, because
            // Unity's equality treats destroyed objects as null.
            if (scene.name == sceneData.ArenaScene.SceneName && map != null) // (not a scene built before this one)
            {
                // Instantiate gives the copy the name "(Clone)" appended, so the next line
                // restores the template's name.
                loaded = Object.Instantiate(map);
                loaded.name = map.name;
            }
        };
        SceneManager.sceneUnloaded += scene =>
        {
            // Destroy leaves `loaded` pointing at the destroyed object, which the null test then
            // treats as null until the next load.
            if (scene.name == sceneData.ArenaScene.SceneName && loaded != null)
                Object.Destroy(loaded);
        };
        // The Neutral table has scenes only: no AI data and no AIMap component.
        if (faction == Faction.Neutral)
            return sceneData;
        var aiMapData = ScriptableObject.CreateInstance<AIMapData>();
        aiMapData.name = faction + "AIMapData";
        aiMapData.Faction = faction;
        // The cast truncates. For example, if GridSize were 0.5, the count would be (int)(4 / 0.5)
        // = 8. GridSize is read from the newly created asset's own default.
        aiMapData.GridCount = (int)(HalfWidth / aiMapData.GridSize);
        aiMapData.CommonData = aiCommon;
        // The AIMap is added to the template, so each copy loaded with the scene carries it too.
        var aiMap = map.AddComponent<AIMap>();
        aiMap.AIMapData = aiMapData;
        aiMap.CommonData = aiCommon;
        aiMaps.Add(aiMapData);
        return sceneData;
    }

    // A table: a ground collider for the cursor, TableCenter, two seats with four regions each side by side (a
    // flag-tower spot in each, adjacent to its neighbours), each seat's default view and overview, the tower views (each
    // flag-tower spot seen from either side: a seat's views cycle, a region's view from the local seat is where its tower
    // tracker moves the camera), the points of interest that a spectator's desktop camera steps through, an observation
    // node for the scaled view, and the units' health bars.
    static GameObject BuildMap(string name, MapConfig config, PaperScroll seatScroll, Transform prefabs)
    {
        // The map gets a Map component first; the later lines look it up with GetComponent to set
        // its camera defaults.
        var map = NewObject(name, prefabs);
        map.AddComponent<Map>().Config = config;
        var ground = Add<BoxCollider>("Ground", map.transform);
        ground.size = new Vector3(2f * HalfWidth, 0.1f, 2f * HalfDepth);
        ground.gameObject.layer = GroundLayer;
        NewObject("TableCenter", map.transform);
        // The region mask is 1 << RegionLayer, matching the layer each region's collider is put on
        // below.
        map.AddComponent<RegionManager>().RegionLayer = 1 << RegionLayer;
        // One default view per seat, filled inside the seat loop at index s.
        map.GetComponent<Map>().CameraDefaults = new CameraPosition[2];
        // Seat 0 is "Blu", seat 1 is "Red"; these prefixes name the regions and views.
        string[] sides = { "Blu", "Red" };
        // Indexed by region ID, so the tower view loop can walk all eight regions in ID order.
        var regions = new Region[8];
        for (int s = 0; s < 2; s++)
        {
            // Seat 0 sits on the negative z side and seat 1 on the positive side. Every placement
            // below is mirrored by this sign.
            float z = s == 0 ? -1f : 1f;
            var seat = Add<Seat>("Seat" + s, map.transform);
            seat.SeatNumber = s;
            // Seat 1 is the AI's seat.
            seat.AISeat = s == 1;
            seat.IndicatorBeam = NewObject("Beam", seat.transform);
            // The beam stands 2 units beyond the table edge, at z = ±6.
            seat.IndicatorBeam.transform.position = new Vector3(0f, 0f, z * (HalfDepth + 2f));
            seat.ScrollPosition = NewObject("ScrollPosition", seat.transform).transform;
            // The seat's scroll hangs at height 3 above the beam's spot.
            seat.ScrollPosition.position = new Vector3(0f, 3f, z * (HalfDepth + 2f));
            seat.ScrollPrefab = seatScroll;
            seat.Regions = new Region[4];
            for (int i = 0; i < 4; i++)
            {
                var region = Add<Region>(sides[s] + "Region" + i, map.transform);
                // The IDs run 0–3 for seat 0 and 4–7 for seat 1, so region r and region r + 4
                // share an x position.
                region.ID = s * 4 + i;
                region.HUDIndex = i;
                region.CanBeOwned = true;
                // Seat 0's region 0 is centred at (-3, 0, -2), and seat 1's region 3 at (3, 0, 2).
                region.transform.position = new Vector3((i - 1.5f) * HalfWidth / 2f, 0f, z * HalfDepth / 2f);
                // A box 2 wide and 4 deep, centred at z = ±2, covers the strip from the centre
                // line to that side's edge.
                region.gameObject.AddComponent<BoxCollider>().size = new Vector3(HalfWidth / 2f, 0.1f, HalfDepth);
                region.gameObject.layer = RegionLayer;
                var border = Add<MeshRenderer>("Border", region.transform);
                // Each border gets its own material instance.
                border.sharedMaterial = new Material(Shader.Find("Standard"));
                border.gameObject.AddComponent<Dreamteck.Splines.PathGenerator>();
                region.FlagLocation = NewObject("Flag", region.transform).transform;
                // The local z of ±1 puts the flag at world z = ±3, toward that seat's edge.
                region.FlagLocation.localPosition = new Vector3(0f, 0f, z * HalfDepth / 4f);
                seat.Regions[i] = region;
                regions[region.ID] = region;
            }
            for (int i = 0; i < 4; i++)
                seat.Regions[i].AdjacentRegions = i == 0 ? new[] { seat.Regions[1] } : i == 3 ? new[] { seat.Regions[2] } : new[] { seat.Regions[i - 1], seat.Regions[i + 1] };
            // For example, the blue seat view sits at (0, 10, -10) looking at the table centre.
            var view = View(sides[s] + "Seat", map.transform, new Vector3(0f, 10f, z * (HalfDepth + 6f)), Vector3.zero);
            view.TowerPos = seat.Regions[0].FlagLocation;
            // The seat view links to itself, so cycling from it stays on it.
            view.Next = view.Prev = view.Inverse = view;
            map.GetComponent<Map>().CameraDefaults[s] = view;
            // The overview sits higher, at height 20, and nearer the centre line, at z = ±2.
            View(sides[s] + "OverviewCamera", map.transform, new Vector3(0f, 20f, z * 2f), Vector3.zero);
        }
        for (int s = 0; s < 2; s++)
        {
            // Seat s's tower views: Blu0..Blu7 (or Red0..Red7), one for each flag-tower spot, looked at from seat s's side.
            var towerViews = new CameraPosition[8];
            // Each flag spot gets a view 4 units up and 3 units back toward seat s. For example,
            // region 0's flag at (-3, 0, -3) is seen by blue from (-3, 4, -6) and by red from (-3,
            // 4, 0).
            for (int r = 0; r < 8; r++)
            {
                Vector3 flag = regions[r].FlagLocation.position;
                towerViews[r] = View(sides[s] + r, map.transform, new Vector3(flag.x, 4f, flag.z + (s == 0 ? -3f : 3f)), flag);
                towerViews[r].TowerPos = regions[r].FlagLocation;
                // Each region keeps both of its views, one per side.
                if (s == 0)
                    regions[r].BlueCameraPosition = towerViews[r];
                else
                    regions[r].RedCameraPosition = towerViews[r];
            }
            for (int r = 0; r < 8; r++)
            {
                // Next and Prev wrap around the eight spots: from view 7, Next goes to 0, and from
                // view 0, Prev goes to 7.
                towerViews[r].Next = towerViews[(r + 1) % 8];
                towerViews[r].Prev = towerViews[(r + 7) % 8];
                // r + 4 pairs region i of seat 0 with region i of seat 1. For example, 1 pairs
                // with 5 and 6 pairs with 2.
                towerViews[r].Inverse = towerViews[(r + 4) % 8]; // the facing seat's tower in the same lane
            }
        }
        // A spectator's stops around the table (home the blue side, the tab key the red side), and the observation
        // node that blinks a spectator into the scaled view.
        var stops = new CameraPosition[4];
        for (int i = 0; i < 4; i++)
        {
            // The quarter turns place the stops at (0, 12, -12) on the blue side, (12, 12, 0), (0,
            // 12, 12) on the red side, and (-12, 12, 0).
            float angle = i * Mathf.PI / 2f;
            stops[i] = View("Spectate" + i, map.transform, new Vector3(Mathf.Sin(angle) * (HalfWidth + 8f), 12f, -Mathf.Cos(angle) * (HalfDepth + 8f)), Vector3.zero);
        }
        for (int i = 0; i < 4; i++)
        {
            stops[i].Next = stops[(i + 1) % 4];
            stops[i].Prev = stops[(i + 3) % 4];
            // Inverse jumps to the opposite stop, two steps around.
            stops[i].Inverse = stops[(i + 2) % 4];
        }
        // The observation node stands just off the table's positive x edge, at (6, 3, 0).
        ObservationNode(map.transform, new Vector3(HalfWidth + 2f, 3f, 0f));
        // The units' health bars, built in one mesh.
        Add<MeshFilter>("HealthBars", map.transform).gameObject.AddComponent<HealthBarBuilder>();
        var pointsOfInterest = map.AddComponent<PointsOfInterest>();
        // Stop 0 is the blue side and stop 2 the red side, which are the two stops the home and
        // tab keys jump to.
        pointsOfInterest.HomePosition = stops[0];
        pointsOfInterest.TabTargetPosition = stops[2];
        var startingPositions = map.AddComponent<StartingPositionsMap>();
        // Every starting situation (first entry, return, spectating, no game) uses the blue-side
        // stop.
        startingPositions.FirstRealmEnterPosition = stops[0];
        startingPositions.ReturningToRealmPosition = stops[0];
        startingPositions.SpectateGamePosition = stops[0];
        startingPositions.NoGamePosition = stops[0];
        return map;
    }

    // An observation node: a spectator points at it and presses the action key to see the table from there, scaled.
    public static ScaledViewNode ObservationNode(Transform parent, Vector3 position)
    {
        // The node is itself a camera anchor, so the scaled view is seen from its position.
        var node = View("ObservationNode", parent, position, Vector3.zero);
        // The sphere of radius 1 is what a spectator's pointing ray has to hit.
        node.gameObject.AddComponent<SphereCollider>().radius = 1f;
        return node.gameObject.AddComponent<ScaledViewNode>();
    }

    // A camera anchor at a position, looking at a point.
    static CameraPosition View(string name, Transform parent, Vector3 position, Vector3 target)
    {
        var view = Add<CameraPosition>(name, parent);
        view.transform.position = position;
        // LookAt aims at the target in world space. This call comes after the position is set, so
        // the direction is from the final position.
        view.transform.LookAt(target);
        return view;
    }

    // A card's entity as its prefab has it: units a renderer, collider, body and agent; towers a visuals root and
    // a body; traps a trigger; projectile towers a launch point and a projectile; and the entity's own parts, moves and
    // special values (below). The effects that it plays by name go into the explosions list. An entity kind without a
    // card (CardName.Invalid) is named by its kind.
    internal static NetEntity CardPrefab(CardName card, Type type, Transform prefabs, List<GameObject> explosions, string name = null)
    {
        // When no name is given, the card name is used. Every child and effect name built from
        // `name` follows from this.
        name = name ?? card.ToString();
        var go = NewObject(name, prefabs);
        go.AddComponent<PhotonView>();
        go.AddComponent<AudioSource>();
        // IsAssignableFrom also accepts subclasses of Unit, so every unit kind gets a collider, a
        // body and an agent.
        if (typeof(Unit).IsAssignableFrom(type))
        {
            go.AddComponent<CapsuleCollider>();
            go.AddComponent<Rigidbody>();
            var agent = go.AddComponent<NavMeshAgent>();
            // Every unit's agent uses the Medium agent type.
            agent.agentTypeID = MediumAgent;
            // The Demon Lord moves with its own flight pathfinder; every other unit gets a
            // UnityPathfinder on the same agent.
            if (type == typeof(DemonLord))
            {
                var flyer = go.AddComponent<DemonLordPathfinder>();
                flyer.Agent = agent;
                flyer.FlightMovement = go.AddComponent<AmbientFlightMovement>();
            }
            else
                go.AddComponent<UnityPathfinder>().Agent = agent;
            // The unit's renderer plays the animator's states; the goals wait on their clips' events.
            var unitRenderer = type == typeof(UndyingHorror) ? go.AddComponent<UndyingHorrorRenderer>() : go.AddComponent<BasicUnitRenderer>();
            // UnitAnimations builds a new controller on each call, so the moves that Moves adds
            // later change this unit's animator only.
            go.AddComponent<Animator>().runtimeAnimatorController = UnitAnimations();
            unitRenderer.SkinnedRoot = go;
            // The renderer is pointed at the unit's own object for its root and health bar
            // position, and it starts with no visuals.
            unitRenderer.DontUseAnimInstance = true;
            unitRenderer.AttackAnimNames = new[] { "Attack" };
            unitRenderer.Visuals = new Renderer[0];
            unitRenderer.HealthBarPosition = go.transform;
        }
        // The trigger child is created before the entity component is added, so Parts can find it
        // later with GetComponentInChildren.
        if (typeof(Trap).IsAssignableFrom(type))
            Add<SphereCollider>("Trigger", go.transform).gameObject.AddComponent<TrapTrigger>();
        // AddComponent by Type, then cast; a type that is not a NetEntity would throw here.
        var entity = (NetEntity)go.AddComponent(type);
        // The Demon Lord's pathfinder was added before the entity existed, so it is linked to the
        // unit only now.
        if (go.GetComponent<DemonLordPathfinder>() != null)
            go.GetComponent<DemonLordPathfinder>().ThisUnit = (Unit)entity;
        var unit = entity as Unit;
        if (unit != null)
            unit.AudioPlayer = ScriptableObject.CreateInstance<RALRENOR.Audio.UnitAudioPlayer>();
        var tower = entity as Tower;
        // Towers get their own audio player, a visuals root with an Animator, shared damage and
        // ruin prefabs, and a Body capsule.
        if (tower != null)
        {
            tower.AudioPlayer = ScriptableObject.CreateInstance<RALRENOR.Audio.TowerAudioPlayer>();
            tower.VisualsRoot = NewObject("Visuals", go.transform).transform;
            tower.VisualsRoot.gameObject.AddComponent<Animator>();
            tower.Visuals = new Renderer[0];
            tower.DamagePFXPrefab = NewObject("DamagePFX", prefabs);
            // The ruin is named after the entity, for example "CannonDestroyed", and its skull is
            // a child of it.
            tower.DestroyedVisualsPrefab = NewObject(name + "Destroyed", prefabs).transform; // the ruin, its skull over it
            var skull = Add<TowerSkull>("Skull", tower.DestroyedVisualsPrefab);
            skull.SkullRenderer = skull.gameObject.AddComponent<MeshRenderer>();
            skull.SkullRenderer.sharedMaterial = new Material(Shader.Find("Standard"));
            Add<CapsuleCollider>("Body", go.transform);
        }
        var trap = entity as Trap;
        if (trap != null)
        {
            // Besides its sphere trigger child, a trap gets a 1 × 0.5 × 1 box collider on its
            // root.
            go.AddComponent<BoxCollider>().size = new Vector3(1f, 0.5f, 1f);
            go.AddComponent<Animator>();
            trap.AudioPlayer = ScriptableObject.CreateInstance<RALRENOR.Audio.TrapAudioPlayer>();
            trap.TriggerVisuals = NewObject("TriggerVisuals", go.transform);
            trap.UsesRoot = NewObject("Uses", go.transform).transform;
            trap.UsesTexts = new TextMeshPro[0];
        }
        // A projectile tower turns and fires from the same point, because Pivot and the launch
        // point are one transform.
        var projectileTower = entity as ProjectileTower;
        if (projectileTower != null)
        {
            projectileTower.ProjectileLaunchPoint = NewObject("Launch", go.transform).transform;
            projectileTower.Pivot = projectileTower.ProjectileLaunchPoint;
            // ProjectilePrefab registers the projectile under name + "Projectile", for example
            // "CannonProjectile".
            projectileTower.ProjectilePrefab = ProjectilePrefab(name, prefabs);
        }
        var projectileUnit = entity as ProjectileUnit;
        if (projectileUnit != null)
        {
            projectileUnit.ProjectileLaunchPoint = NewObject("Launch", go.transform).transform;
            projectileUnit.ProjectilePrefab = ProjectilePrefab(name, prefabs);
        }
        var flag = entity as FlagTower;
        if (flag != null)
        {
            flag.CrownLocator = NewObject("Crown", go.transform).transform;
            flag.NumberLocator = NewObject("Number", go.transform).transform;
            flag.ShieldLocator = NewObject("Shield", go.transform).transform;
            // This object, created under prefabs, is the one Build later finds by name and adds to
            // the ExplosionManager.
            flag.ExplosionPrefab = NewObject("FlagTowerExplosion", prefabs);
            flag.Exclamation = Add<Exclamation>("Exclamation", go.transform);
            flag.Exclamation.gameObject.AddComponent<Animator>();
        }
        var spell = entity as Spell;
        if (spell != null)
        {
            // The spell's sheet name is not lowercased, unlike the entity SpreadsheetName below.
            spell.GoogleSheetSpellName = name;
            spell.SpellBattleStats = ScriptableObject.CreateInstance<SpellBattleStats>();
        }
        var asEntity = entity as Entity;
        if (asEntity != null)
        {
            asEntity.KeywordStats = ScriptableObject.CreateInstance<UnitKeywordStats>();
            if (typeof(Unit).IsAssignableFrom(type) && !typeof(ProjectileUnit).IsAssignableFrom(type))
                asEntity.KeywordStats.AttackModifier = AttackModifier.Melee; // units without projectiles strike in melee
            // The level-up amounts are 10, 20 and 30, one per level after the first.
            asEntity.KeywordStats.LevelUpStats = new UnitLevelUpStats { AmountPerLevel = new List<float> { 10f, 20f, 30f } };
            asEntity.AllBattleStats = ScriptableObject.CreateInstance<BattleStatLevels>();
            // Four stat sets are created, for levels 0 to 3. Specials writes into all of them.
            for (int level = 0; level < 4; level++)
                asEntity.AllBattleStats.BattleStats.Add(new UnitBattleStats());
            // Anything that is neither a Unit nor a Tower is given the Trap category.
            asEntity.m_entityType = typeof(Unit).IsAssignableFrom(type) ? EntityType.Unit : typeof(Tower).IsAssignableFrom(type) ? EntityType.Tower : EntityType.Trap;
            asEntity.CardName = card;
            // The lowercased name is the same value GoogleSheetsName gets in Build, so the card
            // and its entity match.
            asEntity.SpreadsheetName = name.ToLower();
            // Specials reads KeywordStats and AllBattleStats, so it has to run after both are set.
            Specials(asEntity);
        }
        // Parts runs after every common part is in place, because some branches read what
        // CardPrefab added, such as the renderer and the trap trigger.
        Parts(entity, prefabs, explosions);
        if (unit != null)
            Moves(unit);
        return entity;
    }

    // What an entity class reads of its own prefab beyond what every card's prefab holds: effects, projectiles,
    // beams, status effects, the minions it summons. Explosions that ExplosionManager plays by name go into its list.
    public static void Parts(NetEntity entity, Transform prefabs, List<GameObject> explosions)
    {
        // Each block below checks for one entity class, so a class that derives from several of
        // them collects every matching block.
        var go = entity.gameObject;
        // Only units carry a renderer here, so only they get a named explosion from this step.
        var renderer = go.GetComponent<RALRENOR.Units.Renderers.BasicUnitRenderer>();
        if (renderer != null)
            renderer.ExplosionPrefab = Blast(entity.name + "Explosion", prefabs, explosions); // where its shot lands, or it blows up
        var warCleric = entity as WarCleric;
        if (warCleric != null)
        {
            // The war cleric's pulse grows at speed 4.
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
            // The Lich's death particles are a child of the Lich. Its beam is a separate prefab
            // under prefabs.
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
            // The landing explosion has an Explosion component and is played by name like the
            // others.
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
            // Eleven slots: the leader at the origin, then rows stepping 0.3 back, each row 0.3 or
            // 0.6 to either side.
            summon.Formation = FormationPrefab("Formation_Necro", prefabs, Vector3.zero, new Vector3(-0.3f, 0f, -0.3f), new Vector3(0.3f, 0f, -0.3f), new Vector3(0f, 0f, -0.6f),
                new Vector3(-0.6f, 0f, -0.6f), new Vector3(0.6f, 0f, -0.6f), new Vector3(-0.3f, 0f, -0.9f), new Vector3(0.3f, 0f, -0.9f), new Vector3(0f, 0f, -1.2f), new Vector3(-0.6f, 0f, -1.2f), new Vector3(0.6f, 0f, -1.2f));
            // The Necromancer's formation is also the one its SummonProperties hands out; Build
            // collects it for the FormationManager.
            necromancer.MovementFormation = summon.Formation;
        }
        var horror = entity as UndyingHorror;
        if (horror != null)
        {
            // The cocoon is a separate prefab under prefabs with its own hatch animator (see
            // CocoonAnimations).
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
            // A FlightTime of 0.4 replaces UndyingHorrorBody's default of 1, so the body's arc to
            // the cocoon takes 0.4 s.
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
            // Projectile registers the skull under "WitchSkull" so that it can be loaded by name.
            var skull = Projectile<WitchSkull>("WitchSkull", prefabs);
            skull.Visuals = NewObject("SkullVisuals", skull.transform);
            skull.FlySpeed = 2f;
            witch.ProjectilePrefab = skull.gameObject;
            // A witch's hit slows the target by the amount 0.5 for 5 seconds.
            witch.AttackStatusEffect = Effect("Hexed", 5f, AttributeModifier.ModifierType.Slow, 0.5f, prefabs);
        }
        var golem = entity as IceGolem;
        if (golem != null)
        {
            golem.UnbrokenIceSpike = NewObject("IceSpike", prefabs);
            // The broken spike goes into the shared desktop performance config rather than onto
            // the golem.
            RuntimePerformanceConfigs.Instance.Desktop.IceGolemBrokenSpike = NewObject("IceSpikeBroken", prefabs);
            golem.DeathGibs = NewObject("IceGibs", prefabs);
            golem.ProjectilePrefab = Projectile<IceGolemAttack>("IceShot", prefabs).gameObject;
            var aura = go.AddComponent<StatusEffectArea>();
            // The chill slows by 0.5; Indefinite keeps the aura on for as long as the golem has
            // it.
            aura.Status = Effect("Chilled", 1f, AttributeModifier.ModifierType.Slow, 0.5f, prefabs);
            aura.Indefinite = true;
        }
        var warBot = entity as WarBot;
        if (warBot != null)
        {
            warBot.SpineTransform = NewObject("Spine", go.transform).transform;
            // The war bot fires from its spine transform.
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
            // With MinInterval equal to MaxInterval, the interval is fixed at 5.
            warBot.MaxInterval = 5f;
        }
        var hammerKnight = entity as HammerKnight;
        if (hammerKnight != null)
            hammerKnight.attackParticleEffect = Add<ParticleSystem>("HammerImpact", go.transform);
        var fleshLobber = entity as FleshLobber;
        if (fleshLobber != null)
        {
            fleshLobber.RocksPrefab = NewObject("LobberRocks", prefabs);
            // The flesh lobber and the demon worm both get a DeathOMaticScript next to their rocks
            // prefab.
            go.AddComponent<RALRENOR.Util.DeathOMaticScript>();
        }
        var demonWorm = entity as DemonWorm;
        if (demonWorm != null)
        {
            demonWorm.RocksPrefab = NewObject("WormRocks", prefabs);
            go.AddComponent<RALRENOR.Util.DeathOMaticScript>();
            // The worm's hit burns for 3 seconds with an amount of 1.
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
            // The ImmoblePathFinder goes with the NoPathfinder keyword that Specials sets for this
            // class.
            go.AddComponent<RALRENOR.Pathfinding.ImmoblePathFinder>(); // it hangs over its tower
        }
        var crypt = entity as RisenCrypt;
        if (crypt != null)
        {
            crypt.SpawnPositions = new List<Transform> { NewObject("SpawnPosition", go.transform).transform };
            // The crypt's single spawn point is 0.4 in front of it.
            crypt.SpawnPositions[0].localPosition = new Vector3(0f, 0f, 0.4f);
            crypt.EffectToScale = NewObject("Glow", go.transform);
            crypt.EffectMinScale = 0.5f;
            crypt.EffectMaxScale = 1f;
        }
        var totem = entity as RageTotem;
        if (totem != null)
        {
            // The rage effect starts with DamageIncrease at amount 0. Move and attack speed
            // modifiers are added with their default amounts, and only to the unit list; see
            // Effect.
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
            // The uses text sits under the totem's uses root.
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
        // The `true` argument includes inactive children. The trigger exists only on traps, where
        // CardPrefab added it.
        var trigger = go.GetComponentInChildren<TrapTrigger>(true);
        // GetComponent<Collider> finds the SphereCollider that CardPrefab put on the trigger
        // object.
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
            // Four animated spikes go under the scatter object, plus one separate hit spike
            // prefab.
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
            // The fireball has a sphere of radius 0.2 and a Rigidbody of its own.
            fireFromSky.FireballPrefab.AddComponent<SphereCollider>().radius = 0.2f;
            fireFromSky.FireballPrefab.AddComponent<Rigidbody>();
        }
        var fortify = entity as FortifySpell;
        if (fortify != null)
        {
            fortify.PulseVisual = Pulse(go.transform, 5f);
            fortify.PulseDelay = 0.5f;
            // DestroyDelay (3) is longer than PulseDelay (0.5).
            fortify.DestroyDelay = 3f; // the pulse outlives the spell's own effect
        }
        if (fortify != null)
            fortify.FriendlyStatus = Effect("Fortified", 5f, AttributeModifier.ModifierType.DamageReduction, 0f, prefabs);
        var statusSpell = entity as StatusEffectSpell;
        // The fortify == null test keeps a FortifySpell, should it also be a StatusEffectSpell,
        // from getting the shroud effect. Dark Shroud's StatusEffectSpell takes this branch.
        if (statusSpell != null && fortify == null)
        {
            statusSpell.EnemyStatus = Effect("Shrouded", 5f, AttributeModifier.ModifierType.Slow, 0f, prefabs);
            // The shroud pairs a slow with a damage-over-time modifier; the second is added to the
            // unit list only.
            statusSpell.EnemyStatus.AttributeModifiers.Add(new AttributeModifier { TypeOfModifier = AttributeModifier.ModifierType.DamageOverTime });
        }
    }

    // The moves of a unit's own goals in its animator (Arena.CardPrefab's, which spawns, idles and attacks): each a state
    // that the renderer's trigger enters, whose clip sends the events that the goal waits for.
    static void Moves(RALRENOR.Units.Unit unit)
    {
        var animator = unit.GetComponent<Animator>();
        // A unit whose animator has no controller gets no moves. CardPrefab's units always have
        // one, from UnitAnimations.
        if (animator == null || animator.runtimeAnimatorController == null)
            return;
        var controller = animator.runtimeAnimatorController;
        // Array.Find returns null if the controller has no "Spawn" clip. UnitAnimations provides
        // one, which the Witch and Demon Lord branches rely on.
        var spawn = System.Array.Find(controller.animationClips, clip => clip.name == "Spawn");
        if (unit is Witch)
            spawn.events = new[] { UnitEvent("bobStarted", 0.5f), UnitEvent("cackle", 0.6f), UnitEvent("SpawnComplete", 1f) };
        if (unit is DemonLord)
        {
            spawn.events = new[] { UnitEvent("leaveGround", 0.1f), UnitEvent("riseFinished", 0.8f), UnitEvent("SpawnComplete", 1f) };
            // The Demon Lord gets its launch, dive and landing moves, each entered by a trigger of
            // the same name.
            Move(controller, "Launch", 1f, UnitEvent("leaveGround", 0.2f), UnitEvent("launchComplete", 0.8f));
            Move(controller, "Divebomb", 0.5f, UnitEvent("divebombStart", 0.1f));
            Move(controller, "EndDivebomb", 0.5f, UnitEvent("landingComplete", 0.4f));
            Move(controller, "Land", 0.6f, UnitEvent("landingStart", 0.1f), UnitEvent("landingComplete", 0.5f));
            Move(controller, "EndLand", 0.3f);
        }
        if (unit is IceGolem)
        {
            // The golem attacks with two animations; Attack2 gets its own clip, with hit and
            // finish events at 0.3 s and 0.6 s.
            unit.GetComponent<RALRENOR.Units.Renderers.BasicUnitRenderer>().AttackAnimNames = new[] { "Attack", "Attack2" };
            Move(controller, "Attack2", 0.6f, UnitEvent("meleeAttack", 0.3f), UnitEvent("attackFinished", 0.6f));
        }
        if (unit is Necromancer)
            Move(controller, "Summon", 1f, UnitEvent("summonStarted", 0.3f), UnitEvent("summonFinished", 0.8f));
        // A charge (a Skeleton's leap too) and its blow.
        Move(controller, "Charge", 0.5f);
        // Every unit gets Charge and ChargeAttack, including units that never charge.
        Move(controller, "ChargeAttack", 0.6f, UnitEvent("meleeAttack", 0.3f), UnitEvent("attackFinished", 0.6f));
    }

    // A move that a trigger of its name enters from any state, back to idle when its clip ends.
    static void Move(RuntimeAnimatorController controller, string name, float length, params AnimationEvent[] events)
    {
        // A new clip per move, whose length sets how long the state plays.
        var clip = new AnimationClip { name = name, length = length };
        clip.events = events;
        // The trigger shares the move's name, so firing "Launch" enters the state "Launch".
        controller.AddParameter(name, AnimatorControllerParameterType.Trigger);
        controller.AddState(name, 0f, false, clip);
        // A null source state is used for the move's entry transition, which the Move summary
        // describes as from any state; -1 passes no exit time.
        controller.AddTransition(null, name, -1f, name, AnimatorConditionMode.If, 0f);
        // Exit time 1 returns the state to Idle when its clip finishes.
        controller.AddTransition(name, "Idle", 1f);
    }

    // The values that an entity's own moves read and the shipped sheet leaves empty (the viewer reads its own sheet,
    // "UnitViewer", which the shipped data lacks, so its entities keep their prefabs' values): the keywords of the
    // chargers, the crypt's spawning, the totem's rage, the catalyst's uses and mana, the horror's cocoon, the demon
    // lord's dive, and the kinds' own attacks.
    internal static void Specials(Entity entity)
    {
        // Skeletons and hammer knights are flagged as chargers, which the charge values below go
        // with.
        if (entity is Skeleton || entity is HammerKnight)
            entity.KeywordStats.Charger = true;
        if (entity is FortifyAttacker)
            entity.KeywordStats.NoPathfinder = true;
        // Every level gets the same special values, so these do not grow with level.
        foreach (var stats in entity.AllBattleStats.BattleStats)
        {
            if (entity is Skeleton || entity is HammerKnight)
            {
                // A charger charges at targets between 1 and 2.5 away, with a modifier of 2.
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
                // Setting min and max to the same value makes the totem's strength a fixed 10.
                stats.UnitAttackStrengthMin = stats.UnitAttackStrengthMax = 10f;
                stats.EnrageMovement = 0.3f;
                stats.EnrageAttackSpeed = 0.3f;
                stats.EnrageDamageIncrease = 0.5f;
                stats.StatusEffectDuration = 5f;
            }
            if (entity is ManaCatalyst)
            {
                // The catalyst works twice, with a 2-second reset and 1 mana per unit.
                stats.NumUses = 2;
                stats.ResetTime = 2f;
                stats.UnitAttackMaxRange = 1f;
                stats.ManaPerUnit = 1f;
                stats.StatusEffectDuration = 5f;
            }
            if (entity is UndyingHorror)
            {
                // A cocoon has 10 health, and the horror comes back after 5 seconds.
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
                // The chained assignment sets both attack and engagement range to 2.5.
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
                // The war bot hits up to 2 targets.
                stats.MaxTargets = 2;
                stats.FlightTurnSpeed = 360f;
            }
            if (entity is FortifyAttacker)
                stats.HealthDrainTime = 8f; // it fades with the spell
            if (entity is Bomber)
            {
                stats.UnitAttackStrengthMin = stats.UnitAttackStrengthMax = 4f;
                // The bomber's damage is a fixed 4 against both units and towers.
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
        // The hatch clip is 0.5 s long, and its only event fires at 0.4 s.
        var hatch = new AnimationClip { name = "Hatch", length = 0.5f };
        // This event calls "_onAnimEventTriggered", a different function name from the unit clips'
        // "OnAnimEventTriggered".
        hatch.events = new[] { new AnimationEvent { functionName = "_onAnimEventTriggered", time = 0.4f } };
        var controller = new RuntimeAnimatorController();
        controller.AddParameter("Hatch", AnimatorControllerParameterType.Trigger);
        controller.AddState("Idle", 1f, true);
        controller.AddState("Hatch", 0f, false, hatch);
        // Hatch is entered from Idle on the "Hatch" trigger. No transition leads out of Hatch.
        controller.AddTransition("Idle", "Hatch", -1f, "Hatch", AnimatorConditionMode.If, 0f);
        return controller;
    }

    // A healing or shielding pulse: the ring that grows from the caster at its speed.
    static PulseVisual Pulse(Transform parent, float speed)
    {
        // The ring is named "HealAOE" for both war cleric and fortify pulses, and has its own
        // material instance.
        var ring = Add<MeshRenderer>("HealAOE", parent);
        ring.sharedMaterial = new Material(Shader.Find("Standard"));
        // Both curves stay at 1 for their whole length, so the pulse neither fades nor slows.
        return new PulseVisual { LowQualityObject = ring.gameObject, PulseSpeed = speed, FadeOutCurve = AnimationCurve.Constant(0f, 1f, 1f), SpeedSlowCurve = AnimationCurve.Constant(0f, 1f, 1f) };
    }

    // A formation template whose children are its slots (the first where the leader stands).
    static GameObject FormationPrefab(string name, Transform prefabs, params Vector3[] slots)
    {
        // The summoner formations get the same catch-up settings as Formation_Single, plus a
        // catch-up cutoff of 5.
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
        // The projectile is a small sphere (radius 0.05) with a Rigidbody, named as given.
        var projectile = Add<SphereCollider>(name, prefabs);
        projectile.radius = 0.05f;
        projectile.gameObject.AddComponent<Rigidbody>();
        var component = projectile.gameObject.AddComponent<T>();
        // The projectile is registered under its plain name, for example "WitchSkull" or
        // "IceShot".
        Resources.Register(name, component);
        return component;
    }

    // An effect that ExplosionManager plays by name.
    static GameObject Blast(string name, Transform prefabs, List<GameObject> explosions)
    {
        var blast = NewObject(name, prefabs);
        // Adding the effect to the list is what lets Build hand it to the ExplosionManager.
        explosions.Add(blast);
        return blast;
    }

    static T Blast<T>(string name, Transform prefabs, List<GameObject> explosions) where T : Component
    {
        // The typed Blast returns the component it adds to the new effect object.
        return Blast(name, prefabs, explosions).AddComponent<T>();
    }

    // A status effect that an attack or an area gives: one attribute modifier, on units and towers alike.
    static StatusEffect Effect(string name, float seconds, AttributeModifier.ModifierType type, float amount, Transform prefabs)
    {
        // The status effect's object name and EffectName are the same string.
        var effect = Add<StatusEffect>(name, prefabs);
        effect.EffectName = name;
        effect.Time = seconds;
        effect.AttributeModifiers = new List<AttributeModifier> { new AttributeModifier { TypeOfModifier = type, Amount = amount } };
        // Units and towers get separate modifier objects. Modifiers added later to
        // AttributeModifiers, as RageTotem and the shroud add them, end up only in the unit list.
        effect.TowerAttributeModifiers = new List<AttributeModifier> { new AttributeModifier { TypeOfModifier = type, Amount = amount } };
        return effect;
    }


    // What the Player prefab holds for the arena: its god, cursor, card widget and the layers its input ray hits.
    static void PlayerParts(Player player, Transform prefabs, GameObject radiusIndicator)
    {
        // GodPrefab creates the shared ManaOrb object that the AI player reuses later.
        player.GodPrefab = GodPrefab(prefabs);
        player.RadiusIndicatorPrefab = radiusIndicator;
        // The targetting indicator and its arc are shared with the cursor built on the next line.
        player.TowerTargettingIndicator = Add<RALRENOR.Util.TargettingIndicator>("TargettingIndicator", prefabs);
        player.TowerTargettingIndicator.TargettingArc = Add<ArcReactor_Arc>("TargettingArc", prefabs);
        player.CursorPrefab = CursorPrefab(prefabs, player.TowerTargettingIndicator).gameObject;
        player.ChooserWidgetPrefab2D = HandWidget(prefabs).gameObject;
        // The player's input ray hits only the ground layer.
        player.InputRaycastLayers = 1 << GroundLayer;
    }

    // The local player's god, which PhotonNetwork.Instantiate makes by name as the player enters a room.
    public static GameObject GodPrefab(Transform prefabs)
    {
        // The god's object is named "God", and it is registered under that name.
        var god = NewObject("God", prefabs);
        god.AddComponent<PhotonView>();
        ManaOrbs(god.AddComponent<God>(), prefabs);
        // Registering the prefab under its object name is how it can be found by "God".
        Resources.Register(god.name, god);
        return god;
    }

    // The Player prefab's placement cursor: the ground marker, the mana number and dial, the refund and no-vision
    // markers, where the selected card's model rides, and the tower's targetting arc.
    public static GameCursor CursorPrefab(Transform prefabs, RALRENOR.Util.TargettingIndicator targetting)
    {
        // The cursor is a prefab under prefabs; its markers are its children.
        var cursor = Add<GameCursor>("Cursor", prefabs);
        cursor.GroundCursor = NewObject("GroundCursor", cursor.transform);
        cursor.MPCursor = Add<RectTransform>("MPCursor", cursor.transform).gameObject;
        Add<TextMeshProUGUI>("MPText", cursor.MPCursor.transform);
        Add<Image>("MPDial", cursor.MPCursor.transform);
        cursor.RefundCursor = NewObject("RefundCursor", cursor.transform);
        cursor.NoVisionIndicator = NewObject("NoVisionIndicator", cursor.transform);
        // The no-vision marker starts hidden.
        cursor.NoVisionIndicator.SetActive(false);
        cursor.UnitPosition = NewObject("UnitPosition", cursor.transform).transform;
        cursor.TowerTargettingIndicator = targetting;
        return cursor;
    }

    // The Player prefab's desktop hand: its card highlights, background, open/close animator, empty-slot caps, swap
    // button, mana tracker (whole points and the dial's fraction), and its layouts for preparing and for war.
    public static ChooserWidget2D HandWidget(Transform prefabs)
    {
        // The hand widget's cards are placed under the widget itself, through WidgetCardContainer.
        var widget = Add<ChooserWidget2D>("ChooserWidget2D", prefabs);
        widget.CardHighlightPrefab = Add<RectTransform>("CardHighlight", prefabs).gameObject;
        widget.CardSelectedPrefab = Add<RectTransform>("CardSelected", prefabs).gameObject;
        widget.WidgetCardContainer = widget.transform;
        widget.Background = Add<Image>("Background", widget.transform).gameObject;
        // WidgetAnimations builds the open and close states that the widget waits on before
        // reopening.
        widget.gameObject.AddComponent<Animator>().runtimeAnimatorController = WidgetAnimations();
        widget.EmptySlotCapPrefab = Add<RectTransform>("EmptySlotCap", prefabs).gameObject;
        widget.VisualScale = Vector3.one;
        // The swap button sits inside a holder RectTransform, and its text is a child of the
        // button.
        widget.UnitSwapButton = Add<Button>("SwapButton", Add<RectTransform>("SwapButtonHolder", widget.transform).transform).gameObject;
        widget.UnitSwapButton.AddComponent<Image>();
        widget.UnitSwapButtonText = Add<TextMeshProUGUI>("SwapButtonText", widget.UnitSwapButton.transform);
        widget.MPTracker = Add<RectTransform>("MPTracker", widget.transform).gameObject;
        Add<TextMeshProUGUI>("MPText", widget.MPTracker.transform);
        Add<Image>("MPDial", widget.MPTracker.transform);
        widget.PrepareForWarLayout = Layout("PrepareForWarLayout", widget.transform, 0f);
        // The war layout is placed at y = 100 and the preparing layout at y = 0; see Layout.
        widget.WarLayout = Layout("WarLayout", widget.transform, 100f);
        return widget;
    }

    // What a god's prefab holds for the mana it is awarded (God.AddMagic): the orb that flies from where the mana came
    // from, its flight (LootShooterData), and the locator on the god's chest that the orbs fly to.
    static void ManaOrbs(God god, Transform prefabs)
    {
        // prefabs.Find looks only at direct children, so every god built under the same prefabs
        // shares one orb object.
        var orb = prefabs.Find("ManaOrb");
        if (orb == null)
        {
            orb = NewObject("ManaOrb", prefabs).transform;
            orb.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
        }
        god.ManaFloatingEffect = orb.gameObject;
        god.ManaFloatingData = ScriptableObject.CreateInstance<LootShooterData>();
        god.ManaFloatingData.MinTime = 0.8f;
        god.ManaFloatingData.MaxTime = 1.2f;
        // One curve each: eased speed, no sideways offset, and a vertical arc that rises to 2 at
        // the midpoint and comes back down to 0.
        god.ManaFloatingData.SpeedCurve = new List<AnimationCurve> { AnimationCurve.EaseInOut(0f, 0f, 1f, 1f) };
        god.ManaFloatingData.XOffsetCurve = new List<AnimationCurve> { AnimationCurve.Linear(0f, 0f, 1f, 0f) };
        god.ManaFloatingData.YOffsetCurve = new List<AnimationCurve> { new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 2f), new Keyframe(1f, 0f)) };
        // The Z offset reuses the X offset's list, the same object.
        god.ManaFloatingData.ZOffsetCurve = god.ManaFloatingData.XOffsetCurve;
        // The orb shrinks from scale 1 to 0.2 over its flight.
        god.ManaFloatingData.ScaleOutCurve = AnimationCurve.Linear(0f, 1f, 1f, 0.2f);
        god.ChestLocator = NewObject("ChestLocator", god.transform);
        // The chest locator is 1.5 above the god's origin.
        god.ChestLocator.transform.localPosition = new Vector3(0f, 1.5f, 0f);
    }

    // The desktop HUD on the 2D canvas (hidden until the player enters a room): state text, timer, towers, ready button, queue.
    public static HUDController Hud(Transform canvas2D, PlayerDataList playerData)
    {
        var hudObject = NewObject("HUD", canvas2D);
        // The HUD starts inactive.
        hudObject.SetActive(false);
        // The GraphicRaycaster is added to the HUD root object itself.
        hudObject.AddComponent<GraphicRaycaster>();
        var hud = hudObject.AddComponent<HUDController>();
        hud.StateInfoText = Add<TextMeshProUGUI>("StateInfoText", hud.transform);
        hud.TimerText = Add<TextMeshProUGUI>("TimerText", hud.transform);
        hud.TopUI = NewObject("TopUI", hud.transform);
        hud.PlayerDataList = playerData;
        hud.Seat0Towers = new TowerTrackerUI[4];
        hud.Seat1Towers = new TowerTrackerUI[4];
        // Four trackers per seat, in the same count and order as each seat's four regions and
        // their HUDIndex values.
        for (int i = 0; i < 4; i++)
        {
            hud.Seat0Towers[i] = TowerTracker("Seat0Tower" + i, hud.TopUI.transform);
            hud.Seat1Towers[i] = TowerTracker("Seat1Tower" + i, hud.TopUI.transform);
        }
        hud.RoundStatusMessage = Add<Image>("RoundStatusMessage", hud.transform);
        hud.RoundStatusMessage.gameObject.AddComponent<Animator>();
        hud.FactionMessageParent = Add<Animator>("FactionMessage", hud.transform).gameObject;
        hud.LeftFactionMessage = Add<Image>("LeftFactionMessage", hud.transform);
        hud.RightFactionMessage = Add<Image>("RightFactionMessage", hud.transform);
        hud.VSMessage = Add<Image>("VSMessage", hud.transform);
        // The ready toggle is a child of the ReadyHand animator object and has an Animator of its
        // own.
        hud.ButtonReady = Add<Toggle>("ReadyButton", Add<Animator>("ReadyHand", hud.transform).transform);
        hud.ButtonReady.gameObject.AddComponent<Animator>();
        hud.SwordAnimator = Add<Animator>("Sword", hud.transform);
        hud.ReadyButtonText = Add<TextMeshProUGUI>("ReadyButtonText", hud.transform);
        hud.LeftName = Add<TextMeshProUGUI>("LeftName", hud.transform);
        hud.RightName = Add<TextMeshProUGUI>("RightName", hud.transform);
        hud.StateInfoIcon = Add<Image>("StateInfoIcon", hud.transform);
        hud.BlueMicController = Add<MicController>("BlueMic", hud.transform);
        hud.RedMicController = Add<MicController>("RedMic", hud.transform);
        hud.SpectatorMicController = Add<MicController>("SpectatorMic", hud.transform);
        hud.QueueController = Add<HUDQueueController>("Queue", hud.transform);
        hud.QueueController.LeaveQueueButton = Add<Button>("LeaveQueueButton", hud.QueueController.transform);
        hud.QueueController.JoinQueueButton = Add<Button>("JoinQueueButton", hud.QueueController.transform);
        hud.QueueController.PlayButton = Add<Button>("QueuePlayButton", hud.QueueController.transform);
        hud.QueueController.PassButton = Add<Button>("QueuePassButton", hud.QueueController.transform);
        // The queue view buttons are an empty array.
        hud.QueueController.ViewQueueButtons = new Button[0];
        hud.QueueController.InQueueView = NewObject("InQueueView", hud.QueueController.transform);
        hud.QueueController.OutOfQueueView = NewObject("OutOfQueueView", hud.QueueController.transform);
        hud.QueueController.AlarmView = NewObject("AlarmView", hud.QueueController.transform);
        hud.QueueController.InvitationTimerText = Add<TextMeshProUGUI>("InvitationTimerText", hud.QueueController.transform);
        hud.QueueController.QueueInfoText = Add<TextMeshProUGUI>("QueueInfoText", hud.QueueController.transform);
        return hud;
    }

    // A unit's animations: it spawns, idles and attacks; the clips send the events that the unit goals listen for.
    static RuntimeAnimatorController UnitAnimations()
    {
        // The spawn clip ends with SpawnComplete at 1 s, where the state leaves for Idle.
        var spawn = new AnimationClip { name = "Spawn", length = 1f };
        spawn.events = new[] { UnitEvent("SpawnComplete", 1f) };
        var attack = new AnimationClip { name = "Attack", length = 0.6f };
        // The melee hit and the projectile release both fire at 0.3 s, so one clip serves melee
        // and ranged units.
        attack.events = new[] { UnitEvent("meleeAttack", 0.3f), UnitEvent("projectileReleased", 0.3f), UnitEvent("attackFinished", 0.6f) };
        var controller = new RuntimeAnimatorController();
        controller.AddParameter("Attack", AnimatorControllerParameterType.Trigger);
        controller.AddState("Idle", 1f, true);
        controller.AddState("Spawn", 0f, false, spawn);
        controller.AddState("Attack", 0f, false, attack);
        controller.AddTransition("Spawn", "Idle", 1f);
        // Attack is entered through a null-source transition on the "Attack" trigger, the same
        // form Move uses for its moves.
        controller.AddTransition(null, "Attack", -1f, "Attack", AnimatorConditionMode.If, 0f);
        // Attack returns to Idle at exit time 1, after the attackFinished event at 0.6 s.
        controller.AddTransition("Attack", "Idle", 1f);
        return controller;
    }

    // An animation event that BasicUnitRenderer passes on to the unit's listeners.
    static AnimationEvent UnitEvent(string name, float time)
    {
        // Each event calls OnAnimEventTriggered with the event name as its string, for example
        // "meleeAttack".
        return new AnimationEvent { functionName = "OnAnimEventTriggered", stringParameter = name, time = time };
    }

    // The 2D hand's animator states: "Open" and "Close" triggers; the ChooserWidget2DAnimBehaviour tells the widget
    // when the closing animation has ended (it then reopens with the next hand).
    static RuntimeAnimatorController WidgetAnimations()
    {
        var controller = new RuntimeAnimatorController();
        controller.AddParameter("Open", AnimatorControllerParameterType.Trigger);
        controller.AddParameter("Close", AnimatorControllerParameterType.Trigger);
        // The behaviour reports WidgetClosed when the Closing state is left.
        var closed = ScriptableObject.CreateInstance<ChooserWidget2DAnimBehaviour>();
        closed.Event = ChooserWidget2DAnimBehaviour.AnimEvent.WidgetClosed;
        closed.OnExit = true;
        controller.AddState("Closed", 0.25f);
        controller.AddState("Open", 0.25f);
        controller.AddState("Closing", 0.25f, false, null, null, closed);
        // Closed goes to Open on the "Open" trigger, Open goes to Closing on "Close", and Closing
        // returns to Closed by itself at exit time 1.
        controller.AddTransition("Closed", "Open", -1f, "Open", AnimatorConditionMode.If, 0f);
        controller.AddTransition("Open", "Closing", -1f, "Close", AnimatorConditionMode.If, 0f);
        controller.AddTransition("Closing", "Closed", 1f);
        return controller;
    }

    // Where the hand's cards sit: four slots for each card order (number keys 1-4 the secondary cards, 5-8 the primary).
    // The war layout's slots sit higher up the screen.
    static ChooserWidgetLayout2D Layout(string name, Transform widget, float y)
    {
        var layout = Add<ChooserWidgetLayout2D>(name, widget);
        layout.PrimarySlots = new Transform[4];
        layout.SecondarySlots = new Transform[4];
        for (int i = 0; i < 4; i++)
        {
            layout.PrimarySlots[i] = Add<RectTransform>("Primary" + i, layout.transform);
            // Slot i sits at x = i * 10. In the war layout, Primary0 is at (0, 100) and Secondary3
            // at (30, 150).
            layout.PrimarySlots[i].localPosition = new Vector3(i * 10f, y, 0f);
            layout.SecondarySlots[i] = Add<RectTransform>("Secondary" + i, layout.transform);
            // Secondary slots sit 50 above the primary row.
            layout.SecondarySlots[i].localPosition = new Vector3(i * 10f, y + 50f, 0f);
        }
        // The mana display, the info toggle and both tooltip anchors all sit at the layout's own
        // origin.
        layout.ManaPosition = layout.transform;
        layout.InfoTogglePosition = layout.transform;
        layout.ExpandedTooltipBasePosition = layout.transform;
        layout.ExpandedTooltipSwapPosition = layout.transform;
        return layout;
    }

    /// <summary>
    /// Maps a card type to its category flag, which Build ors into the entity type.
    /// </summary>
    static EntityType Category(CardType type)
    {
        if (type == CardType.Unit)
            return EntityType.Unit;
        if (type == CardType.Tower)
            return EntityType.Tower;
        // Spells, major and minor, have no category, so they map to None.
        return type == CardType.Trap ? EntityType.Trap : EntityType.None;
    }

    // The stat pills that a card's expanded tooltip shows.
    static List<WidgetTooltipInfo.TooltipStats> TooltipStats(CardType type)
    {
        // Units show health and damage rates against troops and towers.
        if (type == CardType.Unit)
            return new List<WidgetTooltipInfo.TooltipStats> { WidgetTooltipInfo.TooltipStats.Health, WidgetTooltipInfo.TooltipStats.TroopDPS, WidgetTooltipInfo.TooltipStats.TowerDPS };
        if (type == CardType.Tower)
            return new List<WidgetTooltipInfo.TooltipStats> { WidgetTooltipInfo.TooltipStats.Health, WidgetTooltipInfo.TooltipStats.TroopDPS, WidgetTooltipInfo.TooltipStats.Range };
        if (type == CardType.Trap)
            return new List<WidgetTooltipInfo.TooltipStats> { WidgetTooltipInfo.TooltipStats.TroopDamage, WidgetTooltipInfo.TooltipStats.TrapUses };
        // Any type not matched above, meaning both spell types, shows recharge time and duration.
        return new List<WidgetTooltipInfo.TooltipStats> { WidgetTooltipInfo.TooltipStats.RechargeTime, WidgetTooltipInfo.TooltipStats.Duration };
    }

    // A card's face in the desktop hand: cost and population texts (the cost flashes when it can't be paid), level
    // stars, art, lock icon, recharge timer.
    public static ChooserWidgetElementVisuals2D CardVisuals(Transform prefabs)
    {
        var visuals = Add<ChooserWidgetElementVisuals2D>("CardVisuals2D", prefabs);
        // The info bar holds the cost and cap texts that flash when the card cannot be played.
        visuals.InfoBar = Add<ChooserWidgetElementInfoBar2D>("InfoBar", visuals.transform);
        visuals.InfoBar.SpawnCostTextFirst = Add<TextMeshProUGUI>("SpawnCost", visuals.InfoBar.transform);
        visuals.InfoBar.PopCapTextFirst = Add<TextMeshProUGUI>("PopCap", visuals.InfoBar.transform);
        visuals.InfoBar.PopCapIcon = Add<TextMeshProUGUI>("PopCapIcon", visuals.InfoBar.transform);
        visuals.InfoBar.LevelContainer = NewObject("Level", visuals.InfoBar.transform);
        // The info bar gets two level stars.
        visuals.InfoBar.LevelStars = new[] { Add<Image>("Star0", visuals.InfoBar.transform), Add<Image>("Star1", visuals.InfoBar.transform) };
        visuals.InfoBar.TotalFlashLength = 1f;
        // A single flash lasts 0.25 s, within a total flash length of 1 s.
        visuals.InfoBar.SingleFlashLength = 0.25f;
        visuals.CharacterArt = Add<Image>("Art", visuals.transform);
        visuals.LockIconPrefab = Add<TextMeshProUGUI>("Lock", prefabs).gameObject;
        visuals.SwapBorder = NewObject("SwapBorder", visuals.transform);
        visuals.gameObject.AddComponent<Animator>();
        visuals.RechargeTimer = Add<ContextCursor>("RechargeTimer", visuals.transform);
        visuals.RechargeTimer.Fillbar = Add<Image>("Fill", visuals.RechargeTimer.transform);
        visuals.RechargeTimer.Backgroundbar = Add<Image>("Background", visuals.RechargeTimer.transform);
        visuals.RechargeTimer.Border = Add<Image>("Border", visuals.RechargeTimer.transform);
        visuals.RechargeStatusText = Add<TextMeshProUGUI>("RechargeStatus", visuals.transform);
        visuals.UnitPositionLocator = visuals.transform;
        // The tooltips that a card hovered for a moment shows: its name, or with expanded tooltips (HUD settings) its
        // name, text and stat pills.
        visuals.TooltipAppearTime = 0.5f;
        visuals.TooltipNamePrefab = Add<TextMeshProUGUI>("NameTooltip", prefabs).gameObject;
        visuals.TooltipNamePrefab.AddComponent<Animator>();
        var info = Add<WidgetTooltipInfo>("InfoTooltip", prefabs);
        info.gameObject.AddComponent<RectTransform>();
        info.gameObject.AddComponent<Animator>();
        info.Title = Add<TextMeshProUGUI>("Title", info.transform).gameObject;
        info.Info = Add<TextMeshProUGUI>("Info", info.transform).gameObject;
        // One stat pill is created per allowed tooltip stat, up to WidgetTooltipInfo.MAX_TOOLTIPS.
        for (int i = 0; i < WidgetTooltipInfo.MAX_TOOLTIPS; i++)
        {
            var pill = Add<WidgetTooltipStat>("StatPill" + i, info.transform);
            pill.StatIcon = Add<Image>("Icon", pill.transform);
            pill.Value = Add<TextMeshProUGUI>("Value", pill.transform);
            pill.Title = Add<TextMeshProUGUI>("Title", pill.transform);
            info.StatPills[i] = pill;
        }
        info.StatPillInfo = new Dictionary<WidgetTooltipInfo.TooltipStats, StatNameAndSprite>();
        foreach (WidgetTooltipInfo.TooltipStats stat in Enum.GetValues(typeof(WidgetTooltipInfo.TooltipStats)))
            info.StatPillInfo[stat] = new StatNameAndSprite { StatNameKey = "MNU_Tooltip_" + stat };
        visuals.TooltipInfoPrefab = info.gameObject;
        return visuals;
    }

    static TowerTrackerUI TowerTracker(string name, Transform parent)
    {
        var tracker = Add<TowerTrackerUI>(name, parent);
        // The tracker's Image serves as the target graphic of its own Button.
        tracker.gameObject.AddComponent<Button>().targetGraphic = tracker.gameObject.AddComponent<Image>(); // a click moves the camera to the tower
        tracker.TowerBG = Add<Image>("TowerBG", tracker.transform);
        tracker.TowerFG = Add<Image>("TowerFG", tracker.transform);
        // Each tracker has separate images for the background, the foreground and the destroyed
        // state.
        tracker.TowerDestroyed = Add<Image>("TowerDestroyed", tracker.transform);
        return tracker;
    }

    // A projectile fired by name (ProjectileManager loads it from Resources).
    static GameObject ProjectilePrefab(string name, Transform prefabs)
    {
        // The projectile is named after its tower or unit, for example "WizardProjectile", and
        // carries an Arrow component.
        var projectile = Add<SphereCollider>(name + "Projectile", prefabs).gameObject;
        projectile.AddComponent<Rigidbody>();
        projectile.AddComponent<Arrow>();
        // It is registered under that same object name so it can be loaded by name.
        Resources.Register(projectile.name, projectile);
        return projectile;
    }

    // The results page (EndOfMatchController.Create) on its own scroll: the header, a seat's panel (the page clones it
    // for the second seat) with its score, XP texts and bar, and the XP rewards and level table it awards from.
    static EndOfMatchController EndOfMatch(Transform prefabs, PlayerDataList playerData, FactionInfoList factions, MaskData masks)
    {
        var results = Add<EndOfMatchController>("EndOfMatch", prefabs);
        // The results page gets its own new seat scroll, separate from the one the tables' seats
        // share.
        results.PaperScrollPrefab = SeatScroll(prefabs);
        // This XpRewards asset is a different instance from the GameManager's.
        results.Rewards = ScriptableObject.CreateInstance<XpRewards>();
        // The level table loaded here is the one FrameEnded uses to add up the XP of levels
        // gained.
        results.GodLevels = Scene.Data<GodLevels>("GodLevels.json");
        results.PlayerDataList = playerData;
        results.FactionInfoList = factions;
        results.StatueData = ScriptableObject.CreateInstance<StatueData>();
        results.StatueData.StatueList = new List<StatueData.StatueAndLevel>();
        results.MaskData = masks;
        results.HeaderText = Add<TextMeshProUGUI>("Header", results.transform);
        results.CloseMenuButton = Add<Button>("CloseMenuButton", results.transform);
        results.Divider = NewObject("Divider", results.transform);
        results.AudioSource = results.gameObject.AddComponent<AudioSource>();
        results.ObjectsToHide = new List<GameObject>();
        // A single seat panel is built; the page copies it for the second seat.
        var seat = Add<EndOfMatchPlayerComponents>("Seat", results.transform);
        seat.PlayerNameText = Add<TextMeshProUGUI>("PlayerName", seat.transform);
        seat.ScoreText = Add<TextMeshProUGUI>("Score", seat.transform);
        seat.StatusText = Add<TextMeshProUGUI>("Status", seat.transform);
        seat.XpText = Add<TextMeshProUGUI>("Xp", seat.transform);
        seat.TotalXpText = Add<TextMeshProUGUI>("TotalXp", seat.transform);
        seat.StatusBox = Add<Image>("StatusBox", seat.transform).gameObject;
        seat.StatusBox.AddComponent<Animator>();
        seat.LevelUpBox = NewObject("LevelUpBox", seat.transform);
        seat.XPBar = Add<PlayerXpBar>("XpBar", seat.transform);
        seat.XPBar.FillImage = seat.XPBar.gameObject.AddComponent<Image>();
        seat.TeamColored = new Graphic[0];
        return results;
    }

    // A seat's scroll (the Begin Next Round page), laid out as the main one.
    public static PaperScroll SeatScroll(Transform prefabs)
    {
        var scroll = Add<PaperScroll>("SeatScroll", prefabs);
        scroll.PaperScrollAnimator = scroll.gameObject.AddComponent<Animator>();
        // The scroll's animator comes from Scene.ScrollAnimations, called with true.
        scroll.PaperScrollAnimator.runtimeAnimatorController = Scene.ScrollAnimations(true);
        scroll.PaperScrollAnimator.updateMode = AnimatorUpdateMode.UnscaledTime; // it closes while a pause stops the time
        Add<SkinnedMeshRenderer>("ScrollMesh", scroll.transform).sharedMaterial = new Material(Shader.Find("Standard"));
        var canvas = Add<Canvas>("Canvas", scroll.transform);
        // The canvas's CanvasGroup and CurvedUI settings sit on the same child object, named
        // "Canvas".
        scroll.CanvasGroup = canvas.gameObject.AddComponent<CanvasGroup>();
        scroll.CurvedUISettings = canvas.gameObject.AddComponent<CurvedUI.CurvedUISettings>();
        // The horizontal scroll snap named "Pages" is a child of that canvas.
        scroll.ScrollSnap = Add<UnityEngine.UI.Extensions.HorizontalScrollSnap>("Pages", canvas.transform);
        return scroll;
    }

    static GameObject NewObject(string name, Transform parent)
    {
        var go = new GameObject(name);
        // With no parent the object stays at the scene root. SetParent with false keeps the
        // default local values, so the new object sits at its parent's origin.
        if (parent != null)
            go.transform.SetParent(parent, false);
        return go;
    }

    static T Add<T>(string name, Transform parent) where T : Component
    {
        // Every named part in Arena is built this way: a new child object with exactly one added
        // component, which is returned.
        return NewObject(name, parent).AddComponent<T>();
    }
}
