/*
 * On Start, deactivates its GameObject unless the current user's BoolSettings share at least one
 * flag bit with DisableIfUserSettingNotSet.
 */
using UnityEngine;
using RALRENOR;

public class DisableWithUserSetting : MonoBehaviour
{
    public UserInfo.Settings DisableIfUserSettingNotSet;

    void Start()
    {
        // With a mask of 0 the AND is always 0, so the object is always deactivated; when several
        // bits are set, any one of them keeps it active.
        if ((UserInfo.Current.BoolSettings & DisableIfUserSettingNotSet) == 0)
        {
            gameObject.SetActive(false);
        }
    }
}
