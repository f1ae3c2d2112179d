using UnityEngine;

/// <summary>
/// SetLocTerm and SetLocParam on a text or image component: they act on its GameObject, as the
/// GameObject forms in RALRENOR_GameObjectExtensions do (a Localize component with the term, and
/// name/value pairs on a LocalizationParamsManager).
/// </summary>
public static class LocalizationExtensions
{
	public static void SetLocTerm(this Component component, string term, params object[] parameters)
	{
		component.gameObject.SetLocTerm(term, parameters);
	}

	public static void SetLocParam(this Component component, params object[] parameters)
	{
		component.gameObject.SetLocParam(parameters);
	}
}
