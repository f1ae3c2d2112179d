/*
 * Shows a trial's star total and its row of medals. Init stores the trial and marks every medal up
 * to the earned index as earned. MedalSetEarned restyles one medal's image, fill and threshold
 * text, and can be called later to reveal a medal, but it needs Init first for the trial data.
 * OnValidate builds an editor preview.
 */
using JetBrains.Annotations;
using Sirenix.OdinInspector;
using System;
using TMPro;
using RALRENOR;
using RALRENOR.GameModes.Trials;
using RALRENOR.UI;
using UnityEngine;
using UnityEngine.UI;

public class TrialMedalPanel : MonoBehaviour
{
    [Required]
    public TheTrialsData TheTrialsData;
    [Required]
    public UIData UIData;
    public TextMeshProUGUI StarCount;
    public GameObject[] Medals;

    private TrialInstance m_trialInstance;

    public void Init([NotNull] TrialInstance trialInstance, int startTrialStars)
    {
        if (trialInstance == null)
            throw new ArgumentNullException(nameof(trialInstance));

        m_trialInstance = trialInstance;
        TrialData trialData = trialInstance.TrialData;
        StarCount.text = trialInstance.GetStarsEarnedFractionString(startTrialStars);

        int medalIndex = trialData.GetEarnedMedalIndex(startTrialStars);
        for (int mi = 0; mi < Medals.Length; ++mi)
        {
            // The comparison is inclusive: an index of 1 marks medals 0 and 1 earned.
            bool earned = mi <= medalIndex;
            MedalSetEarned(mi, earned);
        }
    }

    public void MedalSetEarned(int mi, bool earned)
    {
        GameObject medal = Medals[mi];
        _setMedalImage(medal, mi, earned);
        _setFillImage(medal, mi, earned);
        // The text shows the star threshold for this medal, not the stars earned.
        _setText(medal, m_trialInstance.TrialData.StarsForMedal[mi], earned);
    }

    private void _setText(GameObject medal, int count, bool earned)
    {
        TextMeshProUGUI text = medal.GetComponentInChildren<TextMeshProUGUI>();
        if (text)
        {
            text.text = count.ToString();
            // Earned text uses UIData's clear color; unearned text is black at DisabledAlpha.
            text.color = earned ? UIData.ClearColor : UIData.BlackColor;
            float a = earned ? 1f : UIData.DisabledAlpha;
            UIUtil.SetAlpha(text, a);
        }
    }

    private void _setMedalImage(GameObject medal, int mi, bool earned)
    {
        // Relies on child order: child 1 holds the medal image and child 0 the fill.
        Image image = medal.transform.GetChild(1).GetComponent<Image>();
        image.sprite = TheTrialsData.Medals[mi];
        UIUtil.SetAlpha(image, earned ? 1f : UIData.DisabledAlpha);
    }

    private void _setFillImage(GameObject medal, int mi, bool earned)
    {
        Image image = medal.transform.GetChild(0).GetComponent<Image>();
        image.sprite = TheTrialsData.MedalFills[mi];
        image.enabled = earned;
        image.color = earned ? UIData.RedColor : UIData.ClearColor;
    }

    private void OnValidate()
    {
        if (Medals == null || Medals.Length == 0)
        {
            // Fills an empty array from children named Medal1 to Medal4. It previews them with the
            // first two earned and thresholds 0, 3, 6 and 9.
            Medals = new GameObject[4];
            for (int mi = 0; mi < 4; ++mi)
            {
                GameObject medal = transform.Find($"Medal{mi + 1}").gameObject;
                Medals[mi] = medal;
                bool earned = mi < 2;
                _setMedalImage(medal, mi, earned);
                _setFillImage(medal, mi, earned);
                _setText(medal, mi * 3, earned);
            }
        }
    }
}
