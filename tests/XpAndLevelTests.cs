// XP for a match, each destroyed tower and victory; level thresholds and level-up arithmetic.
using RALRENOR;
using UnityEngine;
using Xunit;

public class XpAndLevelTests
{
    /// <summary>
    /// No reward values are assigned to this fresh XpRewards, so every figure asserted below comes
    /// from the asset's own defaults.
    /// </summary>
    private readonly XpRewards m_rewards;
    private readonly GodLevels m_levels;

    public XpAndLevelTests()
    {
        Engine.Reset();
        m_rewards = ScriptableObject.CreateInstance<XpRewards>();
        m_levels = ScriptableObject.CreateInstance<GodLevels>();
        // A level's XpRequiredPerLevel is the XP for leaving the level before it. Leaving level 1
        // needs 300 and leaving level 2 needs 500. Level 3 is the last level.
        m_levels.Levels = new[]
        {
            new GodLevels.UserLevel { Level = 1, XpRequiredPerLevel = 0 },
            new GodLevels.UserLevel { Level = 2, XpRequiredPerLevel = 300 },
            new GodLevels.UserLevel { Level = 3, XpRequiredPerLevel = 500 },
        };
    }

    [Fact]
    public void WonMatchXpCarriesTheGodIntoTheNextLevel()
    {
        // As the end of match adds the reward to the god's XP.
        int gained = m_rewards.GetTotalXpReward(3, 4, true, false);
        // The reward comes to 150 + 3 × 30 + 30 = 270. Adding it to 100 XP gives 370, which passes
        // level 1's 300, so the god reaches level 2 with 370 − 300 = 70 XP, or 70/500 of the way
        // through that level.
        XPAndLevel after = XPAndLevel.GetNewBasedOn(m_levels, 100, gained, 1);

        Assert.Equal(150 + 3 * 30 + 30, gained);
        Assert.Equal(2, after.Level);
        Assert.Equal(100 + 270 - 300, after.XP);
        Assert.Equal(70f / 500f, m_levels.GetXPRatioRequiredForLevel(after.XP, after.Level), 4);
        Assert.False(XPAndLevel.IsMaxLevel(m_levels, after.Level));
    }

    [Fact]
    public void QuittingForfeitsTheMatchXpAndTowerXpIsCapped()
    {
        // A quit keeps only the tower XP: 2 towers × 25 on a five tower map.
        Assert.Equal(2 * 25, m_rewards.GetTotalXpReward(2, 5, false, true));
        Assert.Equal(120 + 150, m_rewards.GetTotalXpReward(5, 5, false, false));
        Assert.Equal(120, m_rewards.GetTotalXpForTowersDestroyed(6, 5));
    }

    [Fact]
    public void LastTowerOnAMapMakesUpTheCap()
    {
        // The arguments are the map's tower count, then the tower's number. On a five tower map
        // the fifth tower gives 120 − 100 = 20, which brings the total to the 120 cap.
        Assert.Equal(25, m_rewards.XpForTower(5, 4));
        Assert.Equal(120 - 4 * 25, m_rewards.XpForTower(5, 5));
        Assert.Equal(30, m_rewards.XpForTower(4, 4));
        Assert.Equal(20, m_rewards.XpForTower(6, 1));
    }

    [Fact]
    public void UnknownTowerCountFallsBackToTheSixTowerRate()
    {
        Assert.Equal(150 + 3 * 20, m_rewards.GetTotalXpReward(3, 7, false, false));
    }

    [Fact]
    public void XpShortOfTheThresholdStaysInTheLevel()
    {
        XPAndLevel after = XPAndLevel.GetNewBasedOn(m_levels, 100, 199, 1);

        Assert.Equal(1, after.Level);
        Assert.Equal(299, after.XP);
        Assert.True(m_levels.IsXPInLevelBoundary(1, 299));
        Assert.False(m_levels.IsXPInLevelBoundary(1, 300));
    }

    [Fact]
    public void AtTheMaxLevelXpNoLongerLevelsUpAndTheBarIsFull()
    {
        // At the last level, 400 + 270 = 670 XP is kept without any level-up. The bar ratio is 1,
        // and no XP counts as within the level's boundary.
        XPAndLevel after = XPAndLevel.GetNewBasedOn(m_levels, 400, 270, 3);

        Assert.Equal(3, after.Level);
        Assert.Equal(670, after.XP);
        Assert.True(XPAndLevel.IsMaxLevel(m_levels, 3));
        Assert.Equal(1f, m_levels.GetXPRatioRequiredForLevel(670, 3));
        Assert.False(m_levels.IsXPInLevelBoundary(3, 0));
    }
}
