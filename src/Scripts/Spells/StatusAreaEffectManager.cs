/*
 * Holds the active status effect areas, which add themselves in Begin and remove themselves on End
 * or destroy; the last Awake sets Instance.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RALRENOR {
	public class StatusAreaEffectManager : MonoBehaviour {
		public static StatusAreaEffectManager Instance { get; private set; }

		public List<StatusEffectArea> Areas = new List<StatusEffectArea>(20);

		public void Awake() {
			Instance = this;
		}

		public void Add(StatusEffectArea area) {
			Areas.Add(area);
		}

		public void Remove(StatusEffectArea area) {
			Areas.Remove(area);
		}
	}
}
