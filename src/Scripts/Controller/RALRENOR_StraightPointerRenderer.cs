/*
 * Extends VRTK's straight pointer renderer so that it decides beam and cursor visibility itself
 * and switches the owning pointer's target policy between UI and gameplay lists. Each frame Update
 * sets the cursor scale and then picks the UI policy when there is no active room state or when
 * _inUIState says so; otherwise it picks the gameplay policy. Ray results go through CheckRayHit
 * and CheckRayMiss into _makeValid or _makeInvalid, which set tracer visibility, cursor visibility
 * and color. CastRayForward goes straight to invalid while the main UI blocks input, and IsVisible
 * hides the pointer whenever the scaled view is enabled.
 */
using RALRENOR;
using UnityEngine;
using VRTK;

[AddComponentMenu("VRTK/Scripts/Pointers/Pointer Renderers/RALRENOR_StraightPointerRenderer")]
public class RALRENOR_StraightPointerRenderer : VRTK_StraightPointerRenderer
{
    [Header("RALTARA Additions")]
    public VRTK_PolicyList PlayerUiPolicyList;
    public VRTK_PolicyList PlayerGameplayPolicyList;

    
    public Transform PointerOrigin { get { return cachedPointerAttachPoint;              } set { cachedPointerAttachPoint = value; } }
    public GameObject PointerOriginGameObject { get { return pointerOriginTransformFollowGameObject; } set { pointerOriginTransformFollowGameObject = value; } }
    
    public Transform OriginalParent { get { return m_OriginalParent; } set { m_OriginalParent = value; } }
    public GameObject PointerAttach { get { return m_pointerAttach; } set { m_pointerAttach = value; } }
    
    private VRTK_Pointer            m_Pointer;
    private Transform               m_OriginalParent;
    private GameObject              m_pointerAttach;

    protected override void CheckRayMiss(bool rayHit, RaycastHit pointerCollidedWith)
    {
        // Covers both a plain miss and a move from one collider to another. The old target gets
        // PointerExit and the stored hit is cleared before the beam is made invalid.
        if (!rayHit || ((destinationHit.collider != null) && destinationHit.collider != pointerCollidedWith.collider))
        {
            if (destinationHit.collider != null)
            {
                PointerExit(destinationHit);
            }
           destinationHit = new RaycastHit();
            _makeInvalid();
        }
    }

    protected override void CheckRayHit(bool rayHit, RaycastHit pointerCollidedWith)
    {
        // Each hit becomes the stored destination and gets PointerEnter; ValidDestination then
        // chooses valid or invalid styling.
        if (rayHit)
        {
            PointerEnter(pointerCollidedWith);
            destinationHit = pointerCollidedWith;

            if( !ValidDestination() )
            {
                _makeInvalid();
            }
            else
            {
                _makeValid();
            }
        }
    }

    protected override float CastRayForward()
    {
        // While NoInput is set, the base cast is skipped, the beam is hidden and a fixed length of
        // 10000 is returned.
        if( BootstrapMainUI.Instance.NoInput )
        {
            _makeInvalid();
            return 10000.0f;
        }

        return base.CastRayForward();
    }

    private void _makeValid()
    {
        // The tracer always shows on a valid hit. The cursor is switched on only in a UI state or
        // over the two named layers; otherwise cursorVisibility keeps whatever value it had
        // before.
        tracerVisibility = VisibilityStates.AlwaysOn;
        
        if( _inUIState() ||
            CheckDestinationHitLayer( (1 << LayerMask.NameToLayer("ControllerClippableLayer")) | (1 << LayerMask.NameToLayer("PreviewLayer")) ) )
        {
            cursorVisibility = VisibilityStates.AlwaysOn;
        }
        
        ChangeColor(validCollisionColor);
    }

    private void _makeInvalid()
    {
        tracerVisibility = VisibilityStates.AlwaysOff;
        cursorVisibility = VisibilityStates.AlwaysOff;
        ChangeColor( invalidCollisionColor );
    }
    
