/*
 * Formats a whole number of seconds as minutes and zero-padded seconds for display.
 */
namespace RALRENOR.Util
{
	public static class TimeUtil
	{
		/// <summary>Seconds as "m:ss", e.g. 95 -> "1:35".</summary>
		public static string GetMinutesSecondsString(int seconds)
		{
			// Negative input shows as "0:00".
			if (seconds < 0)
			{
				seconds = 0;
			}
			return string.Format("{0}:{1:00}", seconds / 60, seconds % 60);
		}
	}
}
