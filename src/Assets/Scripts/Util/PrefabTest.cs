/*
 * Empty MonoBehaviour; attaching it adds no behaviour.
 */
using UnityEngine;

namespace RALRENOR
{
	public class PrefabTest : MonoBehaviour
	{
	}
}
