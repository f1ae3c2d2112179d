/*
 * Turns raw input into table-view actions and camera moves for each controller platform: keyboard,
 * joypad, Oculus, SteamVR and the simulator. Each query first tries a gamepad path used in gaze
 * pointer mode on non-keyboard platforms. That path reads Unity's Input while the application has
 * focus and GamepadInputHelper when it does not. The query then falls through to a switch on the
 * platform. Update drives the camera each frame: zoom and height first, then the orbit angle, then
 * a clamp and a placement that keeps the rig on a circle around the world origin, looking inward.
 * A player's comfort settings can replace the orbit speed with their own value, gated by a
 * cooldown.
 */
using RALRENOR;
using UnityEngine;
using VRTK;

/// <summary>
/// Every input query here returns false while Enabled is false.
/// </summary>
public class PlayerControllerLogic : ControllerLogic
{
	#region implemented abstract members of ControllerLogic
	/// <summary>
	/// Reports the primary action. In gaze mode, an unfocused window asks GamepadInputHelper, while
	/// a focused one checks the submit button, the right bumper, or the right trigger at
	/// CONTROLLER_TRIGGER_THRESHOLD or above. If none of these is pressed, the platform switch
	/// still gets a chance.
	/// </summary>
	public override bool IsActionPressed() {
		if (!Enabled) { return false; }

        if (m_controllerSetup.pointerMode == ControllerSetup.PointerMode.Gaze
            && m_controllerPlatform != ControllerSetup.ControllerPlatform.NonVRKeyboard)
        {
            if (!Application.isFocused)
            {
                if (GamepadInputHelper.IsActionPressed())
                {
                    return true;
                }
            }
            else
            {
                float triggerValue = Input.GetAxis("RightTrigger");
                if (Input.GetButton("SubmitOculus") || Input.GetButton("RightBumper") || triggerValue >= CONTROLLER_TRIGGER_THRESHOLD)
                {
                    return true;
                }
            }
        }

		switch (m_controllerPlatform) {
		  case ControllerSetup.ControllerPlatform.NonVRKeyboard:
			return Input.GetMouseButton(0);
		  // The joypad case returns false, so on that platform only the gaze path above can report
		  // the action.
		  case ControllerSetup.ControllerPlatform.NonVRJoypad:
            return false;
		  case ControllerSetup.ControllerPlatform.Oculus:
			// On Oculus, button one on either hand or the right trigger counts.
			return m_leftEvents.buttonOnePressed || m_rightEvents.buttonOnePressed || m_rightEvents.triggerPressed;

		  case ControllerSetup.ControllerPlatform.SteamVR:
			return m_rightEvents.triggerPressed;
		  case ControllerSetup.ControllerPlatform.Simulator:
			return Input.GetMouseButton(0);
		}
		return false;
	}

	public override bool IsSelectPressed() {
		return false;
	}

	/// <summary>
	/// Reports a reset-view request. In gaze mode it is B or Y through GamepadInputHelper when
	/// unfocused, or Fire2 or Jump when focused. Otherwise keyboard and simulator use Return or
	/// Escape, Oculus uses button two on either hand, and SteamVR uses right button two.
	/// </summary>
	public override bool IsResetViewPressed() {
		if (!Enabled) { return false; }

        if (m_controllerSetup.pointerMode == ControllerSetup.PointerMode.Gaze
            && m_controllerPlatform != ControllerSetup.ControllerPlatform.NonVRKeyboard)
        {
            if (!Application.isFocused)
            {
                if (GamepadInputHelper.Get(GamepadInputHelper.GamepadButtons.BUTTON_B)
                    || GamepadInputHelper.Get(GamepadInputHelper.GamepadButtons.BUTTON_Y))
                {
                    return true;
                }
            }
            else if (Input.GetButton("Fire2") || Input.GetButton("Jump"))
            {
                return true;
            }
        }

        switch (m_controllerPlatform) {
		  case ControllerSetup.ControllerPlatform.NonVRKeyboard:
			return (Input.GetKey(KeyCode.Return) || Input.GetKey(KeyCode.Escape));
		  case ControllerSetup.ControllerPlatform.NonVRJoypad:
            return false;
		  case ControllerSetup.ControllerPlatform.Oculus:
			return m_leftEvents.buttonTwoPressed || m_rightEvents.buttonTwoPressed;

		  case ControllerSetup.ControllerPlatform.SteamVR:
			return m_rightEvents.buttonTwoPressed;
		  case ControllerSetup.ControllerPlatform.Simulator:
			return (Input.GetKey(KeyCode.Return) || Input.GetKey(KeyCode.Escape));
		}
		return false;
	}

