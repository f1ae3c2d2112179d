/*
 * World-space ready toggle that turns to face the main camera, highlights when a ray hits one of
 * its colliders, and flips its ready state when pressed. Press sets the mesh animator's ready flag
 * and swaps the localized label between MNU_Ready and MNU_Cancel. Animation events routed to
 * OnAnimEvent play the press sounds and hide the button at the end of its scale-out. Awake spawns
 * the label from the gameplay data under ReadyTextLocation and reads BootstrapMainUI, so both
 * GameplayDataManager and BootstrapMainUI instances must exist before it runs.
 */
using UnityEngine;
using RALRENOR;
using RALRENOR.UI;
using RALRENOR.Audio;
using System;

public class ReadyButton : MonoBehaviour
{
    /// <summary>
    /// Precomputed animator parameter hashes passed to SetBool and GetBool in place of parameter
    /// names.
    /// </summary>
    private int READY_HASH = 680887727;
    private int HIGHLIGHT_HASH = 548292821;
    private int READY_TRANSISSION_OUT = -1482450988;
    /// <summary>
    /// The hook into the animation and state
    /// </summary>
    public Animator MeshAnimator;
    public ButtonAudioPlayer ButtonAudioPlayer;
    public Transform ReadyTextLocation;

    /// <summary>
    /// Am I ready or not - not necessarily implying that the match is ready to go!
    /// </summary>
    private bool m_bReady;

    /// <summary>
    /// Keep all of the colliders for when we click on the button
    /// </summary>
    private Collider[] m_aColliders;
    
    /// <summary>
    /// Restored by Reset after Press squashes the y scale.
    /// </summary>
    private float m_originalScaleY;

    private GameObject m_readyTextPrefab;
    private TMPro.TMP_Text m_readyText;
    private Animator m_scaleAnimator;

    private bool m_isVR;

    private AudioSource m_audioSource;

    #region Properties

    public bool IsReady
    {
        get { return m_bReady; }
        set { m_bReady = value; }
    }

    #endregion


    public void Awake()
    {
        m_aColliders = GetComponentsInChildren<Collider>();
        m_originalScaleY = transform.localScale.y;
        m_scaleAnimator = GetComponent<Animator>();
        m_isVR = BootstrapMainUI.Instance.isVRMode;
        m_audioSource = GetComponent<AudioSource>();

        m_readyTextPrefab = Instantiate<GameObject>( GameplayDataManager.Instance.Data.GetTextObjects().ReadyShieldText );
        m_readyTextPrefab.transform.SetParent(ReadyTextLocation, false);
        m_readyTextPrefab.layer = 9;

        m_readyText = m_readyTextPrefab.GetComponentInChildren<TMPro.TMP_Text>();
    }

    public void Update()
    {
        Vector3 diff = Camera.main.transform.position - transform.position;
        diff.y = 0;
        diff.Normalize();

        transform.forward = diff;
    }

    public bool RayIntersects(Ray ray)
    {
        // While input is off, this returns false without clearing an existing highlight.
        if (BootstrapMainUI.Instance.NoInput)
            return false;

        RaycastHit hit;

        for(int i = 0; i < m_aColliders.Length; i++)
        {
            // The first collider hit within 100 units ends the search. In VR the gaze cursor is
            // moved to the hit point, and its layer is set back to 0 recursively.
            if (m_aColliders[i].Raycast(ray, out hit, 100f))
            {
                if (m_isVR)
                {
                    OVRGazePointer.instance.SetCursorStartDest(ray.origin, hit.point, hit.normal);
                    OVRGazePointer.instance.RequestShow();

                    if (OVRGazePointer.instance.gameObject.layer != 0)
                        OVRGazePointer.instance.gameObject.UpdateLayerRecursively(0);
                }
                
                m_scaleAnimator.SetBool(HIGHLIGHT_HASH,true);
                return true;
            }
        }

        
            // Reached only when no collider was hit, so the highlight is cleared.
            m_scaleAnimator.SetBool(HIGHLIGHT_HASH,false);
        

        return false;
    }

    public void Press()
    {
        Vector3 scale = transform.localScale;
        // Fixed 0.75 y scale gives pressed feedback; Reset restores the y value cached in Awake.
        scale.y = .75f;
        transform.localScale = scale;

        // Toggles the state: after Reset the first press makes the button ready and the label
        // offers cancel, and the next press undoes both.
        m_bReady = !m_bReady;

        if(m_bReady)
        {
            MeshAnimator.SetBool(READY_HASH, true);
            m_readyText.SetLocTerm("MNU_Cancel");
        }
        else
        {
            MeshAnimator.SetBool(READY_HASH, false);
            m_readyText.SetLocTerm("MNU_Ready");
        }
    }

    public void Reset()
    {
        m_bReady = false;//leave false so first click sets to ready
        Vector3 scale = transform.localScale;
        scale.y = m_originalScaleY;
        transform.localScale = scale;
    }

    public void TransitionOut()
    {
        // Turns the ready flag on first if it is off, so the out transition always starts from the
        // ready state.
        if (!MeshAnimator.GetBool(READY_HASH))
            MeshAnimator.SetBool(READY_HASH, true);

        MeshAnimator.SetBool(READY_TRANSISSION_OUT, true);
    }

    public void HideButton()
    {
        IsReady = false;
        gameObject.SetActive(false);
        // Label goes back to the ready prompt so the button reads correctly the next time it is
        // shown.
        m_readyText.SetLocTerm("MNU_Ready");
    }

    public void SetAnimatorReadyStatus()
    {
        MeshAnimator.SetBool(READY_HASH,m_bReady);
    }

    public void OnAnimEvent(ReadyButtonAnimBehaviour.AnimEvent evt)
    {
        switch (evt)
        {
            case ReadyButtonAnimBehaviour.AnimEvent.ReadyPressed:
                ButtonAudioPlayer.Play( ButtonAudioPlayer.Hook.Press, m_audioSource, gameObject );
                break;

            case ReadyButtonAnimBehaviour.AnimEvent.UnreadyPressed:
                ButtonAudioPlayer.Play( ButtonAudioPlayer.Hook.Unpress, m_audioSource, gameObject );
                break;

            case ReadyButtonAnimBehaviour.AnimEvent.ReadyScaleOut:
                // Hiding also clears IsReady.
                HideButton();
                break;
            default:
                break;
        }
    }
}
