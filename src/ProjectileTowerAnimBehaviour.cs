using RALRENOR;
using UnityEngine;

public class ProjectileTowerAnimBehaviour : StateMachineBehaviour
{
    public bool OnEnter;
    public bool OnExit;

    private ProjectileTower m_tower;
        
    // OnStateEnter is called before OnStateEnter is called on any state inside this state machine
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // OnEnter and OnExit choose which transitions notify the tower; both can be set.
        if (OnEnter) {
           ProjectileTower tower = _getProjectileTower(animator);
           if (tower != null) {
               tower.OnFireAnimationStart();
           }
        }
    }

    // OnStateExit is called before OnStateExit is called on any state inside this state machine
    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo,int layerIndex){
        if (OnExit) {
            ProjectileTower tower = _getProjectileTower(animator);
            if (tower != null) {
                tower.OnFireAnimationEnd();
            }
        }
    }

    ProjectileTower _getProjectileTower(Animator animator) {
        // Looked up once and cached; a missing tower is searched for again on each call.
        if (m_tower == null) {
            m_tower = animator.GetComponentInParent<ProjectileTower>();
        }
        return m_tower;
    }
}
