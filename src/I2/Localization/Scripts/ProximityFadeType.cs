/*
 * Serializable data holder pairing an integer type with two fade values.
 */
using System;
using UnityEngine;

namespace SSTP
{
	[Serializable]
	public class ProximityFadeType
	{
		public int Type;
		public float Fade;
		public float AltFade;
	}
}
