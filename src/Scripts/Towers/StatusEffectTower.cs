/*
 * Tower type that adds only a StatusEffect reference to be set in the inspector.
 */
using RALRENOR;
using RALRENOR.Entities;
using UnityEngine;
using Photon;

public class StatusEffectTower : Tower
{
	public StatusEffect StatusEffectToUse;
}
