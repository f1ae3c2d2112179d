/*
 * Plays a unit's defeat reaction once the game has a winner other than the unit's owner. Begin
 * stops pathing, plays the defeat audio hook, hides the health bar, and schedules the defeat
 * animation after a random delay between MIN_DELAY and MAX_DELAY. Update must keep running to
 * advance that delayed action.
 */
using RALRENOR.Audio;
using RALRENOR.Entities;
using RALRENOR.Entities.AI;
using RALRENOR.Net;
using RALRENOR.Util;
using UnityEngine;

namespace RALRENOR.Units.Goals
{
    class HandleDefeatGoal : BaseUnitGoal
    {
        private static int DEFEAT_HASH = Animator.StringToHash("defeat");
        private DelayedActionHandler m_delayedActions;
        const float MIN_DELAY = 0;
        const float MAX_DELAY = 1;

        public HandleDefeatGoal(Entity owner) : base(owner)
        {
            m_delayedActions = new DelayedActionHandler();
        }
    
        public override void Begin(ref GoalContext context)
        {
            base.Begin(ref context);
            // Clearing first keeps a repeated Begin from queuing a second animation.
            m_delayedActions.Clear();
            // Random.Range on floats picks any value from 0 to 1, so units in a crowd start the
            // animation at staggered times.
            m_delayedActions.Add(() => { m_unit.Renderer.SetAnim(DEFEAT_HASH, 1, false); },
                Random.Range(MIN_DELAY, MAX_DELAY));
            m_unit.PathStop();
            m_unit.PlayAudioHook(UnitAudioPlayer.Hook.Defeat);
            m_unit.Renderer.HideHealthBar();
        }

        public override void Update(float delta)
        {
            m_delayedActions.UpdateDelayedActions();
        }

        public override void End()
        {
            base.End();
        }

        public override bool CanBegin()
        {
            if (!base.CanBegin())
            {
                return false;
            }
            
            // Requires that some winner exists and that it is not this unit's owner; with no
            // winner yet, the goal cannot start.
            return GameManager.Instance.GetWinner() && GameManager.Instance.GetWinner() != m_unit.OwnerGod;
        }

        public override bool CanStillBeUsed()
        {
            if (!base.CanStillBeUsed())
            {
                return false;
            }
            
            return GameManager.Instance.GetWinner() && GameManager.Instance.GetWinner() != m_unit.OwnerGod;
        }
    }
}
