using UnityEngine;

/// <summary>
/// A data-driven action that an animation event runs on the animated object (AnimFuncBehaviour.AnimFunc passes
/// the asset named in the event). Each kind of action is a subclass asset.
/// </summary>
public abstract class AnimEventFunc : ScriptableObject
{
    public abstract void Invoke(GameObject go);
}
