/*
 * Single scene-wide service that spawns projectiles, aims them and fires them. A projectile comes
 * from the object pool registered under its prefab name, or else from a Resources prefab
 * instantiated directly. It is then moved to an attack layer, given its target, hooked to the
 * optional hit callback and fired, in that order. Network-reported shots take the same path, with
 * the handler registered in Start and removed in OnDestroy. CalculateBestProjectileVelocity gives
 * the launch velocity that reaches a point in a given time, either under gravity or in a straight
 * line.
 */
namespace RALRENOR.Projectiles
{
    using System.Collections.Generic;
    using Entities;
    using UnityEngine;
    using Net;

    public class ProjectileAttackParam
    {
        public Vector3 Position;
        public float Time;
    }

    public class ProjectileManager : Photon.PunBehaviour
    {
        /// <summary>
        /// Prefabs loaded from Resources, keyed by path. They are used only when no object pool
        /// exists for that name.
        /// </summary>
        private Dictionary<string, Projectile> m_cachedPrefabs;
        public static ProjectileManager Instance { get; private set; }

        private static bool s_hasCachedLayers = false;

        public void Awake()
        {
            // Only one instance may exist; a second Awake throws before replacing Instance.
            if (Instance != null)
            {
                throw new System.Exception("More than one ProjectileManager in the scene. Just like Highlander, there can be only one!");
            }

            Instance = this;

            m_cachedPrefabs = new Dictionary<string, Projectile>();
        }

        public void Start()
        {
            // Shots reported by the network go through the same create-and-fire path, with no hit
            // callback.
            NetworkManager.Instance.RegisterProjectileLaunchedHandler(FireProjectileNetHandler);
        }

        public void OnDestroy()
        {
            NetworkManager.Instance.RemoveProjectileLaunchedHandler(FireProjectileNetHandler);
        }

        /// <summary>
        /// Spawns a projectile but doesn't fire it.
        /// </summary>
        /// <param name="spawnPoint">Where the projectile should start.</param>
        /// <param name="prefabName">
        /// The Resources-relative path of the projectile prefab (e.g. if the file is located at
        /// Resources/Gameplay/Projectiles/BrickProjectile.prefab, the projectile name is
        /// "Gameplay/Projectiles/BrickProjectile").
        /// </param>
        /// <returns>The projectile component of the spawned GameObject.</returns>
        public Projectile SpawnProjectile(Vector3 spawnPoint, string prefabName, Material materialToUse = null)
        {
            return _createProjectile(spawnPoint, prefabName, materialToUse);
        }

        /// <summary>
        /// Spawns a projectile and immediately fires it at the desired target.
        /// </summary>
        /// <param name="launchPoint">Where the projectile should start.</param>
        /// <param name="target">Where the projectile should hit.</param>
        /// <param name="time">The amount of time the projectile should take to reach the target. Smaller values should result in faster projectiles.</param>
        /// <param name="entityID">The ID of the entity that is being projectileAttacked</param>
        /// <param name="hitCallback">Function to be called when the target is hit (can be null).</param>
        /// <param name="prefabName">
        /// The Resources-relative path of the projectile prefab (e.g. if the file is located at
        /// Resources/Gameplay/Projectiles/BrickProjectile.prefab, the projectile name is
        /// "Gameplay/Projectiles/BrickProjectile").
        /// </param>
        /// <returns>The projectile component of the spawned GameObject if successful.</returns>
        public Projectile FireProjectile(Vector3 launchPoint, Vector3 target, float time, int entityID,
            Projectile.ProjectileHitDelegate hitCallback, string prefabName, Material materialToUse = null, bool trackTarget = false, bool directFlight = false)
        {
            return _shootAt(launchPoint, target, time, entityID, hitCallback, prefabName, materialToUse, trackTarget, directFlight);
        }

        /// <summary>
        /// Fires an already spawned projectile, such as one from SpawnProjectile. Entity tracking
        /// is always passed as off here.
        /// </summary>
        public void FireProjectile(Vector3 target, float time, int entityId, Projectile.ProjectileHitDelegate hitCallback, Projectile projectile, bool directFlight = false)
        {
            _shootAt(target, time, entityId, hitCallback, projectile, false, directFlight);
        }

        public static Vector3 CalculateBestProjectileVelocity(Vector3 origin, Vector3 target, float timeToTarget, bool directFlight = false)
        {
            // A non-positive time returns straight up and avoids dividing by zero.
            if (timeToTarget <= 0f)
            {
                return Vector3.up;
            }

            Vector3 diff = target - origin;
            Vector3 diffXZ = diff;
            diffXZ.y = 0f;
            float diffY = diff.y;
            float distanceXZ = diffXZ.magnitude;

            float time = timeToTarget;

            if(directFlight)
            {
                // Direct flight ignores gravity: the velocity covers the whole offset in the given
                // time.
                return diff / time;
            }

            // Solves y = vy·t + ½·g·t² for vy. From (0,0,0) to (6,2,8) in 2 s with gravity -9.81,
            // the flat distance of 10 gives 5 units/s along (0.6, 0, 0.8), that is x 3 and z 4,
            // and vy = 2/2 + 9.81 = 10.81.
            float velY = diffY / time - 0.5f * Physics.gravity.y * time;
            float velXZ = distanceXZ / time;

            // When the target is straight above or below, the flat direction normalizes to zero
            // and the velocity is purely vertical.
            Vector3 result = diffXZ.normalized;
            result *= velXZ;
            result.y = velY;

            return result;
        }

