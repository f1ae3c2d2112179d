/*
 * Scene singleton that builds one StaticPathFinder for each AIMapData entry. Awake sizes the
 * arrays and starts one coroutine per map, and each coroutine loads that map's resource
 * asynchronously and builds its finder from the bytes. Ready is false until every slot is filled
 * and reports DataLoaded. SetMapFaction chooses which finder GetPathFinder returns; until it is
 * called, index 0 is used.
 */
using JetBrains.Annotations;
using System;
using System.Collections;
using RALRENOR.AI;
using UnityEngine;

namespace RALRENOR.Pathfinding {
	public class StaticNavMesh : MonoBehaviour
	{
		public static StaticNavMesh Instance { get; private set; }
		
		public AIMapData[] MapDatas;
		public int DebugWaitTime;

		TextAsset[] m_mapAIInfo;
		StaticPathFinder[] m_pathFinders;
		int m_currentMapIndex;
		
		public StaticPathFinder GetPathFinder ()
		{
			return m_pathFinders[m_currentMapIndex];
		}

		public bool Ready {
			get {
				if (m_pathFinders != null) {
					for (int i = 0; i < m_pathFinders.Length; i++) {
						var pf = m_pathFinders[i];
						if (pf == null || !pf.DataLoaded ()) {
							return false;
						}
					}
				}

				return true;
			}
		}

		public void SetMapFaction(Faction faction)
		{
			// FindIndex gives -1 when no entry has this faction, and GetPathFinder then throws
			// IndexOutOfRangeException.
			m_currentMapIndex = Array.FindIndex(MapDatas, md => md.Faction == faction);
			RALRENORLog.Critical("SetMapFaction:" + faction);
		}

		void Awake ()
		{
			Instance = this;
			
			_log("Awake");

			m_mapAIInfo = new TextAsset[MapDatas.Length];
			m_pathFinders = new StaticPathFinder[MapDatas.Length];
            for (var i = 0; i < MapDatas.Length; i++) {
				var mapData = MapDatas [i];
				StartCoroutine (_loadMapData (mapData, i));
			}
		}
		
		IEnumerator _loadMapData(AIMapData mapData, int index)
		{
            _log("_loadMapData:{0} idx:{1}", mapData.name, index);

            // Use the JSON file to create a path finder
			var req = Resources.LoadAsync (mapData.MapDataID);
			yield return req;

			// A nonzero DebugWaitTime holds construction back by that many seconds, keeping Ready
			// false longer.
			if (DebugWaitTime != 0) {
				yield return new WaitForSeconds (DebugWaitTime);
			}

			var ta = (TextAsset)req.asset;
			m_mapAIInfo [index] = ta;
			var jsonBytes = ta.bytes;
			_log("loaded TextAsset:{0} MB:{1}", ta.name, (float)jsonBytes.Length / (1024 * 1024));			
            // The slot stays null until this constructor returns, which Ready counts as not
            // loaded.
            m_pathFinders[index] = new StaticPathFinder (mapData, jsonBytes, () => _onPathFinderReady(index));
		}

		void _onPathFinderReady(int mapIdx) {
			_log("map ready:"+mapIdx);
		}

		[StringFormatMethod("format")]
		public void _log(string format, params object[] args) {
			const string SPACER = "";
			RALRENORDebug.HeaderLogRelease("SNAV", string.Format(format + SPACER, args));
		}
	}
}
