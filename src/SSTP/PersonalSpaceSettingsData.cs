/*
 * Serializable saved personal-space radius and fade time, both defaulting to 5.
 */
namespace SSTP
{
using UnityEngine;

[System.Serializable]
public class PersonalSpaceSettingsData
{
	public float GlobalRadius = 5f;
	public float FadeTime = 5f;
}
}
