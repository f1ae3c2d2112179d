// Stand-in for Photon PUN (classic 1.x): ServerSettings, the PhotonServerSettings asset (app ids kept).
using UnityEngine;

/// <summary>
/// Only ChatAppID here; PUN's asset also holds AppID and server settings.
/// </summary>
public class ServerSettings : ScriptableObject
{
    public string ChatAppID = string.Empty;
}
