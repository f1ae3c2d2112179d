/*
 * Game mode built from match data whose won, lost and loses-at-end checks all return false.
 */
using UnityEngine;

namespace RALRENOR.GameModes.Trials
{
    public class WarGameMode : BaseGameMode
    {
        public WarGameMode( MatchData matchData ) : base( matchData )
        {

        }


        public override bool UserWon { get { return false; } }

        public override bool UserLost { get { return false; } }

        public override bool UserLosesAtEnd{ get{ return false; } }
    }
}
