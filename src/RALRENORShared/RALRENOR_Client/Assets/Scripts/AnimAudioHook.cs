/*
 * Posts the configured Wwise event from this object, skipping the post when no event name is set.
 */
using UnityEngine;

public class AnimAudioHook : MonoBehaviour
{
    public string WwiseEventName;
    public void PlaySFX()
    {
        if (!WwiseEventName.IsNullOrEmpty())
        {
            AkSoundEngine.PostEvent(WwiseEventName, gameObject);
        }
    }
    public void PlaySFXClip(AudioClip clip)
    {

    }
}
