// Stand-in for Photon PUN (classic 1.x): PhotonHandler, the hidden MonoBehaviour PUN adds to the scene to
// run each frame; here it delivers the queued answers of the in-process server.
using UnityEngine;

internal class PhotonHandler : MonoBehaviour
{
    private static PhotonHandler s_instance;

    internal static void Ensure()
    {
        if (s_instance != null)
        {
            return;
        }
        GameObject go = new GameObject("PhotonMono");
        DontDestroyOnLoad(go);
        s_instance = go.AddComponent<PhotonHandler>();
    }

    private void Update()
    {
        PhotonNetwork.Server.Pump();
    }

    private void OnDestroy()
    {
        if (s_instance == this)
        {
            s_instance = null;
        }
    }
}
