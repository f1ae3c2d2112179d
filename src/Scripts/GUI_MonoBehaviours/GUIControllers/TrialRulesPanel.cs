/*
 * Fills a fixed set of rule slot images for a trial match. Every slot is hidden first, then rules
 * are written into slots 0, 1 and 2 in turn, each with an icon and a localised text term. The
 * first rule always describes the game mode. Optional notes follow for a mana-boosted opponent and
 * for a locked roster.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using RALRENOR.GameModes;
using RALRENOR.GameModes.Trials;
using TMPro;

namespace RALRENOR.UI.Controllers
{
    public class TrialRulesPanel : MonoBehaviour
    {
        public TheTrialsData Data;
        public CommonData CommonData;

        public Image[] Rules;

		public void Setup( TrialInstance trialInstance, MatchData matchData )
		{
			int ruleIndex = 0;

			// Hiding all slots first clears rules left by an earlier Setup, and with null
			// matchData the panel stays empty.
			for (int i = 0; i < Rules.Length; ++i)
			{
				Rules[i].gameObject.SetActive(false);
			}

            if ( matchData != null )
            {
                MatchData.RoundData roundData = matchData.Rounds[0];
			    GameMode gameMode = trialInstance.GameMode;

                Sprite gameModeIcon = CommonData.GetGameModeData( gameMode ).ScrollIcon;
                string ruleText = trialInstance.TrialData.RuleText;

                if ( gameMode == GameMode.OrderlyDestruction )
			    {
				    OrderedDestructionMatchData modeData = matchData.ModeData as OrderedDestructionMatchData;
                    // Towers is flattened so that every tower in every group is counted. For
                    // example, groups {1,2} and {3} give towerCount 3, which is passed with "X"
                    // alongside the rule term.
                    int[] towerArray = modeData.Towers.SelectMany( x => x ).ToArray();
				    int towerCount = towerArray.Length;

                    if ( towerCount == 1 )
                    {
                        ruleText = "RULE_OrderlyDestructionOne";
                    }

				    _addRule( ruleText, gameModeIcon, ruleIndex++, "X", towerCount );
			    }
			    else
			    {
                    _addRule( ruleText, gameModeIcon, ruleIndex++ );
			    }

                // Only the first round's opponent is checked for a boosted magic multiplier.
                if ( roundData.Opponent.MagicMult > 1.0f )
                {
                    _addRule( "RULE_EnemyManaBoosted", Data.ManaBoostedSprite, ruleIndex++ );
                }

                if ( !matchData.DoChooseFaction )
                {
                    _addRule( "RULE_PlayerRosterLocked", Data.LockSprite, ruleIndex++ );
                }
            }
		}

		/// <summary>
		/// Rules needs a slot for every index passed in, up to three from Setup. A null icon leaves
		/// the slot's existing sprite in place.
		/// </summary>
		private void _addRule( string key, Sprite icon, int index, params object[] parameters )
		{
			Image ruleUI = Rules[index];
			ruleUI.gameObject.SetActive(true);

			if ( icon )
			{
				ruleUI.sprite = icon;
			}

			ruleUI.GetComponentInChildren<TextMeshProUGUI>().SetLocTerm( key, parameters );
		}
    }
}
