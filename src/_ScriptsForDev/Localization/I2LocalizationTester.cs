/*
 * Adds two inspector buttons that set I2 Localization's current language to French or English,
 * doing nothing when that language is reported unavailable.
 */
using I2.Loc;
using Sirenix.OdinInspector;
using UnityEngine;

public class I2LocalizationTester : MonoBehaviour
{
    [Button]
    public void SetFrench()
    {
        if (LocalizationManager.HasLanguage("French", true, true, true))
            LocalizationManager.CurrentLanguage = "French";
    }

    [Button]
    public void SetEnglish()
    {
        if (LocalizationManager.HasLanguage("English", true, true, true))
            LocalizationManager.CurrentLanguage = "English";
    }
}
