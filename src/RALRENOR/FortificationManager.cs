/*
 * Resolves clashes between towers that both gods placed during a preparation phase. Each god's
 * newly spawned fortifications are recorded in a per-god list. Entering the phase empties the
 * lists, and leaving it compares every non-trap tower of one god with every non-trap tower of the
 * other. Each overlapping pair is killed, and an explosion effect plays at each destroyed tower's
 * landing position. One instance is published through Instance when Awake runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALRENOR.Entities;
using UnityEngine;

namespace RALRENOR
{
    public class FortificationManager : MonoBehaviour
    {
        public GameObject FortificationExplosion;
        public GameObject TowerFooter;
        public bool DebugAllExplode = false;

        public static FortificationManager Instance { get; private set; }

        private List<GameObject> m_barriers;
        /// <summary>
        /// SwitchPrepareForWar(true) empties the lists but keeps the keys, while Reset removes the
        /// keys. After Reset, the two-god check in _explodeNecessaryFortifications fails until both
        /// gods record a spawn again.
        /// </summary>
        private Dictionary<God, List<Entity>> m_freshSpawns;

        private const float EXPLOSION_RANGE = 0.2f;
        private const float TOLERANCE       = 0.1f;

        public void Awake()
        {
            // A second manager throws instead of replacing the first, so Instance keeps pointing
            // at the one that woke first.
            if (FortificationManager.Instance != null)
            {
                throw new Exception("More than one FortificationManager in the scene. Haven't you watched Highlander?  I am contractually obligated to make that joke");
            }
            else
            {
                m_freshSpawns = new Dictionary<God, List<Entity>>();

                FortificationManager.Instance = this;
            }

        }

        public void Reset()
        {
            m_freshSpawns.Clear();
        }

        public void SwitchPrepareForWar(bool inPrepareForWar)
        {
            if (inPrepareForWar)
            {
                foreach (KeyValuePair<God, List<Entity>> item in m_freshSpawns)
                {
                    item.Value.Clear();
                }
            }
            else
            {
                _explodeNecessaryFortifications();
            }
        }

        public bool IsFreshSpawnForGod(Entity entity, God god)
        {
            if (m_freshSpawns.ContainsKey(god) == false)
            {
                return false;
            }

            List<Entity> freshEntities = m_freshSpawns[god];

            // Linear scan by reference, so its cost grows with the number of fresh spawns for that
            // god.
            for (int i = 0; i < freshEntities.Count; ++i)
            {
                if (entity == freshEntities[i])
                {
                    return true;
                }
            }
            return false;
        }

        public void RemoveSpawnedFortification(Entity entity, God god)
        {
            if (m_freshSpawns.ContainsKey(god) == false)
            {
                return;
            }

            m_freshSpawns[god].Remove(entity);
        }

        public void AddSpawnedFortification(Entity entity, God god)
        {
            if (m_freshSpawns.ContainsKey(god) == false)
            {
                m_freshSpawns[god] = new List<Entity>();
            }

            // There is no duplicate check: adding the same entity twice stores it twice, and
            // RemoveSpawnedFortification removes only one copy.
            m_freshSpawns[god].Add(entity);
        }

        private void _explodeNecessaryFortifications()
        {
            // If we're not ready to evaluate, return
            if (Player.LocalPlayer.God == null || Player.LocalPlayer.God.GetOpponent() == null || m_freshSpawns.Count != 2)
            {
                return;
            }

            // Only the first key is needed. The other list is reached through GetOpponent rather
            // than through the second enumerator entry.
            Dictionary<God, List<Entity>>.Enumerator iter = m_freshSpawns.GetEnumerator();
            iter.MoveNext();
            God firstGod = iter.Current.Key;

            List<Entity> firstFortifications = m_freshSpawns[firstGod];
            List<Entity> secondFortifications = m_freshSpawns[firstGod.GetOpponent()];

            Dictionary<Entity, Vector3> explodingFortifications = new Dictionary<Entity, Vector3>();
            for (int i = 0; i < firstFortifications.Count; ++i)
            {
                if (firstFortifications[i].IsA(EntityType.Trap))
                {
                    continue;
                }

                Tower firstTower = firstFortifications[i] as Tower;
                if (firstTower)
                {
                    bool explodeAll = false;

                    for (int q = 0; q < secondFortifications.Count; ++q)
                    {
                        if (secondFortifications[q].IsA(EntityType.Trap))
                        {
                            continue;
                        }

                        Tower secondTower = secondFortifications[q] as Tower;
                        if (secondTower)
                        {
                            // DebugAllExplode makes every tower pair count as overlapping.
                            // Otherwise two towers clash when their footprint circles, centred on
                            // their landing positions, overlap.
                            if (DebugAllExplode || MathUtil.OverlappingCircleCheck(
                                firstTower.GetLandingPosition(), firstTower.CurrentBattleStats.FootprintRange,
                                secondTower.GetLandingPosition(), secondTower.CurrentBattleStats.FootprintRange))
                            {
                                explodeAll = true;
                                secondTower.Die();

                                Vector3 roundedPos = secondTower.GetLandingPosition();
                                // Keyed by entity, so a second tower that overlaps several first
                                // towers is recorded once and gets one explosion.
                                explodingFortifications[secondTower] = roundedPos;
                            }
                        }
                    }

                    // The outer tower dies if it overlapped at least one opposing tower; a tower
                    // that overlapped none survives.
                    if (explodeAll)
                    {
                        firstTower.Die();
                        Vector3 roundedPos = firstTower.GetLandingPosition();
                        explodingFortifications[firstTower] = roundedPos;
                    }
                }
            }

            Vector3[] explosionPositions = explodingFortifications.Values.ToArray();
            for (int i = 0; i < explosionPositions.Length; ++i)
            {
                ExplosionManager.Instance.TriggerExplosion(FortificationExplosion.name, explosionPositions[i]);
            }
        }

    }
}
