/*
 * Acts as the single scene-wide entry point for casting spells. InvokeSpellForGod creates the
 * networked spell entity, tags it with its owner, invokes it at the target point, then runs every
 * registered callback whose god matches. Its Update also runs the delayed actions queued through
 * AddDelayedAction.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ExitGames.Client.Photon;
using RALRENOR.Net;
using RALRENOR.OptNet;
using RALRENOR.Util;

namespace RALRENOR {
	public class SpellManager : MonoBehaviour {
		public static SpellManager Instance { get; private set; }
		private List<SpellCallBack> m_spellCallbacks = new List<SpellCallBack>();
		private DelayedActionHandler m_delayedActionHandler = new DelayedActionHandler ();

		public void Awake () {
			if (Instance != null) {
				throw new Exception ("More than one SpellManager in the scene. There can be only one!");
			}

			Instance = this;
		}

		public void Update () {
			m_delayedActionHandler.UpdateDelayedActions (Time.deltaTime);
		}

		public void InvokeSpellForGod (God god, int spellPrefabIndex, Vector3 point) {
			// create NetEntity containing just our owner god id
			GameNetWriter initData = new GameNetWriter (0);
			// Spell._onNetInstantiate reads this god id back, which is how other clients learn the
			// owner.
			initData.WriteGodId (god.GodID);

			NetEntity spell = NetManager.Instance.GetPrefabAtIndex (spellPrefabIndex);
			spell = NetManager.Instance.CreateNetEntity (spell, point, Quaternion.identity, initData,
				NetManager.Instance.AssignNetIdForServer(1));

			Spell spellComponent = spell.GetComponent<Spell> ();
			// Set directly so the owner is known at once, before _godsReadyCallback resolves it
			// from the id.
			spellComponent.OwnerGod = god;

			spellComponent.InvokeAtPoint (point);

			// invoke callbacks
			for (int i = 0; i < m_spellCallbacks.Count; ++i) {
				SpellCallBack callback = m_spellCallbacks [i];
				// Callbacks fire in registration order, and only for spells of the god they were
				// registered for.
				if (callback.God == spellComponent.OwnerGod) {
					callback.Callback.Invoke (spellComponent);
				}
			}
		}

		public void RegisterSpellCallBack (SpellCallBack callback) {
			m_spellCallbacks.Add (callback);
		}

		public void UnRegisterSpellCallBack (SpellCallBack callback) {
			m_spellCallbacks.Remove (callback);
		}

		public void AddDelayedAction (Action action, float delay) {
			m_delayedActionHandler.Add (action, delay);
		}
	}
}
