using System;

namespace RALRENOR
{
	/// <summary>
	/// A common view of a field or a property (FieldMemberInfo, PropertyMemberInfo) for the
	/// reflection-based debug tools.
	/// </summary>
	public interface IMemberInfo
	{
		string Name { get; }
		bool CanRead { get; }
		bool CanWrite { get; }
		Type Type { get; }
		object GetValue(object o);
		void SetValue(object o, object value);
	}
}
