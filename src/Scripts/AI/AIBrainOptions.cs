/*
 * Asset-held switches for the AI worker thread: whether it starts, poll sleep, skipping passes,
 * timing and the early-stop line.
 */
using UnityEngine;

namespace RALRENOR.AI
{
    public class AIBrainOptions : ScriptableObject
    {
        public bool CreateThread = true;
        public bool ProfileThread;
        public int  SleepMs = 100;
        public bool SkipUpdate;
        public bool EnableTimer = true;
        public int  ContinueLineNumber;
        public bool DisableOffense;
        public bool DisableDefense;
    }
}
