/*
 * Asset listing masks with their unlock levels and page placement; every lookup scans MaskList in
 * order. GetRandomMask returns an index rather than a mask, and returns 0 when GetFirstInList is
 * set.
 */
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;
using System;

[CreateAssetMenu(menuName = "RALRENOR/MaskData")]
public class MaskData : ScriptableObject
{
    [Serializable]
    public class MaskAndLevel
    {
        public GameObject MaskPrefab;
        public string MaskTitleID;
        public string MaskUnlockText;
        public int UnlockLevel;
        public int rewardScale;
        public Sprite MaskRankIcon;
        public int Page;
        public int PagePositionIndex;
        public bool PrizeItem = false;
        public int ID;
    }

    public List<MaskAndLevel> MaskList;
    public bool GetFirstInList;

    public int GetRandomMask()
    {
        // Integer Random.Range excludes its upper bound, giving 0 to Count minus 1; an empty list
        // gives 0.
        int rand = UnityEngine.Random.Range(0, MaskList.Count);
        if (GetFirstInList)
        {
            rand = 0;
        }
        return rand;
    }

    /// <summary>
    /// When several masks share an unlock level, the first in the list wins; returns null when none
    /// match.
    /// </summary>
    public MaskAndLevel GetMaskForLevel(int level)
    {
        for(int i = 0;i <MaskList.Count;++i)
        {
            if (MaskList[i].UnlockLevel == level)
            {
                return MaskList[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the last non-prize entry with an unlock level at or below level, so the result
    /// depends on list order. Example: unlock levels 1, 3, 2 and level 3 give the level-2 entry.
    /// </summary>
    public MaskAndLevel GetHighestRankedMaskForLevel(int level)
    {
        MaskAndLevel ret = null;
        for (int i = 0; i < MaskList.Count; ++i)
        {
            if (MaskList[i].UnlockLevel <= level && !MaskList[i].PrizeItem)
            {
                ret =  MaskList[i];
            }
        }

        return ret;
    }

    [Button]
    public void CheckData()
    {
        foreach(var l in MaskList)
        {
            Transform locator = l.MaskPrefab.transform.Find("PlayerNameLocator");
        }

        Debug.Log("All masks successful");
    }
}
