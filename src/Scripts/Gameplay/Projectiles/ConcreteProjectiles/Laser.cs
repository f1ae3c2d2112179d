/*
 * Fires a growing beam from a WarBot and reports which enemy entities it covers. SetTarget creates
 * the beam instance (and a spark system once), SetSource reads the WarBot's stats and enemy layer,
 * and Fire starts the lance and the looping fire sound. Both SetTarget and SetSource must run
 * before the first Update, which reads the beam and the WarBot's stats. Each frame Update extends
 * the range, moves the beam endpoints with the WarBot, sphere-casts for up to MaxTargets nearest
 * enemies, sends them through UpdateEntityList and counts down the firing time. Freeze fades the
 * beam out and pauses all of this, and unfreezing fades it back in.
 */
namespace RALRENOR.Projectiles
{
    using System;
    using System.Collections.Generic;
    using Entities;
    using Units;
    using UnityEngine;

    public class Laser : Projectile
    {
        /// <summary>
        /// Handlers receive the current list of entities inside the beam each frame. attackEnded is
        /// true only for the final, empty list sent by SignalEndFiring.
        /// </summary>
        public delegate void UpdateEntityListDelegate(List<Entity> entities, bool attackEnded = false);
        public event UpdateEntityListDelegate UpdateEntityList;

        public float Lifetime
        {
            get
            {
                return m_lifetime;
            }
        }

        public ArcReactor_Arc LaserBeam;
        public AnimationCurve BeamCurve;
        public ParticleSystem SparkEffect;

        public float LaserRadius;
        public float LaserFadeTime;
        public float LaserRangeOffset;

        private WarBot m_warbot;

        private Vector3 m_startPosReference;
        private Vector3 m_targetPosReference;

        private Vector3 m_position;

        private uint m_playingId;

        private int m_enemyLayerMask;

        /// <summary>
        /// The list is reused every frame: _getEntitiesInLaser clears and refills it, and the same
        /// instance is handed to listeners, so its contents change under them.
        /// </summary>
        private List<Entity> m_entitiesInLaser = new List<Entity>();
        /// <summary>
        /// Seconds of firing left. The value comes from the WarBot's FiringTimer in SetSource,
        /// UpdateLifetime can lower it, and Update counts it down.
        /// </summary>
        private float m_lifetime;
        private float m_range;
        private float m_lanceTime;
        private float m_maxLength;
        private float m_currTimeElapsed;

        /// <summary>
        /// True while the beam is still growing toward m_maxLength after Fire.
        /// </summary>
        private bool m_lance;
        /// <summary>
        /// Guards the stop-sound event so it is posted once per firing. Unfreezing and OnReset
        /// clear it.
        /// </summary>
        private bool m_endFiring;
        private bool m_freeze;

        /// <summary>
        /// Set on freezing or unfreezing so that Update runs an alpha fade. _lerpArcAlphas clears
        /// it when the target alpha is reached.
        /// </summary>
        private bool m_lerpLineColors;
        private float m_lerpColorsTime;

        private ArcReactor_Arc m_beamInstance;
        private ParticleSystem m_sparkSystem;
        private LineRenderer[] m_lineRenderers;

        //Constants
        private const string SHADER_MASTER_ALPHA_NAME = "_MasterAlpha";
        private const string PLAY_WEAPON_FIRE_LOOP = "Play_Warbot_Weapon_Fire_Loop";
        private const string STOP_FIRE_LOOP = "Stop_Warbot_Weapon_Fire_Loop";
        private const string PLAY_POWER_DOWN = "Play_Warbot_Power_Down";

        private string m_endFireSfx = "Stop_Warbot_Weapon_Fire_Loop";

