namespace RALRENOR.Util
{
	/// <summary>
	/// Debug text helpers: "message".AddDebug("key", value) appends ", key: value".
	/// </summary>
	public static class StringExtensions
	{
		public static string AddDebug(this string message, string key, object value)
		{
			return message + ", " + key + ": " + (value == null ? "null" : value.ToString());
		}
	}
}
