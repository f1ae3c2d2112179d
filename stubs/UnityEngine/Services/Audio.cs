// Stand-in for Unity's audio (UnityEngine.AudioSource, AudioClip, AudioListener, AudioRolloffMode and
// UnityEngine.Audio's AudioMixer, AudioMixerGroup, AudioMixerSnapshot): no sound is output. Values set are kept;
// a source plays from Play until its clip's length has passed in game time (Time.time), scaled by its pitch.
// Every clip a source starts is recorded in AudioSource.Played (a stand-in addition, as the Wwise stand-in's
// AkSoundEngine.PostedEvents).
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public partial class AudioClip
    {
        private float m_length;
        private int m_samples;
        private int m_channels = 1;
        private int m_frequency = 44100;

        public AudioClip()
        {
        }

        /// <summary>Not Unity's: a clip of the given length in seconds (the start registers clips this way).</summary>
        public AudioClip(string name, float lengthSeconds)
        {
            this.name = name;
            m_length = Mathf.Max(0f, lengthSeconds);
            m_samples = (int)(m_length * m_frequency);
        }

        public float length
        {
            get { return m_length; }
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples <= 0 || channels <= 0 || frequency <= 0)
            {
                throw new ArgumentException("AudioClip.Create: lengthSamples, channels and frequency must be positive");
            }
            var clip = new AudioClip();
            clip.name = name;
            clip.m_samples = lengthSamples;
            clip.m_channels = channels;
            clip.m_frequency = frequency;
            clip.m_length = (float)lengthSamples / frequency;
            return clip;
        }
    }

    public partial class AudioSource
    {
        private AudioClip m_clip;
        private float m_volume = 1f;
        private float m_pitch = 1f;
        private bool m_playing;
        private bool m_paused;
        private float m_startTime;
        private float m_pausedAt;
        private float m_oneShotEnd = -1f;

        /// <summary>Every clip started by Play or PlayOneShot, with its source, in order (stand-in addition).</summary>
        public static readonly List<KeyValuePair<AudioSource, AudioClip>> Played = new List<KeyValuePair<AudioSource, AudioClip>>();

        public AudioClip clip
        {
            get { return m_clip; }
            set { m_clip = value; }
        }

        public float volume
        {
            get { return m_volume; }
            set { m_volume = Mathf.Clamp01(value); }
        }

        public bool loop { get; set; }

        public bool mute { get; set; }

        /// <summary>True from Play until the clip's length has passed (a looping source plays until stopped);
        /// also while a PlayOneShot clip lasts.</summary>
        public bool isPlaying
        {
            get
            {
                if (m_paused)
                {
                    return false;
                }
                if (m_oneShotEnd >= 0f && Time.time < m_oneShotEnd)
                {
                    return true;
                }
                if (!m_playing)
                {
                    return false;
                }
                if (m_clip == null)
                {
                    m_playing = false;
                    return false;
                }
                if (loop)
                {
                    return true;
                }
                if (Elapsed >= m_clip.length)
                {
                    m_playing = false;
                    return false;
                }
                return true;
            }
        }

        private float Elapsed
        {
            get
            {
                if (m_paused)
                {
                    return m_pausedAt;
                }
                return (Time.time - m_startTime) * Mathf.Abs(m_pitch);
            }
        }

        public void Play()
        {
            m_playing = m_clip != null;
            m_paused = false;
            m_startTime = Time.time;
            if (m_playing)
            {
                Played.Add(new KeyValuePair<AudioSource, AudioClip>(this, m_clip));
            }
        }

        public void Play(ulong delay)
        {
            Play();
        }

        public void PlayOneShot(AudioClip clip)
        {
            PlayOneShot(clip, 1f);
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null)
            {
                Debug.LogWarning("PlayOneShot was called with a null AudioClip.");
                return;
            }
            float end = Time.time + clip.length / Mathf.Max(Mathf.Abs(m_pitch), 0.0001f);
            m_oneShotEnd = Mathf.Max(m_oneShotEnd, end);
            Played.Add(new KeyValuePair<AudioSource, AudioClip>(this, clip));
        }
    }

    public partial class AudioListener : Behaviour
    {
        private static float s_volume = 1f;

        public static float volume
        {
            get { return s_volume; }
            set { s_volume = Mathf.Clamp01(value); }
        }
    }
}

namespace UnityEngine.Audio
{
    public partial class AudioMixer : Object
    {
        private readonly Dictionary<string, float> m_parameters = new Dictionary<string, float>(StringComparer.Ordinal);
        private readonly List<AudioMixerGroup> m_groups = new List<AudioMixerGroup>();
        private readonly List<AudioMixerSnapshot> m_snapshots = new List<AudioMixerSnapshot>();

        public AudioMixer()
        {
            AudioMixerGroup master = new AudioMixerGroup(this, "Master");
            m_groups.Add(master);
            m_snapshots.Add(new AudioMixerSnapshot(this, "Snapshot"));
        }

        /// <summary>Sets an exposed parameter. Unknown names are taken as exposed here, since there is no mixer
        /// asset listing them; the value is kept for GetFloat.</summary>
        public bool SetFloat(string name, float value)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }
            m_parameters[name] = value;
            return true;
        }
    }

    public partial class AudioMixerGroup : Object
    {
        private readonly AudioMixer m_mixer;

        public AudioMixerGroup()
        {
        }

        internal AudioMixerGroup(AudioMixer mixer, string groupName)
        {
            m_mixer = mixer;
            name = groupName;
        }
    }

    public partial class AudioMixerSnapshot : Object
    {
        private readonly AudioMixer m_mixer;

        public AudioMixerSnapshot()
        {
        }

        internal AudioMixerSnapshot(AudioMixer mixer, string snapshotName)
        {
            m_mixer = mixer;
            name = snapshotName;
        }
    }
}