        public override void SetTarget(Vector3 target, float time, Entity entityToTrack = null, bool directAttack = false, Vector3 launchPos = default(Vector3))
        {
            // launchPos is kept only as the fallback ray origin for when the WarBot is missing or
            // destroyed.
            m_startPosReference = launchPos;
            m_targetToTrack = entityToTrack;

            m_targetPos = target;
            m_targetPosReference = m_targetPos;

            // Each SetTarget call creates a new beam object parented under this laser, with one
            // shape point per key of BeamCurve.
            m_beamInstance = Instantiate(LaserBeam);
            m_beamInstance.transform.SetParent(transform);
            m_beamInstance.shapePoints = new Vector3[BeamCurve.keys.Length];
            m_beamInstance.gameObject.SetActive(true);

            m_currTimeElapsed = 0f;

            // The spark system is created once and kept across reuses.
            if (m_sparkSystem == null && SparkEffect)
            {
                m_sparkSystem = Instantiate(SparkEffect);
            }
        }

        public void SetSource(Unit source)
        {
            // The source is expected to be a WarBot. Its stats set how fast the beam grows
            // (LanceTime), its full length (SecondaryAttackRadius), how long it fires
            // (FiringTimer) and the sphere-cast radius (DamageRadius).
            m_warbot = source as WarBot;
            m_lanceTime = m_warbot.LanceTime;
            m_maxLength = m_warbot.CurrentBattleStats.SecondaryAttackRadius;

            m_lifetime = m_warbot.CurrentBattleStats.FiringTimer;
            m_radius = m_warbot.CurrentBattleStats.DamageRadius;

            int OpponentLayer = source.OwnerGod.GetOpponent().EntityLayer;
            // The sphere cast hits only colliders on the opponent's entity layer.
            m_enemyLayerMask = 1 << OpponentLayer;
        }

        public void UpdateLifetime(float value)
        {
            // Only ever shortens the remaining firing time; a longer value is ignored.
            if (value < m_lifetime)
            {
                m_lifetime = value;
            }
        }

        public void Freeze(bool freeze)
        {
            // Freezing stops the fire loop sound if it is playing and starts fading the beam's
            // line renderers toward alpha 0. The renderers are gathered here so the fade can reach
            // them.
            if(freeze && !m_freeze)
            {
                m_freeze = freeze;

                if(!m_endFiring)
                {
                    AkSoundEngine.PostEvent(m_endFireSfx, gameObject);
                    m_endFiring = true;
                }

                m_lineRenderers = GetComponentsInChildren<LineRenderer>();
                m_lerpLineColors = true;
            }
            else if (!freeze && m_freeze)
            {
                m_freeze = freeze;

                // m_freeze is already cleared, so a dead WarBot leaves the laser unfrozen without
                // restarting the sound or fading back in.
                if(m_warbot.IsDead())
                {
                    return;
                }

                if (m_endFiring)
                {
                    AkSoundEngine.PostEvent(PLAY_WEAPON_FIRE_LOOP, gameObject);
                    m_endFiring = false;
                }

                m_lerpLineColors = true;
            }
        }

        public override float CalculcateMidHeight(Vector3 start, Vector3 target, float time)
        {
            return (target.y + start.y) / 2f;
        }

        public override void Fire()
        {
            base.Fire();
            m_lance = true;

            m_playingId = AkSoundEngine.PostEvent(PLAY_WEAPON_FIRE_LOOP, gameObject);
        }

