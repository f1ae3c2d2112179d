/*
 * Marks the line between the two halves of the map and tells whether a spawn point lies on the
 * same side as a given player base.
 */
using RALRENOR.Util;
using UnityEngine;

namespace RALRENOR
{
    public class Divider : MonoBehaviour
    {
        public static Divider Instance { get; private set; }


        public void Awake()
        {
            Instance = this;
        }

        public bool IsValidSpawnPoint(Vector3 playerBase, Vector3 spawnPoint)
        {
            var normal = default(Vector3);
            // A base z of 0 or less picks -Z. Example: base z=5, divider at z=0: a spawn at z=2 is
            // valid, one at z=-1 is not.
            if (playerBase.z > 0)
            {
                normal.z = 1;
            }
            else
            {
                normal.z = -1;
            }

            var plane = new Plane(normal, transform.position);

            return plane.GetSide(spawnPoint);
        }
    }
}
