/*
 * Animates a targeting reticle particle effect that wanders around a target and closes in on it
 * over time. SourceWarbot must be set and InitializeTargetting called before Update: it stores the
 * source position, target and time budget, places the effect and sets the starting range. Each
 * Update recomputes the aim point from the target's current position. It then alternates between
 * holding the current offset and lerping to a new random one. Every LerpIntervalTime the range
 * shrinks by RangeDecrement, down to zero or until time nearly runs out. When the budget is used
 * up, the effect stops.
 */
using RALRENOR.Entities;
using RALRENOR.Units;
using UnityEngine;

public class WarBotTargettingVisuals : MonoBehaviour
{
    /// <summary>
    /// Stopped in Awake and played by InitializeTargetting; EndTargetting also deactivates its
    /// object.
    /// </summary>
    public ParticleSystem particleEffect;

    [Tooltip("Range the targeting can stray from the center (Locked Postion).")]
    [Header("Reticle Movement")]
    public float SquareRange;
    [Tooltip("Steps to get to Center (Lock Postion)")]
    public float RangeDecrement;
    [Tooltip("Speed For travel between Points - High value = faster")]
    public float LerpSpeed;
    [Tooltip("Wait time for each postion")]
    public float LerpIntervalTime = 0.5f;
    [Tooltip("Distance from target")]
    public float OffsetFromCenter = 0.3f;

    /// <summary>
    /// Read by InitializeTargetting and Update for the projectile radius, which raises the aim
    /// point.
    /// </summary>
    public WarBot SourceWarbot { get; set; }

    private Vector3 m_sourcePos;

    /// <summary>
    /// The aim point, refreshed every Update from the target's position plus its vertical offset
    /// and the projectile radius.
    /// </summary>
    private Vector3 m_centerPoint;
    /// <summary>
    /// Offsets in a frame that looks from the aim point toward the source. x and y spread across
    /// the square, and z is the stand-off toward the source. Each lerp runs from the previous
    /// offset to the current one.
    /// </summary>
    private Vector3 m_currentLocalOffset;
    private Vector3 m_previousLocalOffset;

    private Entity m_targetEntity;
    /// <summary>
    /// Side of the square that new x and y offsets are drawn from. It starts at SquareRange and
    /// falls toward 0.
    /// </summary>
    private float m_currentRange;
    private float m_totalTimeCount;
    private float m_timeToTarget;
    private float m_newPosCounter;
    private float m_lerpCounter;
    private float m_lerpTotalTime;
    /// <summary>
    /// The target's radius, added to OffsetFromCenter as the z stand-off so the reticle sits
    /// outside the target.
    /// </summary>
    private float m_calculatedOffset;

    private enum TargettingState
    {
        BlinkingInPlace,
        LerpingToPosition,
        LostSight,
        FlashingOut,
        Firing
    }

    private TargettingState m_currentState;

    public void Awake()
    {
        particleEffect.Stop();
        m_lerpTotalTime = 0.0f;
    }

    public void InitializeTargetting( Vector3 sourcePosition, Entity targetEntity, float timeToTarget)
    {
        m_sourcePos = sourcePosition;
        m_targetEntity = targetEntity;
        m_timeToTarget = timeToTarget;
        m_currentState = TargettingState.BlinkingInPlace;

        Vector3 cetrePoint = targetEntity.GetPos();
        cetrePoint.y += targetEntity.GetVerticalTargetOffset() + SourceWarbot.GetProjectileRadius();

        // Moves the first aim point one unit from the target toward the source.
        Vector3 fromUnitVec = (sourcePosition - cetrePoint).normalized;
        cetrePoint += fromUnitVec;


        particleEffect.transform.position = _getNewPosition(cetrePoint, fromUnitVec);
        particleEffect.gameObject.SetActive(true);
        particleEffect.Play();
        m_newPosCounter = 0.0f;
        m_totalTimeCount = 0.0f;
        m_currentRange = SquareRange;

        m_calculatedOffset = targetEntity.GetRadius();
    }

