/*
 * Pairs a spell callback with the god whose spells should trigger it.
 */
using System;

namespace RALRENOR {
	public class SpellCallBack {
		public Action<Spell> Callback;
		public God God;
		public SpellCallBack(Action<Spell> callback, God forGod) {
			Callback = callback;
			God = forGod;
		}
	}
}
