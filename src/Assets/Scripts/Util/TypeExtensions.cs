using System;
using System.Linq;
using System.Reflection;

namespace RALRENOR
{
	public static class TypeExtensions
	{
		//
		// This stuff intentionally works with a single IMemberInfo concept since defining
		// FieldMemberInfo and PropertyMemberInfo with very similar APIs is not nice.
		//
		public static IMemberInfo[] GetMemberInfos(this Type type, BindingFlags flags)
		{
			return type.GetMembers(flags).Select(_toIMemberInfo).ToArray();
		}

		/// <summary>
		/// Searches public members only. When several match, such as overloads, the first one is
		/// used.
		/// </summary>
		public static IMemberInfo GetMemberInfo(this Type type, string name)
		{
			var members = type.GetMember(name);
			if (members.Length > 0)
			{
				return _toIMemberInfo(members[0]);
			}
			else
			{
				return null;
			}
		}

		private static IMemberInfo _toIMemberInfo(MemberInfo mi)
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
