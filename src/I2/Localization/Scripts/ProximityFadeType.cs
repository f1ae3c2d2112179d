using System;
using UnityEngine;

namespace I2.Loc
{
	[Serializable]
	public class ProximityFadeType
	{
		public int Type;
		public float Fade;
		public float AltFade;
	}
}
