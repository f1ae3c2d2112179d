/*
 * Marks a scene position with an owner god and a tower prefab; it has no behaviour.
 */
using RALRENOR.Rules;
using UnityEngine;

namespace RALRENOR.UI.Tutorial
{
    public class UnitViewerCrystalSpawnPoint : MonoBehaviour
    {
        public God OwnerGod;
        public GameObject TowerPrefab;
    }
}
