/*
 * Sets up the bomber unit, which heads for an enemy tower and bombs it, and shows its death effect
 * on every client through a unit RPC. When the bomb hits, OnSuccessfulAttack sends
 * OnSuccessfulBomb. _onRPCEvent lets the base Unit handler try each id first and otherwise routes
 * this id to _rpcOnSuccessfulBomb, which spawns the effect and hides the unit.
 */
using RALRENOR.Entities.AI;
using RALRENOR.Units.Goals;
using RALRENOR.Util;
using UnityEngine;
using RALRENOR.OptNet;

namespace RALRENOR.Units
{
    public class Bomber : Unit
    {
        public enum BomberRPC : byte
        {
            OnSuccessfulBomb = 15,

            BOMBER_RPC_END,

            /// <summary>
            /// OnSuccessfulBomb is 15 and BOMBER_RPC_END follows at 16, so BOMBER_NUM_RPCs is 1;
            /// any id added before the end marker raises the count.
            /// </summary>
            BOMBER_NUM_RPCs = (BOMBER_RPC_END - OnSuccessfulBomb)
        }

        public GameObject BomberDeath;

        public bool NotReallyDead { get; set; }

        public override void Awake()
        {
            if (PreInstantiate.IsPreInstantiating)
            {
                return;
            }

            base.Awake();

            _setType(EntityType.Bomber);

            m_goalSelector = new GoalSelector();
            m_goalSelector.AddGoal(new DieGoal(this, null, -1f));
            m_goalSelector.AddGoal(new RestGoal(this));
            m_goalSelector.AddGoal(new HeadToEnemyTowerGoal(this, -1f));
            m_goalSelector.AddGoal(new BombAttackEntityGoal(this, EntityType.Tower, Renderer.GetExplosionName(), Renderer.GetExplosionScale(), this));
            m_goalSelector.AddGoal(new CelebrateVictoryGoal(this));
            m_goalSelector.AddGoal(new HandleDefeatGoal(this));
            m_goalSelector.AddGoal(new SpawnGoal(this));
        }

        
        // Called on the master client when the bomb hits
        public void OnSuccessfulAttack()
        {
            // Signal to destroy 
            if (BomberDeath != null)
            {
                // The RPC is sent only when a death prefab is set, because the handler
                // instantiates that prefab.
                _sendRPC((byte)BomberRPC.OnSuccessfulBomb);
            }
        }

        protected override bool _onRPCEvent(byte eventId, GameNetReader data)
        {
            if (base._onRPCEvent(eventId, data))
            {
                return true;
            }

            BomberRPC unitEvent = (BomberRPC)eventId;
            
            if (unitEvent == BomberRPC.OnSuccessfulBomb)
            {
                _rpcOnSuccessfulBomb();
                return true;
            }
            return false;
        }

        public void _rpcOnSuccessfulBomb()
        {
            GameObject bomb = GameObject.Instantiate(BomberDeath, GetPos(), Quaternion.identity);
            // The effect object is not destroyed by a scene load.
            Object.DontDestroyOnLoad(bomb);
            BomberSFXDeath bomberScript = bomb.GetComponent<BomberSFXDeath>();
            if (bomberScript && OwnerGod != null)
            {
                bomberScript.SetColour(OwnerGod.GetColor());
            }
            
            DeathOMaticScript deathToken = GetComponent<DeathOMaticScript>();
            if (deathToken != null)
            {
                // Disabling this component and hiding the renderer leave the unit's own object in
                // place.
                deathToken.enabled = false;
            }

            if (Renderer != null)
            {
                Renderer.HideUnit();
            }
        }
    }
}
