/*
 * Runs a trials mode in which the enemy towers listed in ModeData.Towers form ordered groups that
 * must be destroyed one group at a time, in array order. On the first round's prepare phase it
 * lets the shield manager shield towers and spawns a number label on every grouped tower showing
 * its 1-based group position. Each Update passes this object to the shield manager as its
 * IShieldDestroyer, and the manager then calls ShouldDestroyShield for each still-shielded tower.
 * A shield lifts once its tower's group is the earliest group with a tower still standing. The
 * user wins when every group is fully destroyed, and loses when a tower falls while the group just
 * before it still has a standing tower.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;

namespace RALRENOR.GameModes.Trials
{
    public class OrderlyDestructionGameMode : BaseGameMode, IShieldDestroyer
    {
        /// <summary>
        /// Returned when an id is in no group, and also when every group is already destroyed.
        /// ShouldDestroyShield compares two such indices, so both cases give the same value.
        /// </summary>
        private const int INVALID_TOWER_GROUP = -1;
        public OrderlyDestructionGameMode(MatchData matchData) :
            base(matchData)
        {
        }

        private TheTrialsData TheTrialsData
        {
            get { return m_matchData.TheTrialsData; }
        }

        public OrderedDestructionMatchData ModeData
        {
            // This is a direct cast, so it throws InvalidCastException if the match's ModeData is
            // another mode's data type.
            get { return (OrderedDestructionMatchData) m_matchData.ModeData; }
        }

        public override void OnPrepareForWarStart(int roundNumber)
        {
            // Only round 0 shields towers and spawns labels, so the number prefabs are
            // instantiated once per match rather than once per round.
            if (roundNumber == 0)
            {
                m_shieldManager.OnPrepareForWarStart();
                _createTowerNumbers();
            }
        }

        public override MessageInfo Update()
        {
            // The manager fades the shields and asks ShouldDestroyShield about each tower. The
            // message it returns is null on both of its return paths.
            return m_shieldManager.Update(this);
        }

        public override bool UserWon
        {
            get
            {
                // An empty group counts as destroyed because _allTowersDestroyed returns true for
                // an empty array. With no groups at all, the user has already won.
                for (int i = 0; i < ModeData.Towers.Length; i++)
                {
                    int[] towerIds = ModeData.Towers[i];
                    if (!_allTowersDestroyed(towerIds))
                        return false;

                }
                return true;
            }
        }

        public override bool UserLost
        {
            get
            {
                // This starts true so a tower falling in the first group can never cause a loss.
                // For groups [A,B],[C]: if C falls while B stands, then at group 1 some tower is
                // destroyed while the previous group was not fully destroyed, so the property
                // returns true.
                bool previousDestryoed = true;
                for (int i = 0; i < ModeData.Towers.Length; i++)
                {
                    int[] towerIds = ModeData.Towers[i];
                    if (_anyTowersDestroyed(towerIds) && !previousDestryoed)
                        return true;
                    previousDestryoed = _allTowersDestroyed(towerIds);

                }
                return false;
            }
        }

        public override bool UserLosesAtEnd { get { return true; } }

        public bool ShouldDestroyShield(int towerId)
        {
            // For groups [1,2],[3]: while 1 or 2 stands, the current index is 0 and tower 3 is in
            // group 1, so its shield stays. Once both fall, the current index becomes 1 and tower
            // 3's shield is removed.
            int currentTowerGroupIdx = _getCurrentTowerGroupIdx();
            int shitTowerGroupIdx = _getTowersGroupIdx(towerId);
            bool shouldDestroyShield = shitTowerGroupIdx == currentTowerGroupIdx;
            return shouldDestroyShield;
        }

        private int _getTowersGroupIdx(int towerId)
        {
            // The first matching group wins, so an id listed in two groups counts as part of the
            // earlier one.
            for (int i = 0; i < ModeData.Towers.Length; i++)
            {
                if (ModeData.Towers[i].Contains(towerId))
                    return i;

            }
            return INVALID_TOWER_GROUP;
        }

        private void _createTowerNumbers(FlagTower tower, int number)
        {
            // The label is parented under the tower's NumberLocator, so it moves with that
            // transform.
            GameObject numberInst = _instantiateTowerPrefab(TheTrialsData.OrderlyDestructionNumberPrefab, tower.NumberLocator);

            // GetComponentInChildren also checks the root object. The prefab must contain a
            // TMP_Text, or setting text throws.
            TMP_Text tmpText = numberInst.GetComponentInChildren<TMP_Text>();
            tmpText.text = number.ToString();
        }

        private static GameObject _instantiateTowerPrefab(GameObject prefab, Transform locator)
        {
            // Using the parent overload places the clone relative to the locator's local space.
            GameObject numberInst = UnityEngine.Object.Instantiate(prefab, locator);
            return numberInst;
        }
        
        private bool _allTowersDestroyed(int[] towerIds)
        {
            for (int i = 0; i < towerIds.Length; i++)
            {
                int towerId = towerIds[i];
                // The result is used without a null check, so every id in a group must resolve to
                // an enemy tower.
                FlagTower tower = m_enemyTowers.GetTowerFromId(towerId);
                if (!tower.IsDestroyed())
                    return false;

            }
            return true;
        }

        private bool _anyTowersDestroyed(int[] towerIds)
        {
            for (int i = 0; i < towerIds.Length; i++)
            {
                int towerId = towerIds[i];
                FlagTower tower = m_enemyTowers.GetTowerFromId(towerId);
                if (tower.IsDestroyed())
                    return true;

            }
            return false;
        }

        private void _createTowerNumbers()
        {
            for (int groupIdx = 0; groupIdx < ModeData.Towers.Length; groupIdx++)
            {
                int[] towerIds = ModeData.Towers[groupIdx];
                foreach (int towerId in towerIds)
                {
                    FlagTower tower = _getTowerFromId(towerId);
                    // The label adds one to the index, so the first group reads "1", matching
                    // GetTowerOrderlyDestructionNumber.
                    _createTowerNumbers(tower, groupIdx + 1);
                }
            }
        }

        private int _getCurrentTowerGroupIdx()
        {
            // The current group is the first one that is not fully destroyed. Once all groups have
            // fallen, this returns the invalid index.
            for (int i = 0; i < ModeData.Towers.Length; i++)
            {
                int[] towerIds = ModeData.Towers[i];
                if (!_allTowersDestroyed(towerIds))
                    return i;

            }
            return INVALID_TOWER_GROUP;
        }


        public override int GetTowerOrderlyDestructionNumber(Tower tower)
        {
            // The tower is compared by reference against each grouped tower. The result is its
            // 1-based group number, or 0 when it belongs to no group.
            for (int groupIdx = 0; groupIdx < ModeData.Towers.Length; groupIdx++)
            {
                int[] towerIds = ModeData.Towers[groupIdx];
                foreach (int towerId in towerIds)
                {
                    if (tower == _getTowerFromId(towerId))
                        return groupIdx + 1;
                }
            }
            return 0;
        }
    }
}
