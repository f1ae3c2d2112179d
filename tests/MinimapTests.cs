// The minimap: the start's map prefab (ArenaScreens.MinimapPrefab, FactionInfo.MinimapPrefab) instantiated on the HUD
// of MatchFlowTests' MatchArena as the match begins, with the three object pools it allocates from (regions, markers,
// spell areas), its small and large MinimapData and the shared MinimapDataShared (ArenaScreens.MinimapParts); driven by Minimap.Update through the match's states and by
// GameManager.RegisterMinimapSpell (as the Dark Shroud spell calls it). The HUD that holds the map is shown here as
// ChooserWidgetVR shows it (InfoMessageDisplay.ToggleVisibility), with the PlayerDataList its Awake reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using RALRENOR;
using RALRENOR.AI;
using RALRENOR.Entities;
using RALRENOR.Net;
using RALRENOR.OptNet;
using RALRENOR.UI;
using SSTP;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MinimapTests : IDisposable
{
    private readonly ScratchDirectory m_dir = new ScratchDirectory();
    private readonly MatchArena m_match;
    private readonly MinimapDataShared m_shared;

    public MinimapTests()
    {
        m_match = new MatchArena();
        // The pool table is static, so it outlives each test; it is emptied so that pools from an
        // earlier test do not answer this test's pool names.
        var pools = (System.Collections.IDictionary)typeof(ObjectPoolManager).GetField("m_pools", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        pools.Clear();
        // The settings the M and N keys change, loaded once per run of the game (each test is a new run).
        typeof(LocalSettings).GetField("m_loaded", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        new GameObject("SDKManager").AddComponent<VRTK.VRTK_SDKManager>();
        LocalSettings.LoadSettings(ScriptableObject.CreateInstance<ShadowPresets>());

        Transform assets = m_match.PrefabRoot.transform;
        m_shared = ArenaScreens.MinimapParts(new GameObject("Pools").transform, assets);
        // Both Dark Shroud effects go into the status effect index here, before any unit carries
        // them; the shroud test adds both kinds.
        TestArena.StatusEffectIndex(m_shared.DarkShroudEffectAlly, m_shared.DarkShroudEffectEnemy);
        Faction map = RALRENOR.GameStates.ActiveRoomState.Instance.Room.Map;
        // The HUD instantiates this prefab for the room's map when the match begins, so it has to
        // be set before War runs.
        m_match.Gm.FactionInfoList.FactionInfos[map].MinimapPrefab = ArenaScreens.MinimapPrefab(assets, m_shared).gameObject;
        Engine.RunFrames(2); // the pools fill
    }

    public void Dispose()
    {
        m_dir.Dispose();
    }

    private StatusEffectTower TowerPrefab()
    {
        StatusEffectTower prefab = m_match.TowerPrefab<StatusEffectTower>("Tower_Plain", EntityType.CannonTower, 100f);
        prefab.AudioPlayer = TestArena.Audio<RALRENOR.Audio.TowerAudioPlayer>();
        return prefab;
    }

    // A unit that stays where it was cast, on a flat board of the project's agent type.
    private RALRENOR.Units.Giant UnitPrefab()
    {
        // Agent types are named before any nav mesh data is added. Type 0 is a NavMeshAgent's
        // default type, so the Giant below walks as "Small".
        UnityEngine.AI.NavMesh.SetAgentType(0, "Small");
        UnityEngine.AI.NavMesh.SetAgentType(UnitArena.MediumAgent, "Medium");
        UnityEngine.AI.NavMesh.SetAgentType(-334000983, "MediumFormation");
        UnityEngine.AI.NavMesh.SetAgentType(1, "LargeFormation");
        UnityEngine.AI.NavMesh.RemoveAllNavMeshData();
        // The board is flat and 40 by 40 around the origin, so it spans -20..20 on x and z. The
        // shroud test's units, at x 0, 3, 6 and 9, all lie on it.
        UnityEngine.AI.NavMesh.AddNavMeshData(new UnityEngine.AI.NavMeshData(new Bounds(Vector3.zero, new Vector3(40f, 0f, 40f))));
        var go = new GameObject("Giant_Still");
        go.transform.SetParent(m_match.PrefabRoot.transform, false);
        var agent = go.AddComponent<UnityEngine.AI.NavMeshAgent>();
        go.AddComponent<RALRENOR.Pathfinding.UnityPathfinder>().Agent = agent;
        go.AddComponent<CapsuleCollider>().radius = 0.05f;
        var unit = go.AddComponent<RALRENOR.Units.Giant>();
        unit.m_entityType = EntityType.Unit;
        unit.AllBattleStats = TestArena.Stats(20f);
        unit.KeywordStats = TestArena.Keywords();
        unit.AudioPlayer = TestArena.Audio<RALRENOR.Audio.UnitAudioPlayer>();
        // The prefab table is replaced with a longer copy, then its cached string table is rebuilt
        // so the new Giant can be found in it.
        var list = new List<NetEntity>(m_match.Prefabs.EntityPrefabs);
        list.Add(unit);
        m_match.Prefabs.EntityPrefabs = list.ToArray();
        typeof(NetManager).GetMethod("_cacheEntityPrefabStringTable", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(NetManager.Instance, null);
        return unit;
    }

    // The match begun (the HUD puts up the map as the faction choice opens), then in its war, the local player seated
    // as god `seat`.
    private Minimap War(int seat)
    {
        // The order of these steps matters: the seat and player state are set first, then the
        // faction choice opens, which is when the HUD puts up the map.
        m_match.Seated();
        TestArena.SetPrivate(Player.LocalPlayer, "m_god", m_match.Gods[seat]);
        TestArena.SetPrivate(Player.LocalPlayer, "m_state", Player.PlayerState.MainGameplay);
        m_match.Enter(GameManager.State.WaitingForFactionChoices);
        // This has to be set before the HUD is shown on the next line, because its Awake reads it.
        RALRENOR.UI.Controllers.HUDController.Instance.PlayerDataList = m_match.Gm.PlayerDataList;
        m_match.Gm.InfoMessageDisplay.ToggleVisibility(true); // the HUD shown, as the closing card widget shows it
        m_match.Chosen();
        m_match.Enter(GameManager.State.War);
        // The map the HUD instantiated is held only in this private field.
        var go = (GameObject)TestArena.GetPrivate(RALRENOR.UI.Controllers.HUDController.Instance, "m_minimap");
        return go.GetComponent<Minimap>();
    }

    private static GameObject Marker(Minimap minimap, Entity entity)
    {
        return ((Dictionary<Entity, GameObject>)TestArena.GetPrivate(minimap, "markers"))[entity];
    }

    private static Color Tint(Region region, Minimap minimap)
    {
        return ((Dictionary<Region, GameObject>)TestArena.GetPrivate(minimap, "regions"))[region].GetComponent<Image>().color;
    }

    /// <summary>
    /// Only active children are counted, so hidden ones left under the parent are ignored.
    /// </summary>
    private static int Shown(Transform parent)
    {
        int n = 0;
        for (int i = 0; i < parent.childCount; ++i)
        {
            if (parent.GetChild(i).gameObject.activeSelf) ++n;
        }
        return n;
    }

    // The match begins and the HUD puts up the map; in the war the regions take their owner's tint, towers are
    // marked where they stand, turned for seat 1, and a Dark Shroud cast shows its area until it runs out.
    [Fact]
    public void MatchPutsUpTheMinimapWithTintedRegionsMarkersAndTheShroudArea()
    {
        Minimap minimap = War(1);
        StatusEffectTower tower = m_match.Spawn(m_match.Gods[0], TowerPrefab(), new Vector3(10f, 0f, -20f), 0);
        FlagTower flag = m_match.FlagTowers(m_match.Gods[1], 1)[0];
        Region claimed = m_match.Gods[0].Seat.Regions[0];
        claimed.Claim(m_match.Gods[0]);
        // The last argument sets the area's size: 2 × 5 = 10 world units across, times scale, as
        // checked below.
        m_match.Gm.RegisterMinimapSpell(CardName.DarkShroud, new Vector3(5f, 0f, 5f), 1f, 5f);
        Engine.RunFrames(3);
        GameObject towerMarker = Marker(minimap, tower);
        Transform spells = minimap.transform.Find("Spells");
        int areas = Shown(spells);
        Vector2 areaSize = spells.GetChild(0).GetComponent<RectTransform>().sizeDelta;
        Engine.RunFrames(60);

        Assert.Equal(8, Shown(minimap.transform.Find("Map")));   // four regions a seat
        // The region tint is halfway from the team colour to white; red (1,0,0) gives (1,0.5,0.5).
        // Tower markers use the god's Color instead.
        Assert.Equal(Color.Lerp(m_match.Gods[0].TeamColor, Color.white, 0.5f), Tint(claimed, minimap));
        Assert.Equal(Color.grey, Tint(m_match.Gods[0].Seat.Regions[1], minimap));
        Assert.Same(minimap.transform.Find("Towers"), towerMarker.transform.parent);
        Assert.Equal(m_match.Gods[0].Color, towerMarker.GetComponent<Image>().color);
        Vector3 at = tower.transform.position;
        // For example, with a WorldRadius of 50 the scale is 2, so a tower at (10, -20) is marked
        // at (-20, 40) on the map seen from seat 1.
        float scale = 100f / m_shared.WorldRadius;                                // the small map's radius over the world's
        Assert.Equal(-at.x * scale, towerMarker.transform.localPosition.x, 3);  // turned 180°
        Assert.Equal(-at.z * scale, towerMarker.transform.localPosition.y, 3);
        Assert.Same(minimap.transform.Find("FlagTowers"), Marker(minimap, flag).transform.parent);
        Assert.Equal(1, areas);
        Assert.Equal(new Vector2(10f, 10f) * scale, areaSize);
        // Sixty frames later the area has run out and its object is hidden.
        Assert.Equal(0, Shown(spells));
    }

    // A claimed region is tinted only once the board has markers, and turns neutral again when it is lost.
    [Fact]
    public void RegionTintWaitsForMarkersAndClearsWhenTheRegionIsLost()
    {
        Minimap minimap = War(0);
        Region region = m_match.Gods[1].Seat.Regions[1];
        region.Claim(m_match.Gods[1]);
        Engine.RunFrames(2);
        Color beforeMarkers = Tint(region, minimap);
        m_match.Spawn(m_match.Gods[1], TowerPrefab(), new Vector3(0f, 0f, 20f), 0);
        // No frames run between the spawn and this read, so the tint arrives together with the
        // marker.
        Color owned = Tint(region, minimap);
        region.Unclaim(m_match.Gods[1]);
        Engine.RunFrames(2);

        Assert.Equal(Color.grey, beforeMarkers);
        Assert.Equal(Color.Lerp(m_match.Gods[1].TeamColor, Color.white, 0.5f), owned);
        Assert.Equal(Color.grey, Tint(region, minimap));
    }

    // The Dark Shroud hides the shrouded side's units from the other side only (the effect lies on units as
    // "ally" or "enemy" as seen from the caster); a spectator sees every unit.
    [Fact]
    public void DarkShroudHidesOnlyTheUnitsShroudedFromTheLocalPlayer()
    {
        Minimap minimap = War(0);
        RALRENOR.Units.Giant prefab = UnitPrefab();
        var units = new RALRENOR.Units.Giant[4];
        for (int i = 0; i < 4; ++i)
        {
            // i / 2 gives units 0 and 1 to god 0, the local player, and units 2 and 3 to god 1,
            // placed 3 apart along x.
            units[i] = m_match.Spawn(m_match.Gods[i / 2], prefab, new Vector3(i * 3f, 0f, 0f));
        }
        units[0].AddStatusEffect(m_shared.DarkShroudEffectEnemy, EntityType.None);  // ours, shrouded by the enemy
        units[1].AddStatusEffect(m_shared.DarkShroudEffectAlly, EntityType.None);   // ours, shrouded by us
        units[2].AddStatusEffect(m_shared.DarkShroudEffectAlly, EntityType.None);   // theirs, shrouded by them
        units[3].AddStatusEffect(m_shared.DarkShroudEffectEnemy, EntityType.None);  // theirs, shrouded by us
        Engine.RunFrames(2);
        // A marker's activeSelf records whether the local player sees that unit. Own units are
        // hidden under the Enemy effect, and the other side's under the Ally effect.
        bool[] seen = Array.ConvertAll(units, u => Marker(minimap, u).activeSelf);
        // Both the god and the state are switched, so the player is a spectator in both respects.
        TestArena.SetPrivate(Player.LocalPlayer, "m_god", m_match.Spectator);
        TestArena.SetPrivate(Player.LocalPlayer, "m_state", Player.PlayerState.Spectating);
        Engine.RunFrames(2);

        Assert.Equal(new[] { false, true, false, true }, seen);
        Assert.All(units, u => Assert.True(Marker(minimap, u).activeSelf));
    }

    // M cycles the map Small -> Large -> Off (slid off screen) -> Small and N its corner round the screen; each
    // press is saved.
    [Fact]
    public void MAndNKeysCycleSizeAndCornerAndSaveThem()
    {
        Minimap minimap = War(0);
        var rect = minimap.GetComponent<RectTransform>();
        var sizes = new List<string>();
        var slid = new List<float>();
        var corners = new List<Vector2>();
        for (int i = 0; i < 3; ++i)
        {
            Press(KeyCode.M);
            // Large scales the map by 2. Off keeps that scale while the map slides away, and only
            // Small returns it to 1.
            sizes.Add(LocalSettings.HUDData.minimapState + " " + minimap.transform.localScale.x);
            Engine.RunFrames(30);
            slid.Add(rect.anchoredPosition.x);
        }
        string savedSize = File.ReadAllText("LocalSettings.json");
        string savedCorner = null;
        for (int i = 0; i < 4; ++i)
        {
            Press(KeyCode.N);
            corners.Add(rect.anchorMin);
            // The ?? keeps only the file as it stood after the first N press.
            savedCorner = savedCorner ?? File.ReadAllText("LocalSettings.json");
        }

        Assert.Equal(new[] { "Large 2", "Off 2", "Small 1" }, sizes);
        Assert.Equal(new[] { 100f, -100f, 100f }, slid);
        Assert.Contains("\"minimapState\":1", savedSize);
        Assert.Equal(new[] { new Vector2(1f, 1f), new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0f, 1f) }, corners);
        Assert.Contains("\"minimapLocation\":1", savedCorner);
    }

    private static void Press(KeyCode key)
    {
        // Down and up go in separate steps, so the key reads as pressed on one frame only.
        Input.SimulateKeyDown(key);
        Engine.Step();
        Input.SimulateKeyUp(key);
        Engine.Step();
    }
}
