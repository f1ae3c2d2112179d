/*
 * Sets up the Skeleton unit, whose goal list matches the Reaver's plus a leap-at-unit goal. On
 * non-master clients it also detects when the airborne body reaches the ground. While network
 * positioning is off and the body is not rising, each Update raycasts down; within LAND_DISTANCE
 * it restores the unit's layer, physics mode, pathing and network positioning. Turning network
 * positioning back on clears the landed flag, so the next airborne phase is checked again.
 */
using UnityEngine;
using RALRENOR.Audio;
using RALRENOR.Net;
using RALRENOR.OptNet;
using RALRENOR.Util;
using RALRENOR.Entities;
using RALRENOR.Entities.AI;
using RALRENOR.Units;
using RALRENOR.Units.Data;
using RALRENOR.Units.Goals;
using RALRENOR.Units.Renderers;

namespace RALRENOR.Units
{
	public class Skeleton : Unit
	{
        [Header("Debug")]
        public Vector3 LeapPosOverwrite;
        public bool OverwriteLeapPos;
        public bool ForceLeap;

        const float LAND_DISTANCE = 0.03f;
        /// <summary>
        /// Set by _resetUnit and cleared once network positioning resumes; it keeps the ground
        /// check from repeating after landing.
        /// </summary>
        bool        m_hasLanded;
		/// <summary>
		/// Call after adding the script component
		/// </summary>
		public override void Awake()
		{
			base.Awake();

			_setType( EntityType.Skeleton );

			m_goalSelector					= new GoalSelector();			
			m_goalSelector.AddGoal(			new DieGoal(this) );
			m_goalSelector.AddGoal(			new RestGoal(this) );
			m_goalSelector.AddGoal(			new HeadToEnemyTowerGoal(this) );
			m_goalSelector.AddGoal(			new AttackEntityGoal(this, EntityType.Tower	) );

			m_goalSelector.AddGoal(			new EngageUnitGoal( this ) );
			// The leap goal sits between engaging and the plain unit attack.
			m_goalSelector.AddGoal(			new LeapAtUnitGoal(this) );
			m_goalSelector.AddGoal(			new AttackEntityGoal(this, EntityType.Unit) );

			m_goalSelector.AddGoal(			new CelebrateVictoryGoal(this) );
			m_goalSelector.AddGoal(			new HandleDefeatGoal(this) );
			m_goalSelector.AddGoal(			new SpawnGoal(this) );
		}

        public override void Update() {
            base.Update();
            if ( !PhotonNetwork.isMasterClient ) {
                if ( !m_updatePositionFromNetwork ) {
                    if ( !m_hasLanded &&
                         m_rigidBody.velocity.y <= 0f ) {
                        RaycastHit hit;
                        Vector3 pos = GetPos();
                        // The mask 1 << 12 hits layer 12 only, within 10 units below the unit.
                        if ( Physics.Raycast( pos, Vector3.down, out hit, 10f, 1 << 12 ) ) {
                            // Example: a unit at y 0.52 over a hit at y 0.50 differs by 0.02,
                            // which is within 0.03, so the unit is reset; at y 0.60 it keeps
                            // falling.
                            if ( Mathf.Abs( hit.point.y - pos.y ) <= LAND_DISTANCE ) {
                                _resetUnit();
                            }
                        }
                    }
                } else {
                    if ( m_hasLanded ) {
                        m_hasLanded = false;
                    }
                }
            }
        }

        void _resetUnit() {
            // The layer is taken from the owner's seat number through the player data list.
            gameObject.layer = GameManager.Instance.PlayerDataList.GetEntityLayerByIndex( OwnerGod.SeatNumber );
            m_rigidBody.collisionDetectionMode = CollisionDetectionMode.Discrete;
            // Kinematic mode with discrete collision takes movement away from physics, and pathing
            // and network updates take over.
            m_rigidBody.isKinematic = true;
            PathEnable();
            m_updatePositionFromNetwork = true;
            m_hasLanded = true;
        }
	}
}
