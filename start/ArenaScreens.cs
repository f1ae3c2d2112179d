// The start's scenes: the in-match screens: the pause menu and its pages, the minimap, toasts, the streamer view, spectating, as the scenes and their prefabs hold them. Missing art is a blank placeholder.
using System;
using System.Collections.Generic;
using System.Reflection;
using RALRENOR;
using RALRENOR.Achievement;
using RALRENOR.UI;
using RALRENOR.UI.Controllers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class ArenaScreens
{
    public static void Build()
    {
        var prefabs = Scene.Prefabs;
        var controllers = Scene.Controllers;
        controllers.MultiplayerPauseController = PausePage("MultiplayerPause", false, prefabs);
        controllers.TrialsPauseController = PausePage("TrialsPause", true, prefabs);
        controllers.SkirmishPauseController = PausePage("SkirmishPause", false, prefabs);
        controllers.PlayersInArenaController = PlayersInArenaPage(prefabs);

        // The boot scene's object pools live as long as the game (ObjectPoolManager finds them by their prefabs' names).
        Pool("DamageNumbers", Scene.Add<DamageNumber>("DamageNumber", prefabs).gameObject, 32, Scene.Systems.transform);
        var minimap = MinimapPrefab(prefabs, MinimapParts(Scene.Systems.transform, prefabs));
        foreach (var faction in new[] { Faction.Human, Faction.Undead, Faction.Demon, Faction.Neutral })
            Scene.Realm.FactionInfoList.FactionInfos[faction].MinimapPrefab = minimap.gameObject;

        var rig = Resources.FindObjectsOfTypeAll<BootstrapMainUI>()[0].CameraRig;
        rig.ToastController = Toasts(rig.transform, Scene.Canvas2D);
        VRPopups(Scene.Systems.transform, prefabs);
        var hud = Scene.Canvas2D.GetComponentInChildren<HUDController>(true);
        hud.StreamerView = StreamerView(Scene.Canvas2D);
        if (!s_watchingFrames)
            Engine.FrameEnded += FrameEnded;
        s_watchingFrames = true;
    }

    // After each frame, what the in-match screens show that the game doesn't log itself: the table that is loaded, the
    // minimap's size and corner, a spectator's camera stop, the pause scroll's top page, the stats recorded, and whether
    // the match's time runs.
    static void FrameEnded()
    {
        var map = UnityEngine.Object.FindObjectOfType<RALRENOR.Maps.Map>();
        string table = map != null ? map.name : null;
        if (table != s_table && table != null)
            Debug.Log("#GM# Table: " + table);
        s_table = table;
        string minimap = UnityEngine.Object.FindObjectOfType<Minimap>() != null ? LocalSettings.HUDData.minimapState + ", " + LocalSettings.HUDData.minimapLocation : null;
        if (minimap != s_minimap && minimap != null)
            Debug.Log("#GM# Minimap: " + minimap);
        s_minimap = minimap;
        string page = null;
        foreach (var scroll in UnityEngine.Object.FindObjectsOfType<PaperScroll>())
        {
            if (scroll.TogglePausing && scroll.IsOpened() && scroll.PeekPage() != null)
                page = scroll.PeekPage().name;
        }
        if (page != s_pausePage)
            Debug.Log(page != null ? "#GM# Pause scroll: " + page : "#GM# Pause scroll closed");
        s_pausePage = page;
        var stops = RALRENOR.Net.GameManager.Instance != null && map != null ? map.GetComponent<PointsOfInterest>() : null;
        string stop = stops != null && stops.CurrentPosition != null ? stops.CurrentPosition.name : null;
        if (stop != s_stop && stop != null)
            Debug.Log("#GM# Spectator's camera stop: " + stop);
        s_stop = stop;
        string stats = StatsRecorded();
        if (stats != s_stats && stats != null)
            Debug.Log("#GM# Stats recorded: " + stats);
        s_stats = stats;
        bool timeRuns = Time.timeScale > 0f;
        if (timeRuns != s_timeRuns && RALRENOR.Net.GameManager.Instance != null)
            Debug.Log(timeRuns ? "#GM# The match's time runs" : "#GM# The match's time stopped");
        s_timeRuns = timeRuns;
    }

    // The stats that the scene's stat storage holds (NullStatsAndAchievements, the storage without Steam), e.g. a
    // match's results: "matchesLost 1, ...".
    static string StatsRecorded()
    {
        var storage = UnityEngine.Object.FindObjectOfType(s_storageType);
        var values = storage != null ? (System.Collections.IDictionary)s_storageStats.GetValue(storage) : null;
        if (values == null || values.Count == 0)
            return null;
        var recorded = new List<string>();
        foreach (System.Collections.DictionaryEntry stat in values)
            recorded.Add(stat.Key + " " + stat.Value);
        return string.Join(", ", recorded);
    }

    static readonly Type s_storageType = typeof(Player).Assembly.GetType("RALRENOR.Achievement.StorageImpl.NullStatsAndAchievements");
    static readonly FieldInfo s_storageStats = s_storageType.GetField("m_IntStats", BindingFlags.Instance | BindingFlags.NonPublic);
    static string s_stats;
    static string s_stop;
    static bool s_watchingFrames;
    static string s_table;
    static string s_minimap;
    static string s_pausePage;
    static bool s_timeRuns = true;

    // A pause scroll's main page (Player._addMainPageToPauseMenu picks one by the match settings): resume, forfeit,
    // quit to realm, players, audio and settings; the trials' page also restarts the trial.
    static PauseController PausePage(string name, bool restart, Transform prefabs)
    {
        var page = Pages.Prefab<PauseController>(name, prefabs);
        if (!restart)
        {
            UnityEngine.Object.DestroyImmediate(page.RestartButton.gameObject);
            page.RestartButton = null;
        }
        UnityEngine.Object.DestroyImmediate(page.VideoButton.gameObject);
        page.VideoButton = null;
        return page;
    }

    // The pause menu's players page: mute all, back, and the list that it fills with a row (name, mute, player,
    // friend badges) for each other god in the room.
    static PlayersInArenaController PlayersInArenaPage(Transform prefabs)
    {
        var page = Pages.Prefab<PlayersInArenaController>("PlayersInArena", prefabs);
        page.PlayerListControllerPrefab = Pages.Prefab<PlayerListController>("PlayerList", prefabs).gameObject;
        var row = Pages.Prefab<PlayerInfoController>("PlayerInfo", prefabs);
        row.NewFriendNotification = Pages.UiPart<NewFriendNotification>(row, "NewFriendNotification");
        row.NewFriendNotification.Badge = Pages.UiPart<Image>(row.NewFriendNotification, "Badge").gameObject;
        row.InviteSentNotification = Pages.UiPart<InviteSentNotification>(row, "InviteSentNotification");
        row.InviteSentNotification.Badge = Pages.UiPart<Image>(row.InviteSentNotification, "Badge").gameObject;
        page.PlayerInfoPrefab = row.gameObject;
        return page;
    }

    // What the tables' minimaps share: the prefabs of their regions, markers and spell areas (with their pools, under
    // `pools`), the region tints, the Dark Shroud effects it hides units under, and the world radius it maps.
    public static MinimapDataShared MinimapParts(Transform pools, Transform prefabs)
    {
        var shared = ScriptableObject.CreateInstance<MinimapDataShared>();
        shared.RegionPrefab = UiImage("MinimapRegion", prefabs).gameObject;
        shared.MarkerPrefab = UiImage("MinimapMarker", prefabs).gameObject;
        UiImage("Overlay", shared.MarkerPrefab.transform);
        Flash(shared.MarkerPrefab);
        shared.SpellPrefab = UiImage("MinimapSpell", prefabs).gameObject;
        Flash(UiImage("Overlay", shared.SpellPrefab.transform).gameObject);
        shared.RegionBlendColor = Color.white;
        shared.RegionBlendAmount = 0.5f;
        shared.NeutralRegionColor = Color.grey;
        shared.DarkShroudAOEColor = Color.black;
        shared.DarkShroudEffectAlly = ShroudEffect("DarkShroudAlly", prefabs);
        shared.DarkShroudEffectEnemy = ShroudEffect("DarkShroudEnemy", prefabs);
        shared.PFWOffsetSpeed = 2f;
        shared.OffscreenSpeed = 4f;
        shared.WorldRadius = 8f; // the table's half diagonal, with room to spare
        foreach (GameObject pooled in new[] { shared.RegionPrefab, shared.MarkerPrefab, shared.SpellPrefab })
            Pool(pooled.name, pooled, 16, pools);
        return shared;
    }

    static void Pool(string name, GameObject prefab, int size, Transform parent)
    {
        var pool = Scene.Add<ObjectPool>(name, parent);
        pool.Prefab = prefab;
        pool.InitialPoolSize = size;
        pool.InsantiatesPerFrame = size;
    }

    // The Dark Shroud's effect as units carry it (the minimap hides the units shrouded from the local player).
    static StatusEffect ShroudEffect(string name, Transform prefabs)
    {
        var effect = Scene.Add<StatusEffect>(name, prefabs);
        effect.EffectName = name;
        effect.Time = 10f;
        effect.AttributeModifiers = new List<AttributeModifier> { new AttributeModifier { TypeOfModifier = AttributeModifier.ModifierType.RangedUntargetable } };
        effect.TowerAttributeModifiers = effect.AttributeModifiers;
        return effect;
    }

    static RectTransform UiImage(string name, Transform parent)
    {
        var image = Scene.Add<Image>(name, parent);
        return image.GetComponent<RectTransform>() ?? image.gameObject.AddComponent<RectTransform>();
    }

    // A marker's flash when its entity takes damage.
    static void Flash(GameObject marker)
    {
        var flash = marker.AddComponent<MinimapMarkerFlash>();
        flash.ScaleCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        flash.FlashCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
    }

    // A table's minimap (FactionInfo.MinimapPrefab, which the HUD puts up as the match begins): its small and large
    // layouts (size, corner positions, marker sprites) and the region sprites it tints by owner.
    public static Minimap MinimapPrefab(Transform prefabs, MinimapDataShared shared)
    {
        var minimap = Scene.Add<Minimap>("Minimap", prefabs);
        minimap.gameObject.AddComponent<RectTransform>();
        minimap.sharedData = shared;
        minimap.smallData = MinimapLayout(100f, 1f);
        minimap.largeData = MinimapLayout(200f, 2f);
        minimap.regionSpritesSmall = new Sprite[14];
        minimap.regionSpritesLarge = new Sprite[14];
        for (int i = 0; i < 14; ++i)
        {
            minimap.regionSpritesSmall[i] = BlankSprite(10);
            minimap.regionSpritesLarge[i] = BlankSprite(20);
        }
        return minimap;
    }

    static MinimapData MinimapLayout(float radius, float scale)
    {
        var data = ScriptableObject.CreateInstance<MinimapData>();
        data.MapRadius = radius;
        data.Scale = Vector3.one * scale;
        data.PositionTop = new Vector2(100f, -100f);
        data.PositionBottom = new Vector2(100f, 100f);
        data.PositionBottomPFW = new Vector2(100f, 200f);
        foreach (FieldInfo field in typeof(MinimapData).GetFields())
        {
            if (field.FieldType == typeof(Sprite))
                field.SetValue(data, BlankSprite(8));
        }
        return data;
    }

    static Sprite BlankSprite(int size)
    {
        return Sprite.Create(new Texture2D(size, size), new Rect(0, 0, size, size), Vector2.zero);
    }

    // The camera rig's toasts (AchievementManager.PresentAchievementToast on the desktop): a panel on the 2D canvas,
    // shown while a toast is up, with the toast's kind and title.
    public static ToastController Toasts(Transform rig, Transform canvas2D)
    {
        var toasts = Scene.Add<ToastController>("Toasts", rig);
        var panel = Scene.NewObject("ToastPanel", canvas2D);
        panel.SetActive(false);
        SetSerialized(toasts, "m_uiContainer", panel);
        SetSerialized(toasts, "m_titleText", Scene.Add<TextMeshProUGUI>("ToastTitle", panel.transform));
        SetSerialized(toasts, "m_notificationKindText", Scene.Add<TextMeshProUGUI>("ToastKind", panel.transform));
        return toasts;
    }

    // The world-space popups of a headset (AchievementManager takes them on Oculus): the manager and its "achievement
    // unlocked" popup with the achievements' icons.
    static void VRPopups(Transform systems, Transform prefabs)
    {
        var popup = Scene.Add<VRAchievementPopup>("AchievementPopup", prefabs);
        popup.Duration = 4f;
        popup.DistanceFromCamera = 2f;
        popup.VoiceEvent = "Play_VO_Achievement_Unlocked";
        popup.AchievementIcon = Scene.Add<Image>("Icon", popup.transform);
        popup.AchievementIconHighlight = Scene.Add<Image>("IconHighlight", popup.transform);
        popup.AchievementTitle = Scene.Add<TextMeshPro>("Title", popup.transform);
        popup.AchievementIcons = ScriptableObject.CreateInstance<AchievementIcons>();
        popup.AchievementIcons.AchievementIcon = new Dictionary<EAchievementId, AchievementIcons.AchievementIconPair>();
        foreach (EAchievementId id in Enum.GetValues(typeof(EAchievementId)))
            popup.AchievementIcons.AchievementIcon[id] = new AchievementIcons.AchievementIconPair { NormalIcon = BlankSprite(8), HighlightIcon = BlankSprite(8) };
        Scene.Add<VRPopupManager>("VRPopupManager", systems).AchievementPopup = popup;
    }

    // The streamer view: the headset's desktop window, a camera feed kept to the screen's aspect with the table's
    // minimap over it (the HUD hands it the minimap). Off on the desktop, whose screen is the game's own view.
    public static StreamerView StreamerView(Transform canvas2D)
    {
        var view = Scene.Add<StreamerView>("StreamerView", canvas2D);
        view.gameObject.SetActive(false);
        var screen = Scene.Add<RawImage>("StreamerScreen", view.transform);
        screen.gameObject.AddComponent<StreamerViewAspectRatioFix>().xRight = 1f;
        var feed = Scene.Add<Camera>("StreamerCamera", view.transform);
        feed.enabled = false;
        feed.gameObject.AddComponent<StreamerViewCameraFeeder>().targetImage = screen;
        return view;
    }

    // A field that the component's prefab serializes but does not expose.
    static void SetSerialized(object target, string field, object value)
    {
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }
}
