/*
 * Keeps a global registry of ProximityObject instances along with a global radius and fade time.
 * Each frame, every live object checks itself against the whole list. Init must run before
 * SetGlobalRadius, which clamps the radius and writes it back into the saved settings.
 */
namespace SSTP
{
using System;
using System.Collections.Generic;
using RALRENOR;
using UnityEngine;

public class ProximityManager : SingletonBehaviour<ProximityManager>
{
	// global state
	public float GlobalFadeTime = 5f;
	public float GlobalRadius = 5f;
	public float MinGlobalRadius = 1.5f;
	public float MaxGlobalRadius = 20f;

	public List<ProximityObject> ProximityObjects = new List<ProximityObject>();
	private PersonalSpaceSettingsData m_personalSpaceSettings;

	public void Init(PersonalSpaceSettingsData personalSpaceSettingsData)
	{
		m_personalSpaceSettings = personalSpaceSettingsData;

		// The saved radius is adopted only in VR mode; the fade time is always taken from the
		// settings.
		if (BootstrapMainUI.Instance.isVRMode)
		{
			// defaults to match our previous VR behavior
			GlobalRadius = m_personalSpaceSettings.GlobalRadius;
		}

		// defaults to match our previous VR behavior
		GlobalFadeTime = m_personalSpaceSettings.FadeTime;
	}
	void Update()
	{
		for (int o = 0; o < ProximityObjects.Count; o++)
		{
			// Destroyed Unity objects test false and are skipped, though they stay in the list.
			if (ProximityObjects[o])
			{
				ProximityObjects[o].CheckObjects(ref ProximityObjects);
			}
		}
	}

	public void RegisterProximityObject(ProximityObject obj)
	{
		ProximityObjects.Add(obj);
	}

	public void UnRegisterProximityObject(ProximityObject obj)
	{
		// Every live object first drops obj from its own tracking, and then obj leaves the
		// registry.
		for (int o = 0; o < ProximityObjects.Count; o++)
		{
			if (ProximityObjects[o])
			{
				ProximityObjects[o].RemoveObject(obj);
			}
		}
		ProximityObjects.Remove(obj);
	}

	public void SetGlobalRadius(float newR)
	{
		// With the defaults the range is 1.5 to 20, so 25 becomes 20 and 0.5 becomes 1.5.
		GlobalRadius = UnityEngine.Mathf.Clamp(newR, MinGlobalRadius, MaxGlobalRadius);
		m_personalSpaceSettings.GlobalRadius = GlobalRadius;
	}
}

[Serializable]
public class ProximityRadiusType
{
	public int Type;
	public float Radius;
}

public class ProximityData
{
	public ProximityObject obj;
	public ProximityData(ProximityObject obj)
	{
		this.obj = obj;
	}
}
}
