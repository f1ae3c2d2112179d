using UnityEngine;

/// <summary>
/// Sits above a player's avatar (BasePlayer puts it on the name locator) and shows while that player is
/// talking over Photon Voice. Muting the player in the player list silences their voice and keeps the
/// highlight off.
/// </summary>
public class PlayerSpeakerHighlighter : MonoBehaviour
{
    /// <summary>The visual shown while the player talks; the component's children when none is set.</summary>
    public GameObject Highlight;

    private PhotonVoiceSpeaker m_speaker;
    private AudioSource m_voiceSource;
    private bool m_muted;

    public bool IsMuted
    {
        get { return m_muted; }
    }

    public bool IsHighlighted { get; private set; }

    public void Init(PhotonVoiceSpeaker speaker)
    {
        m_speaker = speaker;
        m_voiceSource = speaker != null ? speaker.GetComponent<AudioSource>() : null;
        if (m_voiceSource != null)
        {
            m_voiceSource.mute = m_muted;
        }
        _setHighlighted(false);
    }

    public void Mute(bool mute)
    {
        m_muted = mute;
        if (m_voiceSource != null)
        {
            m_voiceSource.mute = mute;
        }
        if (mute)
        {
            _setHighlighted(false);
        }
    }

    private void Update()
    {
        bool talking = m_speaker != null && !m_muted && m_speaker.IsPlaying;
        if (talking != IsHighlighted)
        {
            _setHighlighted(talking);
        }
    }

    private void _setHighlighted(bool highlighted)
    {
        IsHighlighted = highlighted;
        if (Highlight != null)
        {
            Highlight.SetActive(highlighted);
            return;
        }

        for (int i = 0; i < transform.childCount; ++i)
        {
            transform.GetChild(i).gameObject.SetActive(highlighted);
        }
    }
}
