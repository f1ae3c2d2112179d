/*
 * Shows queued VR popups one at a time in front of the player's view. Awake registers the static
 * Instance and creates the queue. TriggerPopup and TriggerAchievementPopup hide a popup and add it
 * to the queue. When no popup is active, Update dequeues the next one, positions it, shows it and
 * posts its voice event; on later frames it adds up time until the popup's Duration is passed,
 * then destroys it. m_activePopup and m_timeActive are the only state kept between frames.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RALRENOR;
using RALRENOR.Achievement;
using RALRENOR.UI;
using UnityEngine;

public class VRPopupManager : MonoBehaviour
{
    public static VRPopupManager Instance
    {
        get;
        private set;
    }

    public VRPopup AchievementPopup;

    private Queue<VRPopup> m_messageQueue;
    private VRPopup m_activePopup;
    private float m_timeActive;
    private float m_timeLimit;
    
    public void Awake()
    {
        // A second manager throws here, so the first one to wake stays as Instance.
        if( Instance != null )
        {
            throw new Exception( "More than one VRPopupManager in the scene." );
        }
        
        Instance = this;

        m_messageQueue = new Queue<VRPopup>();
        m_timeActive = 0.0f;
    }

    public void Update()
    {
        // Showing a popup and timing it happen in separate frames, so timing begins on the frame
        // after the popup appears.
        if( m_activePopup == null && m_messageQueue.Count > 0 )
        {
            m_activePopup = m_messageQueue.Dequeue();
            
            _positionPopup( m_activePopup );
            
            m_activePopup.gameObject.SetActive( true );
            m_timeLimit = m_activePopup.Duration;
            
            // The voice plays from the narrator's audio source object if there is one, otherwise
            // from the main camera, otherwise from this manager's own object.
            if( m_activePopup.VoiceEvent.IsNullOrEmpty() == false )
            {
                GameObject narratorObject = gameObject;
                if( Narrator.Instance != null &&
                    Narrator.Instance.AudioSource != null )
                {
                    narratorObject = Narrator.Instance.AudioSource.gameObject;
                }
                else if( Camera.main != null )
                {
                    narratorObject = Camera.main.gameObject;
                }

                AkSoundEngine.PostEvent( m_activePopup.VoiceEvent, narratorObject );
            }
        }
        else if( m_activePopup != null )
        {
            m_timeActive += Time.deltaTime;
            
            // The comparison is strictly greater-than. For example, with Duration 2 and 0.5 s
            // frames, the total reaches 2.0 on the fourth timed frame, which is not over the
            // limit, so the popup is destroyed on the fifth (2.5).
            if( m_timeActive > m_timeLimit )
            {
                // Every popup passed to TriggerPopup is destroyed once it has been shown, so a
                // popup object cannot be queued again afterwards.
                Destroy( m_activePopup.gameObject );
                m_timeActive = 0.0f;
                m_activePopup = null;
            }
        }
    }

    /// <summary>
    /// Puts the popup DistanceFromCamera units along the camera's forward direction after rotating
    /// that direction by CameraAngleAdjust degrees around the camera's right axis. An angle of 0
    /// places it straight ahead. With no local player, the main camera is used and the point is
    /// lowered by 4 units.
    /// </summary>
    public void _positionPopup( VRPopup popup )
    {
        Transform playerCamera;
        Vector3 heightOffset = Vector3.zero;

        if( Player.LocalPlayer == null )
        {
            playerCamera = Camera.main.transform;
            
            heightOffset = new Vector3( 0, -4, 0 );
        }
        else
        {
            playerCamera = Player.LocalPlayer.GetPlayerControllerSetup().CenterEye.transform;            
        }
        
        Vector3 positionOffset = Quaternion.AngleAxis( popup.CameraAngleAdjust, playerCamera.right ) * playerCamera.forward;
        Vector3 targetPosition = playerCamera.transform.position + heightOffset + (positionOffset * popup.DistanceFromCamera);

        popup.transform.position = targetPosition;
    }

    public void TriggerPopup( VRPopup popup )
    {
        // Stays hidden until Update dequeues and positions it.
        popup.gameObject.SetActive( false );
        
        m_messageQueue.Enqueue( popup );
    }

    public void TriggerAchievementPopup( EAchievementId achievementId )
    {
        // Each achievement gets a new copy of the AchievementPopup prefab, which Update destroys
        // after it has been shown.
        VRPopup achievementPopup = Instantiate( AchievementPopup );
        achievementPopup.GetComponent<VRAchievementPopup>().SetupFromAchievement( achievementId );
        
        TriggerPopup( achievementPopup );
    }
}