	/// <summary>
	/// Reports a right-stick direction or press, built from analog axes. Keyboard, joypad and
	/// simulator have no case in the platform switch, so outside the gaze path they return false.
	/// </summary>
	public override bool IsRightStickPressed(ControllerLogic.StickButtons dir) {
		if (!Enabled) { return false; }

        if (m_controllerSetup.pointerMode == ControllerSetup.PointerMode.Gaze
            && m_controllerPlatform != ControllerSetup.ControllerPlatform.NonVRKeyboard)
        {
            float horizontalRight = Input.GetAxis("HorizontalRightAnalog");
            float verticalRight = Input.GetAxis("VerticalRightAnalog");

            if (!Application.isFocused)
            {
                Vector2 rightStickRawAxes = GamepadInputHelper.Get(GamepadInputHelper.GamepadAxis2D.AXIS_RIGHT_ANALOG);
                horizontalRight = rightStickRawAxes.x;
                verticalRight = rightStickRawAxes.y;
            }

            // A direction counts only when its own axis passes the press threshold and the other
            // axis stays inside it, so diagonals report nothing. For a threshold of 0.5, (-0.8,
            // 0.2) gives Left while (-0.8, 0.6) gives nothing. Pressed has no case here.
            switch (dir)
            {
                case StickButtons.Left:
                    if (Mathf.Abs(verticalRight) < VRControls.s_TouchpadPressThreshold 
                        && horizontalRight < -VRControls.s_TouchpadPressThreshold)
                    {
                        return true;
                    }
                    break;
                case StickButtons.Right:
                    if (Mathf.Abs(verticalRight) < VRControls.s_TouchpadPressThreshold 
                        && horizontalRight > VRControls.s_TouchpadPressThreshold)
                    {
                        return true;
                    }
                    break;
                case StickButtons.Up:
                    if (Mathf.Abs(horizontalRight) < VRControls.s_TouchpadPressThreshold 
                        && verticalRight > VRControls.s_TouchpadPressThreshold)
                    {
                        return true;
                    }
                    break;
                case StickButtons.Down:
                    if (Mathf.Abs(horizontalRight) < VRControls.s_TouchpadPressThreshold 
                        && verticalRight < -VRControls.s_TouchpadPressThreshold)
                    {
                        return true;
                    }
                    break;
                default:
                    break;
            }
        }

        // On Oculus, the right touchpad position is read without needing a click, using the press
        // threshold; Pressed is the touchpad click itself.
        switch (m_controllerPlatform) {
		  case ControllerSetup.ControllerPlatform.Oculus:
			switch (dir) {
				case StickButtons.Left:
					float x = m_rightEvents.GetTouchpadAxis().x;
					
					float y = m_rightEvents.GetTouchpadAxis().y;
					if (Mathf.Abs(y) < VRControls.s_TouchpadPressThreshold && x < -VRControls.s_TouchpadPressThreshold) {
						
						return true;
					}
					return false;
				case StickButtons.Right:
					float numr = m_rightEvents.GetTouchpadAxis().x;
					
					float numrb = m_rightEvents.GetTouchpadAxis().y;
					if (Mathf.Abs(numrb) < VRControls.s_TouchpadPressThreshold && numr > VRControls.s_TouchpadPressThreshold) {
						
						return true;
					}
					return false;
				case StickButtons.Up:
					float numu = m_rightEvents.GetTouchpadAxis().x;
					float numub = m_rightEvents.GetTouchpadAxis().y;
					if (Mathf.Abs(numu) < VRControls.s_TouchpadPressThreshold && numub > VRControls.s_TouchpadPressThreshold) {
						
						return true;
					}
					return false;
				case StickButtons.Down:
					float numd = m_rightEvents.GetTouchpadAxis().x;
					float numdb = m_rightEvents.GetTouchpadAxis().y;
					if (Mathf.Abs(numd) < VRControls.s_TouchpadPressThreshold && numdb < -VRControls.s_TouchpadPressThreshold) {
						
						return true;
					}
					return false;
				
				case StickButtons.Pressed:
					if (m_rightEvents.touchpadPressed) { return true; }
					return false;
			}
			return false;
		  // On SteamVR, every case needs the touchpad clicked and uses s_TouchpadThreshold, so the
		  // click position picks the direction. Pressed means a click near the centre, inside the
		  // threshold on both axes.
		  case ControllerSetup.ControllerPlatform.SteamVR:
			switch (dir) {
				case StickButtons.Left:
					if (m_rightEvents.touchpadPressed) {
						float x = m_rightEvents.GetTouchpadAxis().x;
						
						float y = m_rightEvents.GetTouchpadAxis().y;
						if (Mathf.Abs(y) < VRControls.s_TouchpadThreshold && x < -VRControls.s_TouchpadThreshold) {
							
							return true;
						}
					}
					return false;
				case StickButtons.Right:
					if (m_rightEvents.touchpadPressed) {
						float x = m_rightEvents.GetTouchpadAxis().x;
						
						float y = m_rightEvents.GetTouchpadAxis().y;
						if (Mathf.Abs(y) < VRControls.s_TouchpadThreshold && x > VRControls.s_TouchpadThreshold) {
							
							return true;
						}
					}
					return false;
				case StickButtons.Up:
					if (m_rightEvents.touchpadPressed) {
						float x = m_rightEvents.GetTouchpadAxis().x;
						float y = m_rightEvents.GetTouchpadAxis().y;
						if (Mathf.Abs(x) < VRControls.s_TouchpadThreshold && y > VRControls.s_TouchpadThreshold) {
							
							return true;
						}
					}
					return false;
				case StickButtons.Down:
					if (m_rightEvents.touchpadPressed) {
						float x = m_rightEvents.GetTouchpadAxis().x;
						float y = m_rightEvents.GetTouchpadAxis().y;
						if (Mathf.Abs(x) < VRControls.s_TouchpadThreshold && y < -VRControls.s_TouchpadThreshold) {
							
							return true;
						}
					}
					return false;
				case StickButtons.Pressed:
					if (m_rightEvents.touchpadPressed) {
						float x = m_rightEvents.GetTouchpadAxis().x;
						float y = m_rightEvents.GetTouchpadAxis().y;
						if (Mathf.Abs(x) < VRControls.s_TouchpadThreshold && Mathf.Abs(y) < VRControls.s_TouchpadThreshold) {
							
							return true;
						}
					}
					return false;
			}
			return false;
		}
		return false;
	}

