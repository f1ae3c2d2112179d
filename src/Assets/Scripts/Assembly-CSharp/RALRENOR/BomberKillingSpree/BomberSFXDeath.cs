/*
 * Launches a death effect toward the world origin on a physics arc, then plays a floating, rolling
 * descent that fades out and destroys the object. Awake sets the launch velocity and a flattened
 * heading. Update waits for the rising speed to drop, switches into the deployed phase once, and
 * from then on drives a forward push, a roll and a height offset from curves read at time since
 * deployment. Start creates the MaterialSwapper before the first Update. The fade swaps materials
 * once, writes alpha, and restores them right before Destroy.
 */
using System.Collections.Generic;
using RALRENOR;
using UnityEngine;
using UnityEngine.Serialization;

namespace RALRENOR
{
    public class BomberSFXDeath : MonoBehaviour
    {
        public Rigidbody Rigidbody;
        public ParticleSystem Particles;
        public List<Renderer> VisualsToColor;
    
        public float DeploymentTolerance;
        public float AscensionVelocity;
        public float FloatDrag;
        public float LifeAfterDeployment;
        public float ForwardMomentum;

        public float FadeOutTime = 1f;
    
        public float HeightMin;
        public float HeightMax;
        public AnimationCurve DeployedHeightOffset;
        public AnimationCurve RollMagnitudeDegrees;
        
        private float m_currentTime;
        private float m_deployTime;
        /// <summary>
        /// Integer id passed to Animator.SetTrigger when deployment starts.
        /// </summary>
        private static int DEPLOY_HASH = -1785250356;
        private Vector3 m_direction;
        private Animator m_animator;
        private bool m_deployed;

        private float m_timer;
        private bool m_materialSwapOnce;
        private MaterialSwapper m_materialSwapper;

        public void Awake()
        {
            m_animator = gameObject.GetComponent<Animator>();
            // The heading points from the object to the world origin, with a random upward lift
            // added before normalizing; e.g. at (10,0,0) with a lift of 10 it becomes
            // (-0.707,0.707,0), so AscensionVelocity 5 gives a launch velocity of about
            // (-3.54,3.54,0).
            m_direction = Vector3.zero - gameObject.transform.position;
            m_direction.y += Random.Range(HeightMin, HeightMax);
            m_direction = m_direction.normalized;
            Rigidbody.isKinematic = false;
            Rigidbody.velocity = m_direction*AscensionVelocity;
            // The vertical part is dropped after launch so the facing and the later forward push
            // stay horizontal; (-0.707,0.707,0) becomes (-1,0,0).
            m_direction.y = 0;
            m_direction = m_direction.normalized;
            gameObject.transform.forward = m_direction;
        }

        public void Start()
        {
            m_materialSwapper = new MaterialSwapper();
        }

        public void SetColour(Color color)
        {
            // The colour's string form is the cache key, and the team colour is then applied to
            // the same renderer list.
            SingletonBehaviour<MaterialCacheManager>.Instance.CacheMaterialOnRenderers(VisualsToColor, color.ToString());
            TeamColors.SetTeamColorOnRenderers(VisualsToColor, color);
        }

        public void Update()
        {
            var delta = Time.deltaTime;
            m_currentTime += delta;
            if (!m_deployed)
            {
                // The deployed flag makes the drag change, animator trigger and particle stop
                // happen in a single frame.
                if (Rigidbody.velocity.y <= DeploymentTolerance) //we've reached the max height. time to fall
                {
                    m_deployed = true;
                    m_deployTime = m_currentTime;
                    Rigidbody.drag = FloatDrag;
                    m_animator.SetTrigger(DEPLOY_HASH);
                    Particles.Stop();
                }
            }
            else
            {
                // VelocityChange scaled by delta acts as a steady horizontal acceleration of
                // ForwardMomentum units per second squared along the flattened heading,
                // independent of mass.
                Rigidbody.AddForce(m_direction*ForwardMomentum*delta, ForceMode.VelocityChange);
                // Needs at least one child: its local z follows DeployedHeightOffset while the
                // root's z rotation follows RollMagnitudeDegrees, both read at seconds since
                // deployment.
                var rotationParent = transform.GetChild(0);
                var pos = rotationParent.localPosition;
                var angles = transform.localEulerAngles;
                var elapsedDeployed = m_currentTime - m_deployTime;
                var zRotation = RollMagnitudeDegrees.Evaluate(elapsedDeployed);
                var zTrans = DeployedHeightOffset.Evaluate(elapsedDeployed);
                rotationParent.localPosition = new Vector3(pos.x, pos.y, zTrans);
                transform.localEulerAngles = new Vector3(angles.x, angles.y, zRotation);

                // Uses total time since spawn; e.g. LifeAfterDeployment 5 and FadeOutTime 1 start
                // the fade at 4 s and destroy at 5 s, and neither happens before deployment since
                // both checks sit in this branch.
                if (m_currentTime >= LifeAfterDeployment - FadeOutTime)
                {
                    if (!m_materialSwapOnce)
                    {
                        // Runs once before any alpha is written, paired with
                        // RestoreSharedMatMaterial just before Destroy.
                        m_materialSwapper.SetMaterialInstance(VisualsToColor);
                        m_materialSwapOnce = true;
                    }

                    m_timer += delta;
                    // Halfway through a 1 s fade the timer is 0.5, giving alpha 0.5.
                    float progress = m_timer / FadeOutTime;
                    float alpha = Mathf.Lerp(1f,0f,progress);
                    for (int i = 0; i < VisualsToColor.Count; i++)
                    {
                        if(progress <= 1f) //just to be safe. can't imagine the tween func would ever get to 2-something, but oh well.
                            VisualsToColor[i].sharedMaterial.SetFloat("_Alpha", alpha);
                    }
                }
                    
                if (m_currentTime >= LifeAfterDeployment)
                {
                    m_materialSwapper.RestoreSharedMatMaterial();
                    Destroy(gameObject);
                }
            }
        }
    }
}
