/*
 * Adapts a PropertyInfo to IMemberInfo, so properties are read and written through the same calls
 * as fields. The constructor rejects null.
 */
using System;
using System.Reflection;

using JetBrains.Annotations;

namespace RALRENOR
{
	public class PropertyMemberInfo : IMemberInfo
	{
		public PropertyMemberInfo([NotNull] PropertyInfo pi)
		{
			if (pi == null)
				throw new ArgumentNullException("pi");
			m_pi = pi;
		}

		public string Name { get { return m_pi.Name; } }
		public bool CanWrite { get { return m_pi.CanWrite; } }
		public bool CanRead { get { return m_pi.CanRead; } }
		public Type Type { get { return m_pi.PropertyType; } }

		/// <summary>
		/// Passes null index arguments, so only non-indexed properties can be read or written this
		/// way.
		/// </summary>
		public object GetValue(object o)
		{
			return m_pi.GetValue(o, null);
		}

		public void SetValue(object o, object value)
		{
			m_pi.SetValue(o, value, null);
		}

		private PropertyInfo m_pi;
	}
}
