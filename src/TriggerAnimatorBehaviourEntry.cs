using System;

/// <summary>
/// One Wwise event that a TriggerAnimatorBehaviour posts when its animator state is entered and/or exited.
/// </summary>
[Serializable]
public class TriggerAnimatorBehaviourEntry
{
	public bool OnEnter = true;
	public bool OnExit = false;
	public int EventID;
}
