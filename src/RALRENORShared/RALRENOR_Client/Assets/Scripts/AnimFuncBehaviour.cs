/*
 * Runs the passed AnimEventFunc on this component's game object.
 */
using UnityEngine;

public class AnimFuncBehaviour : MonoBehaviour
{
    public void AnimFunc(AnimEventFunc so)
    {
        so.Invoke(gameObject);
    }
}
