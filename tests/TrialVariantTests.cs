// J88 trials variants: Orderly Destruction (tower groups fall in order; shields drop through IShieldDestroyer;
// numbers on the towers) and Kill the King (hidden king revealed when damaged, flees at round end), driven through
// IGameModeInstance.OnPrepareForWarStart/Update/OnRoundOver as GameManager calls them, on an AI god's flag towers
// spawned in the TowerTests arena.
using System;
using System.Collections.Generic;
using System.Reflection;
using RALRENOR;
using RALRENOR.AI;
using RALRENOR.GameModes;
using RALRENOR.GameModes.Trials;
using RALRENOR.Net;
using RALRENOR.UI;
using RALRENOR.UI.Controllers;
using TMPro;
using UnityEngine;
using Xunit;

public class TrialVariantTests
{
    private readonly TestArena m_arena;
    private readonly TheTrialsData m_data;
    private readonly List<FlagTower> m_towers = new List<FlagTower>();

    public TrialVariantTests()
    {
        m_arena = new TestArena();
        m_arena.StartFighting();
        EnemyTowerTracker.AiInstance = null;
        m_data = ScriptableObject.CreateInstance<TheTrialsData>();
        m_data.Trials = new List<TrialData>();
        m_data.FactionInfo = ScriptableObject.CreateInstance<FactionInfoList>();
        m_data.FactionInfo.FactionInfos[Faction.Invalid] = new FactionInfoList.FactionInfo();
        m_data.FactionInfo.FactionInfos[Faction.Human] = new FactionInfoList.FactionInfo();
        m_data.OrderlyDestructionNumberPrefab = Prefab("Number", true);
        m_data.KingRevealedPrefab = Prefab("KingRevealed", false);
        m_data.KingRevealedPrefab.AddComponent<Animator>();
        m_data.NoKingPrefab = Prefab("NoKing", false);
        new TheTrialsInstance(m_data);
    }

    // Enemy flag towers 1..n, numbered by the tracker's sort (x * 1.1 + z).
    private void EnemyTowers(int count)
    {
        var ai = new GameObject("AI");
        ai.SetActive(false);
        AIPlayer aiGod = ai.AddComponent<AIPlayer>();
        TestArena.SetPrivate(aiGod, "GodID", "god-1");
        TestArena.SetPrivate(aiGod, "m_seat", TestArena.GetPrivate(m_arena.Gods[1], "m_seat"));
        TestArena.SetPrivate(aiGod, "m_popTracker", new EntityPopTracker()); // as God.Awake does; the AI's own Awake needs the whole match
        EnemyTowerTracker.AiInstance = aiGod;
        // The HUD a flag tower links its tracker to (as the match scene holds it, asleep until shown).
        var hud = new GameObject("HUD");
        hud.SetActive(false);
        HUDController controller = hud.AddComponent<HUDController>();
        controller.Seat0Towers = new[] { hud.AddComponent<TowerTrackerUI>() };
        controller.Seat1Towers = new[] { hud.AddComponent<TowerTrackerUI>() };
        typeof(HUDController).GetField("s_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, controller);
        FlagTower prefab = m_arena.TowerPrefab<FlagTower>("Tower_Flag", EntityType.FlagTower, 100f);
        foreach (string locator in new[] { "CrownLocator", "NumberLocator", "ShieldLocator" })
        {
            var t = new GameObject(locator).transform;
            t.SetParent(prefab.transform, false);
            TestArena.SetPrivate(prefab, locator, t);
        }
        for (int i = 0; i < count; ++i)
        {
            FlagTower tower = m_arena.Spawn<FlagTower>(aiGod, prefab, new Vector3(i * 3f, 0f, 5f), 1);
            var bar = new GameObject("HealthBar");
            bar.SetActive(false);
            tower.HealthBar = bar.AddComponent<TowerHealthBar>();
            tower.HealthBar.HealthBarGUI = bar.AddComponent<UnityEngine.UI.Image>();
            m_towers.Add(tower);
        }
    }

    private static GameObject Prefab(string name, bool withText)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        if (withText)
        {
            var text = new GameObject("Text");
            text.transform.SetParent(go.transform, false);
            text.AddComponent<TextMeshPro>();
        }
        return go;
    }

    private MatchData Match(IMatchModeData mode, params int[] shielded)
    {
        return new MatchData { ModeData = mode, ShieldedTowers = shielded };
    }

