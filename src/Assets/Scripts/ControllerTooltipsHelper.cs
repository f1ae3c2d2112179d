/*
 * Drives a VRTK controller tooltip set from a ControllerTooltipData asset and adjusts the line
 * width of its child object tooltips. SetTooltipsForState translates each term through I2
 * Localization, fills and shows the tooltips that have a term, blanks and hides the others, then
 * calls ResetTooltip once all seven buttons are set. Update copies ActiveFollower's active state
 * onto the tooltip object, so the tooltips show only while that follower is active in the
 * hierarchy. Tooltips is hidden from the inspector, so it must be assigned from code before any of
 * these calls, since none of them check it.
 */
using UnityEngine;
using I2.Loc;
using VRTK;

public class ControllerTooltipsHelper : MonoBehaviour
{
    /// <summary>
    /// Width given to every child VRTK_ObjectTooltip by SetNormalLineWidth.
    /// </summary>
    public float NormalLineWidth;
    /// <summary>
    /// Width given to every child VRTK_ObjectTooltip by SetScaledViewLineWidth.
    /// </summary>
    public float ScaledViewLineWidth;
    [HideInInspector]
    public VRTK_ControllerTooltips Tooltips;
    [HideInInspector]
    public GameObject ActiveFollower;

    /// <summary>
    /// Filled on the first width change and reused after that, so tooltips added as children later
    /// are not picked up.
    /// </summary>
    private VRTK_ObjectTooltip[] m_tooltips;

    public void Awake()
    {

    }

    public void Update()
    {
        // While no follower is set, the tooltips keep whatever active state they already have.
        if (ActiveFollower)
        {
            Tooltips.gameObject.SetActive(ActiveFollower.activeInHierarchy);
        }
    }

    public void SetTooltipsForState(ControllerTooltipData data)
    {

        // Each of the seven buttons follows this pattern, so a new state never keeps text from the
        // previous one: a set term is translated and shown, and an unset term clears the text and
        // hides that tooltip.
        if (!data.TriggerText.IsNullOrEmpty())
        {
            Tooltips.triggerText = LocalizationManager.GetTranslation(data.TriggerText);
            Tooltips.ToggleTips(true, VRTK_ControllerTooltips.TooltipButtons.TriggerTooltip);
        }
        else
        {
            Tooltips.triggerText = "";
            Tooltips.ToggleTips(false, VRTK_ControllerTooltips.TooltipButtons.TriggerTooltip);
        }

        if(!data.GripText.IsNullOrEmpty())
        {
            Tooltips.gripText = LocalizationManager.GetTranslation(data.GripText);
            Tooltips.ToggleTips(true, VRTK_ControllerTooltips.TooltipButtons.GripTooltip);
        }
        else
        {
            Tooltips.gripText = "";
            Tooltips.ToggleTips(false, VRTK_ControllerTooltips.TooltipButtons.GripTooltip);
        }

        if(!data.TouchpadText.IsNullOrEmpty())
        {
            Tooltips.touchpadText = LocalizationManager.GetTranslation(data.TouchpadText);
            Tooltips.ToggleTips(true, VRTK_ControllerTooltips.TooltipButtons.TouchpadTooltip);
        }
        else
        {
            Tooltips.touchpadText = "";
            Tooltips.ToggleTips(false, VRTK_ControllerTooltips.TooltipButtons.TouchpadTooltip);
        }

        if(!data.TouchpadTwoText.IsNullOrEmpty())
        {
            Tooltips.touchpadTwoText = LocalizationManager.GetTranslation(data.TouchpadTwoText);
            Tooltips.ToggleTips(true, VRTK_ControllerTooltips.TooltipButtons.TouchpadTwoTooltip);
        }
        else
        {
            Tooltips.touchpadTwoText = "";
            Tooltips.ToggleTips(false, VRTK_ControllerTooltips.TooltipButtons.TouchpadTwoTooltip);
        }

        if(!data.ButtonOneText.IsNullOrEmpty())
        {
            Tooltips.buttonOneText = LocalizationManager.GetTranslation(data.ButtonOneText);
            Tooltips.ToggleTips(true, VRTK_ControllerTooltips.TooltipButtons.ButtonOneTooltip);
        }
        else
        {
            Tooltips.buttonOneText = "";
            Tooltips.ToggleTips(false, VRTK_ControllerTooltips.TooltipButtons.ButtonOneTooltip);
        }

        if(!data.ButtonTwoText.IsNullOrEmpty())
        {
            Tooltips.buttonTwoText = LocalizationManager.GetTranslation(data.ButtonTwoText);
            Tooltips.ToggleTips(true, VRTK_ControllerTooltips.TooltipButtons.ButtonTwoTooltip);
        }
        else
        {
            Tooltips.buttonTwoText = "";
            Tooltips.ToggleTips(false, VRTK_ControllerTooltips.TooltipButtons.ButtonTwoTooltip);
        }

        if(!data.StartMenuText.IsNullOrEmpty())
        {
            Tooltips.startMenuText = LocalizationManager.GetTranslation(data.StartMenuText);
            Tooltips.ToggleTips(true, VRTK_ControllerTooltips.TooltipButtons.StartMenuTooltip);
        }
        else
        {
            Tooltips.startMenuText = "";
            Tooltips.ToggleTips(false, VRTK_ControllerTooltips.TooltipButtons.StartMenuTooltip);
        }

        // Called once after all buttons are updated rather than once per button.
        Tooltips.ResetTooltip();
    }

    public void SetNormalLineWidth()
    {
        _setTooltipsLineWidth(NormalLineWidth);
    }

    public void SetScaledViewLineWidth()
    {
        _setTooltipsLineWidth(ScaledViewLineWidth);
    }

    public void _setTooltipsLineWidth(float lineWidth)
    {
        // Passing true also collects tooltips on inactive children, so hidden tooltips get the new
        // width too.
        if (m_tooltips == null)
            m_tooltips = Tooltips.GetComponentsInChildren<VRTK_ObjectTooltip>(true);

        for(int i = 0; i < m_tooltips.Length; i++)
        {
            m_tooltips[i].lineWidth = lineWidth;
        }

        Tooltips.ResetTooltip();
    }
}
