/*
 * Posts Wwise events by numeric ID on the animated object for every entry flagged for state entry
 * or exit, in list order; AddEvent and RemoveEvent edit that entry list.
 */
using UnityEngine;
using System.Collections.Generic;

public class TriggerAnimatorBehaviour : StateMachineBehaviour {
	[HideInInspector]
	[SerializeField]
	public List<TriggerAnimatorBehaviourEntry> Entries;

	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		for (var i = 0; i < Entries.Count; ++i)
		if (Entries[i].OnEnter)
		{
			_playEvent(Entries[i], animator);
		}		
	}

	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		for (var i = 0; i < Entries.Count; ++i)
		if (Entries[i].OnExit)
		{
			_playEvent(Entries[i], animator);
		}	
	}

	public void AddEvent()
	{
		Entries.Add(new TriggerAnimatorBehaviourEntry());
	}

	public void RemoveEvent(int eventIndex)
	{
		// An index outside the list throws ArgumentOutOfRangeException.
		Entries.RemoveAt(eventIndex);
	}

	private void _playEvent(TriggerAnimatorBehaviourEntry entry, Animator animator)
	{
		// The stored int is cast to uint for the post, so a negative ID wraps to a large unsigned
		// value.
		int eventId = entry.EventID;
		// A failed post is logged only once the sound engine is initialized, so failures before
		// that stay silent.
		if(AkSoundEngine.PostEvent((uint)eventId, animator.gameObject) == AkSoundEngine.AK_INVALID_PLAYING_ID && AkSoundEngine.IsInitialized())
		{
			Debug.LogError("Could not post event ID \"" + eventId + "\". Did you make sure to load the appropriate SoundBank?");
		}
	}
}
