using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A player's XP bar with the level number, in the player's colour: on the main menu it shows the profile's
/// progress; on the results scroll it animates the match's XP gain, rolling over into the next level (and
/// counting the XP text up) when the gain crosses a level threshold of GodLevels.
/// </summary>
public class PlayerXpBar : MonoBehaviour
{
    public Image FillImage;
    public TextMeshProUGUI LevelText;
    /// <summary>Optional "xp/needed" text that counts up with the animation.</summary>
    public TextMeshProUGUI XpText;
    /// <summary>Bar fills per second while animating.</summary>
    public float FillSpeed = 0.5f;

    public GodLevels GodLevels { get; set; }

    public int Level { get; private set; }
    /// <summary>The fill shown now, 0..1.</summary>
    public float DisplayedRatio { get; private set; }
    /// <summary>Where the animation is heading; above 1 means the bar rolls over into the next level.</summary>
    public float TargetRatio { get; private set; }
    /// <summary>
    /// This is an exact comparison. Update snaps TargetRatio to DisplayedRatio on arrival so the
    /// two become equal.
    /// </summary>
    public bool IsAnimating { get { return TargetRatio != DisplayedRatio; } }

    // XP text animation: first from m_startXp toward m_firstPhaseEndXp of m_startXpPerLevel, then (after a
    // level-up) from 0 toward m_nextLevelXp of m_nextLevelXpPerLevel.
    private bool m_animatingXpText;
    private int m_startXp;
    private int m_firstPhaseEndXp;
    private int m_startXpPerLevel;
    private int m_nextLevelXp;
    private int m_nextLevelXpPerLevel;
    private float m_phaseStartRatio;
    private bool m_rolledOver;

    public void Init(float ratio, int level, float alpha, Color color)
    {
        m_animatingXpText = false;
        m_rolledOver = false;
        // Init shows a fill with no animation and stops any running XP text count.
        DisplayedRatio = Mathf.Clamp01(ratio);
        TargetRatio = DisplayedRatio;
        SetLevel(level);

        if (FillImage != null)
        {
            // alpha scales the colour's own alpha rather than replacing it.
            color.a *= alpha;
            FillImage.color = color;
        }
        _applyFill();
    }

    public void SetLevel(int level)
    {
        Level = level;
        if (LevelText != null)
        {
            LevelText.text = level.ToString();
        }
    }

    /// <summary>Animates the bar to the ratio; a ratio above 1 fills the bar, levels up and goes on with the rest.</summary>
    public void SetXpValue(float ratio)
    {
        // Values above 1 are kept so Update can roll over. The start ratio lets the XP text
        // interpolate from the current fill.
        TargetRatio = Mathf.Max(ratio, 0f);
        m_phaseStartRatio = DisplayedRatio;
        m_rolledOver = false;
    }

    /// <summary>
    /// Call this after SetXpValue, because the choice of first-phase end reads TargetRatio.
    /// </summary>
    public void SetAnimXP(int startXp, int finalXp, int startXpPerLevel, int animStartXPPerLevel, int animStartXP)
    {
        m_startXp = startXp;
        m_startXpPerLevel = startXpPerLevel;
        m_nextLevelXpPerLevel = animStartXPPerLevel;
        m_nextLevelXp = animStartXP;
        // with a level-up the first phase ends at the threshold; otherwise at the final XP
        m_firstPhaseEndXp = TargetRatio >= 1f ? startXpPerLevel : finalXp;
        m_animatingXpText = true;
        _applyXpText();
    }

    private void Update()
    {
        if (!IsAnimating)
        {
            return;
        }

        float step = FillSpeed * Time.deltaTime;
        // The bar fills to exactly 1 before levelling up. m_rolledOver allows only one level-up
        // per SetXpValue. A target of 2.5 rolls over once, then stops at a full bar.
        if (TargetRatio >= 1f && !m_rolledOver)
        {
            DisplayedRatio = Mathf.Min(DisplayedRatio + step, 1f);
            if (DisplayedRatio >= 1f)
            {
                _rollOver();
            }
        }
        else
        {
            float target = Mathf.Min(TargetRatio, 1f);
            DisplayedRatio = Mathf.MoveTowards(DisplayedRatio, target, step);
            if (DisplayedRatio == target)
            {
                TargetRatio = DisplayedRatio;
            }
        }

        _applyFill();
        _applyXpText();
    }

    private void _rollOver()
    {
        // At the top level the bar stays full. Without GodLevels it always rolls over.
        bool atMax = GodLevels != null && GodLevels.GetLevel(Level + 1) == null;
        if (atMax)
        {
            TargetRatio = 1f;
            DisplayedRatio = 1f;
            return;
        }

        SetLevel(Level + 1);
        m_rolledOver = true;
        TargetRatio = Mathf.Max(TargetRatio - 1f, 0f);
        DisplayedRatio = 0f;
        m_phaseStartRatio = 0f;
    }

    private void _applyFill()
    {
        if (FillImage != null)
        {
            FillImage.fillAmount = DisplayedRatio;
        }
    }

    private void _applyXpText()
    {
        if (!m_animatingXpText || XpText == null)
        {
            return;
        }

        // A zero span means there is nothing to interpolate, so the end value is shown.
        float phaseEnd = m_rolledOver ? TargetRatio : Mathf.Min(TargetRatio, 1f);
        float span = phaseEnd - m_phaseStartRatio;
        float progress = span > 0f ? Mathf.Clamp01((DisplayedRatio - m_phaseStartRatio) / span) : 1f;

        int xp;
        int perLevel;
        if (m_rolledOver)
        {
            // After a level-up the count restarts from 0 in the new level.
            xp = Mathf.RoundToInt(Mathf.Lerp(0f, m_nextLevelXp, progress));
            perLevel = m_nextLevelXpPerLevel;
        }
        else
        {
            xp = Mathf.RoundToInt(Mathf.Lerp(m_startXp, m_firstPhaseEndXp, progress));
            perLevel = m_startXpPerLevel;
        }

        XpText.text = xp + "/" + perLevel;
    }
}
