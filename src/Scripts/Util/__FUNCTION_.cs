using System.Diagnostics;
using System.Runtime.CompilerServices;

/// <summary>
/// The name of the calling method, for log text: "#TAG#" + __FUNCTION_._ + " message".
/// </summary>
public static class __FUNCTION_
{
	public static string _
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			StackFrame frame = new StackFrame(1, false);
			System.Reflection.MethodBase method = frame.GetMethod();
			if (method == null)
			{
				return "";
			}
			return method.DeclaringType != null ? method.DeclaringType.Name + "." + method.Name : method.Name;
		}
	}
}