    private static string NumberOn(FlagTower tower)
    {
        return tower.NumberLocator.GetComponentInChildren<TMP_Text>(true).text;
    }

    [Fact]
    public void OrderlyDestructionDropsTheNextGroupsShieldsOnlyWhenTheGroupBeforeHasFallen()
    {
        EnemyTowers(3);
        var mode = new OrderlyDestructionGameMode(Match(new OrderedDestructionMatchData { Towers = new[] { new[] { 1 }, new[] { 2, 3 } } }, 2, 3));
        IGameModeInstance instance = mode;

        instance.OnPrepareForWarStart(0);
        instance.Update();
        bool shieldedWhileFirstStands = m_towers[1].Modifiers.Invulnerable && !m_towers[2].Modifiers.Targetable;
        m_towers[1].TakeDamage(m_arena.Gods[0], Vector3.zero, 500f, false);
        float shieldedHealth = m_towers[1].Health;
        m_towers[0].Die();
        instance.Update();

        Assert.True(shieldedWhileFirstStands);
        Assert.Equal(100f, shieldedHealth);
        Assert.False(m_towers[1].Modifiers.Invulnerable);
        Assert.True(m_towers[2].Modifiers.Targetable);
        Assert.Equal(new[] { "1", "2", "2" }, new[] { NumberOn(m_towers[0]), NumberOn(m_towers[1]), NumberOn(m_towers[2]) });
        Assert.Equal(2, mode.GetTowerOrderlyDestructionNumber(m_towers[2]));
        Assert.False(instance.UserWon);
        Assert.False(instance.UserLost);
    }

    [Fact]
    public void OrderlyDestructionIsLostByBreakingTheOrderAndWonWhenAllGroupsFall()
    {
        EnemyTowers(3);
        var order = new OrderedDestructionMatchData { Towers = new[] { new[] { 1 }, new[] { 2, 3 } } };
        var mode = new OrderlyDestructionGameMode(Match(order));
        mode.OnPrepareForWarStart(0); // the tracker takes the enemy's towers while all stand

        m_towers[2].Die();
        bool lostOutOfOrder = mode.UserLost;
        m_towers[0].Die();
        bool lostAfterFirst = mode.UserLost;
        bool wonWithOneLeft = mode.UserWon;
        m_towers[1].Die();

        Assert.True(lostOutOfOrder);
        Assert.False(lostAfterFirst);
        Assert.False(wonWithOneLeft);
        Assert.True(mode.UserWon);
        Assert.True(mode.UserLosesAtEnd);
    }

    [Fact]
    public void KillTheKingRevealsTheDamagedKingThenItFleesToAHealthyTowerAtRoundEnd()
    {
        EnemyTowers(3);
        GameManager.Instance.MaxMagic = 10f;
        var mode = new KillTheKingGameMode(Match(new KillTheKingMatchData { Towers = new[] { 2 } }));
        IGameModeInstance instance = mode;

        instance.OnPrepareForWarStart(0);
        MessageInfo hidden = instance.Update();
        bool shownBeforeFound = mode.DoesTowerHaveTheKing(m_towers[1]);
        m_towers[1].TakeDamage(m_arena.Gods[0], Vector3.zero, 60f, false);
        m_towers[0].TakeDamage(m_arena.Gods[0], Vector3.zero, 70f, false);
        MessageInfo found = instance.Update();
        bool shownWhenFound = mode.DoesTowerHaveTheKing(m_towers[1]);
        bool crowned = m_towers[1].CrownLocator.childCount == 1;
        instance.Update();
        MessageInfo fled = instance.OnRoundOver();

        Assert.Null(hidden);
        Assert.False(shownBeforeFound);
        Assert.Equal(MatchInfoText.Message.KingIsFound, found.Message);
        Assert.True(shownWhenFound);
        Assert.True(crowned);
        Assert.Equal(1, m_towers[0].CrownLocator.childCount); // the damaged tower shows it holds no king
        Assert.True(mode.DoesTowerNotHaveTheKing(m_towers[0]));
        Assert.Equal(MatchInfoText.Message.KingHasFled, fled.Message);
        Assert.False(mode.DoesTowerHaveTheKing(m_towers[2]));
        Assert.False(instance.UserWon);
        m_towers[2].Die();
        Assert.True(instance.UserWon); // the king fled to the one healthy tower
    }
}
