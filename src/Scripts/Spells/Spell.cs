/*
 * Base for networked spells: it copies battle stats into status stats on Awake and waits for its
 * owner god before calling _godsReadyCallback. The owner's id arrives in the instantiation data
 * read by _onNetInstantiate. Update then polls GodsAreReady each frame until that god is found and
 * both players are present. At that point the callback assigns OwnerGod and stops the polling, and
 * subclasses extend it and _onSpellInvoked.
 */
using Sirenix.OdinInspector;
using RALRENOR.Entities;
using RALRENOR.GameStates;
using RALRENOR.Net;
using RALRENOR.OptNet;
using RALRENOR.Units.Data;
using UnityEngine;

namespace RALRENOR {
	public class Spell : NetEntity {
		[TitleAttribute("Spell")]
		public God OwnerGod;
		public string GoogleSheetSpellName;

		public StatusEffect.StatusEffectStats SpellStatusStats;
		public SpellBattleStats SpellBattleStats;

		public AudioClip[] Clips;

		protected float m_duration;

		private Vector3 m_invokePoint;
		private string m_pendingOwnerGodGUID;
		private bool m_hasInstantiated = false;

		protected enum SpellRPC : byte {
			SPELL_RPC_END,
			SPELL_NUM_RPCs = SPELL_RPC_END
		};

		public virtual void Awake() {
			// set some fields automatically
			SpellStatusStats.Armor = SpellBattleStats.Armor;
			SpellStatusStats.DamageOverTime = SpellBattleStats.DamageOverTime;
			SpellStatusStats.UnitDamage = SpellBattleStats.UnitDamage;
			SpellStatusStats.Duration = SpellBattleStats.Duration;
			SpellStatusStats.Slow = SpellBattleStats.Slow;

			if (GoogleSheetSpellName == "DarkShroud") {
				GameManager.Instance.RegisterMinimapSpell( RALRENOR.AI.CardName.DarkShroud, transform.position, SpellBattleStats.Duration, SpellBattleStats.Radius );
			}
		}

		public virtual void Update() {
			if (!m_hasInstantiated) {
				if (GodsAreReady()) {
					_godsReadyCallback();
				}
			}
		}

		public void InvokeAtPoint(Vector3 point) {
			m_invokePoint = point;
			_onSpellInvoked();
		}

		protected virtual bool GodsAreReady () {
			return ActiveRoomState.Instance.Room.FindGodWithID (m_pendingOwnerGodGUID) != null 
				&& GameManager.Instance.GameHasBothPlayers ();
		}

		protected virtual void _onSpellInvoked() {

		}

		protected override bool _onNetInstantiate(GameNetReader reader) {
			bool ret = base._onNetInstantiate( reader );
			m_pendingOwnerGodGUID = reader.ReadGodId();
			return ret;
		}

		protected Vector3 _getInvocationPoint() {
			return m_invokePoint;
		}

		protected virtual void _godsReadyCallback() {
			God owner = ActiveRoomState.Instance.Room.FindGodWithID (m_pendingOwnerGodGUID);
			if (owner != null) {
				// If the god isn't found, OwnerGod keeps any value already assigned, such as the
				// one SpellManager sets.
				OwnerGod = owner;
			}
			m_hasInstantiated = true;
		}
	}
}
