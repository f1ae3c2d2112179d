namespace RALRENOR
{
	/// <summary>
	/// Turns animator parameter names into hashes, and NavMesh agent-type and area names into ids and masks
	/// (UnityHashProvider; reached through GlobalProviders.GetHashProvider()).
	/// </summary>
	public interface IHashProvider
	{
		int GetAnimHash(string s);
		string HashToString(int hash);
		int GetNavAgentID(string s);
		int GetNavAreaMask(string s);
	}
}
