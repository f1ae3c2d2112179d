/*
 * Asset holding one localization term per controller button; a term left empty hides that button's
 * tooltip when the asset is applied.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "RALRENOR/ControllerTooltipData")]
public class ControllerTooltipData : ScriptableObject
{
    public string TriggerText;
    public string GripText;
    public string TouchpadText;
    public string TouchpadTwoText;
    public string ButtonOneText;
    public string ButtonTwoText;
    public string StartMenuText;
}
