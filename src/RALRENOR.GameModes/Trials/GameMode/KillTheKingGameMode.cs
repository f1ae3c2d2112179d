/*
 * Hides a king in one enemy tower. Each Update reveals the king once its tower stops being
 * eligible, meaning it is shielded or its health ratio is at or below KingTowerHealthSwitch.
 * Revealing tops up the owner's magic, spawns a crown prefab and returns a KingIsFound message.
 * Ineligible non-king towers get a "no king" icon. At round end the king may move to another
 * eligible tower, chosen at random by weight. The user wins only by destroying the king's tower
 * and otherwise loses at the end.
 */
using System.Collections.Generic;
using System.Linq;
using RALRENOR.Audio;
using RALRENOR.UI;
using UnityEngine;
using UnityEngine.Networking;

namespace RALRENOR.GameModes.Trials
{
	[System.Serializable]
	public class KillTheKingGameMode : BaseGameMode
	{
		public KillTheKingGameMode(MatchData matchData) : base(matchData)
		{
		
		}
	
		private FlagTower  m_kingTower;
		private bool       m_kingRevealed;

		/// <summary>
		/// Example: with a switch value of 0.5, a tower at 40/100 health has a ratio of 0.4, so it
		/// is not eligible and the king wants to move.
		/// </summary>
		public bool KingWantsNewTower => m_kingTower == null || !_eligibleTower(m_kingTower);

		public TheTrialsData TheTrialsData => m_matchData.TheTrialsData;
		public KillTheKingMatchData ModeData => (KillTheKingMatchData)m_matchData.ModeData;

		public override MessageInfo Update()
		{
			base.Update();
			// Stays null until a tower lookup, such as the king assignment in
			// OnPrepareForWarStart, has filled the tracker.
			if (m_enemyTowers.GetAllTowers() == null)
				return null;
        
			// m_kingRevealed makes this fire once per hiding, until _unrevealKing clears it.
			if (m_kingTower != null && !m_kingRevealed && KingWantsNewTower)
			{
				m_kingRevealed = true;
				m_kingTower.OwnerGod.AddMagic(Net.GameManager.Instance.MaxMagic);
				_createKingRevealedPrefab();
				return new MessageInfo()
				{
					NarratorHook = NarratorAudioPlayer.Hook.KingIsFound, 
					Message = MatchInfoText.Message.KingIsFound
				};
			}
            
			_updateNoKingPrefabs();
			return null;
		}
        
		private GameObject m_kingRevealedGo;
		private Dictionary<int, GameObject> m_towerIcons = new Dictionary<int, GameObject>();

		/// <summary>
		/// Icons are keyed by tower id and created only once, so calling this every frame does not
		/// duplicate them.
		/// </summary>
		void _updateNoKingPrefabs()
		{
			for (int i = 0; i < m_enemyTowers.GetAllTowers().Length; i++)
			{
				var towerId = i + 1;
				var tower = _getTowerFromId(towerId);
				if (!_eligibleTower(tower) && tower != m_kingTower && !IsTowerShielded(tower))
				{
					_createNoKingPrefab(towerId);
				}
			}
		}

		public override void OnPrepareForWarStart(int roundNumber)
		{
			base.OnPrepareForWarStart(roundNumber);
			// Runs every round. On the first round m_kingTower is null, so a starting tower is
			// drawn from ModeData.
			_assignKingToTower();
		}

		public override void OnGameOver(bool userWon)
		{
			// A loss with the king still hidden shows where the king was.
			if (!m_kingRevealed)
			{
				if (!userWon)
				{
					m_kingRevealed = true;
					_createKingRevealedPrefab();
				}
			}
		}

		public override void OnDrawGizmos()
		{
			base.OnDrawGizmos();
			if (m_kingTower)
				Gizmos.DrawCube(m_kingTower.Position, Vector3.one);
		}