	/// <summary>
	/// Left-hand counterpart of the action query. In gaze mode, Unity's left bumper and left
	/// trigger are checked before the focus test. GamepadInputHelper is added only when unfocused.
	/// The joypad has no case, so it returns false outside the gaze path.
	/// </summary>
	public override bool IsChooserWidgetSelected()
	{
		if (!Enabled) { return false; }

        if (m_controllerSetup.pointerMode == ControllerSetup.PointerMode.Gaze
            && m_controllerPlatform != ControllerSetup.ControllerPlatform.NonVRKeyboard)
        {
            float triggerValue = Input.GetAxis("LeftTrigger");
            if (Input.GetButton("LeftBumper") || triggerValue >= CONTROLLER_TRIGGER_THRESHOLD)
            {
                return true;
            }
            if (!Application.isFocused)
            {
                if (GamepadInputHelper.Get(GamepadInputHelper.GamepadButtons.BUTTON_LEFT_BUMPER)
                    || GamepadInputHelper.Get(GamepadInputHelper.GamepadAxis1D.AXIS_LEFT_TRIGGER) >= CONTROLLER_TRIGGER_THRESHOLD)
                {
                    return true;
                }
            }
        }

        switch (m_controllerPlatform) {
		  case ControllerSetup.ControllerPlatform.NonVRKeyboard:
			return Input.GetKey(KeyCode.Backspace);
		  case ControllerSetup.ControllerPlatform.Oculus:
			return m_leftEvents.triggerPressed;

		  case ControllerSetup.ControllerPlatform.SteamVR:
            return m_leftEvents.triggerPressed;

		  case ControllerSetup.ControllerPlatform.Simulator:
			return Input.GetKey(KeyCode.Backspace);
		}
		return false;
	}
	#endregion

