/*
 * Serializable data for tutorial videos. Each clip has a title localization term and timed
 * subtitles, with separate clip lists for standard and VR play.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Video;

[System.Serializable]
public class TutorialClip
{
    public VideoClip Clip;
    public string TitleLocTerm;
    public List<TutorialTimeEntry> SubtitleTimes;
}

[System.Serializable]
public class TutorialTimeEntry
{
    public float Time;
    public string Subtitle;
}

[CreateAssetMenu(menuName = "RALRENOR/Tutorial/Video Set")]
public class TutorialVideoSet : ScriptableObject
{
    public List<TutorialClip> TutorialClips;
    public List<TutorialClip> VRTutorialClips;
}
