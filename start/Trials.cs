// The start's scenes: the Trials hub and its states, and the trials data that ships with the game, as the scenes and their prefabs hold them. Missing art is a blank placeholder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RALRENOR;
using RALRENOR.AI;
using RALRENOR.GameModes;
using RALRENOR.GameModes.Trials;
using RALRENOR.GameStates;
using RALRENOR.Net;
using RALRENOR.UI;
using RALRENOR.UI.Controllers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using CardInfo = RALRENOR.GameModes.Trials.MatchData.RoundData.CardInfo;
using PlayerData = RALRENOR.GameModes.Trials.MatchData.RoundData.PlayerData;

public static class Trials
{
    public const string DataFile = "TheTrialsData.json";

    public static void Build()
    {
        var prefabs = Scene.Prefabs;
        var data = Scene.TrialsData;
        LoadTrials(data, File.ReadAllText(Path.Combine(Scene.DataFolder, DataFile)));
        DataAssets(data, prefabs);
        // The modes' data (star conditions, sudden death, the war text) that the trials' matches and the results read.
        foreach (var mode in new[] { GameMode.War, GameMode.OrderlyDestruction, GameMode.KillTheKing })
            Scene.CommonData.GameModeDatas[mode] = Scene.Data<GameModeData>("GameMode_" + mode + ".json");

        var single = Arena.SinglePlayer;
        single.SinglePlayerControllerPrefab.TheTrials = Scene.Add<Button>("TrialsButton", single.SinglePlayerControllerPrefab.transform);
        // The page goes when the scroll drops it (Back, or entering a room): its state pushes it only when it makes it.
        single.SinglePlayerControllerPrefab.AutoDestroy = true;
        var select = Scene.Add<TrialSelectState>("TrialSelectState", Scene.Realm.transform);
        select.ReturnState = single;
        select.ControllerPrefab = TrialSelectPage(prefabs, data);
        single.TrialSelectState = select;
        Scene.Controllers.TheTrialsController = HubPage(prefabs, data);
        TrialRewards(prefabs, data, Scene.Controllers.EndOfMatchController);

        if (!s_watchingFrames)
            Engine.FrameEnded += FrameEnded;
        s_watchingFrames = true;
    }

