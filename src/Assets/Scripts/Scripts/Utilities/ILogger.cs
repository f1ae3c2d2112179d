namespace RALRENOR.Util
{
	/// <summary>
	/// A log sink of the AI battle simulation (DebugLogLogger, CachedLogger, FileLogger).
	/// </summary>
	public interface ILogger
	{
		void Log(object o);
	}

	/// <summary>
	/// Adds a postfix to each line that a FileLogger writes.
	/// </summary>
	public interface IFileLogger
	{
	}
}
