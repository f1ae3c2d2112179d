using UnityEngine;

namespace RALRENOR.AI
{
	/// <summary>
	/// Map queries for the AI: status-effect areas and line of sight.
	/// </summary>
	public interface IMapStatusChecker
	{
		bool IsStatusEffect(Vector3 source);

		bool CanSee(Vector3 source, Vector3 dest);
	}
}