    // The trials and their matches (the part of the asset that Odin serializes): each side's cards are the
    // "name cX rY hZ wW" lines that MatchData.RoundData.CardInfo reads, per faction; the match's mode data names its type.
    static void LoadTrials(TheTrialsData data, string json)
    {
        var settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto, Converters = { new PlayerDataConverter() } };
        data.Trials = JObject.Parse(json)["Trials"].ToObject<List<TrialData>>(JsonSerializer.Create(settings));
    }

    // A side of a round: its factions, card lines, magic multiplier and excluded cards, made by the class's constructors.
    class PlayerDataConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(PlayerData);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var side = JObject.Load(reader);
            var factions = side["Factions"].ToObject<Faction[]>();
            var maps = new Dictionary<Faction, Dictionary<CardName, CardInfo>>();
            foreach (var faction in new[] { Faction.Human, Faction.Undead, Faction.Demon })
            {
                maps[faction] = new Dictionary<CardName, CardInfo>();
                foreach (var line in side["CardMap"]?[faction.ToString()] ?? new JArray())
                {
                    var info = new CardInfo((string)line);
                    maps[faction][info.Card] = info;
                }
            }
            float magic = side["MagicMult"]?.ToObject<float>() ?? 1f;
            var excluded = side["ExcludedCards"]?.ToObject<List<CardName>>();
            if (factions.Length == 1)
                return new PlayerData(factions[0], maps[factions[0]], magic, excluded);
            return new PlayerData(factions, maps[Faction.Human], maps[Faction.Undead], maps[Faction.Demon], magic, excluded);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }

    // What the trials data asset points at: the medals, rule icons, opponents and their masks, the factions' shield
    // materials, and the markers the modes put on the enemy's towers (Orderly Destruction's numbers, the king's crown).
    static void DataAssets(TheTrialsData data, Transform prefabs)
    {
        data.Medals = new List<Sprite> { Blank(), Blank(), Blank() };
        data.MedalFills = new List<Sprite> { Blank(), Blank(), Blank() };
        data.ManaBoostedSprite = Blank();
        data.LockSprite = Blank();
        data.Opponents = Scene.Data<TrialOpponents>("TrialOpponents.json");
        foreach (var opponent in data.Opponents.Opponents)
            opponent.Mask = Scene.NewObject(opponent.NameTerm + "Mask", prefabs);
        data.FactionInfo = Scene.Realm.FactionInfoList;
        foreach (var info in data.FactionInfo.FactionInfos.Values)
        {
            info.TowerShieldMaterial = new Material(Shader.Find("Standard"));
            // The stronghold's health bar, which a shield hides.
            var stronghold = info.FactionStronghold as Tower;
            if (stronghold != null && stronghold.HealthBar == null)
            {
                stronghold.HealthBar = Scene.Add<TowerHealthBar>("HealthBar", stronghold.transform);
                stronghold.HealthBar.HealthBarGUI = Pages.UiPart<Image>(stronghold.HealthBar, "Fill");
                stronghold.HealthBar.DistanceScaler = new DistanceScaler();
            }
        }
        data.OrderlyDestructionNumberPrefab = Scene.NewObject("OrderlyDestructionNumber", prefabs);
        Scene.Add<TextMeshPro>("Number", data.OrderlyDestructionNumberPrefab.transform);
        data.KingRevealedPrefab = Scene.Add<Animator>("KingRevealed", prefabs).gameObject;
        data.KingRevealedPrefab.GetComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController();
        data.KingRevealedPrefab.GetComponent<Animator>().runtimeAnimatorController.AddParameter("Out", AnimatorControllerParameterType.Bool);
        data.NoKingPrefab = Scene.NewObject("NoKing", prefabs);
    }

    static Sprite Blank()
    {
        return Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), Vector2.zero);
    }

    // The Trials page on the main scroll: the list, a row for each trial shown (name, chapter, stars, medal, Play).
    static TrialSelectController TrialSelectPage(Transform prefabs, TheTrialsData data)
    {
        var page = Pages.Prefab<TrialSelectController>("TrialSelect", prefabs);
        page.AutoDestroy = true; // its rows show the progress when it is made
        page.Data = data;
        page.TrialListControllerPrefab = Pages.Prefab<TrialListController>("TrialList", prefabs).gameObject;
        page.BackButton.name = "TrialsBackButton";
        var row = Pages.Prefab<TrialInfoController>("TrialInfo", prefabs);
        row.gameObject.AddComponent<RectTransform>();
        row.ActionButton.name = "PlayTrialButton";
        page.TrialInfoPrefab = row.gameObject;
        return page;
    }

    // The trial's hub in the arena (TheTrialsController.Create): its own scroll with the trial's description (medals,
    // star requirements) and the match grid (a button per match: stars, score or time, lock, map icon); a match's
    // page with its rules and the enemy's strengths.
    static TheTrialsController HubPage(Transform prefabs, TheTrialsData data)
    {
        var uiData = ScriptableObject.CreateInstance<UIData>();
        uiData.Palette = ScriptableObject.CreateInstance<UIColorPalette>();
        uiData.DisabledAlpha = 0.5f;
        uiData.LockButtonOverlay = Scene.NewObject("LockOverlay", prefabs);
        Scene.Add<TextMeshProUGUI>("LockText", uiData.LockButtonOverlay.transform);

        var hub = Pages.Prefab<TheTrialsController>("TheTrials", prefabs);
        hub.Data = data;
        hub.FactionInfo = Scene.Realm.FactionInfoList;
        hub.UIData = uiData;
        hub.PaperScrollPrefab = Scene.Controllers.EndOfMatchController.PaperScrollPrefab;
        hub.MedalPanel = MedalPanel(hub.transform, data, uiData);
        hub.BackButton.name = "MatchesBackButton";
        hub.MatchesParent = Scene.NewObject("Matches", hub.transform).transform;
        hub.TrialContainer = Scene.NewObject("TrialContainer", hub.transform);
        hub.TrialTemplate = Scene.NewObject("TrialTemplate", hub.transform);
        Scene.NewObject("MatchRow", hub.TrialTemplate.transform);
        hub.TrialTemplate.SetActive(false);
        var button = Pages.Prefab<TheTrialsMatchInfoButton>("MatchTemplate", hub.transform);
        button.Stars = Stars(button, 3);
        var select = Pages.UiPart<Button>(button, "MatchButton");
        select.targetGraphic = Pages.UiPart<Image>(select, "Image");
        hub.MatchInfoButtonTemplate = button.gameObject;
        hub.MatchInfoButtonTemplate.SetActive(false);
        hub.MatchIconSpread = new[] { 0f, 0f, 200f, 300f };
        hub.ScrollScale = 1f;
        hub.AudioSource = hub.gameObject.AddComponent<AudioSource>();
        hub.gameObject.AddComponent<UIColorFixer>().Palette = uiData.Palette;

        hub.TrialDescription = Pages.Prefab<TrialDescriptionController>("TrialDescription", prefabs);
        hub.TrialDescription.Data = data;
        hub.TrialDescription.MedalPanel = MedalPanel(hub.TrialDescription.transform, data, uiData);
        hub.TrialDescription.BackButton.name = "TrialBackButton";
        hub.TrialDescription.NextButton.name = "TrialNextButton";
        hub.TrialDescription.StarReqText = new TextMeshProUGUI[3];
        for (int i = 0; i < 3; i++)
            hub.TrialDescription.StarReqText[i] = Pages.UiPart<TextMeshProUGUI>(hub.TrialDescription, "StarReq" + (3 - i));

        var match = Pages.Prefab<TrialMatchInfoController>("TrialMatchInfo", prefabs);
        match.Data = data;
        match.CommonData = Scene.CommonData;
        match.BackButton.name = "MatchBackButton";
        match.PlayButton.name = "MatchPlayButton";
        match.Stars = Stars(match, 3);
        match.RulesPanel = Pages.UiPart<TrialRulesPanel>(match, "Rules");
        match.RulesPanel.Data = data;
        match.RulesPanel.CommonData = Scene.CommonData;
        match.RulesPanel.Rules = Labels(match.RulesPanel, "Rule", 3);
        match.StrengthsPanel = Pages.UiPart<EnemyStrengthsPanel>(match, "EnemyStrengths");
        match.StrengthsPanel.EnemyStrengths = Labels(match.StrengthsPanel, "Strength", 4);
        match.StrengthsPanel.NoEnemyStrengthText = Pages.UiPart<TextMeshProUGUI>(match.StrengthsPanel, "NoEnemyStrength");
        hub.MatchInfo = match;
        return hub;
    }

    // The results page's trial panel (the first seat's): the result's title, the match's stars and the trial's medals.
    static void TrialRewards(Transform prefabs, TheTrialsData data, EndOfMatchController results)
    {
        var uiData = ScriptableObject.CreateInstance<UIData>();
        uiData.Palette = ScriptableObject.CreateInstance<UIColorPalette>();
        uiData.DisabledAlpha = 0.5f;
        var panel = Pages.Prefab<TrialRewardPanel>("TrialReward", prefabs);
        panel.TheTrialsData = data;
        panel.LevelUpPFXPrefab = Scene.NewObject("LevelUpPFX", prefabs);
        panel.WwiseLevelUp = "Play_UI_LevelUp";
        panel.StarInAnimation = new AnimationClip { name = "StarIn", length = 0.5f };
        panel.StarOutAnimation = new AnimationClip { name = "StarOut", length = 0.5f };
        panel.MedalPanel = MedalPanel(panel.transform, data, uiData);
        panel.Stars = Stars(panel, 3);
        panel.Shrinkables = new[] { panel.MedalPanel.gameObject };
        results.TrialRewardPrefab = panel;
        foreach (var seat in results.GetComponentsInChildren<EndOfMatchPlayerComponents>(true))
            seat.TrialRewardLocator = Scene.NewObject("TrialRewardLocator", seat.transform).transform;
    }

    // The trial's medals (a fill and an image each, with the stars it takes) and the trial's star count.
    static TrialMedalPanel MedalPanel(Transform parent, TheTrialsData data, UIData uiData)
    {
        var panel = Pages.UiPart<TrialMedalPanel>(parent, "MedalPanel");
        panel.TheTrialsData = data;
        panel.UIData = uiData;
        panel.StarCount = Pages.UiPart<TextMeshProUGUI>(panel, "StarCount");
        panel.Medals = new GameObject[data.Medals.Count];
        for (int i = 0; i < panel.Medals.Length; i++)
        {
            var medal = Pages.UiPart<RectTransform>(panel, "Medal" + (i + 1));
            Pages.UiPart<Image>(medal, "Fill");
            Pages.UiPart<Image>(medal, "Image");
            Pages.UiPart<TextMeshProUGUI>(medal, "Stars");
            panel.Medals[i] = medal.gameObject;
        }
        return panel;
    }

    // Star images, each with the graphic that is coloured when the star is earned.
    static Image[] Stars(Component parent, int count)
    {
        var stars = new Image[count];
        for (int i = 0; i < count; i++)
        {
            stars[i] = Pages.UiPart<Image>(parent, "Star" + (i + 1));
            Pages.UiPart<Image>(stars[i], "Fill");
        }
        return stars;
    }

    // Icons with a text: the rules and the enemy's strengths.
    static Image[] Labels(Component parent, string name, int count)
    {
        var labels = new Image[count];
        for (int i = 0; i < count; i++)
        {
            labels[i] = Pages.UiPart<Image>(parent, name + (i + 1));
            Pages.UiPart<TextMeshProUGUI>(labels[i], "Text");
        }
        return labels;
    }

    // After each frame: what the trials' pages show as they open (the list's rows, the trial's description and
    // match grid, a match's rules and strengths, the results' trial panel as its stars come in).
    static void FrameEnded()
    {
        foreach (var row in Object.FindObjectsOfType<TrialInfoController>())
        {
            if (row.Trial != null)
                Show(row, "Trial list: " + row.TrialNameTextField.text + " (" + row.ChapterTextField.text + ") stars " + row.ProgressTextField.text
                    + ", medal " + (row.MedalImage.gameObject.activeSelf ? (row.Trial.EarnedMedalIndex + 1).ToString() : "none") + (row.ActionButton.interactable ? "" : ", locked"));
        }
        foreach (var page in Object.FindObjectsOfType<TrialDescriptionController>())
            Show(page, "Trial: " + page.TrialName.text + ", " + page.TrialDescription.text + ", stars " + page.MedalPanel.StarCount.text
                + ", star goals: " + string.Join(" / ", page.StarReqText.Select(t => t.text)));
        foreach (var button in Object.FindObjectsOfType<TheTrialsMatchInfoButton>())
        {
            if (button.gameObject.activeInHierarchy)
            {
                var select = button.GetComponentInChildren<Button>();
                Show(button, "Match " + button.MatchNum.text + " (" + button.name + "): " + (button.Score.gameObject.activeSelf ? button.Score.text + ", " + Earned(button.Stars) + " stars" : "not won")
                    + (select.GetComponentInChildren<TextMeshProUGUI>() != null ? ", locked " + select.GetComponentInChildren<TextMeshProUGUI>().text : select.interactable ? ", playable" : ""));
            }
        }
        foreach (var page in Object.FindObjectsOfType<TrialMatchInfoController>())
            Show(page, page.TrialName.text + ": rules " + string.Join(", ", page.RulesPanel.Rules.Where(r => r.gameObject.activeSelf).Select(r => r.GetComponentInChildren<TextMeshProUGUI>().text))
                + "; enemy strengths " + page.StrengthsPanel.EnemyStrengths.Count(s => s.gameObject.activeSelf));
        foreach (var panel in Object.FindObjectsOfType<TrialRewardPanel>())
            Show(panel, "Results: " + panel.Title.text + ", " + Earned(panel.Stars) + " stars, trial stars " + panel.MedalPanel.StarCount.text);
        var mode = GameManager.Instance != null ? GameManager.Instance.GameModeInstance as BaseGameMode : null;
        if (mode != null && EnemyTowerTracker.AiInstance != null)
        {
            foreach (var tower in Object.FindObjectsOfType<FlagTower>())
            {
                if (tower.OwnerGod == EnemyTowerTracker.AiInstance && !tower.IsDestroyed())
                {
                    var marks = new List<string>();
                    if (mode.IsTowerShielded(tower) && tower.Modifiers.Invulnerable)
                        marks.Add("shielded");
                    if (mode.GetTowerOrderlyDestructionNumber(tower) > 0)
                        marks.Add("number " + mode.GetTowerOrderlyDestructionNumber(tower));
                    if (mode.DoesTowerHaveTheKing(tower))
                        marks.Add("the king revealed");
                    if (mode.DoesTowerNotHaveTheKing(tower))
                        marks.Add("no king");
                    Show(tower, "Enemy stronghold at x " + tower.Position.x.ToString("0.0") + ": " + (marks.Count > 0 ? string.Join(", ", marks) : "unmarked"));
                }
            }
        }
    }

    static int Earned(Image[] stars)
    {
        return stars.Count(s => s.gameObject.activeSelf && (s.color == Color.red || s.transform.GetChild(0).GetComponent<Graphic>().color == Color.red));
    }

    // A page's line, logged when it first shows and again when what it shows changes.
    static void Show(Component page, string line)
    {
        string shown;
        if (s_shown.TryGetValue(page, out shown) && shown == line)
            return;
        s_shown[page] = line;
        Debug.Log("#TR# " + line);
    }

    static bool s_watchingFrames;
    static readonly Dictionary<Component, string> s_shown = new Dictionary<Component, string>();
}
