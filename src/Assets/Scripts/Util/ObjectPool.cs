/*
 * Pre-creates inactive copies of Prefab under this object, then hands them out and takes them back
 * without destroying them. Start sizes parallel object and flag arrays, registers the pool with
 * ObjectPoolManager and fills the arrays over several frames; Alloc throws until IsReady turns
 * true. Alloc scans circularly for a slot without the USED bit and grows the pool by GrowStepSize
 * when none is free. Free clears the bit and parks the object back under the pool.
 */
using System;
using System.Collections;

using UnityEngine;

namespace RALRENOR
{
	public class ObjectPool : MonoBehaviour
	{
		public int InitialPoolSize = 32;
		public int GrowStepSize = 8;
		/// <summary>
		/// Limits only the initial fill; _resize creates all of its new copies in a single call.
		/// </summary>
		public int InsantiatesPerFrame = 4;
		public bool DelayAwakeUntilFirstInstantiation = true;
		public GameObject Prefab;

		/// <summary>
		/// Serves as the key under which ObjectPoolManager registers this pool and as the prefix of
		/// the initial instance names.
		/// </summary>
		public string Name { get { return gameObject.name; } }

		private const int FLAG_USED = 1;
		private const int FLAG_REINCARNATED = 2; // Has this particular instance of the GameObject been alloced before?
		private GameObject[] m_pooledGOs;
		private int[] m_poolFlags;
		private int m_lastUsed;
		private int m_currPoolSize;
		private bool m_finishedConstructing;

		public void Start()
		{
			m_currPoolSize = InitialPoolSize;
			m_pooledGOs = new GameObject[m_currPoolSize];
			m_poolFlags = new int[m_currPoolSize];

			// Copies of an inactive prefab are created inactive, so their Awake waits until Alloc
			// activates them instead of running while the pool fills.
			if (DelayAwakeUntilFirstInstantiation)
				Prefab.SetActive(false);

			m_lastUsed = 0;
			m_finishedConstructing = false;

			StartCoroutine("_instantiateObjectsCoroutine");

			ObjectPoolManager.RegisterPool(this);
		}

		private IEnumerator _instantiateObjectsCoroutine()
		{
			int count = 0;
			for (int i = 0; i < m_currPoolSize; i++)
			{
				GameObject inst = _instantiate();
				inst.name = Name + i;
				m_pooledGOs[i] = inst;
				m_poolFlags[i] = 0;

				count++;
				// Yields after every InsantiatesPerFrame copies to spread the cost; for example,
				// 32 slots at 4 per frame take 8 yields before the pool is ready.
				if (count >= InsantiatesPerFrame)
				{
					yield return null;
					count = 0;
				}
			}

			m_finishedConstructing = true;
		}

		public bool IsReady()
		{
			return m_finishedConstructing;
		}

		private GameObject _instantiate()
		{
			GameObject go = Instantiate(Prefab);
			go.transform.SetParent(transform);
			go.SetActive(false);

			return go;
		}

		public GameObject Alloc(Vector3 initialPos, Quaternion initialRot, out bool reincarnated, bool keepInactive = false)
		{
			if (!m_finishedConstructing)
			{
				throw new Exception("Trying to alloc from a pool that isn't finished constructing. Not supported yet.");
			}

			// Find the first non-used and detach that
			int toLoop = 0;
			bool found = false;
			// Visits at most m_currPoolSize slots, starting at m_lastUsed and wrapping with %, so
			// each search resumes near the previous hit.
			while (toLoop++ < m_currPoolSize)
			{
				if ((m_poolFlags[m_lastUsed] & FLAG_USED) == 0)
				{
					found = true;
					break;
				}

				m_lastUsed = (m_lastUsed + 1) % m_currPoolSize;
			}

			if (!found)
			{
				// _resize returns the old size, which is the index of the first new slot; for
				// example, a full pool of 32 with GrowStepSize 8 grows to 40 and hands out slot
				// 32.
				m_lastUsed = _resize(m_currPoolSize + GrowStepSize);
			}

			GameObject retVal = m_pooledGOs[m_lastUsed];
			m_poolFlags[m_lastUsed] |= FLAG_USED;
			// Position and rotation are set before activation, so components enabled by
			// SetActive(true) start at the requested pose.
			retVal.transform.position = initialPos;
			retVal.transform.rotation = initialRot;
			// Read before FLAG_REINCARNATED is set below. A slot's first Alloc sees flags 0 and
			// reports false, leaving flags at 3; Free drops them to 2, so the next Alloc of that
			// slot reports true.
			reincarnated = (m_poolFlags[m_lastUsed] & FLAG_REINCARNATED) != 0;
			if (!keepInactive)
				retVal.SetActive(true);
			m_poolFlags[m_lastUsed] |= FLAG_REINCARNATED;

			return retVal;
		}

		private int _resize(int newSize)
		{
			if (newSize <= m_currPoolSize)
			{
				throw new Exception("Can't currently shrink an object pool");
			}

			GameObject[] newPooledGOs = new GameObject[newSize];
			int[] newPoolFlags = new int[newSize];

			Array.Copy(m_pooledGOs, newPooledGOs, m_currPoolSize);
			Array.Copy(m_poolFlags, newPoolFlags, m_currPoolSize);

			for (int i = m_currPoolSize; i < newSize; i++)
			{
				GameObject inst = _instantiate();
				inst.name = "INST" + i;
				newPooledGOs[i] = inst;
				newPoolFlags[i] = 0;
			}

			m_pooledGOs = newPooledGOs;
			m_poolFlags = newPoolFlags;

			int retVal = m_currPoolSize;
			m_currPoolSize = newSize;

			return retVal;
		}

		/// <summary>
		/// Finds the object by a linear reference search; an object this pool did not create only
		/// produces a warning. Reparenting undoes any SetParent made while the object was
		/// allocated.
		/// </summary>
		public void Free(GameObject go)
		{
			for (int i = 0; i < m_currPoolSize; i++)
			{
				if (m_pooledGOs[i] == go)
				{
					go.SetActive(false);
					m_poolFlags[i] &= ~FLAG_USED; // clear USED bit

					go.transform.SetParent(transform);

					return;
				}
			}

			Debug.LogWarning("Pool " + name + " was given " + go.name + " to free, but it wasn't in the pool");
		}
	}
}
