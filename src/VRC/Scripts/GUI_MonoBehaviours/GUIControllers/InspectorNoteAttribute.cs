using System;

/// <summary>
/// An inspector-only note shown above a field; it has no effect at run time.
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Class, AllowMultiple = true)]
public class InspectorNoteAttribute : Attribute
{
	public readonly string Note;

	public InspectorNoteAttribute(string note)
	{
		Note = note;
	}
}
