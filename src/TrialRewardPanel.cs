/*
 * Plays the end-of-round reward sequence for a trial. Init sets the title, round stars and medal
 * panel, then queues timed actions on a DelayedActionHandler that Update advances each frame. New
 * stars light up first, then newly reached medals, then the Shrinkables shrink out. Each queued
 * delay is a running total, so the actions fire in order, and Init returns the final total as the
 * display time.
 */
using System.Diagnostics;
using JetBrains.Annotations;
using Sirenix.OdinInspector;
using System;
using TMPro;
using RALRENOR.GameModes.Trials;
using RALRENOR.UI;
using RALRENOR.Util;
using UnityEngine;
using UnityEngine.UI;

// hackers are hacking...
#pragma warning disable 618

public class TrialRewardPanel : SerializedMonoBehaviour
{
    public class TestData2
    {
        public MatchResult Old;
        public MatchResult New;
    }

    public TheTrialsData TheTrialsData;
    public GameObject LevelUpPFXPrefab;
    public string WwiseLevelUp;
    public UIColorPalette Palette;
    private static Color ClearColor { get { return Color.clear; } }
    public AnimationClip StarInAnimation;
    public AnimationClip StarOutAnimation;

    [Title("Hookup")]
    public TrialMedalPanel MedalPanel;

    public TextMeshProUGUI Title;
    public Image[] Stars;
    public GameObject[] Shrinkables; // objects that shrink out at the end of a match.

    public TestData2 TestData;

    public float zOffset = 0.2f;

    public float TimeStart = 2f;
    public float TimeBetweenEvents = 0.5f;
    public float TimeEnd = 2f;
    public float TimeBetweenOuts = 0.2f;

    private PaperScroll m_paperScroll;
    private DelayedActionHandler m_delayedAction = new DelayedActionHandler();

    [Button]
    public void Awake()
    {
    }

    /// <summary>
    /// Returns how long the panel will display.
    /// </summary>
    /// <param name="roundNumber">0 based round number</param>
    public float Init([NotNull] TrialInstance trialInstance, MatchResult oldResult, [NotNull] MatchResult newResult, int roundNumber)
    {
        if (trialInstance == null)
            throw new ArgumentNullException(nameof(trialInstance));

        if (newResult == null)
            throw new ArgumentNullException(nameof(newResult));

        // A missing previous result counts as zero stars for the same match data, so every star in
        // newResult plays as new.
        if (oldResult == null)
            oldResult = new MatchResult(newResult.MatchData, 0, 0, 0, 0f);

        TrialData trialData = trialInstance.TrialData;

        // The palette color nearest pure red, used for filled stars.
        Color red = Palette.FindClosest(Color.red);

        float pausetime = TimeStart;
        string resultTextTerm = trialData.ResultText[newResult.Stars];
        Title.SetLocTerm(resultTextTerm, "ROUND", roundNumber + 1);

        // StarsEarned is treated as already including this round, so subtracting the gain gives
        // the total shown before the animation. For example, trial 7, old 1 and new 3 give
        // starsEarned 2 and startTrialStars 5.
        int starsEarned = newResult.Stars - oldResult.Stars;

        int startTrialStars = trialInstance.StarsEarned - starsEarned;

        MedalPanel.Init(trialInstance, startTrialStars);

        for (int si = 0; si < Stars.Length; ++si)
        {
            Image star = Stars[si];
            // Stars held before this round start red; the rest start clear, and only the newly
            // earned ones are filled later.
            star.color = si < oldResult.Stars ? red : ClearColor;

            if (si >= oldResult.Stars && si < newResult.Stars)
            {
                // Copies of si and the loop-scoped star give each queued lambda its own values.
                int capturedSi = si;
                AddStar();

                void AddStar()
                {
                    // The delay argument advances pausetime before queuing. With TimeStart 2, the
                    // first new star fires at 2.5 and the next at 3.
                    m_delayedAction.Add(() =>
                    {
                        // Continuing the example above, the star at si 1 shows 6 and the star at
                        // si 2 shows 7, out of TotalStars.
                        int starNumber = startTrialStars + (capturedSi - oldResult.Stars + 1);

                        // star level stars
                        _createLevelUpPFX(star.gameObject);
                        star.color = red;
                        _shrinkIn(star.gameObject);

                        // trial level stars
                        _createLevelUpPFX(MedalPanel.StarCount.gameObject);
                        MedalPanel.StarCount.text = $"{starNumber}/{trialData.TotalStars}";

                    }, pausetime += TimeBetweenEvents);
                }
            }
        }

        int medalIndex = trialData.GetEarnedMedalIndex(startTrialStars);
        int newMedalIndex = trialData.GetEarnedMedalIndex(startTrialStars + starsEarned);
        // One extra step of pause separates the last star from the first medal reveal.
        if (newMedalIndex > medalIndex)
        {
            pausetime += TimeBetweenEvents;
        }

        // Reveals each medal index passed this round, from one past the old index up to the new
        // one.
        for (int mi = medalIndex + 1; mi <= newMedalIndex; ++mi)
        {
            GameObject medal = MedalPanel.Medals[mi];
            int captureIdx = mi;
            AddNewAction(medal);

            void AddNewAction(GameObject go)
            {
                m_delayedAction.Add(() =>
                {
                    _createLevelUpPFX(go);
                    MedalPanel.MedalSetEarned(captureIdx, earned : true);
                }, pausetime += TimeBetweenEvents);
            }
        }

        pausetime += TimeEnd;

        // With defaults, two new stars end at 3 and TimeEnd brings the total to 5. Two Shrinkables
        // then fire at 5.2 and 5.4, which Init returns.
        for (int i = 0; i < Shrinkables.Length; ++i)
        {
            GameObject go = Shrinkables[i];
            AddNewAction(go);

            void AddNewAction(GameObject ago)
            {
                m_delayedAction.Add(() =>
                {
                    _shrinkOut(ago);
                }, pausetime += TimeBetweenOuts);
            }
        }

        return pausetime;
    }

    private void _shrinkIn(GameObject go)
    {
        _playOneShotClip(go, StarInAnimation);
    }

    private void _shrinkOut(GameObject go)
    {
        _playOneShotClip(go, StarOutAnimation);
    }

    private static void _playOneShotClip(GameObject go, AnimationClip clip)
    {
        // Adds the Animation component if it is missing, and registers the clip under its name
        // before playing it.
        Animation ani = go.EnsureComponent<Animation>();
        ani.enabled = true;
        ani.AddClip(clip, clip.name);
        ani.clip = clip;
        ani.Play();
    }

    public void Update()
    {
        m_delayedAction.UpdateDelayedActions(Time.deltaTime);
    }

    [Button]
    private void _createLevelUpPFX(GameObject where)
    {
        // The effect is kept across scene loads. It is placed at the target's position as
        // converted by the parent PaperScroll with zOffset; the scroll is looked up once and
        // cached.
        GameObject prefab = Instantiate(LevelUpPFXPrefab);
        DontDestroyOnLoad(prefab);
        Vector3 pos = where.transform.position;
        if (m_paperScroll == null)
        {
            m_paperScroll = GetComponentInParent<PaperScroll>();
        }
        pos = m_paperScroll.GetWorldPos(pos, zOffset);
        prefab.transform.position = pos;
        AkSoundEngine.PostEvent(WwiseLevelUp, gameObject);
    }

    [Conditional("UNITY_EDITOR")]
    void _log(string s)
    {
    }
};
#pragma warning restore 618 // hackers are hacking
