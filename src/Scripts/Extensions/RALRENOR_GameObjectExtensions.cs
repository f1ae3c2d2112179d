/*
 * Extension helpers on GameObject for reaching the parent, reparenting, walking the hierarchy,
 * setting layers, setting up localization and destroying objects. EnsureComponent is the shared
 * get-or-add step. SetLocTerm and SetLocParam use it to attach I2 localization components.
 * SetLocTerm passes any extra arguments on to SetLocParam, which reads them as alternating
 * name/value pairs.
 */
using I2.Loc;
using Sirenix.Utilities;
using UnityEngine;

public static class RALRENOR_GameObjectExtensions
{
	public static GameObject GetParent(this GameObject go)
	{
		Transform parent = go.transform.parent;
		// A root object has no parent Transform, so the method returns null for it.
		if (!parent)
		{
			return null;
		}
		return parent.gameObject;
	}

	public static void ParentButKeepTransform(this GameObject go, GameObject goParent)
	{
        go.transform.SetParent(goParent.transform);
        // SetParent keeps the world position by default, but the reset that follows overwrites it.
        // The object ends at the parent's origin with unit scale and no rotation.
        go.ResetTransform();
	}

    public static void ResetTransform(this GameObject go)
	{
	    go.transform.localPosition = Vector3.zero;
        go.transform.localScale    = Vector3.one;
        go.transform.localRotation = Quaternion.identity;
	}

    public static void ForEachGameObject(this GameObject root, System.Action<GameObject> action)
    {
        root.transform.ForEachTransform(t=> action(t.gameObject));
    }

    public static void ForEach<TComponent>(this GameObject root, System.Action<TComponent> action) where TComponent : Component
    {
        // GetComponentsInChildren also includes the root's own components, and by default it skips
        // inactive children.
        root.GetComponentsInChildren<TComponent>().ForEach(action);
    }
    
    public static void UpdateLayerRecursively(this GameObject go, int layer)
    {
        go.layer = layer;
        // The child count is read once for each level. Recursion then visits every descendant
        // depth-first.
        for (int i = 0, cnt = go.transform.childCount; i < cnt; i++)
        {
            go.transform.GetChild(i).gameObject.UpdateLayerRecursively(layer);
        }
    }

    public static void SetLocTerm(this GameObject textGo, string term, params object[] parameters)
    {
        //localizable text
        textGo.EnsureComponent<Localize>().Term = term;

        if(parameters.Length>0)
            textGo.SetLocParam(parameters);
    }

    public static void SetLocParam(this GameObject textGo, params object[] parameters)
    {
        LocalizationParamsManager paramManager = null;
        // Arguments are read in name/value pairs, and both sides are turned into strings. For
        // example, ("COUNT", 3, "MAX", 10) sets COUNT to "3" and MAX to "10".
        for (var i = 0; i < parameters.Length; i += 2)
        {
            object param    = parameters[i];
            object paramVal = parameters[i + 1];

            // The parameters component is added lazily, only once at least one pair is present.
            if (paramManager == null)
                paramManager = textGo.EnsureComponent<LocalizationParamsManager>();

            paramManager.SetParameterValue(param.ToString(), paramVal.ToString(), true);
        }
    }

    public static TComponent EnsureComponent<TComponent>(this GameObject go) where TComponent : Component
    {
        TComponent item = go.GetComponent<TComponent>();
        // Unity's overloaded bool test also treats a destroyed component as missing, so a new one
        // is added in that case.
        if (!item)
            return go.AddComponent<TComponent>();
        return item;
    }


    /// <summary>
    /// destroy if object is valid, and then set the reference to null
    /// useful for a short hand for this operation.
    /// pass in -1 to destroy immediately, otherwise gameObj will destroy after (t) time)
    /// </summary>
    /// <param name="go"></param>
    public static void DestroyIf(ref GameObject go, float t = -1)
    {
        if (go)
        {
            // Any t of zero or below, including the default -1, uses the plain Destroy, which
            // removes the object at the end of the frame.
            if(t > 0) GameObject.Destroy(go, t);
            else GameObject.Destroy(go);
            // Clearing the caller's variable through ref stops it from pointing at a destroyed
            // object.
            go = null;
        }
    }



}
