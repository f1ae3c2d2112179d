// Stand-in for Unity's audio (UnityEngine.AudioSource, AudioClip, AudioListener, AudioRolloffMode and
// UnityEngine.Audio's AudioMixer, AudioMixerGroup, AudioMixerSnapshot): no sound is output. Values set are kept;
// a source plays from Play until its clip's length has passed in game time (Time.time), scaled by its pitch.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioRolloffMode
    {
        Logarithmic = 0,
        Linear = 1,
        Custom = 2,
    }

    public partial class AudioClip
    {
        private float m_length;
        private int m_samples;
        private int m_channels = 1;
        private int m_frequency = 44100;
        private float[] m_data;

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

        public int samples
        {
            get { return m_samples; }
        }

        public int channels
        {
            get { return m_channels; }
        }

        public int frequency
        {
            get { return m_frequency; }
        }

        public bool loadInBackground
        {
            get { return false; }
        }

        public bool LoadAudioData()
        {
            return true;
        }

        public bool UnloadAudioData()
        {
            return true;
        }

        public bool GetData(float[] data, int offsetSamples)
        {
            if (data == null)
            {
                return false;
            }
            for (int i = 0; i < data.Length; i++)
            {
                int index = offsetSamples * m_channels + i;
                data[i] = m_data != null && index >= 0 && index < m_data.Length ? m_data[index] : 0f;
            }
            return true;
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null)
            {
                return false;
            }
            if (m_data == null)
            {
                m_data = new float[m_samples * m_channels];
            }
            for (int i = 0; i < data.Length; i++)
            {
                int index = offsetSamples * m_channels + i;
                if (index >= 0 && index < m_data.Length)
                {
                    m_data[index] = data[i];
                }
            }
            return true;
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

        public float pitch
        {
            get { return m_pitch; }
            set { m_pitch = Mathf.Clamp(value, -3f, 3f); }
        }

        public bool loop { get; set; }

        public bool mute { get; set; }

        public bool playOnAwake { get; set; } = true;

        public float spatialBlend { get; set; }

        public float panStereo { get; set; }

        public float spread { get; set; }

        public float dopplerLevel { get; set; } = 1f;

        public int priority { get; set; } = 128;

        public float minDistance { get; set; } = 1f;

        public float maxDistance { get; set; } = 500f;

        public AudioRolloffMode rolloffMode { get; set; } = AudioRolloffMode.Logarithmic;

        public bool bypassEffects { get; set; }

        public bool bypassListenerEffects { get; set; }

        public bool bypassReverbZones { get; set; }

        public bool ignoreListenerPause { get; set; }

        public bool ignoreListenerVolume { get; set; }

        public AudioMixerGroup outputAudioMixerGroup { get; set; }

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

        /// <summary>The play position in seconds within the clip.</summary>
        public float time
        {
            get
            {
                if (m_clip == null || (!m_playing && !m_paused) || m_clip.length <= 0f)
                {
                    return 0f;
                }
                float elapsed = Elapsed;
                if (loop)
                {
                    return elapsed % m_clip.length;
                }
                return Mathf.Min(elapsed, m_clip.length);
            }
            set
            {
                float at = Mathf.Max(0f, value);
                if (m_paused)
                {
                    m_pausedAt = at;
                }
                else
                {
                    m_startTime = Time.time - at / Mathf.Max(Mathf.Abs(m_pitch), 0.0001f);
                }
            }
        }

        public int timeSamples
        {
            get { return m_clip != null ? (int)(time * m_clip.frequency) : 0; }
            set
            {
                if (m_clip != null)
                {
                    time = (float)value / m_clip.frequency;
                }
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
        }

        public void Play(ulong delay)
        {
            Play();
        }

        public void PlayDelayed(float delay)
        {
            Play();
            m_startTime = Time.time + Mathf.Max(0f, delay);
        }

        public void PlayScheduled(double time)
        {
            Play();
        }

        public void Stop()
        {
            m_playing = false;
            m_paused = false;
            m_oneShotEnd = -1f;
        }

        public void Pause()
        {
            if (m_playing && !m_paused)
            {
                m_pausedAt = Elapsed;
                m_paused = true;
            }
        }

        public void UnPause()
        {
            if (m_paused)
            {
                m_paused = false;
                m_startTime = Time.time - m_pausedAt / Mathf.Max(Mathf.Abs(m_pitch), 0.0001f);
            }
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
        }

        /// <summary>Plays a clip at a point: Unity makes a temporary "One shot audio" object that is destroyed
        /// when the clip ends; so does this.</summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
        {
            PlayClipAtPoint(clip, position, 1f);
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            if (clip == null)
            {
                return;
            }
            var go = new GameObject("One shot audio");
            go.transform.position = position;
            AudioSource source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.spatialBlend = 1f;
            source.volume = volume;
            source.Play();
            Object.Destroy(go, clip.length);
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

        public static bool pause { get; set; }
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

        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        public AudioMixerUpdateMode updateMode { get; set; }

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

        public bool GetFloat(string name, out float value)
        {
            if (name != null && m_parameters.TryGetValue(name, out value))
            {
                return true;
            }
            value = 0f;
            return false;
        }

        public bool ClearFloat(string name)
        {
            return name != null && m_parameters.Remove(name);
        }

        /// <summary>Not Unity's: adds a group under Master (a mixer asset would list them).</summary>
        public AudioMixerGroup AddGroup(string groupName)
        {
            var group = new AudioMixerGroup(this, groupName);
            m_groups.Add(group);
            return group;
        }

        /// <summary>Not Unity's: adds a snapshot (a mixer asset would list them).</summary>
        public AudioMixerSnapshot AddSnapshot(string snapshotName)
        {
            var snapshot = new AudioMixerSnapshot(this, snapshotName);
            m_snapshots.Add(snapshot);
            return snapshot;
        }

        /// <summary>The groups whose path ("Master", "Master/Music"…) contains the sub-path, as Unity matches.</summary>
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            var result = new List<AudioMixerGroup>();
            foreach (AudioMixerGroup group in m_groups)
            {
                string path = group == m_groups[0] ? group.name : m_groups[0].name + "/" + group.name;
                if (string.IsNullOrEmpty(subPath) || path.IndexOf(subPath, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    result.Add(group);
                }
            }
            return result.ToArray();
        }

        public AudioMixerSnapshot FindSnapshot(string name)
        {
            foreach (AudioMixerSnapshot snapshot in m_snapshots)
            {
                if (snapshot.name == name)
                {
                    return snapshot;
                }
            }
            return null;
        }

        /// <summary>The snapshot in force (set by TransitionTo).</summary>
        public AudioMixerSnapshot CurrentSnapshot { get; internal set; }

        public void TransitionToSnapshots(AudioMixerSnapshot[] snapshots, float[] weights, float timeToReach)
        {
            if (snapshots != null && snapshots.Length > 0)
            {
                int best = 0;
                for (int i = 1; i < snapshots.Length && weights != null && i < weights.Length; i++)
                {
                    if (weights[i] > weights[best])
                    {
                        best = i;
                    }
                }
                CurrentSnapshot = snapshots[best];
            }
        }
    }

    public enum AudioMixerUpdateMode
    {
        Normal = 0,
        UnscaledTime = 1,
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

        public AudioMixer audioMixer
        {
            get { return m_mixer; }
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

        public AudioMixer audioMixer
        {
            get { return m_mixer; }
        }

        public void TransitionTo(float timeToReach)
        {
            if (m_mixer != null)
            {
                m_mixer.CurrentSnapshot = this;
            }
        }
    }
}
