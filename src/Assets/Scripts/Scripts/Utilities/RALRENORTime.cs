namespace RALRENOR.Util
{
	/// <summary>
	/// Home of the game's time helpers; DemonLordPathfinder imports it with `using static`, and uses
	/// none of its members yet.
	/// </summary>
	public static class RALRENORTime
	{
	}
}
