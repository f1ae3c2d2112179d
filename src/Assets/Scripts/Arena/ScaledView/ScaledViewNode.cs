/*
 * Makes an observation node that the spectating local player can point at to enter the scaled
 * view. Each frame the node hides itself if the player is not spectating. It grows to
 * HighlightScale while the player's pointer ray hits any of its colliders. When the spectator
 * action is pressed on a highlighted node outside the results and arena-change states, it asks
 * ScaledViewManager to enter at this node's position with scale 0.02 and its own CameraPosition.
 */
using RALRENOR;
using RALRENOR.Net;
using UnityEngine;

namespace RALRENOR
{
public class ScaledViewNode : MonoBehaviour {

    public float HighlightScale = 1.4f;

    private Collider[] m_aColliders;

    public void Awake() 
    {
        // Collected once, so colliders added later are never tested.
        m_aColliders = GetComponentsInChildren<Collider>();
    }

    public void Update() 
    {
        // Deactivate self so that the observation node doesn't show to the local player if player is not spectating
        if (!Player.LocalPlayer) { return; }
        if (!Player.LocalPlayer.IsSpectating) {
            // The rest of this frame still runs after deactivation.
            gameObject.SetActive(false);
        }

        bool isHighlighted = IsHighlighted();
		if (isHighlighted) {
            transform.localScale = Vector3.one * HighlightScale;            
        } else {
            transform.localScale = Vector3.one;
        }

        if (!Player.LocalPlayer.IsSpectatorActionPressed() || !isHighlighted ||
            GameManager.Instance == null ||
            GameManager.Instance.GameState == GameManager.State.Results ||
            GameManager.Instance.GameState == GameManager.State.ChangingArenas
            ) { return;}
        
        ScaledViewManager.Instance.EnterScaledView( 0.02f, transform.position, GetComponent<CameraPosition>() );
    }

    public bool IsHighlighted() {
        if( BootstrapMainUI.Instance.NoInput ) 
        {
            return false;
        }

        Ray ptrRay = Player.LocalPlayer.GetInputPointerRay(false);
        for( int i = 0; i < m_aColliders.Length; i++ ) {
            RaycastHit hit;
            // Only hits within 100 units count, and the first collider hit ends the search.
            if( m_aColliders[i].Raycast( ptrRay, out hit, 100 ) )
            {
                if (BootstrapMainUI.Instance.isVRMode) {
                    // In VR the gaze cursor is placed on the hit and moved to layer 0 so it shows.
                    OVRGazePointer.instance.SetCursorStartDest(ptrRay.origin, hit.point, hit.normal);
                    OVRGazePointer.instance.RequestShow();

                    if (OVRGazePointer.instance.gameObject.layer != 0) {
                        OVRGazePointer.instance.gameObject.UpdateLayerRecursively(0);
                    }
                }

                return true;
            }
        }

        return false;
    }
}
}
