/*
 * One leaderboard row whose setters rewrite their text only when the value changes; -1 clears the
 * entry and score text. The name setter also honours the current user's HideNames setting.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class LeaderBoardEntryController : MonoBehaviour
{
    public TextMeshProUGUI EntryText;
    public TextMeshProUGUI NameText;
    public TextMeshProUGUI ScoreText;

    private int m_lastEntry = -1;
    private int m_lastScore = -1;
    private string m_lastName = "";

    public void Awake()
    {
        NameText.text = "";
        ScoreText.text = "";
    }
    
    public void SetData(int entry, string name, int score)
    {
        Entry = entry;
        Name = name;
        Score = score;
    }
    
    public void SetColor(Color color)
    {
        EntryText.color = color;
        NameText.color = color;
    }
    
    public void ResetData()
    {
        Entry = -1;
        Name = "";
        Score = -1;
    }
    
    #region Properties
    
    public int Entry
    {
        get { return m_lastEntry; }
        set
        {
            if (m_lastEntry != value)
            {
                m_lastEntry = value;
                // Entry 3 shows "3."; -1 shows nothing.
                EntryText.text = (value == -1) ? "" : value.ToString() + ".";
            }
        }
    }
    
    public string Name
    {
        // Returns the displayed text, so it is empty while names are hidden even though m_lastName
        // holds the real name.
        get { return NameText.text; }
        set
        {
            if (value != m_lastName)
            {
                m_lastName = value;
                // HideNames is read only when a different name arrives, so changing it later
                // leaves existing rows as they are.
                if (UserInfo.Current.HideNames)
                {
                    NameText.text = "";
                }
                else
                {
                    NameText.text = value;
                }                
            }
        }
    }
    
    public int Score
    {
        get { return m_lastScore; }
        set
        {
            if (m_lastScore != value)
            {
                m_lastScore = value;
                ScoreText.text = (value == -1) ? "" : value.ToString();
            }
        }
    }
    #endregion
}