	/// <summary>
	/// Picks the orbit speed: the camera controller's CameraSpeed by default, or the player's
	/// TableOrbit when that is positive. In that case moves are blocked while m_cameraCooldownTimer
	/// is above zero. For example, with TableOrbit 45 a held keyboard key turns the view by 45
	/// degrees, then nothing more happens until the timer drops to zero or below.
	/// </summary>
	private void _updateCameraOrbit() {
		if (!Enabled) { return; }

		float camSpeed = m_cameraController.CameraSpeed;
		PlayerProfile player = PlayerProfile.CurrentPlayer;
		if(player != null && player.ComfortSettings.TableOrbit > 0) {
			camSpeed = player.ComfortSettings.TableOrbit;
			
			if(m_cameraCooldownTimer > 0) {
				return;
			}
		}
		// With no current player, the cooldown passed on is 0.
		_updateOrbit(camSpeed, player != null ? player.ComfortSettings.TableOrbitCooldown : 0f);
	}

	/// <summary>
	/// Collects one angle change for this frame and adds it to CurrCameraAngle. Each source assigns
	/// cameraAngleDelta instead of adding to it, so the last matching source wins. The platform
	/// switch overrides the gaze gamepad, and on keyboard the right key overrides the left when
	/// both are held. The change is not scaled by frame time.
	/// </summary>
	private void _updateOrbit(float camSpeed, float tableOrbitCooldown)
	{
		if (!Enabled) { return; }

		float cameraAngleDelta = 0f;
		bool moveCamera = false;

        if (m_controllerSetup.pointerMode == ControllerSetup.PointerMode.Gaze
            && m_controllerPlatform != ControllerSetup.ControllerPlatform.NonVRKeyboard)
        {
            float gamepadAxisRaw = Input.GetAxis("HorizontalJoypad");

            if (!Application.isFocused)
            {
                gamepadAxisRaw = GamepadInputHelper.Get(GamepadInputHelper.GamepadAxis2D.AXIS_LEFT_ANALOG).x;
            }
            
            // Pushing the stick right gives a negative change, the same direction as the right key
            // below.
            if (Mathf.Abs(gamepadAxisRaw) > VRControls.s_TouchpadThreshold)
            {
                cameraAngleDelta = -camSpeed * gamepadAxisRaw;
                moveCamera = true;
            }
        }

		switch (m_controllerPlatform) {
		  case ControllerSetup.ControllerPlatform.NonVRKeyboard:
			if(Input.GetKey(LocalSettings.KeyMappingData.GetKeyForSemantic(KeyMappingsData.KeySemantic.CamMoveLeft))) {
				cameraAngleDelta = camSpeed;
            	moveCamera = true;
			}
			if(Input.GetKey(LocalSettings.KeyMappingData.GetKeyForSemantic(KeyMappingsData.KeySemantic.CamMoveRight))) {
        		cameraAngleDelta = -camSpeed;
				moveCamera = true;
        	}
		  break;
		  case ControllerSetup.ControllerPlatform.NonVRJoypad:
		    if (Mathf.Abs(Input.GetAxis("HorizontalJoypad")) > VRControls.s_TouchpadThreshold)
        	{
          		// Unlike the gaze path, the joypad case keeps the axis sign.
          		cameraAngleDelta = camSpeed * Input.GetAxis("HorizontalJoypad");
				moveCamera = true;
        	}
		  break;
		  case ControllerSetup.ControllerPlatform.Oculus:
			if(OVRInput.Get(OVRInput.Button.DpadLeft)) {
				cameraAngleDelta = camSpeed;
            	moveCamera = true;
			}
			if(OVRInput.Get(OVRInput.Button.DpadRight)) {
				cameraAngleDelta = -camSpeed;
        		moveCamera = true;
        	} 
		    // The left touchpad is read after the D-pad, so any sideways push past the threshold
		    // replaces a D-pad turn.
		    Vector2 axis = m_leftEvents.GetTouchpadAxis();
		    if (Mathf.Abs(axis.x) > VRControls.s_TouchpadThreshold) {
				cameraAngleDelta = -camSpeed * axis.x;
				moveCamera = true;
		    }
		  break;
		  case ControllerSetup.ControllerPlatform.SteamVR:
			if(m_leftEvents.touchpadPressed) {
				Vector2 touchpadAxis = m_leftEvents.GetTouchpadAxis();
			    // SteamVR needs the left touchpad clicked and uses its own rotate threshold rather
			    // than s_TouchpadThreshold.
			    if (Mathf.Abs (touchpadAxis.x) > VRControls.s_TouchpadRotateThresholdVive) {
					cameraAngleDelta = -camSpeed * touchpadAxis.x;
					moveCamera = true;
			    }
			}
		    break;
		  case ControllerSetup.ControllerPlatform.Simulator:
		    break;
		}

		// Each applied move resets the cooldown timer that _updateCameraOrbit checks.
		if(moveCamera == true) {
			CurrCameraAngle = CurrCameraAngle + cameraAngleDelta;
			m_cameraCooldownTimer = tableOrbitCooldown;
		}
	}

