/*
 * Holds an editable list of statue prefabs, each with a title string ID and an unlock level;
 * GetStatueForLevel returns the first entry whose level matches exactly, or null.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "RALRENOR/SatueData")]
public class StatueData : ScriptableObject
{
    [System.Serializable]
    public class StatueAndLevel
    {
        public GameObject StatuePrefab;
        public string TitleStringID;
        public int UnlockLevel;
    }

    public List<StatueAndLevel> StatueList;

    public StatueAndLevel GetStatueForLevel(int level)
    {
        for (int i = 0; i < StatueList.Count; i++)
        {
            if (StatueList[i].UnlockLevel == level)
            {
                return StatueList[i];
            }
        }
        return null;
    }

}
