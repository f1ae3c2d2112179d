/*
 * Spawns a configured group of units at this object's position for one side, once after a delay
 * and then again on a fixed interval if repeating is on. Enable picks the owning God and queues
 * the first spawn in a DelayedActionHandler that Update drains each frame. Nothing spawns until
 * Enable has run and the component is updating. Each spawn snaps the point to the navmesh,
 * requests network ids and asks EntityManager to spawn. The callback then applies the forced level
 * and invulnerability to the units it gets back.
 */
using RALRENOR.Entities;
using RALRENOR.OptNet;
using RALRENOR.Pathfinding;
using RALRENOR.Rules;
using RALRENOR.Util;
using UnityEngine;
using UnityEngine.AI;

namespace RALRENOR
{
    public class UnitViewerUnitSpawnPoint : MonoBehaviour
    {
        public TeamColor        Team;
        public NetEntity        UnitPrefab;
        public GameObject       FormationPrefab;
        public int              NumToSpawn;

        public bool SpawnAlongZAxis;
        public bool ShouldRepeat;
        public float Delay;

        public int ForceLevel;

        public bool Invulnerable;

        public God m_owner;

        public float SpawnUnitsWithinRange = .75f;
        public float RepeatTime = 30;

        private DelayedActionHandler m_delayedActions = new DelayedActionHandler();

        /// <summary>
        /// Search radius for snapping the spawn point to walkable navmesh; a point farther than
        /// this from the mesh is used unchanged.
        /// </summary>
        private const float MAX_NAVMESH_RADIUS = .2f;
        
        public void Awake()
        {
            // Hides every mesh renderer below this object, so none of its child meshes draw at run
            // time.
            foreach (MeshRenderer renderer in GetComponentsInChildren<MeshRenderer>())
            {
                renderer.enabled = false;
            }
        }
        public virtual void Update()
        {
            m_delayedActions.UpdateDelayedActions();
        }

        public void Enable()
        {
            // Ally maps to the local player's God; every other team value maps to that God's
            // opponent.
            m_owner = Team == TeamColor.Ally ? Player.LocalPlayer.God : Player.LocalPlayer.God.GetOpponent();

            _scheduleSpawn(Delay);
        }

        private void _scheduleSpawn(float time)
        {
            m_delayedActions.Add(() =>
            {
                _spawnUnits();

                // ShouldRepeat is read each time a spawn fires, so clearing it ends the chain
                // after the current spawn.
                if (ShouldRepeat)
                {
                    _scheduleSpawn(RepeatTime);
                }
            }, time);
        }

        private void _spawnUnits()
        {
            Vector3 spawnPos = transform.position;
            if (NavMesh.SamplePosition(spawnPos, out NavMeshHit hit, MAX_NAVMESH_RADIUS, PathUtil.FilterSmallWalkable))
            {
                spawnPos = hit.position;
            }

            var args = new EntitySpawnOptions(UnitPrefab, spawnPos)
            {
                NeedsFormation      = true,
                FormationPrefab     = FormationPrefab ? FormationPrefab.name : null,
                NumToSpawn          = NumToSpawn
            };

            if (SpawnAlongZAxis)
            {
                args.FormationOrient = EntitySpawnOptions.FormationOrientation.Specified;
                args.FormationDirection = transform.forward;
            }
            

            // Ids are requested for NumToSpawn entities before the spawn request goes out, and
            // they travel with the options.
            args.NetId = NetManager.Instance.AssignNetIdForServer(args.NumToSpawn);

            EntityManager.Instance.SpawnEntities(m_owner, args, _onEntitiesSpawned);
        }

        private void _onEntitiesSpawned(GameObject[] entities)
        {
            for (int i = 0; i < entities.Length; ++i)
            {
                Entity entity = entities[i].GetComponent<Entity>();

                // Only units get the forced level and invulnerability; other spawned entity types
                // keep their defaults.
                if (entity.IsA(EntityType.Unit))
                {
                    Units.Unit unit = (Units.Unit)entity;

                    unit.SetLevel(ForceLevel);
                    unit.Modifiers.ForceInvulnerable = Invulnerable;
                }
            }
        }
    }
}