	/// <summary>
	/// Runs zoom with CameraZoomSpeed and height with CameraUpDownSpeed. Both only edit the
	/// controller's stored radius and height, which _updatePosition later clamps and applies.
	/// </summary>
	public void _updateMotion() {
		if (!Enabled) { return; }

		float cameraMotionSpeed = m_cameraController.CameraUpDownSpeed;
		_updateInOut(m_cameraController.CameraZoomSpeed);
		_updateHeight(cameraMotionSpeed);
	}

	/// <summary>
	/// Changes CameraRadius, the rig's distance from the origin. Sources add together, so the gaze
	/// gamepad and platform input combine. A negative total moves the rig in, as the forward key
	/// does. Example: camSpeed 2, stick y 0.5 and dampener 0.1 give 2 * -0.5 * 0.1 = -0.1, bringing
	/// the rig 0.1 closer that frame.
	/// </summary>
	private void _updateInOut(float camSpeed)
	{
		if (!Enabled) { return; }

		float cameraMotionDelta = 0f;
		bool moveCamera = false;

        if (m_controllerSetup.pointerMode == ControllerSetup.PointerMode.Gaze
            && m_controllerPlatform != ControllerSetup.ControllerPlatform.NonVRKeyboard)
        {
            float gamepadAxis = Input.GetAxis("VerticalJoypad");

            if (!Application.isFocused)
            {
                gamepadAxis = GamepadInputHelper.Get(GamepadInputHelper.GamepadAxis2D.AXIS_LEFT_ANALOG).y;
            }

            if (Mathf.Abs(gamepadAxis) > VRControls.s_TouchpadThreshold)
            {
                cameraMotionDelta += camSpeed * -gamepadAxis * m_cameraController.CameraMotionDampener;
                moveCamera = true;
            }
        }

		switch (m_controllerPlatform) {
		  case ControllerSetup.ControllerPlatform.NonVRKeyboard:
			if(Input.GetKey(LocalSettings.KeyMappingData.GetKeyForSemantic(KeyMappingsData.KeySemantic.CamMoveForward))) {
				cameraMotionDelta = cameraMotionDelta - camSpeed;
          		moveCamera = true;
			}
			if(Input.GetKey(LocalSettings.KeyMappingData.GetKeyForSemantic(KeyMappingsData.KeySemantic.CamMoveBackward))) {
				cameraMotionDelta = cameraMotionDelta + camSpeed;
          		moveCamera = true;
        	}
		  break;
		  case ControllerSetup.ControllerPlatform.NonVRJoypad:
		    if (Mathf.Abs(Input.GetAxis("VerticalJoypad")) > VRControls.s_TouchpadThreshold)
        	{
        		cameraMotionDelta = cameraMotionDelta + (camSpeed * Input.GetAxis("VerticalJoypad"));
          		moveCamera = true;
        	}
		  break;
		  case ControllerSetup.ControllerPlatform.Oculus:
			Vector2 axis = m_leftEvents.GetTouchpadAxis();
    	    if (Mathf.Abs(axis.y) > VRControls.s_TouchpadThreshold) {
				cameraMotionDelta += camSpeed * -axis.y * m_cameraController.CameraMotionDampener;
          		moveCamera = true;
		    }
		  break;
		  case ControllerSetup.ControllerPlatform.SteamVR:
			if(m_leftEvents.touchpadPressed) {
				float touchX = m_leftEvents.GetTouchpadAxis().x;
				float touchY = m_leftEvents.GetTouchpadAxis().y;
				// SteamVR needs a click, and TouchpadWithinThreshold can still reject the touch
				// when it leans sideways.
				if (TouchpadWithinThreshold(touchX, touchY)) {
					cameraMotionDelta += camSpeed * -touchY * m_cameraController.CameraMotionDampener;
					moveCamera = true;
		    	}
			}
		    break;
		  case ControllerSetup.ControllerPlatform.Simulator:
		    break;
		}

		if(moveCamera == true) {
			// No clamp is applied here; _updatePosition keeps the radius between 2 and 30.
			m_cameraController.CameraRadius += cameraMotionDelta;
		}
	}

