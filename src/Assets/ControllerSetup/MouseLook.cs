using UnityEngine;

/// <summary>
/// The mouse capture of the desktop (non-VR) camera: ControllerLogic creates one and Inits it with the camera
/// rig and the camera, which captures the mouse; the Player releases it on Escape and captures it again on the
/// next click. While captured the cursor is locked to the window and hidden.
/// </summary>
public class MouseLook
{
	public Transform CharacterTransform { get; private set; }
	public Transform CameraTransform { get; private set; }

	public bool CursorLocked { get; private set; }

	public void Init(Transform character, Transform camera)
	{
		CharacterTransform = character;
		CameraTransform = camera;
		SetCursorLock(true);
	}

	public void SetCursorLock(bool value)
	{
		CursorLocked = value;
		if (value)
		{
			Cursor.lockState = CursorLockMode.Locked;
			Cursor.visible = false;
		}
		else
		{
			Cursor.lockState = CursorLockMode.None;
			Cursor.visible = true;
		}
	}
}
