/*
 * An asset that plays either a Wwise event or one of several clips, stepping through the clips
 * with a fixed random stride. The stride and start index are chosen on the first clip play after
 * OnEnable and then kept. Because these values live on the asset, every source playing it advances
 * one shared sequence.
 */
using AK.Wwise;
using UnityEngine;

namespace RALRENOR.Audio
{
    [CreateAssetMenu(menuName = "Audio/AudioEvent")]
    public class AudioEvent : ScriptableObject
    {
        public bool Interruptable = true;
        public bool ExhaustiveRandom = true;
        public AudioClip[] Clips;
        [MinMaxRange(0f, 2f)]
        public RangedFloat Volume;

        public bool UseWwiseEvent = false;
        public Event WwiseEvent;

        private const int MIN_STEP = 2;
        private int m_step;
        private int m_currentIndex;
        private bool firstPlay;

        public void OnEnable()
        {
            firstPlay = true;
        }
        

        public void Play(AudioSource source, GameObject go)
        {
            if (UseWwiseEvent)
            {
                WwiseEvent.Post(go);
                return;
            } 

            if (Clips == null || Clips.Length == 0)
            {
                return;
            }

            // A non-interruptable event skips the play outright while the source is busy, rather
            // than queuing it.
            if (!Interruptable && source.isPlaying)
            {
                return;
            }

            if (firstPlay)
            {
                firstPlay = false;
                _setup();
            }
            
            // The index advances before playing, so the start index is played last in each cycle;
            // for example, 5 clips with step 3 and start 1 play 4, 2, 0, 3, 1.
            m_currentIndex = (m_step + m_currentIndex) % Clips.Length;
            source.clip = Clips[m_currentIndex];
            source.volume = Volume.GetRandom();
            source.Play();
        }

        private void _setup()
        {
            
            // With one or two clips, the clips play in order; for two clips the index goes 1, 0,
            // 1, and so on.
            if (Clips.Length <= MIN_STEP)
            {
                m_step = 1;
                m_currentIndex = 0;
                return;
            }

            // If the array size isn't prime, then we could have a smaller loop in the sequence of Clips we want to play.
            // Doesn't work for arrays of this small of a size.
            m_step = Random.Range(MIN_STEP, Clips.Length);
            while (m_step % Clips.Length == 0)
            {
                ++m_step;
                if (m_step >= Clips.Length)
                {
                    m_step = MIN_STEP;
                }
            }

            m_currentIndex = Random.Range(0, Clips.Length);
        }
    }
}
