/*
 * Keeps one current music event per game-state category: Play fades out the previous event
 * linearly, picks the event assigned to the new category, records the category and posts the event
 * on this object. Instance is set in Awake, so with several managers the last one awakened wins.
 */
using UnityEngine;

public class MusicManager : MonoBehaviour {
	public enum Category {
		Peacetime,
		PrepareForWar,
		War,
		Win,
		Lost,
		SuddenDeath
	}

    public static MusicManager Instance { get; private set; }

	public AK.Wwise.Event PeacetimeMusicEvent;
	public AK.Wwise.Event PrepareForWarMusicEvent;
	public AK.Wwise.Event WarMusicEvent;
	public AK.Wwise.Event WinMusicEvent;
	public AK.Wwise.Event LostMusicEvent;
	public AK.Wwise.Event SuddenDeathMusicEvent;

	private Category              m_lastMusicPlaying = Category.Peacetime;
	private AK.Wwise.Event m_currMusicEvent;

    public Category LastMusicPlaying
    {
        get { return m_lastMusicPlaying; }
    }

	public void Awake()
	{
		Instance = this;
	}

	public void Play(Category cat, float crossFadeTime = 1.0f)
	{
		if (m_currMusicEvent != null)
		{
			// Wwise takes the fade in milliseconds, so the default crossFadeTime of 1.0 becomes a
			// 1000 ms linear stop.
			m_currMusicEvent.Stop(this.gameObject, Mathf.RoundToInt(crossFadeTime*1000), AkCurveInterpolation.AkCurveInterpolation_Linear);
		}

        switch (cat)
        {
			case Category.Peacetime:
				m_currMusicEvent = PeacetimeMusicEvent;
				break;
			case Category.PrepareForWar:
				m_currMusicEvent = PrepareForWarMusicEvent;
				break;
			case Category.War:
				m_currMusicEvent = WarMusicEvent;
				break;
			case Category.Win:
				m_currMusicEvent = WinMusicEvent;
				break;
			case Category.Lost:
				m_currMusicEvent = LostMusicEvent;
				break;
			case Category.SuddenDeath:
				m_currMusicEvent = SuddenDeathMusicEvent;
				break;
			// A value outside the enum clears the current event, so nothing is posted and a later
			// Stop does nothing.
			default:
				m_currMusicEvent = null;
				break;
        }

		// The category is recorded even when its event field is unassigned, so LastMusicPlaying
		// can name music that is not heard.
		m_lastMusicPlaying = cat;
		if (m_currMusicEvent != null)
		{
			m_currMusicEvent.Post(this.gameObject);
		}
	}

	public void Stop()
	{
		if (m_currMusicEvent != null)
		{
			// Uses a fixed 500 ms fade; the event stays current, so the next Play stops it again
			// before switching.
			m_currMusicEvent.Stop(this.gameObject, 500, AkCurveInterpolation.AkCurveInterpolation_Linear);
		}
	}

    public void FadeOut(float duration, float targetVol = 0f)
    {
		
    }

    public bool IsFading()
    {
		return false;
    }

    public void FadeIn(float duration)
    {
		
    }
}
