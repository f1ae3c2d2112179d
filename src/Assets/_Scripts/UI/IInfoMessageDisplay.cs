namespace RALRENOR.UI
{
    /// <summary>
    /// The match HUD's message channel: banner messages (round, war, win and lose, sudden death), the round
    /// timer and countdown, the tower score, the round number, the ready button, the faction-choice banner and
    /// the pause state. MatchInfoText shows it in 3D (VR), HUDController in 2D (desktop).
    /// </summary>
    public interface IInfoMessageDisplay
    {
        void ShowMessage(MatchInfoText.Message msg);
        void HideMessage();
        bool HasMessageFinishedAnimating();
        void HideAll();

        void ShowTimer(int startingValue);
        void SetTimer(float t);
        void HideTimer();
        void ShowTimerDashes();

        void ShowTowerScore();
        void HideTowerScore();
        void SetRoundNumber(int roundNum);

        void ToggleReadyVisibility(bool visibility);
        void ToggleVisibility(bool visibility);

        void PauseGame();
        void ResumeGame();

        void ShowFactionChoicesMessage(Faction p1Faction, Faction p2Faction);
    }
}