	/// <summary>
	/// Raises or lowers CameraHeight, and does nothing when the controller has no VRControls.
	/// Sources add together, and the total is scaled by Time.unscaledDeltaTime, making the speed
	/// per second and independent of time scale. Example: camSpeed 3 with E held at 60 frames per
	/// second adds 3 / 60 = 0.05 per frame.
	/// </summary>
	private void _updateHeight(float camSpeed)
	{
		if (!Enabled) { return; }

		if (m_cameraController.VRControls == null) { return; }

		float cameraMotionVDelta = 0f;
		bool moveCamera = false;

        if (m_controllerSetup.pointerMode == ControllerSetup.PointerMode.Gaze
            && m_controllerPlatform != ControllerSetup.ControllerPlatform.NonVRKeyboard)
        {
            float gamepadAxis = Input.GetAxis("VerticalRightAnalog");

            if (!Application.isFocused)
            {
                gamepadAxis = GamepadInputHelper.Get(GamepadInputHelper.GamepadAxis2D.AXIS_RIGHT_ANALOG).y;
            }

            if (Mathf.Abs(gamepadAxis) > VRControls.s_TouchpadThreshold)
            {
                cameraMotionVDelta += camSpeed * gamepadAxis * m_cameraController.CameraMotionDampener;
                moveCamera = true;
            }
        }

		switch (m_controllerPlatform) {
		  case ControllerSetup.ControllerPlatform.NonVRKeyboard:
			// Height uses fixed keys rather than the key mapping used for orbit and zoom.
			if(Input.GetKey(KeyCode.E) || Input.GetKey(KeyCode.UpArrow)) {
				cameraMotionVDelta = cameraMotionVDelta + camSpeed;
          		moveCamera = true;
			}
			if(Input.GetKey(KeyCode.Q) || Input.GetKey(KeyCode.DownArrow)) {
				cameraMotionVDelta = cameraMotionVDelta - camSpeed;
          		moveCamera = true;
        	}
		  break;
		  case ControllerSetup.ControllerPlatform.NonVRJoypad:
		    if (Mathf.Abs(Input.GetAxis("VerticalJoypad")) > VRControls.s_TouchpadThreshold)
        	{
          		cameraMotionVDelta = cameraMotionVDelta + (camSpeed * Input.GetAxis("VerticalJoypad"));
          		moveCamera = true;
        	}
		  break;
		  case ControllerSetup.ControllerPlatform.Oculus:
			if(OVRInput.Get(OVRInput.Button.DpadUp)) {
				cameraMotionVDelta = cameraMotionVDelta + (0.1f);
          		moveCamera = true;
			}
			if(OVRInput.Get(OVRInput.Button.DpadDown)) {
				cameraMotionVDelta = cameraMotionVDelta - camSpeed;
          		moveCamera = true;
        	}

			// The right touchpad is filtered through TouchpadWithinThreshold, like the SteamVR
			// cases.
			Vector2 axis = m_rightEvents.GetTouchpadAxis();

			if (TouchpadWithinThreshold(axis.x, axis.y))
			{
				cameraMotionVDelta += camSpeed * axis.y * m_cameraController.CameraMotionDampener;
				moveCamera = true;
			}
		  break;
		  case ControllerSetup.ControllerPlatform.SteamVR:
			if(m_rightEvents.touchpadPressed) {
				float touchX = m_rightEvents.GetTouchpadAxis().x;
				float touchY = m_rightEvents.GetTouchpadAxis().y;
				if (TouchpadWithinThreshold(touchX, touchY)) {
					cameraMotionVDelta += camSpeed * touchY * m_cameraController.CameraMotionDampener;
					moveCamera = true;
		    	}
			}
		    break;
		  case ControllerSetup.ControllerPlatform.Simulator:
		    break;
		}

		if(moveCamera == true) {
			m_cameraController.CameraHeight += (cameraMotionVDelta * Time.unscaledDeltaTime);
		}
	}

