// Stand-in for Photon Voice (classic, for PUN 1.x): PhotonVoiceNetwork (the voice client that follows the
// PUN room), PhotonVoiceRecorder and PhotonVoiceSpeaker, and AudioUtil's level meter. No audio and no
// network: the state and the switches are kept; there is no microphone, so levels are 0 and nothing plays.
using UnityEngine;

namespace ExitGames.Client.Photon.Voice
{
    public static class AudioUtil
    {
        /// <summary>Level meter of a recorder.</summary>
        public interface ILevelMeter
        {
            float CurrentPeakAmp { get; }
        }

        /// <summary>Meter over the samples it is given; with no microphone it is never given any.</summary>
        internal class LevelMeter : ILevelMeter
        {
            private float m_peak;

            public float CurrentPeakAmp
            {
                // Stays 0 in this stub because no samples ever reach it; in Photon Voice it
                // follows the microphone input.
                get { return m_peak; }
            }
        }
    }
}

/// <summary>The voice client: it joins the voice room of the PUN room the local player is in.</summary>
public class PhotonVoiceNetwork : MonoBehaviour
{
    private static ClientState s_state = ClientState.PeerCreated;
    private static string s_roomName;

    /// <summary>Joins the voice room of the current PUN room (offline mode has no voice).</summary>
    public static bool Connect()
    {
        if (PhotonNetwork.offlineMode)
        {
            return false;
        }
        Room room = PhotonNetwork.room;
        if (room == null)
        {
            s_state = global::ClientState.ConnectedToMaster;
            s_roomName = null;
            return true;
        }
        s_roomName = room.Name + "_voice_";
        s_state = global::ClientState.Joined;
        return true;
    }

    public static void Disconnect()
    {
        s_state = global::ClientState.Disconnected;
        s_roomName = null;
    }

    internal static bool InVoiceRoom
    {
        get { return s_state == global::ClientState.Joined && PhotonNetwork.inRoom && !PhotonNetwork.offlineMode; }
    }
}

/// <summary>Sends the local microphone to the voice room while Transmit is on.</summary>
public class PhotonVoiceRecorder : Photon.MonoBehaviour
{
    private readonly ExitGames.Client.Photon.Voice.AudioUtil.LevelMeter m_levelMeter = new ExitGames.Client.Photon.Voice.AudioUtil.LevelMeter();

    public bool Transmit { get; set; }

    /// <summary>Transmitting: switched on, enabled and in the voice room.</summary>
    public bool IsTransmitting
    {
        get { return Transmit && enabled && gameObject.activeInHierarchy && PhotonVoiceNetwork.InVoiceRoom; }
    }

    public ExitGames.Client.Photon.Voice.AudioUtil.ILevelMeter LevelMeter
    {
        get { return m_levelMeter; }
    }
}

/// <summary>Plays a remote player's voice; nothing plays here.</summary>
public class PhotonVoiceSpeaker : Photon.MonoBehaviour
{
    public bool IsPlaying
    {
        // Always false in this stub; in Photon Voice it is true while received voice is playing.
        get { return false; }
    }
}
