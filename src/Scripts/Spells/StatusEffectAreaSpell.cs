/*
 * Creates an enemy and a friendly StatusEffectArea as children sized by the spell's battle stats,
 * and points each at the god it affects once the gods are ready. On the master client the spell
 * destroys itself after the spell duration plus the longer area visual end time, or when the round
 * ends.
 */
using RALRENOR.Net;

namespace RALRENOR {
	public class StatusEffectAreaSpell : Spell {
		public StatusEffectArea OpponentStatusEffects;
		public StatusEffectArea FriendlyStatusEffects;

		private StatusEffectArea m_opponentEffectArea;
		private StatusEffectArea m_friendlyEffectArea;

		public void Start() {
			float maxDuration = 0.0f;
			// create effect areas
			if (OpponentStatusEffects != null) {
				m_opponentEffectArea = Instantiate(OpponentStatusEffects, transform);
				m_opponentEffectArea.transform.position = transform.position;
				// Set before the area's Start runs Begin, which reads Time.
				m_opponentEffectArea.Time = SpellBattleStats.Duration;
				m_opponentEffectArea.Radius = SpellBattleStats.Radius;
				m_opponentEffectArea.SetEnemyStatusStats( SpellStatusStats );
				maxDuration = m_opponentEffectArea.GetEndTime();
			}
			if (FriendlyStatusEffects != null) {
				m_friendlyEffectArea = Instantiate(FriendlyStatusEffects, transform);
				m_friendlyEffectArea.transform.position = transform.position;
				m_friendlyEffectArea.Time = SpellBattleStats.Duration;
				m_friendlyEffectArea.Radius = SpellBattleStats.Radius;
				m_friendlyEffectArea.SetFriendlyStatusStats( SpellStatusStats );
				float prevMaxDuration = maxDuration;
				if ( m_friendlyEffectArea.GetEndTime() > prevMaxDuration ) {
					maxDuration = m_friendlyEffectArea.GetEndTime();
				}
			}

			if (PhotonNetwork.isMasterClient) {
				// Example: Duration 5 and an area visual EndTime 3 give a lifetime of 8 seconds.
				Destroy(gameObject, SpellStatusStats.Duration + maxDuration);
			}
		}

		protected override void _godsReadyCallback() {
			base._godsReadyCallback();

			// set opponent gods
			if (m_opponentEffectArea != null) {
				m_opponentEffectArea.SetOpponentGod(OwnerGod.GetOpponent());
			}
			if (m_friendlyEffectArea != null) {
				// An area affects its "opponent" god's entities, so the friendly area is given the
				// owner.
				m_friendlyEffectArea.SetOpponentGod(OwnerGod);
			}
			if (PhotonNetwork.isMasterClient) {
				GameManager.Instance.AddRoundOverHandler( _roundFinished );
			}
		}

		public override void OnDestroy() {
			base.OnDestroy();

			if (PhotonNetwork.isMasterClient) {
				// Mirrors the registration made in _godsReadyCallback.
				GameManager.Instance.RemoveRoundOverHandler( _roundFinished );
			}
		}

		private void _roundFinished() {
			Destroy( gameObject );
		}
	}
}