    public void Update()
    {
        // With no target, or a destroyed one, the reticle stays where it is and no timer advances.
        if (m_targetEntity == null || m_targetEntity.IsDestroyed())
        {
            return;
        }

        float dTime = Time.deltaTime;

        m_totalTimeCount += dTime;
        m_centerPoint = m_targetEntity.transform.position;
        m_centerPoint.y += m_targetEntity.GetVerticalTargetOffset() + SourceWarbot.GetProjectileRadius();
        Vector3 fromUnitVec = (m_sourcePos - m_centerPoint).normalized;

        //Find new postion;
        switch (m_currentState)
        {
            case TargettingState.BlinkingInPlace:
                
                // The offset is held, but the world position is recomputed each frame, so the
                // reticle follows a moving target and a changing source direction.
                Vector3 globalPoint = Quaternion.LookRotation(fromUnitVec, Vector3.up) * m_currentLocalOffset;

                particleEffect.transform.position = m_centerPoint + globalPoint;
                particleEffect.transform.forward = fromUnitVec;

                m_newPosCounter += dTime;
                if (m_newPosCounter > LerpIntervalTime)
                {
                    m_newPosCounter = 0;
                    m_currentRange -= RangeDecrement;

                    // The range drops to zero early once less than one interval is left. With
                    // SquareRange 2, RangeDecrement 0.5 and interval 0.5, the range goes 1.5, 1,
                    // 0.5, 0 over four intervals.
                    if(m_currentRange <= 0 || m_totalTimeCount > m_timeToTarget - LerpIntervalTime)
                    {
                        m_currentRange = 0;
                    }

                    // Used here to shift the current offset into m_previousLocalOffset and draw a
                    // new one from the reduced range. The placement comes from the lerp, not from
                    // the returned point.
                    _getNewPosition(m_sourcePos, fromUnitVec);
                    
                    m_currentState = TargettingState.LerpingToPosition;
                    // The duration is the hop length divided by LerpSpeed, so a 1-unit hop at
                    // LerpSpeed 4 takes 0.25 s. For a zero-length hop, the first lerp frame
                    // divides a positive counter by 0, which gives infinity and clamps to 1.
                    m_lerpTotalTime = Vector3.Distance(m_currentLocalOffset, m_previousLocalOffset);
                    m_lerpTotalTime /= LerpSpeed;
                    m_lerpCounter = 0.0f;
                }

                // Checked only while blinking, so a lerp in progress finishes before FlashingOut.
                // When both happen in one frame, this overrides the LerpingToPosition set above.
                if(m_totalTimeCount >= m_timeToTarget)
                {
                    m_currentState = TargettingState.FlashingOut;
                }

                break;
            case TargettingState.LerpingToPosition:
                _lerpToPosition(dTime, fromUnitVec);
                break;
            case TargettingState.LostSight:
                break;
            // Stop is called every frame in this state, but the object stays active until
            // EndTargetting.
            case TargettingState.FlashingOut:
                particleEffect.Stop();
                break;
        }
    }
 

    /// <summary>
    /// Restarts the range and the time budget without changing state, so after FlashingOut the
    /// effect stays stopped.
    /// </summary>
    [Sirenix.OdinInspector.Button()]
    public void ResetTime()
    {
        m_currentRange = SquareRange;
        m_totalTimeCount = 0.0f;
    }

    public void EndTargetting()
    {
        particleEffect.Stop();
        particleEffect.gameObject.SetActive(false);
    }

    /// <summary>
    /// Changes the direction the offset frame faces from the next Update on.
    /// </summary>
    public void SetSourcePosition(Vector3 sourcePosition)
    {
        m_sourcePos = sourcePosition;
    }

    private void _lerpToPosition(float deltaTime, Vector3 fromUnitVec)
    {
        m_lerpCounter += deltaTime;

        // The fraction of the hop done, clamped to 0 to 1.
        float uT = Mathf.Clamp01(m_lerpCounter / m_lerpTotalTime);

        // At 1 the state switches back without placing the reticle this frame; the next blinking
        // frame puts it at m_currentLocalOffset.
        if (uT >= 1f)
        {
            m_currentState = TargettingState.BlinkingInPlace;
            return;
        }

        float lerpPositionX = Mathf.Lerp(m_previousLocalOffset.x, m_currentLocalOffset.x, uT);
        float lerpPositionY = Mathf.Lerp(m_previousLocalOffset.y, m_currentLocalOffset.y, uT);

        // Only x and y are interpolated. z is rebuilt from the same stand-off used when the
        // offsets were drawn.
        Vector3 globalPoint = Quaternion.LookRotation(fromUnitVec, Vector3.up) * new Vector3(lerpPositionX, lerpPositionY, (m_calculatedOffset) + OffsetFromCenter);
        particleEffect.transform.position = m_centerPoint + globalPoint;
        particleEffect.transform.forward = fromUnitVec;
    }

    /// <summary>
    /// Draws x and y uniformly from a square of side m_currentRange centred on zero, with z as the
    /// stand-off; range 1 gives x and y in -0.5 to 0.5. It moves the old offset to previous, stores
    /// the new one, and returns SourcePos plus the offset rotated into the frame facing along
    /// planeNormal.
    /// </summary>
    private Vector3 _getNewPosition(Vector3 SourcePos, Vector3 planeNormal)
    {
        float localSquare = (m_currentRange / 2);

        Vector3 newPosInSphere = new Vector3(
                                    Random.Range(-localSquare, localSquare),
                                    Random.Range(-localSquare, localSquare),
                                    (m_calculatedOffset) + OffsetFromCenter);

        m_previousLocalOffset = m_currentLocalOffset;
        m_currentLocalOffset = (newPosInSphere);
        newPosInSphere = Quaternion.LookRotation(planeNormal, Vector3.up).normalized * newPosInSphere;

        return SourcePos + newPosInSphere;
    }
}
