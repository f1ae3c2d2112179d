/*
 * A death goal for an UndyingHorror that applies only while it is cocooned. On top of the normal
 * DieGoal behaviour it triggers the given explosion at the horror's position by prefab name, turns
 * off a DeathOMaticScript if one is attached, and launches gibs.
 */
using RALRENOR.Entities;
using RALRENOR.Entities.AI;
using RALRENOR.Pathfinding;
using UnityEngine;
using UnityEngine.AI;
using RALRENOR.Util;
using RALRENOR.Net;

namespace RALRENOR.Units.Goals
{
    internal class CocoonedDieGoal : DieGoal
    {
        private UndyingHorror m_horror;
        private Explosion m_deathExplosion;


        public CocoonedDieGoal(UndyingHorror owner, Explosion deathExplosion, GameObject customDeath = null, float overrideTimeToStickAround = -1, bool customDeathWhenDone = true, bool shouldRotate = false)
             : base(owner, customDeath, overrideTimeToStickAround, customDeathWhenDone, shouldRotate)
        {
            m_horror = owner;
            m_deathExplosion = deathExplosion;
        }

        public override bool CanBegin()
        {
            return base.CanBegin() && m_horror.IsCocooned();
        }

		public override void Begin(ref GoalContext context)
        {
            base.Begin(ref context);

            ExplosionManager.Instance.TriggerExplosion(m_deathExplosion.name, m_horror.GetPos());

            // Disabled after base.Begin has run, and only when the component is present.
            DeathOMaticScript dom = m_horror.GetComponent<DeathOMaticScript>();
            if (dom)
            {
                dom.enabled = false;
            }

            m_horror.LaunchGibs();
        }
    }
}
