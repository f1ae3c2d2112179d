using UnityEngine;

/// <summary>
/// The free-flying spectator camera on the camera rig: while enabled (a player without a seat), the keys fly
/// the rig along the camera's view: WASD or the arrows forward, back and sideways, E and Q up and down, Shift
/// faster. Looking around stays with the controller logic's right-mouse look.
/// </summary>
public class FlyCamController : MonoBehaviour
{
	public float MoveSpeed = 10f;
	public float VerticalSpeed = 5f;
	public float FastMultiplier = 3f;

	private void Update()
	{
		Vector3 move = Vector3.zero;

		float forward = Input.GetAxis("Vertical");
		float sideways = Input.GetAxis("Horizontal");
		float vertical = 0f;
		if (Input.GetKey(KeyCode.E))
		{
			vertical += 1f;
		}
		if (Input.GetKey(KeyCode.Q))
		{
			vertical -= 1f;
		}

		// Without key input the rig is left untouched. The axes are smoothed, so the speed ramps
		// up and down.
		if (forward == 0f && sideways == 0f && vertical == 0f)
		{
			return;
		}

		// Moves along the main camera's axes, or the rig's own when there is no main camera.
		// Vertical motion is always world up.
		Transform view = Camera.main != null ? Camera.main.transform : transform;

		move += view.forward * (forward * MoveSpeed);
		move += view.right * (sideways * MoveSpeed);
		move += Vector3.up * (vertical * VerticalSpeed);

		if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
		{
			// With defaults Shift gives 10 * 3 = 30 units/s forward.
			move *= FastMultiplier;
		}

		transform.position += move * Time.deltaTime;
	}
}
