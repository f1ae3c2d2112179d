/*
 * Drives one cocoon through spawning, hatching and disappearing. Spawn scales the cocoon up along
 * SpawnCurve. When the scale-up finishes, the first spawn after Awake hatches straight away, while
 * later spawns stop at Idle until Hatch is called. Hatch fires an animator trigger, and an
 * animation event then marks the cocoon as hatched, after which it is hidden a fixed time later.
 * Every state change is pushed to the registered lifecycle delegates, and explosions are fired on
 * spawn and on the hatch event.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RALRENOR.Entities
{
    /// <summary>
    /// Handles a specific Undying Horror cocoon, has an animation associated with it.
    /// </summary>
    public class UndyingHorrorCocoon : MonoBehaviour
    {

        public enum CocoonStates { Invalid = -1, Spawning, Hatching, Hatched, Idle }
        public delegate void LifecycleUpdateDelegate(CocoonStates nextState);

        public Animator CocoonAnimator;
        public AnimationCurve SpawnCurve;
        public float ScaleUpTime;
        public Explosion HatchExplosion, PopInEffect;
        public Transform ExplosionPoint;
        public Material HardenMaterial;
        public Renderer Renderer;

        private Vector3 m_currScale;
        private Transform m_transform;

        private List<LifecycleUpdateDelegate> m_lifecycleDelegate;
        private MaterialSwapper m_swapper;

        /// <summary>
        /// Shared by all cocoons; -1 means the hash has not been looked up yet, so the first Awake
        /// fills it.
        /// </summary>
        private static int s_hatchHash = -1;
        private float m_currentCounter;
        /// <summary>
        /// True from Awake until the first completed scale-up, which then hatches on its own.
        /// </summary>
        private bool m_immediateHatch;
        private CocoonStates m_currentState;

        private const float DISSAPEAR_TIME = 2.0f;

        public void Awake()
        {
            m_currentState = CocoonStates.Invalid;
            if (s_hatchHash == -1)
            {
                s_hatchHash = GlobalProviders.GetHashProvider().GetAnimHash("Hatch");
            }

            m_transform = gameObject.transform;
            m_immediateHatch = true;

            m_lifecycleDelegate = new List<LifecycleUpdateDelegate>();
            m_swapper = new MaterialSwapper();
        }

        public void Update()
        {
            float delta = Time.deltaTime;

            // if spawning then scale up the mo-fo.
            if (m_currentState == CocoonStates.Spawning)
            {
                m_currentCounter += delta;

                // Progress is normalised and clamped to 1 before it goes through the curve; for
                // example, ScaleUpTime 0.5 with 0.25 s elapsed gives 0.5 as the curve input.
                float t = Mathf.Min((m_currentCounter / ScaleUpTime), 1.0f);
                t = SpawnCurve.Evaluate(t);

                m_currScale.Set(t, t, t);
                m_transform.localScale = m_currScale;

                if (m_currentCounter >= ScaleUpTime)
                {
                    if (m_immediateHatch)
                    {
                        Hatch();
                        m_immediateHatch = false;
                    }
                    else
                    {
                        m_currentState = CocoonStates.Idle;
                        _updateLifecycleDelegates();
                    }
                }
            }
            else if(m_currentState == CocoonStates.Hatched)
            {
                m_currentCounter += delta;
                // The counter starts at zero here, because Hatch reset it and it only grows in
                // this state, so the cocoon disappears DISSAPEAR_TIME after the hatch animation
                // event rather than after Hatch was called.
                if(m_currentCounter >= DISSAPEAR_TIME)
                {
                    CocoonAnimator.enabled = false;
                    // Deactivating the object stops Update; the state stays Hatched until the next
                    // Spawn.
                    gameObject.SetActive(false);
                }
            }
        }

        public void Hatch()
        {
            m_currentState = CocoonStates.Hatching;
            _updateLifecycleDelegates();
            // Reset so the Hatched countdown starts from zero; the Hatching state itself never
            // advances the counter.
            m_currentCounter = 0f;
            CocoonAnimator.SetTrigger(s_hatchHash);
        }

        public void Spawn()
        {
            m_currentState = CocoonStates.Spawning;
            _updateLifecycleDelegates();
            m_currentCounter = 0f;
            float t = SpawnCurve.Evaluate(0f);
            m_currScale.Set(t, t, t);
            m_transform.localScale = m_currScale;
            CocoonAnimator.enabled = true;
            // Rebind resets the animator so a reused cocoon plays its animation from the start.
            CocoonAnimator.Rebind();
            gameObject.SetActive(true);

            ExplosionManager.Instance.TriggerLocalExplosion(PopInEffect.name, m_transform.position);

        }

        public void AddLifecycleDelegate(LifecycleUpdateDelegate lifeDel)
        {
            m_lifecycleDelegate.Add(lifeDel);
        }

        public void RemoveLifecycleDelegate(LifecycleUpdateDelegate lifeDel)
        {
            m_lifecycleDelegate.Remove(lifeDel);
        }

        public void SetPos(Vector3 pos)
        {
            m_transform.position = pos;
        }

        public void Harden(bool harden)
        {
            if(harden)
            {
                // Only the first harden swaps materials; repeated calls while the material is
                // already instanced do nothing.
                if (!m_swapper.IsInstanced)
                {
                    m_swapper.SetMaterialInstance(Renderer);
                    Renderer.sharedMaterial = HardenMaterial;
                }
            }
            else
            {
                m_swapper.RestoreSharedMatMaterial();
            }
            
        }

        public void Freeze(bool freeze)
        {
            // Speed 0 also holds back the hatch animation event, while the scale-up keeps running
            // on Time.deltaTime.
            CocoonAnimator.speed = freeze ? 0f : 1f;
        }

        private void _updateLifecycleDelegates()
        {
            // Delegates must not add or remove themselves during this call, because changing a
            // List inside foreach throws.
            foreach (LifecycleUpdateDelegate del in m_lifecycleDelegate)
            {
                del(m_currentState);
            }
        }

        // Behaviour called by the animator
        private void _onAnimEventTriggered()
        {
            // Ends the Hatching state and starts the disappear countdown in Update.
            m_currentState = CocoonStates.Hatched;
            _updateLifecycleDelegates();
            ExplosionManager.Instance.TriggerLocalExplosion(HatchExplosion.name, ExplosionPoint.position);
        }

    }
}
