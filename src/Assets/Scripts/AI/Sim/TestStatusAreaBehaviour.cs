/*
 * An empty Odin SerializedMonoBehaviour marked to execute in edit mode.
 */
using Sirenix.OdinInspector;
using UnityEngine;

namespace RALRENOR.AI
{
	[ExecuteInEditMode]
	public class TestStatusAreaBehaviour : SerializedMonoBehaviour
	{
	}
}
