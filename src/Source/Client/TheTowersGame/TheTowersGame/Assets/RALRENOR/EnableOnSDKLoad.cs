using VRTK;
using UnityEngine;
using VRTK.Controllables;

/// <summary>
/// Enables / disables the specified components when the SDKManager loads a new SDKSetups.
/// </summary>
public class EnableOnSDKLoad : MonoBehaviour
{
    public MonoBehaviour[] ToEnable;

    private void Awake()
    {
        // Subscribed in Awake so the first SDK setup load is not missed.
        VRTK_SDKManager.SubscribeLoadedSetupChanged(_loadedSetupChanged);
    }

    private void _loadedSetupChanged(VRTK_SDKManager sender, VRTK_SDKManager.LoadedSetupChangeEventArgs e)
    {
        for (int i = 0; i < ToEnable.Length; ++i)
        {
            // A null entry throws here, and then the unsubscribe and Destroy below do not run.
            ToEnable[i].enabled = true;
        }
            
        //since we only need to do this once
        VRTK_SDKManager.UnsubscribeLoadedSetupChanged(_loadedSetupChanged);
        // Removes only this component. The GameObject and the components it enabled stay.
        Destroy(this);
    }
}
