// Stand-in for the Steamworks.NET sample script SteamManager (global namespace): the component that starts
// Steam and pumps its callbacks each frame. Without a Steam client (SteamAPI.RunClient) SteamAPI.Init() fails and
// SteamManager.Initialized stays false; the game treats that as playing without Steam.
using Steamworks;
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    private static SteamManager s_instance;
    private bool m_bInitialized;

    public static bool Initialized
    {
        get { return s_instance != null && s_instance.m_bInitialized; }
    }

    private void Awake()
    {
        if (s_instance != null)
        {
            Destroy(gameObject);
            return;
        }
        s_instance = this;
        m_bInitialized = SteamAPI.Init();
    }

    private void OnDestroy()
    {
        if (s_instance != this)
        {
            return;
        }
        s_instance = null;
        if (m_bInitialized)
        {
            SteamAPI.Shutdown();
        }
        m_bInitialized = false;
    }

    private void Update()
    {
        if (m_bInitialized)
        {
            SteamAPI.RunCallbacks();
        }
    }
}
