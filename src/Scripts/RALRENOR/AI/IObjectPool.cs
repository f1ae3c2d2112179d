namespace RALRENOR.AI
{
	/// <summary>
	/// Hands out reusable objects so the AI simulation does not allocate per step
	/// (DumbPool, CyclingPool, StaticPool; AICache chooses which).
	/// </summary>
	public interface IObjectPool<T>
	{
		T GetObject();
	}

	/// <summary>
	/// A pool that AICache.ResetStaticPools returns to empty between simulations.
	/// </summary>
	public interface IStaticPool
	{
		void Reset();
	}
}
