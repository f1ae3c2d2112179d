using UnityEngine;

public class PostEventOnKey : MonoBehaviour {
	public KeyCode TriggerKey;
	public AK.Wwise.Event TriggerEvent;
	public GameObject AttachObject;

	// Use this for initialization
	void Start ()
	{
	
	}

	// Update is called once per frame
	void Update ()
	{
		// GetKeyDown is true only on the press frame; the event posts on AttachObject, not on this
		// object.
		if (Input.GetKeyDown(TriggerKey))
		{
			TriggerEvent.Post(AttachObject);
		}
	}
}