        public void FireProjectileNetHandler(Vector3 launchPoint, Vector3 target, float time, int entityID, string prefabName)
        {
            // Network-launched shots have no local hit callback and use the default material,
            // tracking and flight flags.
            _shootAt(launchPoint, target, time, entityID, null, prefabName);
        }

        private Projectile _shootAt(Vector3 launchPoint, Vector3 target, float time, int entityID, Projectile.ProjectileHitDelegate hitCallback,
            string prefabName, Material materialToUse = null, bool trackEntity = false, bool directFlight = false)
        {
            Entity entityBeingAttacked = null;
            // An entity ID of -1 means there is no target entity.
            if (entityID != -1)
            {
                entityBeingAttacked = EntityManager.Instance.GetEntityWithId(entityID);
            }

            return _createAndFireProjectile(launchPoint, target, time, entityBeingAttacked, hitCallback, prefabName, materialToUse, trackEntity, directFlight);
        }

        private void _shootAt(Vector3 target, float time, int entityID, Projectile.ProjectileHitDelegate hitCallback, Projectile projectile, bool trackEntity = false, bool directFlight = false)
        {
            Entity entityBeingAttacked = null;
            if (entityID != -1)
            {
                entityBeingAttacked = EntityManager.Instance.GetEntityWithId(entityID);
            }

            _fireProjectile(target, time, entityBeingAttacked, hitCallback, projectile, trackEntity, directFlight);
        }

        private Projectile _createAndFireProjectile(Vector3 launchPoint, Vector3 target, float time, Entity entityBeingAttacked,
            Projectile.ProjectileHitDelegate hitCallback, string prefabName, Material materialToUse = null, bool trackEntity = false, 
            bool directFlight = false)
        {
            Projectile projectile = _createProjectile(launchPoint, prefabName, materialToUse);
            _fireProjectile(target, time, entityBeingAttacked, hitCallback, projectile, trackEntity, directFlight);

            return projectile;
        }

        private void _fireProjectile(Vector3 target, float time, Entity entityBeingAttacked,
            Projectile.ProjectileHitDelegate hitCallback, Projectile projectile, bool trackEntity = false, bool directFlight = false)
        {
            // When the target has an owner with an opponent, the projectile and all its children
            // are moved to that opponent's AttackLayer before flight.
            if (entityBeingAttacked != null && entityBeingAttacked.OwnerGod && entityBeingAttacked.OwnerGod.GetOpponent())
            {
                EntityUtil.ApplyToAllChildren(projectile.transform, transform =>
                {
                    transform.gameObject.layer = entityBeingAttacked.OwnerGod.GetOpponent().AttackLayer;
                });
            }

            // The target is set before handlers are attached and before Fire starts the visual.
            // launchPos is left at its default zero vector.
            projectile.SetTarget(target, time, entityBeingAttacked, directFlight);

            if (hitCallback != null)
            {
                projectile.OnProjectileHit += hitCallback;
            }

            projectile.Fire();
        }

        private Projectile _createProjectile(Vector3 launchPoint, string prefabName, Material materialToUse = null)
        {
            // A pool for the prefab name takes priority. Otherwise the prefab is loaded from
            // Resources once and cached.
            ObjectPool pool = ObjectPoolManager.GetPool(prefabName);
            Projectile projectile = null;

            if (pool == null)
            {
                Projectile prefab;
                if (m_cachedPrefabs.ContainsKey(prefabName))
                {
                    prefab = m_cachedPrefabs[prefabName];
                }
                else
                {
                    prefab = Resources.Load<Projectile>(prefabName);
                    // A failed load is cached as null too, so the path is not loaded again.
                    m_cachedPrefabs[prefabName] = prefab;
                }
                projectile = GameObject.Instantiate(prefab, launchPoint, Quaternion.identity);
                // Non-pooled projectiles survive scene loads. They get no owner pool, so _destroy
                // destroys them outright.
                DontDestroyOnLoad(projectile);
            }
            else
            {
                bool newObj;
                projectile = pool.Alloc(launchPoint, Quaternion.identity, out newObj, false).GetComponent<Projectile>();
                // Position and rotation are set again after Alloc, and OnReset below clears state
                // left from the projectile's previous flight.
                projectile.transform.position = launchPoint;
                projectile.transform.rotation = Quaternion.identity;
                // Setting the owner pool makes _destroy hand the object back to this pool instead
                // of destroying it.
                projectile.SetOwnerPool(pool);
                projectile.OnReset();
            }            

            if (materialToUse != null)
            {
                // Only the first Renderer found in the hierarchy gets the material.
                Renderer renderer = projectile.GetComponentInChildren<Renderer>();
                if (renderer)
                {
                    renderer.sharedMaterial = materialToUse; //Shared to avoid "returning the material" back to default before destroying
                }
            }

            return projectile;
        }

        private static void _cacheLayers()
        {
            // Only sets the flag the first time and does nothing else.
            if (s_hasCachedLayers)
            {
                return;
            }

            s_hasCachedLayers = true;
        }
    }
}
