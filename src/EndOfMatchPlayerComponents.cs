/*
 * Inspector references for one player's end-of-match panel, covering unit animation, name, score,
 * status, XP, level-up, team-coloured graphics and a trial reward anchor, with no behaviour of its
 * own.
 */
using UnityEngine;
using TMPro;
using I2.Loc;
using UnityEngine.UI;

public class EndOfMatchPlayerComponents : MonoBehaviour
{
    public SpriteListAnim UnitImage;
    public TextMeshProUGUI PlayerNameText;
    public TextMeshProUGUI ScoreText;
    public TextMeshProUGUI StatusText;
    public TextMeshProUGUI XpText;
    public TextMeshProUGUI TotalXpText;
    public GameObject StatusBox;
    public PlayerXpBar XPBar;
    public GameObject LevelUpBox;
    public LocalizationParamsManager LevelUpText;
    public Graphic[] TeamColored;
    public Transform TrialRewardLocator;
}
