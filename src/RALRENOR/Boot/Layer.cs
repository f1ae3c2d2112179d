namespace RALRENOR
{
	/// <summary>
	/// Physics layer ids of the project's layers that code sets directly.
	/// </summary>
	public enum Layer
	{
		// Sight checks cast against this layer (mask 1 << 29, see EntityUtil.SightCheckParams users).
		SightBlockers = 29,
	}
}
