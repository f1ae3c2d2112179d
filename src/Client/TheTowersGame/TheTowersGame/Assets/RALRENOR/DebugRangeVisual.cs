/*
 * A Photon-networked behaviour whose instantiate callback defers entirely to the PunBehaviour
 * base.
 */
using UnityEngine;
using Photon;

public class DebugRangeVisual : PunBehaviour
{
	public void Update ()
	{
	}

	public override void OnPhotonInstantiate(PhotonMessageInfo info)
	{
		base.OnPhotonInstantiate(info);
	}
}
