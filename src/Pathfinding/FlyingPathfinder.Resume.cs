namespace RALRENOR.Pathfinding
{
	public partial class FlyingPathfinder
	{
		/// <summary>
		/// Takes up the flight toward the destination again after Stop (Update steers while not stopped).
		/// </summary>
		public void Resume()
		{
			m_stopped = false;
		}
	}
}
