/*
 * Inspector-only settings holder with binding flags, a name filter and a depth limit, and no logic
 * of its own.
 */
using System.Reflection;

using UnityEngine;

using Sirenix.OdinInspector;

namespace RALRENOR
{
	public class PrivateViewer : MonoBehaviour
	{
		[EnumToggleButtons]
		public BindingFlags BindingFlags = BindingFlags.Instance | BindingFlags.Public;

		public string Filter = "";

		[InfoBox("MaxDepth is primarily to stop loops and other possibly infinite behaviour (bugs)", InfoMessageType.Info)]
		public int MaxDepth = 5;
	}
}
