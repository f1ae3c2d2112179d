/*
 * Posts Wwise events named in the inspector on the animated object when an Animator state is
 * entered or exited, skipping both while WaitUntilMainScrollOpen is set and the main UI's paper
 * scroll exists but is closed.
 */
using UnityEngine;
using RALRENOR.UI;
using RALRENOR;

public class AudioStateBehavior : StateMachineBehaviour {
	public string onEnterEvent;
	public string onExitEvent;
	public bool WaitUntilMainScrollOpen;

	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		// The scroll uses Unity's object truth test, so a missing or destroyed scroll does not
		// block the event.
		if (WaitUntilMainScrollOpen && MainUI.Instance.PaperScroll && !MainUI.Instance.PaperScroll.IsOpened())
		{
			return;
		}

		// An empty or null name posts nothing.
		if (!onEnterEvent.IsNullOrEmpty())
		{
			AkSoundEngine.PostEvent(onEnterEvent, animator.gameObject);
		}
	}

	override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
	}

	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (WaitUntilMainScrollOpen && MainUI.Instance.PaperScroll && !MainUI.Instance.PaperScroll.IsOpened())
		{
			return;
		}

		if (!onExitEvent.IsNullOrEmpty())
		{
			AkSoundEngine.PostEvent(onExitEvent, animator.gameObject);
		}
	}
}