        public override void Update()
        {
            if (m_warbot != null && m_warbot.IsDead())
            {
                SignalDestroyLaser();
            }

            // While frozen, only the fade toward 0 runs and Update returns early, so elapsed time,
            // lance growth, target collection and lifetime all pause.
            if (m_freeze && m_beamInstance != null)
            {
                if (m_lerpLineColors)
                {
                    _lerpArcAlphas(0f);
                }

                if(m_freeze)
                {
                    return;
                }
            }
            else if (!m_freeze && m_lerpLineColors && m_beamInstance != null)
            {
                // After unfreezing, the beam fades back to full alpha, and the renderer array is
                // dropped once the fade finishes.
                _lerpArcAlphas(1f);

                if (!m_lerpLineColors)
                {
                    m_lineRenderers = null;
                }
            }
            else if (m_beamInstance == null && m_lerpLineColors)
            {
                // With no beam to fade, any pending freeze state is cleared.
                m_freeze = false;
                m_lerpLineColors = false;
                m_lineRenderers = null;
            }
            
            float delta = Time.deltaTime;
            m_currTimeElapsed += delta;
            _trackTarget(delta);

            if (m_lance)
            {
                // Range grows linearly over the lance time. With LanceTime 0.5 and a max length of
                // 8, 0.25 s gives 4 units, and anything from 0.5 s on gives 8, which ends the
                // lance.
                float percentTime = Mathf.Min((m_currTimeElapsed / m_lanceTime), 1f);
                m_range = percentTime * m_maxLength;
                if (percentTime >= 1f)
                {
                    m_lance = false;
                }
            }

            // Targets are still gathered while waiting for destroy. By then SignalEndFiring has
            // removed every listener, so nothing is published.
            _getEntitiesInLaser();

            if (WaitingForDestroy)
            {
                base.Update();
                return;
            }

            m_lifetime -= delta;
            // Once the remaining firing time is no more than the beam instance's own remaining
            // time (lifetime minus elapsedTime), the beam is released to run out.
            if (m_lifetime <= (m_beamInstance.lifetime - m_beamInstance.elapsedTime))
            {
                SignalDestroyLaser();
            }

            if (m_lifetime <= 0f)
            {
                // Firing ends with a half-second delay. Later frames take the WaitingForDestroy
                // branch above until the base class frees the object.
                SignalEndFiring(0.5f);
                return;
            }

            // When the WarBot's renderer starts scaling out, the laser is torn down at once.
            if (m_warbot.Renderer.IsScalingOut())
            {
                _roundEndCleanup();
            }
        }

        public void SignalEndFiring(float delay)
        {
            if (!m_endFiring)
            {
                m_endFiring = true;
                AkSoundEngine.PostEvent(m_endFireSfx, gameObject);
            }

            _destroy(delay);

            // Listeners get a final empty list flagged as ended. Every handler is then removed, so
            // a pooled reuse starts with no subscribers.
            if (UpdateEntityList != null)
            {
                m_entitiesInLaser.Clear();
                UpdateEntityList(m_entitiesInLaser, true);
                Delegate[] handlers = UpdateEntityList.GetInvocationList();
                for (int i = 0; i < handlers.Length; i++)
                {
                    UpdateEntityList -= (UpdateEntityListDelegate)handlers[i];
                }
            }
        }

        public void SignalDestroyLaser()
        {
            if(m_beamInstance)
            {
                // Unfreezing the beam instance lets it run out on its own. The laser object itself
                // is not destroyed here.
                m_beamInstance.freeze = false;
            }

            if (!m_endFiring)
            {
                m_endFiring = true;
                AkSoundEngine.PostEvent(m_endFireSfx, gameObject);
            }
        }

        public override void Deflect(Vector3 direction, float Force)
        {
            _onHitTarget();
        }

        public override void OnReset()
        {
            // base.OnReset zeroes m_radius and nulls m_targetToTrack. Both are carried across the
            // reset, so the radius from SetSource and the tracked target survive it.
            float lazerRadius = m_radius;
            Entity target = m_targetToTrack;

            base.OnReset();

            m_radius = lazerRadius;
            m_targetToTrack = target;

            m_startPosReference = m_targetPosReference = m_position = Vector3.zero;

            m_endFiring = false;
        }

        private void _roundEndCleanup()
        {
            SignalDestroyLaser();
            // A zero delay frees or destroys the laser immediately through the base _destroy.
            SignalEndFiring(0f);
            
            if(m_beamInstance)
            {
                // The beam is a separate object made in SetTarget, so it is destroyed explicitly.
                GameObject.Destroy(m_beamInstance.gameObject);
            }
        }

