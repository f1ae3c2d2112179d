/*
 * Spawns one networked trap, aligned to the world, at the marker for the local player's god or its
 * opponent. It keeps no reference to the trap. The marker's own meshes are hidden on Awake.
 */
using RALRENOR.Entities;
using RALRENOR.OptNet;
using RALRENOR.Rules;
using UnityEngine;

namespace RALRENOR.UI.Tutorial
{
    public class UnitViewerTrapSpawnPoint : MonoBehaviour
    {
        public TeamColor Team;
        public NetEntity TrapPrefab;

        public God m_owner;

        public void Awake()
        {
            MeshRenderer[] renderers = GetComponentsInChildren<MeshRenderer>();
            foreach (var renderer in renderers)
            {
                renderer.enabled = false;
            }
        }

        /// <summary>
        /// Each call spawns another trap, since nothing is tracked. The region under the marker and
        /// a freshly reserved net id go into the spawn options.
        /// </summary>
        public void Enable()
        {
            m_owner = (Team == TeamColor.Red) ? Player.LocalPlayer.God : Player.LocalPlayer.God.GetOpponent();

            Region region = RegionManager.Instance.GetRegionUnderPoint(transform.position);
            EntitySpawnOptions spawnOpts = new EntitySpawnOptions(TrapPrefab, transform.position);
            spawnOpts.InstanceParams.WriteRegionId(region.ID);
            spawnOpts.WorldAligned = true;
            spawnOpts.NetId = NetManager.Instance.AssignNetIdForServer(spawnOpts.NumToSpawn);

            EntityManager.Instance.SpawnEntities(m_owner, spawnOpts, null);
        }
    }
}
