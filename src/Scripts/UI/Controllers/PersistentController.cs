/*
 * Counts TimeToStayFor down each frame while StaysForTime is set, and ShouldClose turns true once
 * it reaches zero or below.
 */
using UnityEngine;

namespace RALRENOR.UI.Controllers
{
	public class PersistentController : Controller
	{
		public float TimeToStayFor = 5.0f;

		public bool StaysForTime=false;

		public virtual bool ShouldClose()
		{
			return StaysForTime && TimeToStayFor <= 0;
		}

		public override void Update()
		{
			base.Update();
			if (StaysForTime&&TimeToStayFor>0)
			{
				TimeToStayFor -= Time.deltaTime;
			}
		}
	}
}