        private void _getEntitiesInLaser()
        {
            m_entitiesInLaser.Clear();

            //Origin
            Vector3 rayOrigin = m_startPosReference;
            Vector3 rayDirection = m_warbot.GetForwardDirection();

            if (m_warbot != null && !m_warbot.IsDestroyed())
            {
                // With a live WarBot the cast follows its launch point and pivot bone, matching
                // the endpoints drawn by _trackTarget.
                rayOrigin = m_warbot != null && !m_warbot.IsDestroyed() ? m_warbot.GetProjectileLaunchPoint() : m_startPosReference;
                rayDirection = m_warbot.PivotBone.forward;
            }

            //Raycast by radius
            RaycastHit[] hit = Physics.SphereCastAll(rayOrigin, m_radius, rayDirection, m_range - LaserRangeOffset, m_enemyLayerMask);

            // The cast length is the current range minus LaserRangeOffset. Each pass below takes
            // the nearest unused hit under 1000 units and marks it -1. For example, hits at 3, 1
            // and 5 with MaxTargets 2 yield the entities at 1 and then 3.
            int maxTargets = m_warbot.CurrentBattleStats.MaxTargets;
            //Pick closest hits by maxTargets
            for (int i = 0; i < maxTargets; i++)
            {
                float currentDistance = 1000f;
                bool foundObj = false;
                int savedIndex = -1;
                RaycastHit obj = new RaycastHit();

                //Go over each hit
                for (int j = 0; j < hit.Length; j++)
                {
                    //If an object is closer than the previous closest one, save it
                    if (hit[j].distance < currentDistance && hit[j].distance != -1f)
                    {
                        currentDistance = hit[j].distance;
                        foundObj = true;
                        obj = hit[j];
                        savedIndex = j;
                    }
                }

                //If an object was found
                if (foundObj)
                {
                    //Check if it's an entity, if so, add it to list of entities in laser
                    Entity entity = obj.collider.GetComponent<Entity>();
                    // A hit without an Entity component, or on the WarBot itself, is not added but
                    // still uses up one pass.
                    if (entity != null && entity != m_warbot)
                    {
                        m_entitiesInLaser.Add(entity);
                    }

                    //Change the distance component of the object to -1, this means it won't be gotten ever again
                    hit[savedIndex].distance = -1f;
                }
            }

            if (UpdateEntityList != null)
            {
                UpdateEntityList(m_entitiesInLaser);
            }
        }

        private void _trackTarget(float delta)
        {
            // Without a live WarBot, the beam endpoints keep their last positions.
            if (m_warbot == null || m_warbot.IsDestroyed())
            {
                return;
            }

            //Update visuals
            Vector3 startPoint = m_warbot.GetProjectileLaunchPoint();
            // Only the first and last shape points are set here. The beam starts at the launch
            // point and extends m_range along the pivot bone's forward direction.
            int indexLength = m_beamInstance.shapePoints.Length - 1;
            m_beamInstance.shapePoints[0] = startPoint;
            m_beamInstance.shapePoints[indexLength] = startPoint + (m_warbot.PivotBone.forward.normalized * m_range);
        }

        private void _lerpArcAlphas(float targetAlpha)
        {
            // Without gathered renderers, the target alpha is used directly.
            float currAlpha = targetAlpha;

            if (m_lineRenderers != null && m_lineRenderers.Length > 0)
            {
                currAlpha = m_lineRenderers[0].material.GetFloat(SHADER_MASTER_ALPHA_NAME);

                // The lerp factor grows by LaserFadeTime per second and is applied to the current
                // alpha each frame. At LaserFadeTime 2 and 0.1 s frames it reaches 1 after five
                // frames, where Mathf.Lerp returns the target exactly and the fade ends.
                m_lerpColorsTime += (LaserFadeTime * Time.deltaTime);

                currAlpha = Mathf.Lerp(currAlpha, targetAlpha, m_lerpColorsTime);

                if (currAlpha == targetAlpha)
                {
                    m_lerpLineColors = false;
                    m_lerpColorsTime = 0f;
                }
            }

            // Every gathered line renderer gets the same alpha, which is read from the first one.
            foreach (LineRenderer renderer in m_lineRenderers)
            {
                renderer.material.SetFloat(SHADER_MASTER_ALPHA_NAME, currAlpha);
            }
        }
    }
}
