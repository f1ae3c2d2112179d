// Stand-in for the SteamVR plugin (1.x): the controller manager, tracked objects and controller render models.
// No SteamVR runtime or headset is present: nothing is tracked and no model is loaded.
using UnityEngine;

public class SteamVR_ControllerManager : MonoBehaviour
{
}

public class SteamVR_TrackedObject : MonoBehaviour
{
}

public class SteamVR_RenderModel : MonoBehaviour
{
    /// <summary>Reloads the controller model from the runtime; no runtime, so nothing is loaded.</summary>
    public void UpdateModel(bool force = false)
    {
    }
}