	/// <summary>
	/// Accepts a touchpad reading as a vertical move. The y axis must pass s_TouchpadThreshold, and
	/// when the current player has TableOrbit above zero, x must also stay inside it. For a
	/// threshold of 0.5 and a reading of (0.7, 0.8), the result is true without TableOrbit and
	/// false with it.
	/// </summary>
	protected bool TouchpadWithinThreshold(float xAxis, float yAxis) {
		bool withinThreshold = true;
		bool XwithinThreshold = Mathf.Abs (yAxis) > VRControls.s_TouchpadThreshold;

		PlayerProfile player = PlayerProfile.CurrentPlayer;
		if(player != null) {
			if(player.ComfortSettings.TableOrbit > 0) {
				withinThreshold = Mathf.Abs (xAxis) < VRControls.s_TouchpadThreshold;
			}
		}

		return withinThreshold && XwithinThreshold;
	}

    /// <summary>
    /// Puts the rig into this controller's default state: the rig arrow hidden, a straight pointer,
    /// pointers unbound from VRTK buttons, and any FlyCamController on the camera disabled.
    /// </summary>
    public override void SetDefaults()
    {
		m_cameraController.HidePlayerRigArrow();
		_swapToStraightPointer();
		_setPointerDefault();
		if (m_cameraController.GetComponent<FlyCamController>() != null)
		{
			m_cameraController.GetComponent<FlyCamController>().enabled = false;
		}
    }

