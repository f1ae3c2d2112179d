/*
 * Makes units of the winning god stop, play the victory audio, hide their health bar and play the
 * victory animation after a delay. The goal can begin and can continue only while a winner exists
 * and that winner is the unit's own god. Update only advances the delayed action.
 */
using RALRENOR.Entities;
using RALRENOR.Entities.AI;
using RALRENOR.Pathfinding;
using UnityEngine;
using UnityEngine.AI;
using RALRENOR.Util;
using RALRENOR.Audio;
using RALRENOR.Net;

namespace RALRENOR.Units.Goals
{
	class CelebrateVictoryGoal : BaseUnitGoal
	{
		private DelayedActionHandler m_delayedActions;

		private const float MAX_DELAY = 1.0f;
		private const float MIN_DELAY = 0.0f;

		public CelebrateVictoryGoal(Entity owner)
			: base(owner, false)
		{
			m_delayedActions = new DelayedActionHandler();
		}

		public override void Begin(ref GoalContext context)
		{
			base.Begin(ref context);
			// Clearing first stops a pending animation from an earlier Begin from firing twice.
			m_delayedActions.Clear();
			// The random delay of 0 to 1 second means units that begin together do not all start
			// the animation at the same moment.
			m_delayedActions.Add(() => m_unit.Renderer.SetAnim(VICTORY_HASH)
				, Random.Range(MIN_DELAY, MAX_DELAY));

			m_unit.PathStop();
			m_unit.PlayAudioHook(UnitAudioPlayer.Hook.Victory);

			m_unit.Renderer.HideHealthBar();
		}

		public override void Update(float delta)
		{
			m_delayedActions.UpdateDelayedActions(delta);
		}

		public override void End()
		{
			base.End();
		}

		public override bool CanBegin()
		{
			if (!base.CanBegin()) { return false; }

			return GameManager.Instance.GetWinner() &&
				GameManager.Instance.GetWinner() == m_unit.OwnerGod;
		}

		public override bool CanStillBeUsed()
		{
			if (!base.CanStillBeUsed()) { return false; }

			return GameManager.Instance.GetWinner() &&
				GameManager.Instance.GetWinner() == m_unit.OwnerGod;
		}

		private static int VICTORY_HASH = -1090111034; // Animator.StringToHash("Victory");
	}
}
