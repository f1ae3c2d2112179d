/*
 * Shields the enemy towers listed in MatchData.ShieldedTowers. A shielded tower is invulnerable
 * and untargetable, its health bar is hidden, and its renderers get its faction's shield material
 * tinted with the owner's colour. OnPrepareForWarStart must run first to fill m_towerShieldsMats,
 * since Update does nothing while that map is empty. Each Update advances one shared fade value
 * toward 1 and writes it to every shielded tower. It then asks the optional IShieldDestroyer about
 * each tower, makes the approved ones attackable, restores their materials and drops them from the
 * map. A tower counts as shielded only while its id is still a key in the map.
 */
using System.Collections.Generic;
using System.Diagnostics;
using JetBrains.Annotations;
using UnityEngine;

namespace RALRENOR.GameModes.Trials
{
    public class ShieldManager
    {
        private readonly MatchData m_matchData;
        private readonly EnemyTowerTracker m_enemyTowers;
        /// <summary>
        /// Maps tower id to the swapper holding its material state. Having a key here is what
        /// IsTowerShielded checks, and removing the key is what lifts a shield.
        /// </summary>
        private readonly Dictionary<int, MaterialSwapper> m_towerShieldsMats = new Dictionary<int, MaterialSwapper>();

        /// <summary>
        /// A single fade value shared by all shielded towers. It grows from 0 and is clamped at 1.
        /// </summary>
        private float m_effectAmount;

        public ShieldManager(EnemyTowerTracker enemyTowers, MatchData matchData)
        {
            m_enemyTowers = enemyTowers;
            m_matchData = matchData;
        }

        public void OnPrepareForWarStart()
        {
            _createTowerShields();
        }

        public MessageInfo Update(IShieldDestroyer shieldDestroyer = null)
        {
            return _updateShields(shieldDestroyer);
        }

        public bool IsTowerShielded(Tower tower)
        {
            // The tower is compared by reference against each listed id. An id whose shield was
            // removed no longer matches, because its key is gone from the map.
            for (int i = 0; i < m_matchData.ShieldedTowers.Length; i++)
            {
                int towerId = m_matchData.ShieldedTowers[i];
                FlagTower flagTower = _getTowerFromId(towerId);
                if (tower == flagTower && m_towerShieldsMats.ContainsKey(towerId))
                    return true;
            }
            return false;
        }

        private void _createTowerShields()
        {
            for (int i = 0; i < m_matchData.ShieldedTowers.Length; i++)
            {
                int towerId = m_matchData.ShieldedTowers[i];
                FlagTower tower = _getTowerFromId(towerId);
                _setTowerAttackable(tower, false);
                _ghostMaterial(tower, towerId);
                // The health bar's GameObject is disabled for shielded towers. Nothing in this
                // class turns it back on when a shield is removed.
                tower.HealthBar.gameObject.SetActive(false);
            }
        }

        private void _ghostMaterial(FlagTower tower, int shieldedTowerId)
        {
            // This must run before tinting, so that the colour is written to the shield material
            // assigned there.
            _createMatMapIfRequired(tower, shieldedTowerId);

            for (int i = 0; i < tower.Visuals.Length; i++)
            {
                Renderer visual = tower.Visuals[i];
                // Unity's bool conversion on a Renderer skips entries that are null or destroyed.
                if (visual)
                {
                    visual.sharedMaterial.SetVector("_TeamColour", tower.OwnerGod.Color);
                }
            }
        }

        private void _createMatMapIfRequired(FlagTower tower, int shieldedTowerId)
        {
            // This guard makes repeated calls for the same id do nothing, so each tower's
            // materials are swapped only once.
            if (!m_towerShieldsMats.ContainsKey(shieldedTowerId))
            {
                MaterialSwapper matSwapper = new MaterialSwapper();
                Faction faction = tower.OwnerGod.Faction;
                FactionInfoList.FactionInfo fi = TheTrialsData.FactionInfo.FactionInfos[faction];

                for (int i = 0; i < tower.Visuals.Length; i++)
                {
                    Renderer visual = tower.Visuals[i];
                    if (visual)
                    {
                        visual.sharedMaterial = fi.TowerShieldMaterial;
                    }
                }
                matSwapper.SetMaterialInstance(tower.Visuals);
                m_towerShieldsMats[shieldedTowerId] = matSwapper;
            }
        }

        private MessageInfo _updateShields(IShieldDestroyer shieldDestroyer)
        {
            // With no shields left this returns early, which also stops advancing the fade.
            if (m_towerShieldsMats.Count == 0)
                return null;
            var shieldsToDestroy = new List<int>();

            // With ShieldFadeInTime 2 at 60 fps, each frame adds about 0.0083, reaching 1 after
            // about 2 seconds. A fade time of 0 gives float infinity, which the clamp turns into
            // 1.
            m_effectAmount += Time.deltaTime / TheTrialsData.ShieldFadeInTime;
            m_effectAmount = Mathf.Min(m_effectAmount, 1f);

            foreach (KeyValuePair<int, MaterialSwapper> towerMat in m_towerShieldsMats)
            {
                int towerId = towerMat.Key;
                FlagTower tower = _getTowerFromId(towerId);
                _setEffectAmount(tower);

                // With a null destroyer, Update only animates the shields and never removes any.
                if (shieldDestroyer != null)
                {
                    if (shieldDestroyer.ShouldDestroyShield(towerId))
                    {
                        _setTowerAttackable(tower, true);
                        shieldsToDestroy.Add(towerId);
                    }
                }
            }

            // Removal is done in a second loop because removing Dictionary entries while
            // enumerating it throws InvalidOperationException.
            for (int i = 0; i < shieldsToDestroy.Count; i++)
            {
                int towerId = shieldsToDestroy[i];
                // Materials are restored before the entry is removed, because the swapper is
                // reached only through this map.
                m_towerShieldsMats[towerId].RestoreSharedMatMaterial();
                m_towerShieldsMats.Remove(towerId);
            }

            return null;
        }

        private void _setEffectAmount(Tower tower)
        {
            for (int i = 0; i < tower.Visuals.Length; i++)
            {
                Renderer visual = tower.Visuals[i];
                if (visual)
                {
                    visual.sharedMaterial.SetFloat("_EffectAmount", m_effectAmount);
                }
            }
        }

        private FlagTower _getTowerFromId(int towerId)
        {
            return m_enemyTowers.GetTowerFromId(towerId);
        }

        private void _setTowerAttackable(FlagTower tower, bool attackable)
        {
            // Invulnerable and Targetable are set as opposites, so a tower is either shielded in
            // both respects or in neither.
            tower.Modifiers.Invulnerable = !attackable;
            tower.Modifiers.Targetable = attackable;
        }

        private TheTrialsData TheTrialsData
        {
            get { return m_matchData.TheTrialsData; }
        }

        [StringFormatMethod("format")]
        [Conditional("DEBUG")]
        public void _log(string format, params object[] args)
        {
        }
    }
}
