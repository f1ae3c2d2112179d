/*
 * Extends VRTK's bezier pointer renderer so that its smoothed-origin follower and its cursor
 * survive scene loads, use the project's own follow component, and get fixed larger scales. Awake
 * caches the VRTK_Pointer from the parent object, and Update calls _setTeleportPolicy every frame
 * to set that pointer's target list policy. The public properties expose base-class fields and two
 * local fields so other components can read or replace them.
 */
using UnityEngine;
using VRTK;

[AddComponentMenu("VRTK/Scripts/Pointers/Pointer Renderers/RALRENOR_BezierPointerRenderer")]
public class RALRENOR_BezierPointerRenderer : VRTK_BezierPointerRenderer
{
    [Header("RALTARA Additions")]
    public VRTK_PolicyList PlayerUiPolicyList;
    public VRTK_PolicyList PlayerGameplayPolicyList;
    
    /// <summary>
    /// These pass reads and writes straight through to the base renderer's protected fields; no
    /// copy is kept.
    /// </summary>
    public Transform PointerOrigin { get { return cachedPointerAttachPoint; } set { cachedPointerAttachPoint = value; } }
    public GameObject PointerOriginGameObject { get { return pointerOriginTransformFollowGameObject; } set { pointerOriginTransformFollowGameObject = value; } }
    
    public Transform OriginalParent { get { return m_OriginalParent; } set { m_OriginalParent = value; } }
    public GameObject PointerAttach { get { return m_pointerAttach; } set { m_pointerAttach = value; } }
    
    private VRTK_Pointer m_Pointer;
    private Transform m_OriginalParent;
    private GameObject m_pointerAttach;
    
    protected override void CreatePointerOriginTransformFollow()
    {
        pointerOriginTransformFollowGameObject = new GameObject(VRTK_SharedMethods.GenerateVRTKObjectName(true, gameObject.name, "BasePointerRenderer_Origin_Smoothed"));
        // Keep it around
        DontDestroyOnLoad( pointerOriginTransformFollowGameObject );
        // Uses RALRENOR_TransformFollow in place of the base follow type, so that class's check
        // after each enable applies to this pointer's origin.
        RALRENOR_TransformFollow newOriginTransformFollow = pointerOriginTransformFollowGameObject.AddComponent<RALRENOR_TransformFollow>();
        pointerOriginTransformFollow = newOriginTransformFollow;
        // The follow targets are assigned first, so the single Follow call can place the object
        // before the component is disabled.
        UpdatePointerOriginTransformFollow();
        newOriginTransformFollow.Follow();
        pointerOriginTransformFollow.enabled = false;
        pointerOriginTransformFollow.moment = VRTK_TransformFollow.FollowMoment.OnUpdate;
        pointerOriginTransformFollow.followsScale = false;
    }
    
    protected override void CreateCursor()
    {
        // The cursor survives scene loads and is scaled up ten times before the location markers
        // are attached to it.
        actualCursor = (customCursor != null ? Instantiate(customCursor) : CreateCursorObject());
        DontDestroyOnLoad( actualCursor );
        
        actualCursor.transform.localScale = Vector3.one * 10f;
        
        // Must run after actualCursor exists, because both markers are parented to actualCursor's
        // transform.
        CreateCursorLocations();
        actualCursor.name = VRTK_SharedMethods.GenerateVRTKObjectName(true, gameObject.name, "BezierPointerRenderer_Cursor");
        VRTK_PlayerObject.SetPlayerObject(actualCursor, VRTK_PlayerObject.ObjectTypes.Pointer);
        // Putting the cursor on the Ignore Raycast layer keeps raycasts from hitting the pointer's
        // own cursor.
        actualCursor.layer = LayerMask.NameToLayer("Ignore Raycast");
        actualCursor.SetActive(false);
    }
    
    protected override void CreateCursorLocations()
    {
        if (validLocationObject != null)
        {
            actualValidLocationObject = Instantiate(validLocationObject);
            actualValidLocationObject.name = VRTK_SharedMethods.GenerateVRTKObjectName(true, gameObject.name, "BezierPointerRenderer_ValidLocation");
            // The scale is set before SetParent, which keeps world scale by default. The marker
            // therefore stays 5 units in world scale and ends up with a local scale of 0.5 under
            // the 10× cursor (0.6 for the invalid marker's 6).
            actualValidLocationObject.transform.localScale = Vector3.one * 5f;
            actualValidLocationObject.transform.SetParent(actualCursor.transform);
            actualValidLocationObject.layer = LayerMask.NameToLayer("Ignore Raycast");
            actualValidLocationObject.SetActive(false);
        }

        if (invalidLocationObject != null)
        {
            actualInvalidLocationObject = Instantiate(invalidLocationObject);
            actualInvalidLocationObject.name = VRTK_SharedMethods.GenerateVRTKObjectName(true, gameObject.name, "BezierPointerRenderer_InvalidLocation");
            actualInvalidLocationObject.transform.localScale = Vector3.one * 6f;
            actualInvalidLocationObject.transform.SetParent(actualCursor.transform);
            actualInvalidLocationObject.layer = LayerMask.NameToLayer("Ignore Raycast");
            actualInvalidLocationObject.SetActive(false);
        }
    }
    
    private void Awake()
    {
        // The parent object must have a VRTK_Pointer. Otherwise m_Pointer is null and the first
        // policy assignment throws.
        m_Pointer = gameObject.GetParent().GetComponent<VRTK_Pointer>();
    }

    private void Update()
    {
        _setTeleportPolicy();
    }

    /// <summary>
    /// The check reads this renderer's invalidListPolicy but writes the pointer's targetListPolicy,
    /// so the assignment repeats every frame while the two differ.
    /// </summary>
    private void _setTeleportPolicy()
    {
        if( invalidListPolicy != PlayerGameplayPolicyList )
        {
            m_Pointer.targetListPolicy = PlayerGameplayPolicyList;
        }
    }

    /// <summary>
    /// Does nothing until the follow component has been created.
    /// </summary>
    public void ForceUpdatePointerOriginTransformFollow()
    {
        if (pointerOriginTransformFollow != null)
        {
            UpdatePointerOriginTransformFollow();
        }
    }
}
