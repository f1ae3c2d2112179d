/*
 * Instantiates each prefab in SystemObjectPrefabs as a child of this object. This happens in Awake
 * unless DelayInstantiation is set, in which case InstantiateSystemObjects must be called
 * explicitly.
 */
using UnityEngine;

namespace RALRENOR.Util
{
	public class SystemObjectsInstantiator : MonoBehaviour
	{
		public bool DelayInstantiation;

		public GameObject[] SystemObjectPrefabs;

		public ScriptableObject SystemScriptableObjects;

		public void Awake()
		{
			if (!DelayInstantiation)
			{
				InstantiateSystemObjects();
			}
		}

		public void InstantiateSystemObjects()
		{
			for (int i = 0; i < SystemObjectPrefabs.Length; i++)
			{
				GameObject.Instantiate(SystemObjectPrefabs[i], transform);
			}
		}
	}
}
