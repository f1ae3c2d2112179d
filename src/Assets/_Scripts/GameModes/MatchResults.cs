/*
 * Plain data holders for match outcomes: MessageInfo pairs a narrator hook with a match info
 * message, and MatchResults records the result, both seats' scores, the duration in seconds and
 * the round number.
 */
using RALRENOR.UI;
using RALRENOR.Audio;

namespace RALRENOR.GameModes
{
    public class MessageInfo
    {
        public NarratorAudioPlayer.Hook NarratorHook;
        public MatchInfoText.Message Message;
    }

    public class MatchResults
    {
        /// <summary>
        /// Only Result is readonly; the other fields can still be changed after construction.
        /// </summary>
        public readonly MatchResult Result;
        public int Seat0Score;
        public int Seat1Score;
        public float CompletedSeconds;
        public int RoundNumber;

        public MatchResults(MatchResult result, int seat0Score, int seat1Score, float completedSeconds, int roundNumber)
        {
            Result = result;
            Seat0Score = seat0Score;
            Seat1Score = seat1Score;
            CompletedSeconds = completedSeconds;
            RoundNumber = roundNumber;
        }
    }
}
