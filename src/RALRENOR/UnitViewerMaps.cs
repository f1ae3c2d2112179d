/*
 * Asset that maps each faction to the map scene the unit viewer uses for it.
 */
using UnityEngine;
using Utilities;
using System.Collections.Generic;
using Sirenix.OdinInspector;

namespace RALRENOR
{
    [CreateAssetMenu(menuName = "RALRENOR/UnitViewer/Maps")]
    public class UnitViewerMaps : SerializedScriptableObject
    {
        public Dictionary<Faction, SceneField> MapsPerFaction;

        public string GetMapSceneForFaction(Faction faction)
        {
            // An absent faction throws KeyNotFoundException.
            return MapsPerFaction[faction];
        }
    }
}
