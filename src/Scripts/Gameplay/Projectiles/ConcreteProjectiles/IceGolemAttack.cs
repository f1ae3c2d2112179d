/*
 * Moves a ground-hugging attack in a straight line across the XZ plane at a fixed Speed, snapping
 * each frame to the surface found by a downward raycast. The attack hits when its trip time runs
 * out, then lingers five seconds before the base class frees it. SetTarget must run before Update,
 * because it sets the flattened start and end points and the trip duration that Update
 * interpolates between.
 */
namespace RALRENOR.Projectiles
{
    using Entities;
    using UnityEngine;

    public class IceGolemAttack : Projectile
    {
        public float StartingRadiusOffset = 1f;
        public float Speed = 1f;

        private Vector3 m_startPosReference;
        private Vector3 m_targetPosReference;

        private Vector3 m_position;

        private float m_elapsedTime;
        private float m_totalTime;

        /// <summary>
        /// The ray starts 5 units above the flattened (y = 0) path, so this length reaches down to
        /// y = -5. If nothing on the masked layers is found, the attack stays at y = 0.
        /// </summary>
        private const float MAX_GROUND_SEEK = 10f;

        private const int TABLE_RAYCAST_MASK = 1 << 12 | 1 << 25;

        public override void SetTarget(Vector3 target, float time, Entity entityToTrack = null, bool directAttack = false, Vector3 launchPos = default(Vector3))
        {
            m_startPosReference = this.transform.position;
            m_startPosReference.y = 0f;

            m_targetPos = target;
            m_targetPosReference = m_targetPos;
            m_targetPosReference.y = 0f;

            m_elapsedTime = 0f;
            // Trip time is flat distance over Speed: 10 units at Speed 2 gives 5 seconds. A zero
            // distance gives 0, so the first Update divides to infinity and hits at once.
            m_totalTime = Vector3.Distance(m_startPosReference, m_targetPosReference) / Speed;

            m_targetToTrack = entityToTrack;
        }

        public override float CalculcateMidHeight(Vector3 start, Vector3 target, float time)
        {
            return (target.y + start.y) / 2f;
        }

        public override void Update()
        {
            // After a hit only the base countdown runs, so the attack stays still while its
            // five-second destroy delay ticks down.
            if (WaitingForDestroy)
            {
                base.Update();
                return;
            }

            // While travelling, base.Update is not called, so the base distance check and visual
            // update do not run.
            m_position = this.transform.position;

            m_elapsedTime += Time.deltaTime;


            float lerp = m_elapsedTime / m_totalTime;
            m_position = Vector3.Lerp(m_startPosReference, m_targetPosReference, m_elapsedTime / m_totalTime);

            if (lerp >= 1f)
            {
                _onHitTarget();
                return;
            }

            // The downward ray is cast from 5 units above the interpolated point so it can find
            // surfaces above the flat path as well as below.
            Vector3 P1 = m_position + new Vector3(0f, 5f, 0f);
            RaycastHit hit;
            if (Physics.Raycast(new Ray(P1, Vector3.down), out hit, MAX_GROUND_SEEK, TABLE_RAYCAST_MASK))
            {
                m_position = hit.point;
            }

            this.transform.position = m_position;
        }

        public override void Deflect(Vector3 direction, float Force)
        {
            _onHitTarget();
        }

        protected override void _onHitTarget(Entity entityHit = null)
        {
            base._onHitTarget(entityHit);
            // Destruction is scheduled even if the base call returned early because the projectile
            // was not fired.
            _destroy(5f);
        }

        public override void OnReset()
        {
            base.OnReset();

            // m_elapsedTime and m_totalTime are not reset here, because SetTarget sets both again.
            m_startPosReference = m_targetPosReference = m_position = Vector3.zero;
        }
    }
}
