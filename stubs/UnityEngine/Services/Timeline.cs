// Stand-in for UnityEngine.Playables and UnityEngine.Timeline: the game imports them but plays no timeline, so
// only the director and asset types are here, plain: no playback; time advances with game time while playing,
// and the played/stopped events fire on Play and Stop.
using System;

namespace UnityEngine.Playables
{
    public enum PlayState
    {
        Paused = 0,
        Playing = 1,
    }

    public enum DirectorWrapMode
    {
        Hold = 0,
        Loop = 1,
        None = 2,
    }

    public abstract class PlayableAsset : ScriptableObject
    {
        public virtual double duration
        {
            get { return 0.0; }
        }
    }

    public class PlayableDirector : Behaviour
    {
        private PlayState m_state = PlayState.Paused;
        private double m_startTime;
        private double m_time;

        public event Action<PlayableDirector> played;
        public event Action<PlayableDirector> paused;
        public event Action<PlayableDirector> stopped;

        public PlayableAsset playableAsset { get; set; }

        public DirectorWrapMode extrapolationMode { get; set; } = DirectorWrapMode.None;

        public bool playOnAwake { get; set; } = true;

        public double initialTime { get; set; }

        public PlayState state
        {
            get
            {
                Advance();
                return m_state;
            }
        }

        public double duration
        {
            get { return playableAsset != null ? playableAsset.duration : 0.0; }
        }

        public double time
        {
            get
            {
                Advance();
                return m_time;
            }
            set
            {
                m_time = value;
                m_startTime = Time.time - value;
            }
        }

        private void Advance()
        {
            if (m_state != PlayState.Playing)
            {
                return;
            }
            m_time = Time.time - m_startTime;
            double length = duration;
            if (m_time < length)
            {
                return;
            }
            switch (extrapolationMode)
            {
                case DirectorWrapMode.Loop:
                    m_time = length > 0.0 ? m_time % length : 0.0;
                    break;
                case DirectorWrapMode.Hold:
                    m_time = length;
                    break;
                default:
                    Stop();
                    break;
            }
        }

        public void Play()
        {
            m_startTime = Time.time - m_time;
            m_state = PlayState.Playing;
            Action<PlayableDirector> handler = played;
            if (handler != null)
            {
                handler(this);
            }
        }

        public void Play(PlayableAsset asset)
        {
            playableAsset = asset;
            Play();
        }

        public void Pause()
        {
            Advance();
            if (m_state == PlayState.Playing)
            {
                m_state = PlayState.Paused;
                Action<PlayableDirector> handler = paused;
                if (handler != null)
                {
                    handler(this);
                }
            }
        }

        public void Resume()
        {
            if (m_state == PlayState.Paused)
            {
                Play();
            }
        }

        public void Stop()
        {
            m_state = PlayState.Paused;
            m_time = initialTime;
            Action<PlayableDirector> handler = stopped;
            if (handler != null)
            {
                handler(this);
            }
        }

        public void Evaluate()
        {
        }

        public void RebuildGraph()
        {
        }
    }
}

namespace UnityEngine.Timeline
{
    /// <summary>A timeline with no tracks here; its duration can be set so a director plays for that long.</summary>
    public class TimelineAsset : UnityEngine.Playables.PlayableAsset
    {
        private double m_duration;

        public override double duration
        {
            get { return m_duration; }
        }

        public double fixedDuration
        {
            get { return m_duration; }
            set { m_duration = Math.Max(0.0, value); }
        }
    }
}
