/*
 * Animator state behaviour that tells the nearest ChooserWidget2D at or above the animator's
 * object that its state was entered or left. It passes the chosen Event and an exiting flag, and
 * OnEnter and OnExit pick which transitions report.
 */
using UnityEngine;
using RALRENOR;

public class ChooserWidget2DAnimBehaviour : StateMachineBehaviour
{
    public enum AnimEvent
    {
        WidgetOpened,
        WidgetClosed,
    }
    public AnimEvent Event;
    public bool OnEnter;
    public bool OnExit;

    private ChooserWidget2D m_widget;
    private bool m_exiting;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (OnEnter)
        {
            m_exiting = false;
            _sendEvent(animator);
        }
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (OnExit)
        {
            m_exiting = true;
            _sendEvent(animator);
        }
    }

    private void _sendEvent(Animator animator)
    {
        // The widget is cached once found; until then each report searches again, and the report
        // is dropped if no widget exists.
        if (m_widget == null)
        {
            m_widget = animator.gameObject.GetComponentInParent<ChooserWidget2D>();
        }
        if (m_widget != null)
        {
            m_widget.OnAnimEvent(Event, m_exiting);
        }
    }
}
