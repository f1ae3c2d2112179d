/*
 * Physics projectile on a ballistic arc. SetTarget sets the launch velocity that reaches the
 * target in the given time. Fire resets the clock and turns on direct homing when a tracking arrow
 * starts nearly level with the target. FixedUpdate steers a tracking arrow, keeps it facing its
 * velocity and enables the collider late in the flight. A hit makes it kinematic and destroys it
 * after OnHitLifetime, and OnReset restores the pre-launch state.
 */
using UnityEngine;

namespace RALRENOR.Projectiles
{
	public class Arrow : Projectile
	{
		private Rigidbody m_rigidBody;
		private Collider m_collider;                // collider to turn on when we're about to go live.  this is
													//	to prevent collisions happening while it's waiting to launch.

		private float m_timeToCollision;
		private float m_currentTime;
		/// <summary>
		/// Set by Fire. When true, homing aims straight at the target and the collider turns on at
		/// once.
		/// </summary>
		private bool m_ignoreHomingConstraints;

		/// <summary>
		/// The collider enables once 40% or less of the planned flight time remains.
		/// </summary>
		private const float TIME_THRESHOLD_PERCENT = 0.4f;
		/// <summary>
		/// Below this x speed, CalculcateMidHeight measures along z instead, avoiding division by a
		/// near-zero x speed.
		/// </summary>
		private const float MIN_ACCEPTABLE_X_VELOCITY = 0.1f;
		/// <summary>
		/// Largest turn per physics step for constrained homing, given to RotateTowards in radians.
		/// </summary>
		private const float MAX_RADIANS = 0.09817477f;
		private const float HEIGHT_DIFFERENCE_ALLOWED = 0.35f;

		/// <summary>
		/// Euler angles multiplied into each child mesh's local rotation on every Fire.
		/// </summary>
		public Vector3 VisualRotationOffset = new Vector3(0,0,0);

		public override void Awake()
		{
			base.Awake();

			m_rigidBody = GetComponent<Rigidbody>();
			m_collider = GetComponent<Collider>();
			if ( m_collider == null )
				m_collider = GetComponentInChildren<Collider>();

			m_collider.enabled = false;

			m_ignoreHomingConstraints = false;
		}


		public override void SetTarget( Vector3 target, float time, Entities.Entity toTrack = null,
			bool directFlight = false, Vector3 pseudoLaunchPos = new Vector3() )
		{
			// The velocity that reaches the target after time seconds. The arrow is turned to face
			// along it.
			var calculatedVelocity = ProjectileManager.CalculateBestProjectileVelocity( transform.position, target, time );

			m_targetToTrack = toTrack;

			transform.forward = calculatedVelocity.normalized;
			m_rigidBody.velocity = calculatedVelocity;

			m_timeToCollision = time;

			// Only directFlight turns tracking on. Without it the arrow follows a pure ballistic
			// path.
			if ( directFlight )
				m_tracking = true;
		}

		public override void Fire()
		{
			base.Fire();

			m_currentTime = 0.0f;

			MeshRenderer[] renderers = GetComponentsInChildren<MeshRenderer>();
			foreach (MeshRenderer renderer in renderers)
				renderer.gameObject.transform.localRotation *= Quaternion.Euler(VisualRotationOffset);
			
			if( m_tracking && m_targetToTrack)
			{ 
				var trackingLine = m_targetToTrack.transform.position;
				trackingLine.y += m_targetToTrack.GetVerticalTargetOffset();

				// Example: the arrow at y 1.0 and the aim point at 1.2 differ by 0.2, which is
				// under 0.35, so homing becomes unconstrained.
				if( Mathf.Abs( transform.position.y - trackingLine.y ) < HEIGHT_DIFFERENCE_ALLOWED )
					m_ignoreHomingConstraints = true;
			}
		}

