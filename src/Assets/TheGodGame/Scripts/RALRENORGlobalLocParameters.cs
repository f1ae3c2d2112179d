using I2.Loc;
using RALRENOR.Net;
using RALRENOR.GameStates;
using UnityEngine;

public class RALRENORGlobalLocParameters : RegisterGlobalParameters
{
    public override string GetParameterValue(string paramName)
    {
        switch (paramName)
        {
            case "PLAYER_NAME_0":
                return _getPlayerName(0);
            case "PLAYER_NAME_1":
                return _getPlayerName(1);
            case "TEAM_COLOR_0":
                return _getTeamColor(0);
            case "TEAM_COLOR_1":
                return _getTeamColor(1);
            case "PLAYER_COLOR_0":
                return _getPlayerColor(0);
            case "PLAYER_COLOR_1":
                return _getPlayerColor(1);
            case "WIN_COLOR":
                return _winColor();
            case "LOSE_COLOR":
                return _loseColor();
            case "ROUND":
                return _round();
            case "STRONGHOLDS_LOST":
                return _strongholdsLost();
            default:
                return null;
        }
    }

    private string _winColor()
    {
        int winnerSeat = _getWinnerSeatNumber();
        if (winnerSeat != -1)
        {
            return _getTeamColor(winnerSeat);
        }
        else
        {
            return _nullifyOnRelease("*no winner");
        }
    }

    private string _loseColor()
    {
        int winnerSeat = _getWinnerSeatNumber();
        if (winnerSeat != -1)
        {
            int loserSeat = 1 - winnerSeat;
            return _getTeamColor(loserSeat);
        }
        else
        {
            return _nullifyOnRelease("*no loser");
        }
    }

    private int _getWinnerSeatNumber()
    {
        if (GameManager.Instance == null)
        {
            return -1;
        }

        if (ActiveRoomState.Instance == null)
        {
            return -1;
        }

        int winnerSeat = GameManager.Instance.GetWinnerSeatNumber();
        return winnerSeat;
    }

    private string _getPlayerName(int seat)
    {
        if (SSTP.SharedSpaceManager.Instance == null)
            return null;

        string name = null;
        if (GameManager.Instance)
        {
            name = GameManager.Instance.GetNameInSeat(seat);
        }

        if (name != null)
            return name;

        return _nullifyOnRelease("*no player playing in seat:" + seat);
    }

    private string _nullifyOnRelease(string s)
    {
#if UNITY_EDITOR
        return s;
#else
        return null;
#endif
    }

    private string _round()
    {
        if (GameManager.Instance == null)
            return 0.ToString();

        int roundNum = GameManager.Instance.RoundNumber + 1;
        return roundNum.ToString();
    }

    private string _strongholdsLost()
    {
        int mySeat = RALRENOR.Player.LocalPlayer.God.SeatNumber;
        int enemySeat = mySeat ^ 1;
        int enemyScore = GameManager.Instance.GetScoreForSeat(enemySeat);
        return _countKey(enemyScore);
    }

    private string _countKey(int count)
    {
        return "MNU_" + count;
    }

    private string _getTeamColor(int seat)
    {
        if (GameManager.Instance == null)
            return null;

        return LocalizationManager.GetTranslation(GameManager.Instance.PlayerDataList.GetTeamColorLoc(seat), true, 0, true, false, null, null);
    }

    private string _getPlayerColor(int seat)
    {
        if (GameManager.Instance == null)
            return null;

        return LocalizationManager.GetTranslation(GameManager.Instance.PlayerDataList.GetPlayerColorLoc(seat), true, 0, true, false, null, null);
    }
}
