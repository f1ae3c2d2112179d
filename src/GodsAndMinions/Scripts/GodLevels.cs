using UnityEngine;
using System.Linq;
using Sirenix.OdinInspector;

[CreateAssetMenu(menuName = "RALRENOR/GodLevels")]
public class GodLevels : ScriptableObject
{
    [System.Serializable]
    public class UserLevel
    {
        public int Level;
        public int XpRequiredPerLevel;
    }

    [InfoBox("These are imported from google (see button below), \n\nPLEASE DO NOT EDIT BY HAND unless you don't mind losing your changes!", InfoMessageType.Info)]
    public UserLevel[] Levels;

    public UserLevel GetLevel(int level)
    {
        return Levels.FirstOrDefault(l => l.Level == level);
    }

    public UserLevel GetMaxLevel()
    {
        return Levels.Last();
    }

    public float GetXPRatioRequiredForLevel(int xp, int level)
    {
        UserLevel l = GetLevel(level+1);
        if(l != null)
        {
            return MathUtil.MapToRange(xp, 0, l.XpRequiredPerLevel, 0,1, false);
        }
        else // no next level - we are at the max
        {
            return 1.0f;
        }
    }

    public bool IsXPInLevelBoundary(int level, int xp)
    {
        UserLevel l = GetLevel(level + 1);
        if(l == null)
        {
            Debug.LogError(__FUNCTION_._ + " trying to add xp to the last level: " + level);
            return false;
        }

        if(xp >= l.XpRequiredPerLevel)
        {
            return false;
        }

        return true;
    }
}

public class XPAndLevel
{
    public int XP;
    public int Level;

    public XPAndLevel(int xp, int level)
    {
        XP = xp;
        Level = level;
    }

    public static XPAndLevel GetNewBasedOn(GodLevels godLevels, int startXP, int xp, int level)
    {
        var newXP = startXP + xp;
        var newLevel = level;
        var nextLevel = godLevels.GetLevel(level + 1);
        if(nextLevel != null && (startXP + xp) >= nextLevel.XpRequiredPerLevel)
        {
            newXP = (startXP + xp) - nextLevel.XpRequiredPerLevel;
            newLevel++;
        }

        return new XPAndLevel(newXP, newLevel);
    }

    public static bool IsMaxLevel(GodLevels godLevels, int level)
    {
        var maxLevel = godLevels.GetMaxLevel();
        return level == maxLevel.Level;
    }
}