    /// <summary>
    /// Maps unset and left bezier modes to LeftHand, and RightHand or right bezier to RightHand.
    /// Gaze and LeftHand are left unchanged.
    /// </summary>
    private void _swapToStraightPointer() {
		ControllerSetup setup = m_controllerSetup;
		if (setup.pointerMode == ControllerSetup.PointerMode.Unset || setup.pointerMode == ControllerSetup.PointerMode.LeftHandBezier)
		{
			setup.SwitchPointerMode (ControllerSetup.PointerMode.LeftHand);
			return;
		}
		if (setup.pointerMode == ControllerSetup.PointerMode.RightHand || setup.pointerMode == ControllerSetup.PointerMode.RightHandBezier)
		{
			setup.SwitchPointerMode (ControllerSetup.PointerMode.RightHand);
		}
	}

    /// <summary>
    /// Turns off teleport on both pointers and binds neither activation nor selection to a button.
    /// </summary>
    private void _setPointerDefault() {
		m_leftPointer.enableTeleport = false;
		m_leftPointer.activationButton = VRTK_ControllerEvents.ButtonAlias.Undefined;
		m_leftPointer.holdButtonToActivate = false;
		m_leftPointer.selectionButton = VRTK_ControllerEvents.ButtonAlias.Undefined;
		m_rightPointer.enableTeleport = false;
		m_rightPointer.activationButton = VRTK_ControllerEvents.ButtonAlias.Undefined;
		m_rightPointer.holdButtonToActivate = false;
		m_rightPointer.selectionButton = VRTK_ControllerEvents.ButtonAlias.Undefined;
	}

	/// <summary>
	/// Runs after the base update. EnableResetView is set again every frame. With VR disabled, only
	/// the non-VR camera update runs, and it runs even while Enabled is false. Otherwise, motion
	/// and orbit edit the stored radius, height and angle before _updatePosition turns them into a
	/// transform, so placement reflects this frame's input.
	/// </summary>
	public override void Update() {
		base.Update ();
        
		if (m_cameraController.VRControls != null) { m_cameraController.VRControls.EnableResetView = true; }
		if(m_cameraController.DisableVR == true) {
			_updatePosRotNonVRCamera();
			return;
		}
		if (!Enabled) { return; }
		_updateMotion ();
		_updateCameraOrbit ();
		_updatePosition ();
	}

	/// <summary>
	/// Clamps height to 0 through 30 and radius to 2 through 30, then places the rig when
	/// VRControls exists.
	/// </summary>
	private void _updatePosition() {
		if (!Enabled) { return; }

		if (m_cameraController.CameraHeight < 0f) { m_cameraController.CameraHeight = 0f; }
		if (m_cameraController.CameraHeight >= 30f) { m_cameraController.CameraHeight = 30f; }
		if (m_cameraController.CameraRadius < 2f) { m_cameraController.CameraRadius = 2f; }
		if (m_cameraController.CameraRadius >= 30f) { m_cameraController.CameraRadius = 30f; }

		if(m_cameraController.VRControls != null) {
			// Example: angle 90 and radius 5 turn (0, 0, 5) into (5, 0, 0), and y then becomes the
			// height.
			Vector3 vpos = Vector3.forward * m_cameraController.CameraRadius;
			vpos = Quaternion.Euler(0,CurrCameraAngle,0) * vpos;
			vpos.y = m_cameraController.CameraHeight;

			// VRControls.CameraDelta, turned by the orbit angle minus 180 degrees, is subtracted
			// from the orbit point to give the rig position.
			Vector3 delta = Quaternion.Euler(0,CurrCameraAngle-180,0) *  m_cameraController.VRControls.CameraDelta;
			Vector3 pos = vpos  - delta;
			m_cameraController.transform.position = pos;

			// The rig faces the origin in the ground plane, then is turned by the negative of
			// m_cameraAngleDelta. At angle 0, radius 5 and m_cameraAngleDelta 0, the look
			// direction is (0, 0, -1).
			Vector3 lookat = (Vector3.zero) - new Vector3(vpos.x,0,vpos.z);
			m_cameraController.transform.forward = Quaternion.Euler(0,-m_cameraAngleDelta,0) * lookat.normalized;
		}
	}
}
