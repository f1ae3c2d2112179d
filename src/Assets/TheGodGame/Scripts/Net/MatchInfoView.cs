/*
 * Declares a Photon network behaviour that adds nothing to its base class.
 */
using RALRENOR;
using RALRENOR.GameStates;
using UnityEngine;

public class MatchInfoView : Photon.PunBehaviour
{
}
