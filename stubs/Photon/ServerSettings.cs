// Stand-in for Photon PUN (classic 1.x): ServerSettings, the PhotonServerSettings asset (app ids kept).
using UnityEngine;

public class ServerSettings : ScriptableObject
{
    public string AppID = string.Empty;
    public string VoiceAppID = string.Empty;
    public string ChatAppID = string.Empty;
    public bool JoinLobby;
    public PhotonLogLevel PunLogging = PhotonLogLevel.ErrorsOnly;
    public ExitGames.Client.Photon.DebugLevel NetworkLogging = ExitGames.Client.Photon.DebugLevel.ERROR;
}
