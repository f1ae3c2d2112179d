using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

namespace RALRENOR
{
    /// <summary>
    /// The per-faction catalogue: for each faction its map and arena scenes, minimap, map icons, chooser widget
    /// visuals, stronghold (flag tower) prefab, tower shield material and the end-of-match unit animation of each
    /// team colour. Faction.Invalid holds the realm (lobby) scene. Also picks a random map for a match.
    /// </summary>
    [CreateAssetMenu(menuName = "RALRENOR/FactionInfoList")]
    public class FactionInfoList : SerializedScriptableObject
    {
        [Serializable]
        public class FactionInfo
        {
            [Serializable]
            public class PerColor
            {
                public TeamColor TeamColor;
                public GameObject[] UIWinUnitCell;
                public GameObject[] UILoseUnitCells;
            }

            public SceneData SceneData;
            public GameObject MinimapPrefab;
            public Sprite MapIcon;
            public Sprite MapIconFill;
            public ChooserWidgetElementVisualsVR ChooserWidgetVRVisuals;
            public OptNet.NetEntity FactionStronghold;
            public Material TowerShieldMaterial;
            public string FactionTextImageKey;
            /// <summary>Whether this faction's map is among those a random pick can return.</summary>
            public bool RandomlyChosen = true;
            public List<PerColor> PerColorInfos = new List<PerColor>();

            /// <summary>The entry for the team colour, or null when this faction has none.</summary>
            public PerColor GetPerColorInfo(TeamColor teamColor)
            {
                for (int i = 0; i < PerColorInfos.Count; i++)
                {
                    if (PerColorInfos[i] != null && PerColorInfos[i].TeamColor == teamColor)
                    {
                        return PerColorInfos[i];
                    }
                }
                return null;
            }
        }

        /// <summary>A map picked for a match: the faction whose arena is played.</summary>
        public class FactionMap
        {
            public readonly Faction Faction;

            public FactionMap(Faction faction)
            {
                Faction = faction;
            }

            public override string ToString()
            {
                return Faction.ToString();
            }
        }

        public Dictionary<Faction, FactionInfo> FactionInfos = new Dictionary<Faction, FactionInfo>();

        public FactionInfo GetFactionInfoForFaction(Faction faction)
        {
            FactionInfo info;
            if (FactionInfos != null && FactionInfos.TryGetValue(faction, out info))
            {
                return info;
            }

            Debug.LogError("FactionInfoList has no entry for faction " + faction);
            return null;
        }

        /// <summary>
        /// Picks a random map. With <paramref name="chooseBetween"/> the pick is one of the two factions given
        /// (the players chose different maps); otherwise it is any other map than these (Faction.Invalid avoids
        /// nothing). When no map qualifies, any map may be picked; with no map at all the pick is Faction.Invalid.
        /// </summary>
        public FactionMap GetRandomFactionMap(Faction first, Faction second, bool chooseBetween)
        {
            List<Faction> all = new List<Faction>();
            List<Faction> candidates = new List<Faction>();
            if (FactionInfos != null)
            {
                foreach (KeyValuePair<Faction, FactionInfo> pair in FactionInfos)
                {
                    if (pair.Key == Faction.Invalid || pair.Value == null || !pair.Value.RandomlyChosen)
                    {
                        continue;
                    }

                    all.Add(pair.Key);
                    bool named = pair.Key == first || pair.Key == second;
                    if (named == chooseBetween)
                    {
                        candidates.Add(pair.Key);
                    }
                }
            }

            if (candidates.Count == 0)
            {
                candidates = all;
            }

            if (candidates.Count == 0)
            {
                return new FactionMap(Faction.Invalid);
            }

            candidates.Sort();
            return new FactionMap(candidates[UnityEngine.Random.Range(0, candidates.Count)]);
        }
    }
}
