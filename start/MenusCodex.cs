// The start's scenes: the codex's pages and data, as the realm's prefabs and the codex assets hold them. Missing art is a
// blank placeholder.
using System.Collections.Generic;
using System.Linq;
using RALRENOR;
using RALRENOR.Entities;
using RALRENOR.Rules;
using RALRENOR.UI;
using RALRENOR.UI.Controllers;
using RALRENOR.Units.Data;
using TMPro;
using UnityEngine;
using Object = UnityEngine.Object;

public static partial class Menus
{
    // The stats each kind of card shows on its codex page.
    static readonly UnitStatAndTitle[] s_unitStats =
    {
        new UnitStatAndTitle { Title = "CDX_Health", Stat = CodexDataUnit.Stats.MaxHealth, ShowLevels = true },
        new UnitStatAndTitle { Title = "CDX_Attack", Stat = CodexDataUnit.Stats.UnitAttackStrengthMax, SecondMixStat = CodexDataUnit.Stats.TowerAttackStrengthMax },
        new UnitStatAndTitle { Title = "CDX_AttackRate", Stat = CodexDataUnit.Stats.AttackSpeedMax },
        new UnitStatAndTitle { Title = "CDX_Range", Stat = CodexDataUnit.Stats.UnitAttackMaxRange },
        new UnitStatAndTitle { Title = "CDX_Speed", Stat = CodexDataUnit.Stats.MaxSpeed },
        new UnitStatAndTitle { Title = "CDX_Cost", Stat = CodexDataUnit.Stats.SpawnCost },
        new UnitStatAndTitle { Title = "CDX_Reserve", Stat = CodexDataUnit.Stats.MaxReserve },
    };

    static readonly UnitStatAndTitle[] s_towerStats =
    {
        new UnitStatAndTitle { Title = "CDX_Health", Stat = CodexDataUnit.Stats.MaxHealth, ShowLevels = true },
        new UnitStatAndTitle { Title = "CDX_Attack", Stat = CodexDataUnit.Stats.UnitAttackStrengthMax, SecondMixStat = CodexDataUnit.Stats.TowerAttackStrengthMax },
        new UnitStatAndTitle { Title = "CDX_AttackRate", Stat = CodexDataUnit.Stats.AttackSpeedMax },
        new UnitStatAndTitle { Title = "CDX_Range", Stat = CodexDataUnit.Stats.UnitAttackMaxRange },
        new UnitStatAndTitle { Title = "CDX_Cost", Stat = CodexDataUnit.Stats.SpawnCost },
    };

    static readonly UnitStatAndTitle[] s_trapStats =
    {
        new UnitStatAndTitle { Title = "CDX_Uses", Stat = CodexDataUnit.Stats.NumUses },
        new UnitStatAndTitle { Title = "CDX_Attack", Stat = CodexDataUnit.Stats.UnitAttackStrengthMax },
        new UnitStatAndTitle { Title = "CDX_Radius", Stat = CodexDataUnit.Stats.DamageRadius },
        new UnitStatAndTitle { Title = "CDX_Cost", Stat = CodexDataUnit.Stats.SpawnCost },
    };

    static readonly SpellStatAndTitle[] s_spellStats =
    {
        new SpellStatAndTitle { Title = "CDX_Cost", Stat = CodexDataSpell.Stats.SpawnCost },
        new SpellStatAndTitle { Title = "CDX_Recharge", Stat = CodexDataSpell.Stats.RechargeTime },
        new SpellStatAndTitle { Title = "CDX_Radius", Stat = CodexDataSpell.Stats.DamageRadius },
        new SpellStatAndTitle { Title = "CDX_UnitDamage", Stat = CodexDataSpell.Stats.UnitDamageAmount },
        new SpellStatAndTitle { Title = "CDX_TowerDamage", Stat = CodexDataSpell.Stats.TowerDamageAmount },
        new SpellStatAndTitle { Title = "CDX_Duration", Stat = CodexDataSpell.Stats.Duration },
    };

    // Each unit, tower and trap entry with the entity whose stat sheet levels it shows.
    static Dictionary<CodexDataUnit, Entity> s_codexEntities = new Dictionary<CodexDataUnit, Entity>();
    static bool s_watchingStats;

    // The codex's main page: a page for each faction, linking the cards of its deck (Decks.txt): spells, traps,
    // towers, then units.
    static CodexDataNavigation CodexMainPage()
    {
        s_codexEntities = new Dictionary<CodexDataUnit, Entity>();
        var main = CodexNavigation("CDX_Main");
        foreach (var faction in new[] { Faction.Human, Faction.Undead, Faction.Demon })
        {
            var deck = Arena.Decks[faction];
            var page = CodexNavigation("CDX_" + faction);
            foreach (var card in deck.GetAllSpells().Concat(deck.TrapCards).Concat(deck.TowerCards).Concat(deck.UnitCards))
                page.CodexLinks.Add(CodexEntry(card.Data));
            main.CodexLinks.Add(page);
        }
        if (!s_watchingStats)
            GameplayDataManager.OnDataUpdated += CodexStatLevels;
        s_watchingStats = true;
        return main;
    }