    /// <summary>
    /// Shifts 1 left by the hit collider's layer and ANDs the result with the mask. For example, a
    /// collider on layer 3 matches when bit value 8 is set. Returns false when no hit is stored.
    /// </summary>
    protected virtual bool CheckDestinationHitLayer(int layerMask)
    {
        if ((destinationHit.collider != null) && ((layerMask & 1 << destinationHit.collider.gameObject.layer) != 0))
        {
            return true;
        }

        return false;
    }
    

    /// <summary>
    /// Base visibility settings play no part here; the renderer counts as visible unless the scaled
    /// view manager exists and is enabled.
    /// </summary>
    public override bool IsVisible()
    {
        if( ScaledViewManager.Instance != null && ScaledViewManager.Instance.Enabled )
        {
            return false;
        }
        
        return true;
    }
    
    public void ForceUpdatePointerOriginTransformFollow()
    {
        if (pointerOriginTransformFollow != null)
        {
            UpdatePointerOriginTransformFollow();
        }
    }
    
    protected override void CreatePointerOriginTransformFollow()
    {
        pointerOriginTransformFollowGameObject = new GameObject(VRTK_SharedMethods.GenerateVRTKObjectName(true, gameObject.name, "BasePointerRenderer_Origin_Smoothed"));
        DontDestroyOnLoad( pointerOriginTransformFollowGameObject );
        // At creation no follow targets are assigned and Follow is not called; the targets come
        // from later UpdatePointerOriginTransformFollow calls, such as
        // ForceUpdatePointerOriginTransformFollow.
        pointerOriginTransformFollow = pointerOriginTransformFollowGameObject.AddComponent<RALRENOR_TransformFollow>();
        pointerOriginTransformFollow.enabled = false;
        pointerOriginTransformFollow.moment = VRTK_TransformFollow.FollowMoment.OnUpdate;
        pointerOriginTransformFollow.followsScale = false;
    }

    
    private void Awake()
    {
        m_Pointer = gameObject.GetParent().GetComponent<VRTK_Pointer>();
    }

    private void Update()
    {
        _setCursorScale();
        
        // With no active room state, the UI policy is always used.
        if( RALRENOR.GameStates.ActiveRoomState.Instance == null )
        {
            _setUIPolicy();
            return;
        }

        if( _inUIState() )
        {
            _setUIPolicy();
            return;
        }
        
        _setGameplayPolicy();
    }

    /// <summary>
    /// The checks run in this order: no room state gives UI; no GameManager gives gameplay; paused
    /// gives UI; PrepareForWar, War or SuddenDeath gives gameplay; any other game state gives UI.
    /// </summary>
    private bool _inUIState()
    {
        if( RALRENOR.GameStates.ActiveRoomState.Instance == null )
        {
            return true;
        }

        if( RALRENOR.Net.GameManager.Instance == null )
        {
            return false;
        }

        if( RALRENOR.Net.GameManager.Instance.Paused )
        {
            return true;
        }

        if( RALRENOR.Net.GameManager.Instance.GameState == RALRENOR.Net.GameManager.State.PrepareForWar ||
            RALRENOR.Net.GameManager.Instance.GameState == RALRENOR.Net.GameManager.State.War ||
            RALRENOR.Net.GameManager.Instance.GameState == RALRENOR.Net.GameManager.State.SuddenDeath )
        {
            return false;    
        }
        
        return true;
    }

    /// <summary>
    /// Like _setUIPolicy, this compares the renderer's invalidListPolicy while writing the
    /// pointer's targetListPolicy.
    /// </summary>
    private void _setGameplayPolicy()
    {
        if( invalidListPolicy != PlayerGameplayPolicyList )
        {
            m_Pointer.targetListPolicy = PlayerGameplayPolicyList;
        }
    }

    private void _setUIPolicy()
    {
        if( invalidListPolicy != PlayerUiPolicyList )
        {
            m_Pointer.targetListPolicy = PlayerUiPolicyList;
        }
    }
    
    /// <summary>
    /// Recomputed every frame: 20 outside an active room and 5 inside one.
    /// </summary>
    private void _setCursorScale()
    {
        if( RALRENOR.GameStates.ActiveRoomState.Instance == null )
        {
            cursorScaleMultiplier = 20.0f;
            return;
        }
        
        cursorScaleMultiplier = 5.0f;
    }
}
