/*
 * Builds a text dump of an object's fields and properties through reflection, for debug output.
 * Non-null field values are expanded recursively with deeper indentation while depth is below
 * maxDepth. Properties are listed at one level only, and obsolete ones are skipped.
 */
using UnityEngine;
using System.Reflection;
using System;

public static class ObjectExtensions
{
	public static string ToDebugString(this object o, BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static, int maxDepth = 1)
	{
		// Starts at depth 1, so the default maxDepth of 1 lists members without expanding field
		// values; o must be non-null.
		return o._toDebugString(flags, 1, maxDepth);
	}
	public static string MembersString(this object o, BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static, int maxDepth = 1)
	{
		return _membersString(o, flags, 1, maxDepth);
	}

	private static string _toDebugString(this object o, BindingFlags flags, int depth, int maxDepth)
	{
		return "<b>" + o + "</b>\n" + _membersString(o, flags, depth, maxDepth);
	}
	private static string _membersString(object o, BindingFlags flags, int depth, int maxDepth)
	{
		string s = "";
		FieldInfo[] fs = o.GetType().GetFields(flags);
		for (int i = 0; i < fs.Length; ++i)
		{
			FieldInfo f = fs[i];

			object val = f.GetValue(o);
			// Indents one space per depth level.
			s += new String(' ', depth) + f.Name + ": " + val + "\n";
			if (depth < maxDepth && val != null) {
				s += _toDebugString (val, flags, depth+1, maxDepth)+"\n";
			}
		}
		PropertyInfo[] ps = o.GetType().GetProperties(flags);
		for (int i = 0; i < ps.Length; ++i)
		{
			PropertyInfo p = ps[i];
			if (p.GetCustomAttributes(typeof(ObsoleteAttribute), true).Length > 0)
			{
				continue;
			}
			// Getters that throw, including indexers called without arguments, show the exception
			// text in place of a value.
			try
			{
				s += " " + p.Name + ": " + p.GetValue(o, null) + "\n";
			}
			catch (Exception ex)
			{
				s += " " + p.Name + ": " + ex + "\n";
			}
		}
		return s;
	}
}
