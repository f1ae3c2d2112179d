using System.Collections.Generic;
using RALRENOR.Net;
using UnityEngine;

namespace RALRENOR
{
	/// <summary>
	/// Spawns the named explosion effects (an Explosion prefab's name). TriggerExplosion spawns one here and, on the
	/// master client, tells every other client through the NetworkManager to spawn it too; TriggerLocalExplosion
	/// spawns it on this client only. A name is looked up in ExplosionPrefabs, then in Resources.
	/// </summary>
	public class ExplosionManager : SingletonBehaviour<ExplosionManager>
	{
		public List<GameObject> ExplosionPrefabs = new List<GameObject>();
		/// <summary>How long an effect without an Explosion component (which times itself out) stays.</summary>
		public float DefaultLifetime = 2.0f;

		private readonly Dictionary<string, GameObject> m_prefabsByName = new Dictionary<string, GameObject>();
		private NetworkManager m_registeredWith;

		public void Start()
		{
			_registerNetHandlers();
		}

		public void Update()
		{
			if (m_registeredWith == null)
			{
				_registerNetHandlers();
			}
		}

		public override void OnDestroy()
		{
			if (m_registeredWith != null)
			{
				m_registeredWith.RemoveExplosionHandler(_onNetExplosion);
				m_registeredWith.RemoveExplosionPosRotHandler(_onNetExplosionPosRot);
				m_registeredWith = null;
			}
			base.OnDestroy();
		}

		/// <summary>Spawns the explosion here and, from the master client, on every client.</summary>
		public GameObject TriggerExplosion(string explosionName, Vector3 pos)
		{
			GameObject go = _spawn(explosionName, pos, Quaternion.identity);
			if (PhotonNetwork.isMasterClient && NetworkManager.Instance != null)
			{
				NetworkManager.Instance.NotifyClientsOfExplosion(explosionName, pos, 1.0f);
			}
			return go;
		}

		/// <summary>Spawns the explosion, turned by <paramref name="rot"/>, here and, from the master client, on every client.</summary>
		public GameObject TriggerExplosion(string explosionName, Vector3 pos, Quaternion rot)
		{
			GameObject go = _spawn(explosionName, pos, rot);
			if (PhotonNetwork.isMasterClient && NetworkManager.Instance != null)
			{
				NetworkManager.Instance.NotifyClientsOfExplosion(explosionName, pos, rot, 1.0f);
			}
			return go;
		}

		/// <summary>Spawns the explosion on this client only.</summary>
		public GameObject TriggerLocalExplosion(string explosionName, Vector3 pos)
		{
			return _spawn(explosionName, pos, Quaternion.identity);
		}

		private void _registerNetHandlers()
		{
			NetworkManager network = NetworkManager.Instance;
			if (network == null)
			{
				return;
			}
			network.RegisterExplosionHandler(_onNetExplosion);
			network.RegisterExplosionPosRotHandler(_onNetExplosionPosRot);
			m_registeredWith = network;
		}

		private void _onNetExplosion(string explosionName, Vector3 pos)
		{
			_spawn(explosionName, pos, Quaternion.identity);
		}

		private void _onNetExplosionPosRot(string explosionName, Vector3 pos, Quaternion rot)
		{
			_spawn(explosionName, pos, rot);
		}

		private GameObject _findPrefab(string explosionName)
		{
			GameObject prefab;
			if (m_prefabsByName.TryGetValue(explosionName, out prefab))
			{
				return prefab;
			}

			for (int i = 0; i < ExplosionPrefabs.Count; i++)
			{
				if (ExplosionPrefabs[i] != null && ExplosionPrefabs[i].name == explosionName)
				{
					prefab = ExplosionPrefabs[i];
					break;
				}
			}

			if (prefab == null)
			{
				prefab = Resources.Load<GameObject>(explosionName);
			}

			if (prefab == null)
			{
				Debug.LogWarning("ExplosionManager: no explosion named " + explosionName);
			}

			m_prefabsByName[explosionName] = prefab;
			return prefab;
		}

		private GameObject _spawn(string explosionName, Vector3 pos, Quaternion rot)
		{
			if (string.IsNullOrEmpty(explosionName))
			{
				return null;
			}

			GameObject prefab = _findPrefab(explosionName);
			if (prefab == null)
			{
				return null;
			}

			GameObject go = Instantiate(prefab, pos, rot);
			go.name = prefab.name;
			if (go.GetComponent<Explosion>() == null)
			{
				Destroy(go, DefaultLifetime);
			}
			return go;
		}
	}
}
