/*
 * Follow component that runs a check once after each enable: if it is following any transform not
 * named PointerAttach, it resets the controller setup's pointer mode and clears both cached
 * transforms.
 */
using UnityEngine;
using VRTK;

public class RALRENOR_TransformFollow : VRTK_TransformFollow
{
    private bool m_wasReEnabled;
    public void ClearCacheTransforms()
    {
        transformToFollow = null;
        transformToChange = null;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        m_wasReEnabled = true;
    }
    
    public void Update()
    {
        base.Update();
        if (m_wasReEnabled && transformToFollow && transformToFollow.name != "PointerAttach")
        {
            FindObjectOfType<ControllerSetup>().ResetPointerMode();
            ClearCacheTransforms();
            m_wasReEnabled = false;
        }
    }
}
