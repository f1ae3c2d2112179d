/*
 * Wraps a reflected field or property as IMemberInfo; any other member kind, such as a method or
 * event, yields null.
 */
using System.Reflection;

namespace RALRENOR
{
	public static class IMemberInfoExt
	{
		public static IMemberInfo ToIMemberInfo(this MemberInfo mi)
		{
			var fi = mi as FieldInfo;
			if (fi != null)
				return new FieldMemberInfo(fi);

			var pi = mi as PropertyInfo;
			if (pi != null)
				return new PropertyMemberInfo(pi);

			return null;
		}
	}
}
