/*
 * Spawns Prefab once at this object's position and rotation after Delay seconds, then removes only
 * this component.
 */
using UnityEngine;

namespace RALRENOR {
	public class InstantiateOneShotBehaviour : MonoBehaviour {
		public GameObject Prefab;
		public float Delay;

		private float m_time = 0;

		public void Update() {
			m_time += Time.deltaTime;
			if (m_time >= Delay) {
				Instantiate(Prefab, transform.position, transform.rotation);
				Destroy(this);
			}
		}
	}
}
