/*
 * Measures wall-clock seconds between Start and Stop with DateTime.Now; TimeTaken holds only the
 * last result. Calling Stop without Start measures from the default DateTime.
 */
using System;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

namespace RALRENOR.AI
{
	public class Timer
	{
		private DateTime m_startTime;

		public void Start()
		{
			m_startTime = DateTime.Now;
		}

		public void Stop()
		{
			var ts = DateTime.Now - m_startTime;
			TimeTaken = (float) ts.TotalSeconds;
		}

		public float TimeTaken { get; private set; }
	}
}
