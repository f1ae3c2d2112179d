/*
 * On Start, plays a random clip from Clips through AudioSource when any exist, and posts the Wwise
 * event. Unless the particle may destroy itself, Update removes the GameObject after TimeToLive
 * seconds.
 */
using AK.Wwise;
using UnityEngine;

public class Explosion : MonoBehaviour {

	public AudioClip[] Clips;
	public AudioSource AudioSource;
	public AK.Wwise.Event AudioEvent;
	/// <summary>
	/// Hidden in the inspector when AllowParticleToDestroyItself is true, since Update then skips
	/// the countdown.
	/// </summary>
	[Sirenix.OdinInspector.HideIfAttribute("AllowParticleToDestroyItself", true)]
	public float TimeToLive = 2f;
	
	public bool AllowParticleToDestroyItself;
	private float m_lifetimeRemaining;


    public void Start () {
		
		m_lifetimeRemaining = TimeToLive;
		
	    if (Clips != null && Clips.Length > 0) {
			AudioSource.clip = Clips [Random.Range (0, Clips.Length)];
			AudioSource.Play ();
		}

		if (AudioEvent != null)
		{
			AudioEvent.Post(gameObject);
		}
	}

    public void Update () {
	    if (!AllowParticleToDestroyItself)
	    {
	        m_lifetimeRemaining -= Time.deltaTime;
            if(m_lifetimeRemaining <= 0f)
                Destroy(gameObject);
	    }
    }
}
