/*
 * In Awake, spawns the proximity helper prefab as a child, appends the parent's name to its name,
 * and passes it a one-item list holding m_avatarMask as the objects to fade.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class ProximityHelperTest : MonoBehaviour
{
    [FormerlySerializedAs("PFB_ProximityHelper")]
    public PlayerProximityHelper ProximityHelperPrefab;
    public GameObject m_avatarMask;

    void Awake()
    {
        if(ProximityHelperPrefab != null)
        {
            PlayerProximityHelper ProximityHelper = GameObject.Instantiate(ProximityHelperPrefab, this.transform);
            // The clone is named like 'Helper(Clone)' plus this object's name, e.g.
            // 'Helper(Clone)Player'.
            ProximityHelper.name += ProximityHelper.transform.parent.name;

            List<GameObject> tempAvatarList = new List<GameObject>();
            tempAvatarList.Add(m_avatarMask);
            ProximityHelper.SetObjectsToFade(tempAvatarList);
        }
       
        
    }
}
