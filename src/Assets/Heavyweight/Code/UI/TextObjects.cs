/*
 * Asset that maps each match message to the text prefab shown for it. GetTextPrefab switches on
 * the message and returns the matching field. The three round-begin messages are read from
 * RoundsText by position.
 */
using System;
using UnityEngine;

namespace RALRENOR
{
    // @CTK Exclude Class
    [CreateAssetMenu(menuName = "RALRENOR/Util/TextStuff")]
    public class TextObjects : ScriptableObject
    {
        /// <summary>
        /// Each field holds a prefab reference assigned in the asset; a field left empty makes
        /// GetTextPrefab return null for its message.
        /// </summary>
        public GameObject YouWinText;
        public GameObject YouLoseText;
        public GameObject GameOverText;
        public GameObject WarText;
        public GameObject WaitingForPlayersText;
        public GameObject PrepareForWarText;
        public GameObject SuddenDeathText;
        public GameObject[] RoundsText;
        public GameObject RoundOverText;
        public GameObject KingIsFoundText;
        public GameObject KingHasFled;
        public GameObject FindTheKing;
        public GameObject FirstToFallText;
        public GameObject DestroyStrongholdsText;
        public GameObject ReadyShieldText;

        public GameObject GetTextPrefab(UI.MatchInfoText.Message msg)
        {
            switch (msg)
            {
                case UI.MatchInfoText.Message.WaitingForPlayers:
                    return WaitingForPlayersText;
                case UI.MatchInfoText.Message.Round1Begin:
                    // Rounds 1 to 3 read indices 0 to 2, so RoundsText needs at least three
                    // entries or these lookups throw IndexOutOfRangeException.
                    return RoundsText[0];
                case UI.MatchInfoText.Message.Round2Begin:
                    return RoundsText[1];
                case UI.MatchInfoText.Message.Round3Begin:
                    return RoundsText[2];
                case UI.MatchInfoText.Message.PrepareForWar:
                    return PrepareForWarText;
                case UI.MatchInfoText.Message.War:
                    return WarText;
                case UI.MatchInfoText.Message.RoundOver:
                    return RoundOverText;
                case UI.MatchInfoText.Message.YouLose:
                    return YouLoseText;
                case UI.MatchInfoText.Message.YouWin:
                    return YouWinText;
                case UI.MatchInfoText.Message.GameOver:
                    return GameOverText;
                case UI.MatchInfoText.Message.SuddenDeath:
                    return SuddenDeathText;
                case UI.MatchInfoText.Message.KingIsFound:
                    return KingIsFoundText;
                case UI.MatchInfoText.Message.KingHasFled:
                    return KingHasFled;
                case UI.MatchInfoText.Message.FindTheKing:
                    return FindTheKing;
                case UI.MatchInfoText.Message.FirstToFall:
                    return FirstToFallText;
                case UI.MatchInfoText.Message.DestroyStrongholdsInOrder:
                    return DestroyStrongholdsText;
                default:
                    // Any message value without a case throws instead of returning null, so
                    // callers never get a silent missing prefab.
                    throw new ArgumentOutOfRangeException("msg", msg, null);
            }
        }
    }
}
