// Stand-in for UnityEngine.Video (VideoPlayer, VideoClip, VideoRenderMode…): nothing is decoded or drawn. Values set
// are kept; a player plays from Play, its time advancing with game time (Time.time) until the clip's length.
using System;

namespace UnityEngine.Video
{
    public enum VideoRenderMode
    {
        CameraFarPlane = 0,
        CameraNearPlane = 1,
        RenderTexture = 2,
        MaterialOverride = 3,
        APIOnly = 4,
    }

    public class VideoClip : Object
    {
        public VideoClip()
        {
        }

        /// <summary>Not Unity's: a clip of the given length in seconds (the start registers clips this way).</summary>
        public VideoClip(string name, double lengthSeconds, uint width, uint height)
        {
            this.name = name;
            length = Math.Max(0.0, lengthSeconds);
            this.width = width;
            this.height = height;
            // Every clip made this way has a fixed 30 frames per second. Unity reads the frame
            // rate from the clip's video file.
            frameRate = 30.0;
        }

        public double length { get; private set; }

        public double frameRate { get; private set; }

        public uint width { get; private set; }

        public uint height { get; private set; }
    }

    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        private bool m_playing;
        private bool m_paused;
        private double m_startTime;
        private double m_pausedAt;

        public event EventHandler started;
        public event EventHandler prepareCompleted;
        public event EventHandler loopPointReached;

        public VideoClip clip { get; set; }

        public VideoRenderMode renderMode { get; set; } = VideoRenderMode.MaterialOverride;

        public RenderTexture targetTexture { get; set; }

        public bool isLooping { get; set; }

        public float playbackSpeed { get; set; } = 1f;

        public bool isPrepared { get; private set; }

        public double length
        {
            get { return clip != null ? clip.length : 0.0; }
        }

        public bool isPlaying
        {
            get
            {
                Advance();
                return m_playing && !m_paused;
            }
        }

        public double time
        {
            get
            {
                Advance();
                if (!m_playing && !m_paused)
                {
                    return 0.0;
                }
                double elapsed = Elapsed;
                if (isLooping && length > 0.0)
                {
                    return elapsed % length;
                }
                return Math.Min(elapsed, length);
            }
            set
            {
                double at = Math.Max(0.0, value);
                if (m_paused)
                {
                    m_pausedAt = at;
                }
                else
                {
                    m_startTime = Time.time - at / Math.Max(playbackSpeed, 0.0001f);
                }
            }
        }

        private double Elapsed
        {
            get
            {
                if (m_paused)
                {
                    return m_pausedAt;
                }
                return (Time.time - m_startTime) * playbackSpeed;
            }
        }

        // A clip that is not looping stops at its end and raises loopPointReached, when next looked at.
        private void Advance()
        {
            // A looping clip never stops here, so it never raises loopPointReached. Unity raises
            // it each time a looping clip reaches its end.
            if (m_playing && !m_paused && !isLooping && Elapsed >= length)
            {
                m_playing = false;
                EventHandler handler = loopPointReached;
                if (handler != null)
                {
                    handler(this);
                }
            }
        }

        /// <summary>
        /// prepareCompleted is raised at once, inside this call. Unity prepares in the background
        /// and raises it on a later frame.
        /// </summary>
        public void Prepare()
        {
            if (!isPrepared)
            {
                isPrepared = true;
                EventHandler handler = prepareCompleted;
                if (handler != null)
                {
                    handler(this);
                }
            }
        }

        public void Play()
        {
            Prepare();
            if (m_paused)
            {
                m_paused = false;
                m_startTime = Time.time - m_pausedAt / Math.Max(playbackSpeed, 0.0001f);
            }
            else if (!m_playing)
            {
                m_startTime = Time.time;
            }
            m_playing = true;
            EventHandler handler = started;
            if (handler != null)
            {
                handler(this);
            }
        }

        public void Stop()
        {
            m_playing = false;
            m_paused = false;
            isPrepared = false;
        }
    }
}
