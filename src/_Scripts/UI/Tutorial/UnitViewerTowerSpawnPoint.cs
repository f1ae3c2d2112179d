/*
 * Places one networked tower for a chosen team and can bring it back after a delay once it is
 * gone. Awake hides the marker's meshes, and nothing spawns until Enable picks an owner and calls
 * _spawn. _spawn requests the entity asynchronously through EntityManager, and _onTowerSpawned
 * stores the result. Update then watches that stored tower, counting down and calling _spawn again
 * while Respawn is set.
 */
using RALRENOR.Entities;
using RALRENOR.OptNet;
using RALRENOR.Rules;
using UnityEngine;

namespace RALRENOR.UI.Tutorial
{
    public class UnitViewerTowerSpawnPoint : MonoBehaviour
    {
        public TeamColor Team;
        public float DelayBeforeRespawn = 10.0f;
        public NetEntity TowerPrefab;
        public bool Respawn;

        public God m_owner;
        private float m_timeUntilRespawn = 0.0f;
        private Tower m_towerInstance;
        private bool m_respawning = false;
        private bool m_enabled;

        /// <summary>
        /// Hiding every child MeshRenderer keeps the marker geometry out of view while the object
        /// itself stays active.
        /// </summary>
        public void Awake()
        {
            MeshRenderer[] renderers = GetComponentsInChildren<MeshRenderer>();
            foreach (var renderer in renderers)
            {
                renderer.enabled = false;
            }

            m_timeUntilRespawn = DelayBeforeRespawn;
        }

        /// <summary>
        /// Red maps to the local player's god and any other team to that god's opponent, so this
        /// needs Player.LocalPlayer and its God to exist.
        /// </summary>
        public void Enable()
        {
            m_enabled = true;
            m_owner = (Team == TeamColor.Red) ? Player.LocalPlayer.God : Player.LocalPlayer.God.GetOpponent();

            _spawn();
        }

        /// <summary>
        /// The region under the marker is written into the spawn parameters. A net id block sized
        /// by NumToSpawn is reserved before the spawn request.
        /// </summary>
        private void _spawn()
        {
            Region region = RegionManager.Instance.GetRegionUnderPoint(transform.position);
            EntitySpawnOptions spawnOpts = new EntitySpawnOptions(TowerPrefab, transform.position);
            spawnOpts.InstanceParams.WriteRegionId(region.ID);
            spawnOpts.NetId = NetManager.Instance.AssignNetIdForServer(spawnOpts.NumToSpawn);

            EntityManager.Instance.SpawnEntities(m_owner, spawnOpts, _onTowerSpawned);
        }

        /// <summary>
        /// Until Enable has run, this does nothing. Afterwards a missing or destroyed tower starts
        /// a countdown. If the spawn callback has not run yet, m_towerInstance is still null and
        /// counts as missing.
        /// </summary>
        public void Update()
        {
            if (m_enabled == false)
            {
                return;
            }

            if (m_towerInstance == null || m_towerInstance.IsDestroyed())
            {
                //Respawn if able
                if (Respawn)
                {
                    // The timer is reloaded only at the start of each respawn cycle. With
                    // DelayBeforeRespawn 10 at 60 fps, it reaches zero after about 600 frames.
                    if (m_respawning == false)
                    {
                        //Wait before spawn
                        m_timeUntilRespawn = DelayBeforeRespawn;
                        m_respawning = true;
                    }

                    m_timeUntilRespawn -= Time.deltaTime;

                    //Spawn after delay
                    if (m_timeUntilRespawn <= 0)
                    {
                        //Clean up old tower
                        if (m_towerInstance != null)
                        {
                            m_towerInstance.DestroyOrReturnToPool();
                        }
                        _spawn();
                        m_respawning = false;
                    }
                }
            }
        }

        /// <summary>
        /// Only the first spawned object is kept, and it must carry a Tower component for the
        /// respawn check to track it.
        /// </summary>
        private void _onTowerSpawned(GameObject[] gos)
        {
            m_towerInstance = gos[0].GetComponent<Tower>();
        }
    }
}
