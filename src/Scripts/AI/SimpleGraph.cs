using System.Collections.Generic;
using System.Text;
using RALRENOR.Util;
using UnityEngine;

namespace RALRENOR.AI
{
	/// <summary>
	/// Prints the values plotted on the debug Graph (its channels, e.g. the AI's timings) as a table that pastes
	/// into a spreadsheet: one column per channel, one row per sample, oldest first, with the sample's time.
	/// </summary>
	public class SimpleGraph
	{
		private readonly float m_sampleInterval;

		/// <param name="sampleInterval">Seconds between two samples of a channel.</param>
		public SimpleGraph(float sampleInterval)
		{
			m_sampleInterval = sampleInterval;
		}

		public void PrintForSpreadsheet()
		{
			var channels = new List<Channel>(Graph.Channels.Values);

			var sb = new StringBuilder();
			sb.Append("time");
			for (int c = 0; c < channels.Count; ++c)
			{
				sb.Append('\t').Append(channels[c].Name);
			}
			sb.Append('\n');

			// Channel.Data holds the newest sample at 0; skip the oldest rows that no channel has filled yet.
			int rows = 0;
			for (int c = 0; c < channels.Count; ++c)
			{
				var data = channels[c].Data;
				for (int i = data.Length - 1; i >= rows; --i)
				{
					if (data[i] != 0)
					{
						rows = i + 1;
						break;
					}
				}
			}

			for (int i = rows - 1; i >= 0; --i)
			{
				sb.Append(((rows - 1 - i) * m_sampleInterval).ToString(System.Globalization.CultureInfo.InvariantCulture));
				for (int c = 0; c < channels.Count; ++c)
				{
					var data = channels[c].Data;
					float value = i < data.Length ? data[i] : 0;
					sb.Append('\t').Append(value.ToString(System.Globalization.CultureInfo.InvariantCulture));
				}
				sb.Append('\n');
			}

			Debug.Log(sb.ToString());
		}
	}
}
