/*
 * Points UI submit input at one named button and chooses which pointer renderer drives the shared
 * static Pointer transform. Awake sets that button on CurvedUIInputModule and on each enabled
 * StandaloneInputModule of the bootstrap event system, and Update repeats this every frame. Start
 * selects Gaze mode. SwitchPointerMode enables at most one straight or bezier renderer on the VRTK
 * left or right controller alias and hands it to _setPointer. _setPointer builds an offset
 * PointerAttach child under the renderer's origin, or falls back to the center eye and queues the
 * renderer so Update retries until the origin exists.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using VRTK;

public class ControllerSetup : MonoBehaviour
{
    /// <summary>
    /// Only NonVRKeyboard and NonVRJoypad are special-cased: SwitchPointerMode deactivates both
    /// controller aliases for them and returns. Every other value, NonVRMouseKeyboard included,
    /// takes the VR pointer path.
    /// </summary>
    public enum ControllerPlatform
    {
        NonVRKeyboard,
        NonVRJoypad,
        Oculus,
        SteamVR,
        Simulator,
        VRSteam,
        NonVRMouseKeyboard,
    }

    /// <summary>
    /// SwitchPointerMode has cases only for Gaze, LeftHand, RightHand, LeftHandBezier and
    /// RightHandBezier. LaserRight, Unset and Normal match none, so they just store the mode, clear
    /// pending renderers and look up the gaze pointer, leaving every renderer as it was.
    /// </summary>
    public enum PointerMode
    {
        LeftHand,
        Gaze,
        RightHand,
        LeftHandBezier,
        RightHandBezier,
        LaserRight,
        Unset,
        Normal,
    }

    /// <summary>
    /// Read on each SwitchPointerMode call, so a change takes effect at the next mode switch.
    /// </summary>
    public ControllerPlatform controllerPlatform;
    public GameObject LeftController;
    public GameObject RightController;
    public GameObject LeftHandPrefab;
    public GameObject RightHandPrefab;
    /// <summary>
    /// Used as the fallback Pointer and as the gaze ray source; Gaze mode and the no-origin path in
    /// _setPointer dereference it, so it must be assigned.
    /// </summary>
    public GameObject CenterEye;
    public GameObject LeftPointerAnchor;
    public GameObject RightPointerAnchor;

    [HideInInspector]
    public PointerMode pointerMode = PointerMode.RightHand;
    /// <summary>
    /// Local position given to each PointerAttach child under its renderer's origin.
    /// </summary>
    public Vector3 PointerAttachOffset;
    /// <summary>
    /// Degrees each new PointerAttach is turned about its own local X axis right after creation.
    /// </summary>
    public float PointerOriginRotationAngle;
    /// <summary>
    /// Static, so it is shared by every ControllerSetup; it holds the center eye, the current
    /// PointerAttach, or null for a moment while an old attach is being replaced.
    /// </summary>
    public static Transform Pointer;
    /// <summary>
    /// Input name pushed into the UI input modules in Awake and again every frame.
    /// </summary>
    public string UISubmitButton = "SubmitNonVR";

    /// <summary>
    /// Set only when _setPointer found no PointerOrigin; Update keeps calling _setPointer on it
    /// until one appears, and any mode switch clears it.
    /// </summary>
    private RALRENOR_StraightPointerRenderer m_straightRendererToGetPointerOriginFrom;
    private RALRENOR_BezierPointerRenderer m_bezierRendererToGetPointerOriginFrom;
    private OVRGazePointer m_ovrGazePointer;

    /// <summary>
    /// Disabled StandaloneInputModules are skipped, so they keep whatever submit button they
    /// already had.
    /// </summary>
    void Awake()
	{
        Debug.Log("ControllerSetup:" + name + " submitButton:" + UISubmitButton);
        CurvedUIInputModule.Instance.submitButton = UISubmitButton;
        StandaloneInputModule[] modules = RALRENOR.BootstrapMainUI.Instance.EventSystem.GetComponents<StandaloneInputModule>();
        for (int i = 0; i < modules.Length; ++i)
        {
            if (modules[i].enabled)
            {
                modules[i].submitButton = UISubmitButton;
            }
        }
    }

    /// <summary>
    /// Always starts in gaze mode, whatever pointerMode was serialized.
    /// </summary>
    private void Start()
    {
        SwitchPointerMode(PointerMode.Gaze);
    }

    /// <summary>
    /// Pending renderers are retried first, then the submit button is re-applied, so a change to it
    /// made elsewhere lasts at most one frame.
    /// </summary>
    private void Update()
    {
        if (m_straightRendererToGetPointerOriginFrom != null)
        {
            _setPointer(m_straightRendererToGetPointerOriginFrom);
        }
        if (m_bezierRendererToGetPointerOriginFrom != null)
        {
            _setPointer(m_bezierRendererToGetPointerOriginFrom);
        }
        _ensureSubmitIsCorrect();
    }

    private void _ensureSubmitIsCorrect()
    {
        CurvedUIInputModule.Instance.submitButton = UISubmitButton;
        StandaloneInputModule[] modules = RALRENOR.BootstrapMainUI.Instance.EventSystem.GetComponents<StandaloneInputModule>();
        for(int i = 0; i < modules.Length; ++i)
        {
            if (modules[i].enabled)
            {
                modules[i].submitButton = UISubmitButton;
            }
        }
    }

    /// <summary>
    /// For the hand modes this rebuilds the PointerAttach child from scratch via _setPointer.
    /// </summary>
    public void ResetPointerMode()
    {
        SwitchPointerMode(pointerMode);
    }

    public void SwitchPointerMode(PointerMode mode = PointerMode.Gaze)
    {
        // Both retry fields are cleared before anything else, so a renderer left waiting by the
        // previous mode stops being polled.
        pointerMode = mode;
        m_straightRendererToGetPointerOriginFrom = null;
        m_bezierRendererToGetPointerOriginFrom = null;

        // Both VRTK_Pointer components are looked up before the platform check; on the non-VR
        // keyboard and joypad platforms they go unused and Pointer is left unchanged.
        var leftPointer = VRTK_SDKManager.instance.scriptAliasLeftController.GetComponent<VRTK_Pointer>();
        var rightPointer = VRTK_SDKManager.instance.scriptAliasRightController.GetComponent<VRTK_Pointer>();

        if(controllerPlatform == ControllerPlatform.NonVRKeyboard || 
            controllerPlatform == ControllerPlatform.NonVRJoypad)
        {
            VRTK_SDKManager.instance.scriptAliasLeftController.gameObject.SetActive(false);
            VRTK_SDKManager.instance.scriptAliasRightController.gameObject.SetActive(false);
            return;
        }

        // Cached after the first successful lookup; if the scene has no OVRGazePointer, every
        // gaze-pointer step below is skipped.
        _setOVRGazePointer();

        switch (mode)
        {
            // Both straight renderers stay assigned to the VRTK pointers but are disabled. Pointer
            // becomes the center eye, which also drives the gaze pointer's ray.
            case PointerMode.Gaze:
                {
                    var strightRendererLeft = VRTK_SDKManager.instance.scriptAliasLeftController.GetComponentInChildren<RALRENOR_StraightPointerRenderer>();
                    strightRendererLeft.enabled = false;
                    leftPointer.pointerRenderer = strightRendererLeft;
                    var strightRendererRight = VRTK_SDKManager.instance.scriptAliasRightController.GetComponentInChildren<RALRENOR_StraightPointerRenderer>();
                    strightRendererRight.enabled = false;
                    rightPointer.pointerRenderer = strightRendererRight;

                    VRTK_SDKManager.instance.scriptAliasLeftController.GetComponentInChildren<VRTK_BezierPointerRenderer>().enabled = false;
                    VRTK_SDKManager.instance.scriptAliasRightController.GetComponentInChildren<VRTK_BezierPointerRenderer>().enabled = false;
                    if (m_ovrGazePointer)
                    {
                        m_ovrGazePointer.rayTransform = CenterEye.transform;
                        m_ovrGazePointer.gameObject.SetActive(true);
                    }
                    Pointer = CenterEye.transform;
                    break;
                }
            // Only the left straight renderer is enabled. ForceUpdatePointerOriginTransformFollow
            // runs after _setPointer has already swapped PointerOrigin to the new attach.
            case PointerMode.LeftHand:
                {
                    var strightRendererLeft = VRTK_SDKManager.instance.scriptAliasLeftController.GetComponentInChildren<RALRENOR_StraightPointerRenderer>();
                    strightRendererLeft.enabled = true;
                    leftPointer.pointerRenderer = strightRendererLeft;
                    var strightRendererRight = VRTK_SDKManager.instance.scriptAliasRightController.GetComponentInChildren<RALRENOR_StraightPointerRenderer>();
                    strightRendererRight.enabled = false;
                    rightPointer.pointerRenderer = strightRendererRight;

                    VRTK_SDKManager.instance.scriptAliasLeftController.GetComponentInChildren<RALRENOR_BezierPointerRenderer>().enabled = false;
                    VRTK_SDKManager.instance.scriptAliasRightController.GetComponentInChildren<RALRENOR_BezierPointerRenderer>().enabled = false;

                    _setPointer(strightRendererLeft);
                    strightRendererLeft.ForceUpdatePointerOriginTransformFollow();
                    if (m_ovrGazePointer)
                    {
                        m_ovrGazePointer.gameObject.SetActive(false);
                    }
                }
                break;

            // Mirror of LeftHand, with the right straight renderer active and the left one
            // disabled.
            case PointerMode.RightHand:
                {
                    var strightRendererLeft = VRTK_SDKManager.instance.scriptAliasLeftController.GetComponentInChildren<RALRENOR_StraightPointerRenderer>();
                    strightRendererLeft.enabled = false;
                    leftPointer.pointerRenderer = strightRendererLeft;
                    var strightRendererRight = VRTK_SDKManager.instance.scriptAliasRightController.GetComponentInChildren<RALRENOR_StraightPointerRenderer>();
                    strightRendererRight.enabled = true;
                    rightPointer.pointerRenderer = strightRendererRight;

                    VRTK_SDKManager.instance.scriptAliasLeftController.GetComponentInChildren<RALRENOR_BezierPointerRenderer>().enabled = false;
                    VRTK_SDKManager.instance.scriptAliasRightController.GetComponentInChildren<RALRENOR_BezierPointerRenderer>().enabled = false;

                    _setPointer(strightRendererRight);
                    strightRendererRight.ForceUpdatePointerOriginTransformFollow();
                    if (m_ovrGazePointer)
                    {
                        m_ovrGazePointer.gameObject.SetActive(false);
                    }
                }
                break;

            // Bezier renderers replace the straight ones as the VRTK pointers' renderers. Both
            // straight renderers are disabled first, leaving the left bezier as the only visible
            // pointer.
            case PointerMode.LeftHandBezier:
                {
                    VRTK_SDKManager.instance.scriptAliasLeftController.GetComponentInChildren<RALRENOR_StraightPointerRenderer>().enabled = false;
                    VRTK_SDKManager.instance.scriptAliasRightController.GetComponentInChildren<RALRENOR_StraightPointerRenderer>().enabled = false;

                    var bezierRendererLeft = VRTK_SDKManager.instance.scriptAliasLeftController.GetComponentInChildren<RALRENOR_BezierPointerRenderer>();
                    bezierRendererLeft.enabled = true;
                    var bezierRendererRight = VRTK_SDKManager.instance.scriptAliasRightController.GetComponentInChildren<RALRENOR_BezierPointerRenderer>();
                    bezierRendererRight.enabled = false;

                    leftPointer.pointerRenderer = bezierRendererLeft;
                    rightPointer.pointerRenderer = bezierRendererRight;

                    _setPointer(bezierRendererLeft);
                    bezierRendererLeft.ForceUpdatePointerOriginTransformFollow();
                    if (m_ovrGazePointer)
                    {
                        m_ovrGazePointer.gameObject.SetActive(false);
                    }
                }
                break;

            // Mirror of LeftHandBezier, with the right bezier renderer enabled.
            case PointerMode.RightHandBezier:
                {
                    VRTK_SDKManager.instance.scriptAliasLeftController.GetComponentInChildren<RALRENOR_StraightPointerRenderer>().enabled = false;
                    VRTK_SDKManager.instance.scriptAliasRightController.GetComponentInChildren<RALRENOR_StraightPointerRenderer>().enabled = false;

                    var bezierRendererLeft = VRTK_SDKManager.instance.scriptAliasLeftController.GetComponentInChildren<RALRENOR_BezierPointerRenderer>();
                    bezierRendererLeft.enabled = false;
                    var bezierRendererRight = VRTK_SDKManager.instance.scriptAliasRightController.GetComponentInChildren<RALRENOR_BezierPointerRenderer>();
                    bezierRendererRight.enabled = true;

                    leftPointer.pointerRenderer = bezierRendererLeft;
                    rightPointer.pointerRenderer = bezierRendererRight;

                    _setPointer(bezierRendererRight);
                    bezierRendererRight.ForceUpdatePointerOriginTransformFollow();
                    if (m_ovrGazePointer)
                    {
                        m_ovrGazePointer.gameObject.SetActive(false);
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Disables every straight and bezier renderer and hides the gaze pointer, but still rebuilds
    /// the left straight renderer's attach. Pointer therefore ends on that attach, or on the center
    /// eye if the left origin is unset. pointerMode is untouched, so ResetPointerMode restores the
    /// previous mode.
    /// </summary>
    public void DisablePointer()
    {
        var strightRendererLeft = VRTK_SDKManager.instance.scriptAliasLeftController.GetComponentInChildren<RALRENOR_StraightPointerRenderer>();
        strightRendererLeft.enabled = false;
        VRTK_SDKManager.instance.scriptAliasRightController.GetComponentInChildren<RALRENOR_StraightPointerRenderer>().enabled = false;

        VRTK_SDKManager.instance.scriptAliasLeftController.GetComponentInChildren<RALRENOR_BezierPointerRenderer>().enabled = false;
        VRTK_SDKManager.instance.scriptAliasRightController.GetComponentInChildren<RALRENOR_BezierPointerRenderer>().enabled = false;

        _setPointer(strightRendererLeft);

        if (m_ovrGazePointer)
        {
            m_ovrGazePointer.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// FindObjectOfType finds only active objects, so this lookup repeats on each switch until one
    /// is found; once cached, later deactivation does not lose it.
    /// </summary>
    private void _setOVRGazePointer()
    {
        if (m_ovrGazePointer == null)
        {
            m_ovrGazePointer = FindObjectOfType<OVRGazePointer>();
        }
    }

    /// <summary>
    /// Places a child transform between the renderer's real origin and its pointer, so the offset
    /// and tilt apply without moving the origin object.
    /// </summary>
    private void _setPointer(RALRENOR_StraightPointerRenderer renderer)
    {
        if (renderer == null)
        {
            return;
        }

        // With no origin yet, the pointer comes from the center eye and this renderer is queued
        // for Update. It leaves the queue only on a successful run or a mode switch.
        if (renderer.PointerOrigin == null)
        {
            Pointer = CenterEye.transform;
            m_straightRendererToGetPointerOriginFrom = renderer;
            return;
        }

        // An earlier attach is unwound first. PointerOrigin goes back to the saved real parent
        // before the old object is destroyed. Without that, the new attach would be parented under
        // the old one, and since Destroy is deferred, it would be destroyed along with it.
        if (renderer.PointerAttach != null)
        {
            renderer.PointerOrigin = renderer.OriginalParent;
            Destroy(renderer.PointerAttach);
            renderer.PointerAttach = null;
            Pointer = null;
        }

        // Example: with offset (0, 0, 0.1) and angle 30, Pointer sits 0.1 units along the origin's
        // local Z, pitched 30 degrees about its local X.
        renderer.PointerAttach = new GameObject();
        renderer.PointerAttach.name = "PointerAttach";
        renderer.PointerAttach.transform.parent = renderer.PointerOrigin;
        renderer.PointerAttach.transform.localPosition = PointerAttachOffset;
        renderer.PointerAttach.transform.localRotation = Quaternion.identity;
        Pointer = renderer.PointerAttach.transform;

        Pointer.Rotate(Vector3.right, PointerOriginRotationAngle);
        // OriginalParent keeps the real origin so the next call can undo this swap; from here on
        // the renderer reads the attach as its origin.
        renderer.OriginalParent = renderer.PointerOrigin;
        renderer.PointerOrigin = Pointer;
        m_straightRendererToGetPointerOriginFrom = null;

        // Needs a RALRENOR_TransformFollow on PointerOriginGameObject, since the GetComponent
        // result is used without a null check.
        if (renderer.PointerOriginGameObject != null)
        {
            renderer.PointerOriginGameObject.GetComponent<RALRENOR_TransformFollow>().ClearCacheTransforms();
        }
    }

    /// <summary>
    /// Same steps as the straight overload, but with the bezier retry field, so straight and bezier
    /// renderers are queued independently.
    /// </summary>
    private void _setPointer(RALRENOR_BezierPointerRenderer renderer)
    {
        if (renderer == null)
        {
            return;
        }

        if (renderer.PointerOrigin == null)
        {
            Pointer = CenterEye.transform;
            m_bezierRendererToGetPointerOriginFrom = renderer;
            return;
        }

        if (renderer.PointerAttach != null)
        {
            renderer.PointerOrigin = renderer.OriginalParent;
            Destroy(renderer.PointerAttach);
            renderer.PointerAttach = null;
            Pointer = null;
        }

        renderer.PointerAttach = new GameObject();
        renderer.PointerAttach.name = "PointerAttach";
        renderer.PointerAttach.transform.parent = renderer.PointerOrigin;
        renderer.PointerAttach.transform.localPosition = PointerAttachOffset;
        renderer.PointerAttach.transform.localRotation = Quaternion.identity;
        Pointer = renderer.PointerAttach.transform;

        Pointer.Rotate(Vector3.right, PointerOriginRotationAngle);
        renderer.OriginalParent = renderer.PointerOrigin;
        renderer.PointerOrigin = Pointer;
        m_bezierRendererToGetPointerOriginFrom = null;

        if (renderer.PointerOriginGameObject != null)
        {
            renderer.PointerOriginGameObject.GetComponent<RALRENOR_TransformFollow>().ClearCacheTransforms();
        }
    }
}
