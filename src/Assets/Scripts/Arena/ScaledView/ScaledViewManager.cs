/*
 * Switches the local spectator between the normal arena view and a miniature scaled view centred
 * on an observation node, and back out to a zoomed-out spot. In VR, entering and exiting each take
 * two steps. EnterScaledView or ExitScaledView records the target and starts a fade to black. The
 * matching fade-complete callback then applies scale, position, near clip planes, pointer mode and
 * node visibility before fading back in. Outside VR the same changes happen at once, with depth of
 * field toggled and the camera moved through the player's tower-camera call, while the m_blinking
 * flag and the near clip values stored in Awake are shared by all paths.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR;
using RALRENOR;
using RALRENOR.Net;
using UnityEngine.Rendering;

using VRTK;
using UnityStandardAssets.ImageEffects;

namespace RALRENOR
{
public class ScaledViewManager : MonoBehaviour 
{
	/// <summary>
	/// Assigned in Awake, so the most recently woken manager is the one nodes talk to.
	/// </summary>
	public static ScaledViewManager Instance { get; private set; }
	
	/// <summary>
	/// True while the scaled view is active; Update forces an exit only while this is set.
	/// </summary>
	public bool Enabled;
	public float Scale = 1.0f;
	/// <summary>
	/// Multiplied with Scale to size the VR rig, so the 0.02 scale passed by nodes gives a rig
	/// scale of 0.24.
	/// </summary>
	public float CameraScaleModifier = 12.0f;

    public DepthOfField NonVRDepthOfFieldComponent;

    /// <summary>
    /// Each camera's near clip plane as it was in Awake; scaling multiplies these stored values and
    /// exits restore them exactly, so repeated entries never compound.
    /// </summary>
    private Dictionary<Camera, float> m_originalNearClips;
    
    /// <summary>
    /// Only the height of this stored position is reused, as the height of the zoomed-out exit
    /// position.
    /// </summary>
    private Vector3 m_originalPosition;
    
    private ControllerSetup.PointerMode m_originalPointerMode;
    
    private SteamVR_ControllerManager m_vive;
    private OVRCameraRig m_oculus;
    
    /// <summary>
    /// Target scale and position held during the VR fade-out until _onEnterBlinkComplete applies
    /// them.
    /// </summary>
    private float m_blinkScale;
    private Vector3 m_blinkPosition;

    private ScaledViewNode[] m_scaledViewNodes;
    private ControllerSetup m_controllerSetup;
    private VRRig m_vrRig;
    private DepthOfField m_depthOfField;
    private CameraPosition m_2DZoomOutPosition;

    /// <summary>
    /// Set while a VR fade is running; further enter or exit requests are ignored until the
    /// fade-complete callback clears it.
    /// </summary>
    private bool m_blinking;

    public void Awake()
    {
        Instance = this;

        Scale = 1.0f;

        m_blinking = false;

        // Either rig field may stay null, and every use checks for that; outside VR both stay null
        // and the depth-of-field component is used instead.
        if (BootstrapMainUI.Instance.isVRMode) {
            m_vive = VRTK_SDKManager.instance.GetComponentInChildren<SteamVR_ControllerManager>(true);
            m_oculus = VRTK_SDKManager.instance.GetComponentInChildren<OVRCameraRig>(true);
        }
        else {
            m_depthOfField = NonVRDepthOfFieldComponent;
        }

        Debug.Log("KESTREL: Depth of field is " + m_depthOfField);

        m_originalNearClips = new Dictionary<Camera, float>();
        // Includes inactive cameras, so a rig enabled later still gets its near clip scaled.
        foreach (var cam in FindObjectOfType<VRTK_SDKManager>().GetComponentsInChildren<Camera>(true))
        {
            m_originalNearClips.Add(cam, cam.nearClipPlane);
        }

        m_2DZoomOutPosition = GetComponentInChildren<CameraPosition>(true);
    }

    public void Update()
    {
        // Force exit when the game is over or when the local player stops spectating!
        if( Enabled && 
            (
                ( GameManager.Instance != null && GameManager.Instance.GameState == GameManager.State.Results ) || 
                ( Player.LocalPlayer != null && !Player.LocalPlayer.IsSpectating ) 
            )
          )
        {
            ExitScaledView();
        }
    }

    /// <summary>
    /// Sizes each present VR rig by Scale times CameraScaleModifier, moves it and sets its camera
    /// height to the target y; the size comes from the Scale field, not the scale argument, so
    /// callers set Scale first.
    /// </summary>
    private void _setCameraScaleAndPosition(float scale, Vector3 position)
    {
        if(m_vive != null)
        {
            m_vive.transform.localScale = Vector3.one * Scale * CameraScaleModifier;
            m_vive.transform.position = position;

            m_vive.GetComponentInChildren<VRRig>().CameraHeight = position.y;
        }

        if (m_oculus != null)
        {
            m_oculus.transform.localScale = Vector3.one * Scale * CameraScaleModifier;
            m_oculus.transform.position = position;

            m_oculus.GetComponentInChildren<VRRig>().CameraHeight = position.y;
        }
        
        //also adjust nearClipPlane
        foreach (var camNCpair in m_originalNearClips)
        {
            // For example, an original near clip of 0.3 becomes 0.006 at scale 0.02.
            camNCpair.Key.nearClipPlane = camNCpair.Value * Scale;
        }
    }
    
    /// <summary>
    /// Does nothing while the local player is tabbing; in VR it only records the target and starts
    /// a half-second fade, leaving the actual change to _onEnterBlinkComplete.
    /// </summary>
    public void EnterScaledView(float scale, Vector3 position, CameraPosition camPos) 
    {
        if (Player.LocalPlayer.IsTabbing) {
            return;
        }

        if (BootstrapMainUI.Instance.isVRMode) {
            if (!m_blinking)
            {
                m_blinking = true;
                m_blinkScale = scale;
                m_blinkPosition = position;

                // Only the first entry records the return position, so hopping between nodes while
                // enabled keeps it; if both rigs are active, the Oculus position is the one kept.
                if (!Enabled)
                {
                    if (m_vive != null && m_vive.gameObject.activeInHierarchy)
                    {
                        m_originalPosition = m_vive.transform.position;
                    }

                    if (m_oculus != null && m_oculus.gameObject.activeInHierarchy)
                    {
                        m_originalPosition = m_oculus.transform.position;
                    }
                }

                foreach (var camNCpair in m_originalNearClips)
                {
                    // Uses the Scale still in effect before this entry; the new value is applied
                    // after the fade.
                    camNCpair.Key.nearClipPlane = camNCpair.Value * Scale;
                }

                if (m_vrRig == null)
                {
                    m_vrRig = BootstrapMainUI.Instance.CameraRig;
                }

                // Removing before adding keeps exactly one subscription even if an earlier fade
                // never completed.
                m_vrRig.Fader.OnFadeComplete -= _onEnterBlinkComplete;
                m_vrRig.Fader.OnFadeComplete += _onEnterBlinkComplete;

                m_vrRig.Fader.FadeOut(0.5f, false, Color.black);
            }
        }
        else {
            if(m_vrRig == null) {
                m_vrRig = BootstrapMainUI.Instance.CameraRig;
            }
            
            // Unlike the VR path, this is overwritten on every non-VR entry, including hops
            // between nodes.
            m_originalPosition = m_vrRig.transform.position;
            m_depthOfField.enabled = true;
            Scale = scale;
            Enabled = true;
            // Nodes are hidden while scaled; the array is kept so exiting can reactivate the same
            // objects.
            m_scaledViewNodes = FindObjectsOfType<ScaledViewNode>();
            foreach(var node in m_scaledViewNodes) {
                node.gameObject.SetActive(false);
            }

            foreach(KeyValuePair<Camera, float> camNCpair in m_originalNearClips) {
                camNCpair.Key.nearClipPlane = camNCpair.Value * Scale;
            }
            
            Player.LocalPlayer.MoveCameraToTower(camPos);
        }
    }
    
    /// <summary>
    /// Runs when the fade-out finishes and unsubscribes itself so later fades do not trigger it
    /// again.
    /// </summary>
    private void _onEnterBlinkComplete()
    {
        m_vrRig.Fader.OnFadeComplete -= _onEnterBlinkComplete;
        
        if (m_blinking)
        {
            m_blinking = false;
            
            // Scale must be updated before _setCameraScaleAndPosition, which reads the field.
            Scale = m_blinkScale;
            Enabled = true;

            _setCameraScaleAndPosition(m_blinkScale, m_blinkPosition);

            if (m_controllerSetup == null)
            {
                m_controllerSetup = Player.LocalPlayer.GetPlayerControllerSetup();
            }

            // Saved so the exit callback can restore it with SwitchPointerMode.
            m_originalPointerMode = m_controllerSetup.pointerMode;
            m_controllerSetup.DisablePointer();

            m_scaledViewNodes = FindObjectsOfType<ScaledViewNode>();
            foreach (var node in m_scaledViewNodes)
            {
                node.gameObject.SetActive(false);
            }

            if (m_vrRig == null)
            {
                m_vrRig = BootstrapMainUI.Instance.CameraRig;
            }

            m_vrRig.Fader.FadeIn(0.5f, false, Color.black);

            m_vrRig.SetScaledViewLines();
        }
    }

    /// <summary>
    /// In VR this starts a fade and defers the work to _onExitBlinkComplete; outside VR it restores
    /// everything at once and moves the camera to the zoomed-out position.
    /// </summary>
    public void ExitScaledView()
    {
        if (BootstrapMainUI.Instance.isVRMode) {
            if (!m_blinking)
            {
                m_blinking = true;

                if (m_vrRig == null)
                {
                    m_vrRig = BootstrapMainUI.Instance.CameraRig;
                }

                m_vrRig.Fader.OnFadeComplete -= _onExitBlinkComplete;
                m_vrRig.Fader.OnFadeComplete += _onExitBlinkComplete;

                m_vrRig.Fader.FadeOut(0.5f, false, Color.black);
            }
        }
        else {
            if (m_vrRig == null)
            {
                m_vrRig = BootstrapMainUI.Instance.CameraRig;
            }
            // Walks back from the rig's ground position along its facing until at least 12 units
            // from the world origin; e.g. from (3,0,4) facing +z it steps to (3,0,-12), magnitude
            // about 12.4, then takes the stored height.
            Vector3 pos = new Vector3(m_vrRig.transform.position.x, 0, m_vrRig.transform.position.z);
            while (pos.magnitude < 12)
            {
                pos -= m_vrRig.transform.forward;
                pos.y = 0;
            }
            pos.y = m_originalPosition.y;
            m_2DZoomOutPosition.gameObject.SetActive(true);
                m_2DZoomOutPosition.transform.position = pos;
            // The zoomed-out camera faces the arena origin.
            m_2DZoomOutPosition.transform.LookAt(Vector3.zero);

            m_depthOfField.enabled = false;
            Scale = 1.0f;
            Enabled = false;
            foreach (KeyValuePair<Camera, float> camNCpair in m_originalNearClips) {
                camNCpair.Key.nearClipPlane = camNCpair.Value;
            }

            foreach(var node in m_scaledViewNodes) {
                // Skips nodes destroyed while the view was scaled.
                if(node != null) {
                    node.gameObject.SetActive(true);
                }
            }
            Player.LocalPlayer.MoveCameraToTower(m_2DZoomOutPosition);
        }
    }

    /// <summary>
    /// Mirrors the non-VR exit but moves the VR rig at scale 1, restores the saved pointer mode,
    /// and then fades back in with normal tip lines.
    /// </summary>
    private void _onExitBlinkComplete()
    {
        m_vrRig.Fader.OnFadeComplete -= _onExitBlinkComplete;

        if (m_blinking)
        {
            m_blinking = false;

            Scale = 1.0f;
            Enabled = false;

            if (m_vrRig == null)
            {
                m_vrRig = BootstrapMainUI.Instance.CameraRig;
            }

            Vector3 pos = new Vector3(m_vrRig.transform.position.x, 0, m_vrRig.transform.position.z);
            while (pos.magnitude < 12)
            {
                pos -= m_vrRig.transform.forward;
                pos.y = 0;
            }
            pos.y = m_originalPosition.y;
            // Scale was reset to 1 just above, so the rig returns to CameraScaleModifier size.
            _setCameraScaleAndPosition(1.0f, pos);

            foreach (KeyValuePair<Camera, float> camNCpair in m_originalNearClips)
            {
                camNCpair.Key.nearClipPlane = camNCpair.Value;
            }

            if (m_controllerSetup == null)
            {
                m_controllerSetup = Player.LocalPlayer.GetPlayerControllerSetup();
            }

            m_controllerSetup.SwitchPointerMode(m_originalPointerMode);

            foreach (var node in m_scaledViewNodes)
            {
                node.gameObject.SetActive(true);
            }

            m_vrRig.Fader.FadeIn(0.5f, false, Color.black);

            m_vrRig.SetNormalTipLines();
        }
    }

	/// <summary>
	/// Restores scale, depth of field, near clips and rig size without fading; position, pointer
	/// mode and hidden nodes are left unchanged.
	/// </summary>
	public void ResetSettings()
	{
	    Scale = 1.0f;
        Enabled = false;

        if(m_depthOfField != null) {
            m_depthOfField.enabled = false;
        }

        foreach (KeyValuePair<Camera, float> camNCpair in m_originalNearClips)
	    {
		    camNCpair.Key.nearClipPlane = camNCpair.Value;
        }

		if(m_vive != null)
		{
			m_vive.transform.localScale = Vector3.one * Scale * CameraScaleModifier;
		}
		if (m_oculus != null)
		{
			m_oculus.transform.localScale = Vector3.one * Scale * CameraScaleModifier;
		}
	}

    // Sqrt of scale from https://en.wikipedia.org/wiki/Cube_(algebra)#/media/File:Volume_cube_root_of_2.svg
    // Movement speed is the derivative of this function, won't use that because it doesn't feel as good, just sqrt
    public float GetMovementFactor()
    {
        // At scale 0.02 this gives about 0.141, and at scale 1 it gives 1.
        return Mathf.Sqrt(Scale);
    }
}
}
