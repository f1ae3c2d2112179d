/*
 * Puts the object at a fixed start position, then each frame eases a look-at point toward the
 * position last given to TurnTo and faces it.
 */
using UnityEngine;

public class AIMoveController : MonoBehaviour
{
    public float LookSpeed = 0.1f;

    Vector3 m_curTarget;
    Vector3 m_target;

    void Start()
    {
        transform.position = new Vector3(0, 6, 15);
        // m_target also starts at zero, so the view stays on the origin until TurnTo is first
        // called.
        m_curTarget = Vector3.zero;
    }

    // Update is called once per frame
    public void Update()
    {
        // The eased point is what LookAt uses, so a new target is reached gradually rather than
        // snapped to.
        m_curTarget = MathUtil.Lerp(m_curTarget, m_target, LookSpeed, Time.deltaTime);
        transform.LookAt(m_curTarget);
    }

    public void TurnTo(Vector3 pos)
    {
        m_target = pos;
    }
}
