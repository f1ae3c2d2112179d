/*
 * A projectile tower that marks itself as a PestilenceLauncher entity on Awake.
 */
using RALRENOR.Units.Data;
using UnityEngine;

namespace RALRENOR
{
	public class PestilenceLauncher : ProjectileTower
	{
		public override void Awake()
		{
			base.Awake();
			_setType(EntityType.PestilenceLauncher);
		}
	}
}
