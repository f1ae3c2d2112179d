using UnityEngine;

namespace RALRENOR
{
	/// <summary>
	/// A camera anchor for the desktop (non-VR) camera: its transform is the pose the camera moves to. The anchors
	/// are linked: the per-seat tower views form a ring (Prev, Next, and Inverse for the view from the other side,
	/// cycled with the PrevView, NextView and TowerToggle keys), and the realm's points of interest form the
	/// fly-in path, whose stops with GoToNextPOIOnDone set pass straight on to the next.
	/// </summary>
	public class CameraPosition : MonoBehaviour
	{
		/// <summary>The next view in the ring or path (null at the end of a path).</summary>
		public CameraPosition Next;

		/// <summary>The previous view in the ring or path (null at the start of a path).</summary>
		public CameraPosition Prev;

		/// <summary>The view of the same place from the opposite side.</summary>
		public CameraPosition Inverse;

		/// <summary>The tower this view looks at.</summary>
		public Transform TowerPos;

		/// <summary>When the camera reaches this stop it moves on to the next one by itself.</summary>
		public bool GoToNextPOIOnDone;

		/// <summary>A lerp curve and time for moves that leave this stop; null for the default ones.</summary>
		public ControllerNonVROptionalPOILerpSettings OptionalLerpSettings;
	}
}
