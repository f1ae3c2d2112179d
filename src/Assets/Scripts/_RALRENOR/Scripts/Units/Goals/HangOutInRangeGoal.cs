/*
 * A projectile-attack goal with fixed base settings whose active phase holds the unit in place.
 * Begin stores the context without calling base.Begin and disables pathing, Update does nothing,
 * and End restores pathing.
 */
using System;
using RALRENOR.Entities;
using RALRENOR.Entities.AI;
using UnityEngine;
using RALRENOR.Net;
using UnityEngine.Assertions;
using Object = UnityEngine.Object;

namespace RALRENOR.Units.Goals
{
    public class HangOutInRangeGoal : ProjectileAttackEntityGoal
    {
        public HangOutInRangeGoal(Entity owner, EntityType validCatergories)
            : base(owner, validCatergories, null, false, null, true)
        {
        }

        public override void Update(float delta)
        {
        }

        public override void Begin(ref GoalContext context)
        {
            m_context = context;
            m_unit.PathDisable();
        }

        public override void End()
        {
            base.End();
            m_unit.PathEnable();
        }
    }
}
