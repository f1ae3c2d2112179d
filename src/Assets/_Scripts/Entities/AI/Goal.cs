using RALRENOR.Entities.AI;
using UnityEngine;

namespace RALRENOR.Entities.AI
{
    /// <summary>
    /// One behaviour an Entity can pursue. GoalSelector calls Begin, Update and End, and uses
    /// CanBegin, CanStillBeUsed and the interrupt checks to decide which goal runs.
    /// </summary>
    public abstract class Goal
    {
        public Entity Owner { get; private set; }
        
        protected Goal(Entity owner)
        {
            Owner = owner;
        }
        
        /// <summary>
        /// Represents the beginning of an active goal. Any lasting state changes begin here, along with
        ///   firing events and other state triggers.
        /// Note: A goal should not enter into Starting and Active state in the same frame. It should
        ///   go from Starting -> Update -> Active, otherwise Actives Update won't be called.
        /// </summary>
        public abstract void Begin(ref GoalContext context);

        /// <summary>
        /// Represents the single update of a goal, where any equations or calculations for what is to be
        /// presented and the game state are performed.
        /// </summary>
        public abstract void Update(float delta);

        /// <summary>
        /// Represents the end of this goal, where any lasting state(including rescheduled goals) changes
        /// are unwound at the earlier opportunity. This is for cleanup
        /// WARNING: DO NOT ALTER THE CONTEXT OBJECT
        /// </summary>
        public abstract void End();

        /// <summary>
        /// Requirements to be selectable before State = Initializing
        /// </summary>
        /// <returns></returns>
        public abstract bool CanBegin();

        /// <summary>
        /// Requirements to return true to be selected before State = Updating
        /// </summary>
        /// <returns></returns>
        public abstract bool CanStillBeUsed();

        /// <summary>
        /// Returning false stops the selector from re-evaluating while this goal is current, so its
        /// CanStillBeUsed is not checked and it keeps getting Update.
        /// </summary>
        public virtual bool CanInterrupt()
        {
            return true;
        }

        /// <summary>
        /// Asked only about goals the selector ranks above this one that can begin; lower-ranked
        /// goals never reach this check.
        /// </summary>
        public virtual bool CanInterruptBy(Goal goal)
        {
            return true;
        }

        public virtual Entity GetEngagedEntity()
        {
            return null;
        }

        public virtual void OnEntityDestroyed(Entity destroyedEntity)
        {
        }

        public virtual string OnDrawGizmosSelected()
        {
            return "";
        }

        public virtual void Pause()
        {
        }

        public virtual void Resume()
        {
        }

        public virtual void FixedUpate(float fixedDelta)
        {
        }

        /// <summary>
        /// Retrieve class name without namespace
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // e.g. a goal type named AttackGoal returns "AttackGoal".
            return GetType().Name;
        }
    }
}
