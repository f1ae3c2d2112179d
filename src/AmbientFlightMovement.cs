/*
 * Extends the base movement for flying creatures. Each step turns toward the target, applies the
 * vertical bob, then moves forward and places the entity. A separate banking routine rolls the
 * entity about its local Z toward the heading.
 */
using UnityEngine;

public class AmbientFlightMovement : AmbientMovement
{
    public bool EnabledBank = false;

    protected float m_currentRotation = 0f;
    public float MaxBankAngle = 1.0f;
    public float BankMultiplier = 1.0f;
    public float BankSpeed = 0.1f;

    /// <summary>
    /// Order matters: the bob offset is computed from the unwobbled position before _finalUpdate
    /// advances it this frame.
    /// </summary>
    protected override void _updateMoveToTarget(float distToTravel)
    {
        base._updateMoveToTarget(distToTravel);
        _updateYSin();
        _finalUpdate(distToTravel);
    }

    /// <summary>
    /// Accumulates m_currentRotation at BankSpeed per second by comparing the X of the current and
    /// desired facing points. The mapped value then picks a roll between -MaxBankAngle and
    /// MaxBankAngle, written to local Z. The computed angle is only logged.
    /// </summary>
    protected void _updateBank()
    {
        Debug.Log("#DBG# rotation: " + transform.rotation + ", localRotation: " + transform.localRotation+ ", localEulerAngles: " + transform.localEulerAngles+ ",  eulerAngles: " + transform.eulerAngles);
        if (EnabledBank)
        {
            Vector3 desiredVec = transform.position + m_heading.normalized;
            Vector3 headingVec = transform.position + transform.forward;

            if (headingVec.x > desiredVec.x)
            {
                m_currentRotation -= BankSpeed * Time.deltaTime;
                Debug.Log("#AFM# Flying: LEFT - " + m_currentRotation);
            }
            else if (headingVec.x < desiredVec.x)
            {
                m_currentRotation += BankSpeed * Time.deltaTime;
                Debug.Log("#AFM# Flying: RIGHT - " + m_currentRotation);
            }
            else
            {
                m_currentRotation = 0f;
                Debug.Log("#AFM# Flying: STRAIGHT");
            }

            float angle = Mathf.Acos(Vector3.Dot(headingVec, desiredVec) / (headingVec.magnitude * desiredVec.magnitude));

            float T = MathUtil.MapToRange(m_currentRotation, -MaxBankAngle, MaxBankAngle, -1f, 1f, true);
            float center = MaxBankAngle * 0.5f;
            float secondAngle = Mathf.LerpAngle(-MaxBankAngle, MaxBankAngle, T);
            Debug.Log("#DBG# desiredVec: " + desiredVec + ", headingVec: " + headingVec +", m_currentRotation: " + m_currentRotation + ", center: " + center+ ", angle: " + secondAngle+ ", T: " + T+ ", a: " + angle);
            transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, transform.localEulerAngles.y, secondAngle);
        }
    }
}
