/*
 * Posts the Wwise event named by its string argument on this game object.
 */
using UnityEngine;

public class AudioAnimationEvent : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
	
	}

	void PostWwiseEvent(string WwiseEvent)
	{
		AkSoundEngine.PostEvent(WwiseEvent, gameObject);
	}
}
