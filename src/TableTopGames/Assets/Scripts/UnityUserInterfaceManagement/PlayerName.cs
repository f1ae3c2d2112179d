/*
 * Shows a player's name and rank badge. The name goes on a TextMeshPro label, while the level
 * picks a rank icon from mask data and fills a localization parameter.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;


public class PlayerName : MonoBehaviour
{
    public TextMeshPro Text;
    [FormerlySerializedAs("ParamsManager")]
    public I2.Loc.LocalizationParamsManager RankParamsManager;
    public MaskData MaskList;
    public UnityEngine.UI.Image RankImage;


    public void SetName(string name)
    {
        // The name is left blank when the current user hides names.
        Text.text = UserInfo.Current.HideNames ? "" : name;
    }

    public void SetLevel(int level)
    {
        if(RALRENOR.PlayerProfile.CurrentPlayer != null)
        {
            // Runs only when a current player profile exists; the highest-ranked mask for the
            // level supplies the icon.
            MaskData.MaskAndLevel newRank = MaskList.GetHighestRankedMaskForLevel(level);
            I2.Loc.LocalizationManager.GetTranslation(newRank.MaskTitleID);
            RankParamsManager.SetParameterValue("Level", level.ToString());
            RankImage.sprite = newRank.MaskRankIcon;
        }
    }

    public void DisableRank()
    {
        RankImage.gameObject.SetActive(false);
        RankParamsManager.gameObject.SetActive(false);
    }
}
