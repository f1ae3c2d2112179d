using System;
using RALRENOR.OptNet;
using RALRENOR.Units.Renderers;
using RALRENOR.Entities.AI;
using UnityEngine;

namespace RALRENOR.Units.Goals
{
    /// <summary>
    /// Goal for spawning a Unit. Sets an animation and waits till animation is complete.
    /// Then removes invulnerability, re-enables pathfinding, allows other things can take control
    /// of unit.
    /// </summary>
    public class SpawnGoal : BaseUnitGoal, IAnimEventListener
    {
        private static int SPAWN_HASH = 1372578019;

        private const float MIN_RAND_ANIM_SPEED = 0.8f;
        private const float MAX_RAND_ANIM_SPEED = 1.2f;
        private bool m_hasFinishedPlaying;
        public float TimeInGoal { get; private set; }

        public SpawnGoal(RALRENOR.Entities.Entity owner)
            : base(owner, false)
        {
        }

        // begin overrides ComponentBasedAiGoal
        public override bool CanBegin()
        {
            // m_hasFinishedPlaying is never reset, so each SpawnGoal instance runs at most once.
            return base.CanBegin() && !m_hasFinishedPlaying;
        }

        public override void Begin(ref GoalContext context)
        {
            // NOTE: units can still be invulnerable... i.e. siege golem being revived
            //       even w/o invulnerablilty, units might want to come in the portal 
            //       smoothly without taking damage from units nearby w/ aggro, etc.
            //       as such, the spawning component must explicitly set invulnerable before being spawned
            base.Begin(ref context);

            float animationCrossfadeTime = 0f;
            if (m_unit.OwnerGod != Player.LocalPlayer.God && !m_unit.OwnerGod.IsAI())
            {
                float currentAnimDuration = m_unit.Renderer.GetDurationOfCurrentAnim();
                // For a remote human owner, the crossfade is the net delay as a fraction of the
                // current clip, e.g. a 0.1 s delay over a 2 s clip gives 0.05.
                animationCrossfadeTime = NetManager.Instance.GetNetDelay() / currentAnimDuration;
            }
            // The random speed from 0.8 to 1.2 keeps units spawned together from animating in
            // step.
            m_unit.Renderer.InternalSetAnim(SPAWN_HASH, UnityEngine.Random.Range(MIN_RAND_ANIM_SPEED, MAX_RAND_ANIM_SPEED), true, animationCrossfadeTime);
            m_unit.PathStop();
            m_unit.Renderer.AddAnimEventListener("SpawnComplete", this);
        }

        public override bool CanStillBeUsed()
        {
            return base.CanStillBeUsed() && !m_hasFinishedPlaying;
        }

        public override bool CanInterrupt()
        {
            // Only the SpawnComplete event or death lets another goal take over.
            return m_hasFinishedPlaying || m_unit.IsDead();
        }

        public override void Update(float delta)
        {
            TimeInGoal += delta;
        }

        public override void End()
        {
            base.End();

            m_unit.ClearYClipMaterial();
            // Invulnerability falls back to ForceInvulnerable rather than false, so a forced unit
            // stays invulnerable after spawning.
            m_unit.Modifiers.Invulnerable = m_unit.Modifiers.ForceInvulnerable;
            m_unit.Modifiers.Targetable = true;
            m_unit.Renderer.RemoveAnimEventListener("SpawnComplete", this);
        }

        public virtual void EventTriggered(string eventName)
        {
            // when playing the complete animation, we are done if we encounter
            // the the completion event marker.
            if (eventName == "SpawnComplete")
            {
                m_hasFinishedPlaying = true;
            }
        }
        //end overrides ComponentBasedAiGoal
    }
}
