/*
 * Asset that maps sky materials to either a scene type or a faction. Each lookup scans the list in
 * order and returns the first match's material, or null when nothing matches, including when the
 * list is empty.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "RALRENOR/SkyData")]
public class SkyData : ScriptableObject
{
    public List<SkyType> SkyMatList;

    public Material FetchSkyMaterial(SkyType.SceneType sceneType)
    {
        for(int i = 0; i < SkyMatList.Count; i++)
        {
            if (SkyMatList[i].sceneType == sceneType)
            {
                return SkyMatList[i].SkyMaterial;
            }
        }
        return null;
    }

    public Material FetchSkyMaterial(RALRENOR.Faction faction)
    {
        for (int i = 0; i < SkyMatList.Count; i++)
        {
            if (SkyMatList[i].Faction == faction)
            {
                return SkyMatList[i].SkyMaterial;
            }
        }
        return null;
    }
}

/// <summary>
/// Every entry carries both keys; a lookup by one key ignores the other, so one material can serve
/// both lookups.
/// </summary>
[System.Serializable]
public class SkyType
{
    public Material SkyMaterial;
    public enum SceneType
    {
        PlayerRealm,
        DemonArena,
        HumanArena,
        UndeadArena
    }
    public SceneType sceneType;
    public RALRENOR.Faction Faction;
}
