/*
 * Holds an editor-created asset listing the network entity prefabs.
 */
using System.Collections.Generic;
using UnityEngine;
using RALRENOR.OptNet;

namespace RALRENOR.Data
{
	[CreateAssetMenu(menuName = "RALRENOR/Net/Net Entity List")]
	public class NetEntityList : ScriptableObject
	{
		public NetEntity[] EntityPrefabs;
	}
}