		public override MessageInfo OnRoundOver()
		{
			// _assignKingToTower returns true on every path, so KingHasFled is sent whenever this
			// condition holds, even if the king stays in the same tower.
			if (m_kingRevealed || TheTrialsData.KingAlwaysSwitch)
				if (_assignKingToTower())
				{
					_unrevealKing();
					return new MessageInfo()
					{
						NarratorHook = NarratorAudioPlayer.Hook.KingHasFled, 
						Message = MatchInfoText.Message.KingHasFled
					};
				}
			return null;
		}

		/// <summary>
		/// Relies on the tower type's bool conversion, so a missing tower counts as not won.
		/// </summary>
		public override bool UserWon  => m_kingTower && m_kingTower.IsDestroyed();
		public override bool UserLost => false;
		public override bool UserLosesAtEnd => true;

		public override bool DoesTowerHaveTheKing(Tower tower)
		{
			// The local player's towers are never marked, in either this method or
			// DoesTowerNotHaveTheKing.
			if (tower.OwnerGod.IsLocalPlayer())
				return false;
			
			return m_kingRevealed && tower == m_kingTower;
		}

		public override bool DoesTowerNotHaveTheKing(Tower tower)
		{
			if (tower.OwnerGod.IsLocalPlayer())
				return false;
			
			// True at or below half of max health. For example, 100 of 200 counts and 101 does
			// not.
			return tower.Health <= tower.CurrentBattleStats.MaxHealth / 2f && tower != m_kingTower;
		}

		bool _assignKingToTower()
		{
			if (m_kingTower == null)
			{
				_assignStartingTower();
			}
			else if (KingWantsNewTower)
			{
				var eligible = m_enemyTowers.GetAllTowers().Where(_eligibleTower).ToArray();

				if (eligible.Length != 0)
				{
					// The weights are health ratio minus 0.4. For example, ratios 0.9 and 0.6 give
					// weights 0.5 and 0.2.
					int randomIndex = MathUtil.WeightedRandom(eligible.Select(t => GetTowerHealthRatio(t) - 0.4f).ToArray());
					m_kingTower = eligible[randomIndex];
				}
			}

			return true;
		}

		public static float GetTowerHealthRatio(FlagTower kingTower) => kingTower.Health / kingTower.CurrentBattleStats.MaxHealth;

		void _assignStartingTower()
		{
			// Picks an id from ModeData.Towers. The int overload of Random.Range excludes its
			// maximum, so every index is reachable and the array needs at least one entry.
			var towerId  = ModeData.Towers[UnityEngine.Random.Range(0, ModeData.Towers.Length)];
			m_kingTower = _getTowerFromId(towerId);
		}

		bool _eligibleTower(FlagTower tower)
		{
			if (IsTowerShielded(tower))
				return false;
			return GetTowerHealthRatio(tower) > TheTrialsData.KingTowerHealthSwitch;
		}

		void _createKingRevealedPrefab()
		{
			var prefab = m_matchData.TheTrialsData.KingRevealedPrefab;

			// Parenting the prefab to CrownLocator keeps it on the tower. The reference is kept so
			// that _unrevealKing can remove it.
			m_kingRevealedGo = UnityEngine.Object.Instantiate(prefab, m_kingTower.CrownLocator);
		}

		void _createNoKingPrefab(int towerId)
		{
			if (!m_towerIcons.ContainsKey(towerId))
			{
				var prefab = m_matchData.TheTrialsData.NoKingPrefab;

				var tower = _getTowerFromId(towerId);
				m_towerIcons[towerId] = UnityEngine.Object.Instantiate(prefab, tower.CrownLocator);
			}
		}

		void _unrevealKing()
		{
			m_kingRevealed = false;
			// Sets the animator's "Out" bool, then passes the object to DestroyIf with a 2f
			// argument.
			m_kingRevealedGo.GetComponent<Animator>().SetBool("Out", true);
			RALRENOR_GameObjectExtensions.DestroyIf(ref m_kingRevealedGo, 2f);
		}
	}
}