		public override float CalculcateMidHeight( Vector3 start, Vector3 target, float time )
		{
			Vector3 velocity = ProjectileManager.CalculateBestProjectileVelocity( start, target, time );

			float halfwayTime;

			if( Mathf.Abs( velocity.x ) <= MIN_ACCEPTABLE_X_VELOCITY )
				halfwayTime = ( target.z - start.z ) / 2 / velocity.z;
			else
				halfwayTime = ( target.x - start.x ) / 2 / velocity.x;

			// Height at the halfway time: vy·t + ½·g·t². Example: vy 5, t 0.5 and gravity -9.81
			// give 2.5 − 1.226 ≈ 1.27.
			return velocity.y * halfwayTime + 0.5f * Physics.gravity.y * ( halfwayTime * halfwayTime );
		}

		public override void Deflect( Vector3 direction, float Force )
		{
			if ( m_rigidBody != null )
			{
				m_rigidBody.velocity = Vector3.zero;
				m_rigidBody.AddForce( direction * Force, ForceMode.Impulse );
			}
		}

		public override bool FollowsParabola()
		{
			return true;
		}

		public void FixedUpdate()
		{
			// Read once so that the orientation step below uses the steered velocity when homing.
			Vector3 cachedForwardVelocity = m_rigidBody.velocity;

			if( m_targetToTrack != null && m_tracking )
			{
				float magnitude = cachedForwardVelocity.magnitude;
				Vector3 normalized = cachedForwardVelocity.normalized;

				Vector3 toOpponent = ( m_targetToTrack.transform.position + new Vector3( 0, m_targetToTrack.GetVerticalTargetOffset(), 0 ) - transform.position ).normalized;

				Vector3 newForward;
				if(m_ignoreHomingConstraints)
				{
					newForward = toOpponent;
				}
				else
				{
					// Constrained homing turns at most MAX_RADIANS per step toward the target.
					newForward = Vector3.RotateTowards( normalized, toOpponent, MAX_RADIANS, MAX_RADIANS );
				}

				newForward = newForward.normalized;

				// Speed is kept by scaling the new direction by the old magnitude. If the target
				// then lies behind the arrow's facing, tracking stops for good.
				m_rigidBody.velocity = cachedForwardVelocity = newForward * magnitude;
				
				// Determine if they are facing the same direction
				if( Vector3.Dot( toOpponent, transform.forward ) < 0 )
					m_tracking = false;
			}

			// Faces along the velocity only after firing, and only above a speed of 0.1 (squared
			// 0.01).
			if( m_beenFired && OrientToPath && cachedForwardVelocity.sqrMagnitude > 0.01f )
			{
				transform.forward = cachedForwardVelocity.normalized;
			}

			// Inside FixedUpdate, Unity's Time.deltaTime returns the fixed step.
			m_currentTime += Time.deltaTime;

			// remainingTime holds the elapsed fraction. Example: 0.6 s into a 1 s flight gives 1 −
			// 0.6 = 0.4, which meets the threshold.
			float remainingTime = ( m_currentTime / m_timeToCollision );
			if( 1.0f - remainingTime <= TIME_THRESHOLD_PERCENT || m_ignoreHomingConstraints )
			{
				m_collider.enabled = true;
			}
		}

		protected override void _onHitTarget( Entities.Entity entityHit )
		{
			// Ignores contacts before Fire.
			if( !m_beenFired )
				return;

			base._onHitTarget( entityHit );

			// Freezes the arrow where it hit and leaves it for OnHitLifetime before _destroy.
			m_rigidBody.collisionDetectionMode = CollisionDetectionMode.Discrete;
			m_rigidBody.isKinematic = true;

			_destroy( OnHitLifetime );
		}

		public override void OnReset()
		{
			base.OnReset();

			// Back to the pre-launch state: collider off, clocks zeroed, dynamic body with
			// continuous collision detection.
			m_collider.enabled = false;

			m_timeToCollision = 0.0f;
			m_currentTime = 0.0f;

			m_rigidBody.isKinematic = false;
			m_rigidBody.collisionDetectionMode = CollisionDetectionMode.Continuous;

			m_ignoreHomingConstraints = false;
		}
	}
}
