/*
 * Polls chosen public fields or properties of objects and logs whenever a value differs from the
 * one seen on the previous Update. Watch looks the member up by name, trying a field before a
 * property, and drops names that match neither. Update must be called regularly by the owner.
 */
using System.Collections.Generic;
using System.Reflection;

using UnityEngine;

namespace RALRENOR
{
	public class ValueWatcher
	{
		private List<Entry> m_entries;

		private class Entry
		{
			public object Obj;
			public IMemberInfo Member;
			private object m_value;

			/// <summary>
			/// m_value starts as null, so the first check logs a change for any non-null value.
			/// object.Equals compares boxed value types by value.
			/// </summary>
			public void CheckChanged()
			{
				object value = Member.GetValue(Obj);
				if (!object.Equals(value, m_value))
				{
					Debug.Log(Member.Name + " changed from " + m_value + " to " + value);
				}
				m_value = value;
			}
		}

		public ValueWatcher()
		{
			m_entries = new List<Entry>();
		}

		public void Watch(object o, string member)
		{
			Entry e = new Entry();
			e.Obj = o;
			var fi = o.GetType().GetField(member);
			if (fi != null)
			{
				e.Member = new FieldMemberInfo(fi);
			}
			else
			{
				var pi = o.GetType().GetProperty(member);
				if (pi != null)
				{
					e.Member = new PropertyMemberInfo(pi);
				}
			}

			if (e.Member != null)
			{
				m_entries.Add(e);
			}
		}

		public void Update()
		{
			for (int i = 0; i < m_entries.Count; i++)
			{
				m_entries[i].CheckChanged();
			}
		}
	}
}
