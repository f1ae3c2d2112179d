using Sirenix.OdinInspector;
using RALRENOR;
using UnityEngine;

namespace RALRENOR.Maps
{
	/// <summary>
	/// This class lumps together the common elements of our different maps.
	/// For example: knowing the 3d radius / distance from the center of the map, so that new 
	/// capture nodes and hostages can be provided correctly
	/// </summary>
	public class Map : MonoBehaviour
	{
		public static Map Instance { get; private set; }
		public MapConfig Config;
		private Transform m_tableCenter;

		// Default angle to look at when setting up
		[InfoBox("default pos for each seat, 1st is blue, 2nd is red", InfoMessageType.Info)]
		public CameraPosition[] CameraDefaults;


		public virtual void Awake()
		{
			if (Instance != null)
			{
				throw new System.Exception("More than one Map object in the scene. Highlander!");
			}

			SetAsSingleton();
		}

		public void SetAsSingleton()
		{
			Instance = this;
		}


		public Transform TableCenter
		{
			get
			{
				if (m_tableCenter) return m_tableCenter;

				GameObject centerObject = GameObject.Find("TableCenter");
				if (centerObject == null)
				{
					throw new System.Exception("Couldn't find table center object");
				}

				return m_tableCenter = centerObject.transform;
			}
		}

		public void DisableMpCrystalSpawns()
		{
			CancelInvoke("SpawnMPCrystals");
		}

		public void EnableMpCrystalSpawns()
		{
			InvokeRepeating("SpawnMPCrystals", 5, 60);
		}

		public void SpawnMpCrystals()
		{
		}
	}
}
