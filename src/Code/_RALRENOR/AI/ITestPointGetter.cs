using System.Collections.Generic;
using UnityEngine;

namespace RALRENOR.AI
{
	/// <summary>
	/// Supplies the map points that the editor's AI map tools evaluate for a god (AIMapTestData.TestPointType).
	/// </summary>
	public interface ITestPointGetter
	{
		List<Vector3> GetPoints(IGod god);
	}
}