    static CodexDataNavigation CodexNavigation(string title)
    {
        var page = ScriptableObject.CreateInstance<CodexDataNavigation>();
        page.name = page.PageTitle = title;
        page.CodexLinks = new List<CodexData>();
        return page;
    }

    // A card's entry: its name as the title, an info page, and the stats of its kind.
    static CodexData CodexEntry(ChooserWidgetElementData card)
    {
        CodexDataStats entry;
        var entity = card.EntityPrefabs[0] as Entity;
        if (entity != null)
        {
            var stats = ScriptableObject.CreateInstance<CodexDataUnit>();
            stats.UseTowerLayout = card.CardType != CardType.Unit;
            stats.UnitStats = ScriptableObject.CreateInstance<BattleStatLevels>();
            stats.StatsToShow = (card.CardType == CardType.Unit ? s_unitStats : card.CardType == CardType.Tower ? s_towerStats : s_trapStats).ToList();
            s_codexEntities[stats] = entity;
            entry = stats;
        }
        else
        {
            var spell = ScriptableObject.CreateInstance<CodexDataSpell>();
            spell.SpellPrefab = (Spell)card.EntityPrefabs[0];
            spell.StatsToShow = s_spellStats.ToList();
            entry = spell;
        }
        entry.name = entry.PageTitle = card.CardName.ToString();
        entry.HasInfoPage = true;
        entry.InfoPageText = "CDX_" + entry.PageTitle + "_Info";
        entry.StatPageText = "CDX_StatPage";
        return entry;
    }

    // The codex assets hold the levels of the stat sheet the cards were made from: when the sheet's stats are given
    // to the cards' entities, each entry takes a copy of its entity's levels that the sheet has, named after its row.
    static void CodexStatLevels()
    {
        foreach (var pair in s_codexEntities)
        {
            var sheet = GoogleSheetDatabase.GetBattleStatsForEntity(pair.Value.SpreadsheetName);
            if (sheet == null)
                continue;
            pair.Key.UnitStats.BattleStats.Clear();
            for (int level = 0; level < sheet.Count; level++)
            {
                var stats = Object.Instantiate(pair.Value.AllBattleStats.BattleStats[level]);
                stats.GoogleSheetUnitName = pair.Value.CardName.ToString();
                pair.Key.UnitStats.BattleStats.Add(stats);
            }
        }
    }

    // The navigation page: its buttons laid out for the three faction pages or a deck's eight cards.
    static CodexNavPageController CodexNavPage()
    {
        var button = Pages.Prefab<CodexNavButtonController>("CodexNavButton", Scene.Prefabs);
        button.gameObject.AddComponent<RectTransform>();
        var page = Pages.Prefab<CodexNavPageController>("CodexNav", Scene.Prefabs);
        page.NavButtonPrefab = button.gameObject;
        page.NavButtonArea = Pages.UiPart<RectTransform>(page, "NavButtonArea");
        page.NavButtonLayouts = new List<MenuLayout> { Layout(page, 3), Layout(page, 8) };
        return page;
    }

    // A stat page: a stat row (its value, the values of the higher levels and the level highlight) laid out for each
    // kind's number of stats.
    static CodexStatPageController CodexStatPage(string name)
    {
        var stat = Pages.Prefab<CodexStatController>("CodexStat", Scene.Prefabs);
        stat.gameObject.AddComponent<RectTransform>();
        stat.Stars = Enumerable.Range(2, 3).Select(level => Scene.NewObject("Star" + level, stat.transform)).ToArray();
        stat.StarNumbers = Enumerable.Range(2, 3).Select(level => (TMP_Text)Pages.UiPart<TextMeshProUGUI>(stat, "Level" + level)).ToArray();
        stat.LevelHighlight = Scene.NewObject("LevelHighlight", stat.transform);
        stat.LevelHighlight.SetActive(false);
        var page = Pages.Prefab<CodexStatPageController>(name, Scene.Prefabs);
        page.StatControllerPrefab = stat.gameObject;
        page.StatParent = Pages.UiPart<RectTransform>(page, "StatParent");
        page.StatLayouts = new[] { s_unitStats.Length, s_towerStats.Length, s_trapStats.Length, s_spellStats.Length }.Select(count => Layout(page, count)).ToList();
        return page;
    }

    static MenuLayout Layout(Component page, int slots)
    {
        var layout = Pages.UiPart<MenuLayout>(page, "Layout" + slots);
        layout.PrimarySlots = Enumerable.Range(0, slots).Select(i => (Transform)Pages.UiPart<RectTransform>(layout, "Slot" + i)).ToArray();
        return layout;
    }
}
