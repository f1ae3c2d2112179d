// Stand-in for the Wwise Unity integration (Audiokinetic): AkSoundEngine, AK.Wwise.Event, AkCurveInterpolation
// and AkTriggerBase. No sound is made. The engine counts as initialised; every posted event gets a fresh
// playing id and is recorded in AkSoundEngine.PostedEvents (a stand-in addition that tests read); switches and
// RTPC values set per game object are kept (GetSwitchState/GetRTPCValue read them back, also additions).
// IDs are the 32-bit FNV-1 hash of the lower-cased name, as Wwise computes them.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum AKRESULT
{
    AK_NotImplemented = 0,
    AK_Success = 1,
    AK_Fail = 2,
    AK_InvalidParameter = 31
}

public enum AkCurveInterpolation
{
    AkCurveInterpolation_Log3 = 0,
    AkCurveInterpolation_Sine = 1,
    AkCurveInterpolation_Log1 = 2,
    AkCurveInterpolation_InvSCurve = 3,
    AkCurveInterpolation_Linear = 4,
    AkCurveInterpolation_SCurve = 5,
    AkCurveInterpolation_Exp1 = 6,
    AkCurveInterpolation_SineRecip = 7,
    AkCurveInterpolation_Exp3 = 8,
    AkCurveInterpolation_Constant = 9
}

public enum AkActionOnEventType
{
    AkActionOnEventType_Stop = 0,
    AkActionOnEventType_Pause = 1,
    AkActionOnEventType_Resume = 2,
    AkActionOnEventType_Break = 3,
    AkActionOnEventType_ReleaseEnvelope = 4
}

/// <summary>One event posted to the stand-in sound engine (or an action on one, such as a stop).</summary>
public class AkPostedEvent
{
    public uint PlayingId;
    public uint EventId;
    /// <summary>The event name, when posted by name or when the id was computed from a name before.</summary>
    public string EventName;
    public GameObject GameObject;
    public AkActionOnEventType? Action;
    public int TransitionDuration;
    public AkCurveInterpolation Curve;
}

public static class AkSoundEngine
{
    public const uint AK_INVALID_PLAYING_ID = 0;
    public const uint AK_INVALID_UNIQUE_ID = 0;

    /// <summary>Every PostEvent call, in order (stand-in addition, for tests).</summary>
    public static readonly List<AkPostedEvent> PostedEvents = new List<AkPostedEvent>();

    /// <summary>Every action on an event (stops from AK.Wwise.Event.Stop…), in order (stand-in addition).</summary>
    public static readonly List<AkPostedEvent> EventActions = new List<AkPostedEvent>();

    private static readonly object s_lock = new object();
    private static uint s_lastPlayingId;
    private static readonly Dictionary<uint, string> s_names = new Dictionary<uint, string>();
    private static readonly Dictionary<GameObject, Dictionary<string, string>> s_switches = new Dictionary<GameObject, Dictionary<string, string>>();
    private static readonly Dictionary<GameObject, Dictionary<string, float>> s_rtpcs = new Dictionary<GameObject, Dictionary<string, float>>();
    private static readonly Dictionary<string, float> s_globalRtpcs = new Dictionary<string, float>();

    public static bool IsInitialized()
    {
        return true;
    }

    /// <summary>The Wwise short id of a name: 32-bit FNV-1 of the lower-cased name.</summary>
    public static uint GetIDFromString(string in_pszString)
    {
        if (string.IsNullOrEmpty(in_pszString))
        {
            return AK_INVALID_UNIQUE_ID;
        }
        string lower = in_pszString.ToLowerInvariant();
        uint hash = 2166136261;
        for (int i = 0; i < lower.Length; i++)
        {
            hash = unchecked(hash * 16777619);
            hash ^= (byte)lower[i];
        }
        lock (s_lock)
        {
            s_names[hash] = in_pszString;
        }
        return hash;
    }

    public static uint PostEvent(string in_pszEventName, GameObject in_gameObjectID)
    {
        if (string.IsNullOrEmpty(in_pszEventName))
        {
            return AK_INVALID_PLAYING_ID;
        }
        return _post(GetIDFromString(in_pszEventName), in_pszEventName, in_gameObjectID);
    }

    public static uint PostEvent(uint in_eventID, GameObject in_gameObjectID)
    {
        if (in_eventID == AK_INVALID_UNIQUE_ID)
        {
            return AK_INVALID_PLAYING_ID;
        }
        string name;
        lock (s_lock)
        {
            s_names.TryGetValue(in_eventID, out name);
        }
        return _post(in_eventID, name, in_gameObjectID);
    }

    public static AKRESULT ExecuteActionOnEvent(uint in_eventID, AkActionOnEventType in_ActionType, GameObject in_gameObjectID,
        int in_uTransitionDuration, AkCurveInterpolation in_eFadeCurve)
    {
        AkPostedEvent action = new AkPostedEvent();
        action.EventId = in_eventID;
        action.GameObject = in_gameObjectID;
        action.Action = in_ActionType;
        action.TransitionDuration = in_uTransitionDuration;
        action.Curve = in_eFadeCurve;
        lock (s_lock)
        {
            s_names.TryGetValue(in_eventID, out action.EventName);
            EventActions.Add(action);
        }
        return AKRESULT.AK_Success;
    }

    public static AKRESULT SetSwitch(string in_pszSwitchGroup, string in_pszSwitchState, GameObject in_gameObjectID)
    {
        if (string.IsNullOrEmpty(in_pszSwitchGroup))
        {
            return AKRESULT.AK_InvalidParameter;
        }
        lock (s_lock)
        {
            Dictionary<string, string> groups;
            GameObject key = in_gameObjectID;
            if (ReferenceEquals(key, null))
            {
                return AKRESULT.AK_InvalidParameter;
            }
            if (!s_switches.TryGetValue(key, out groups))
            {
                groups = new Dictionary<string, string>();
                s_switches[key] = groups;
            }
            groups[in_pszSwitchGroup] = in_pszSwitchState;
        }
        return AKRESULT.AK_Success;
    }

    /// <summary>Sets an RTPC on a game object, or globally when the object is null.</summary>
    public static AKRESULT SetRTPCValue(string in_pszRtpcName, float in_value, GameObject in_gameObjectID)
    {
        if (string.IsNullOrEmpty(in_pszRtpcName))
        {
            return AKRESULT.AK_InvalidParameter;
        }
        lock (s_lock)
        {
            if (ReferenceEquals(in_gameObjectID, null))
            {
                s_globalRtpcs[in_pszRtpcName] = in_value;
                return AKRESULT.AK_Success;
            }
            Dictionary<string, float> values;
            if (!s_rtpcs.TryGetValue(in_gameObjectID, out values))
            {
                values = new Dictionary<string, float>();
                s_rtpcs[in_gameObjectID] = values;
            }
            values[in_pszRtpcName] = in_value;
        }
        return AKRESULT.AK_Success;
    }

    /// <summary>The switch state last set for the group on the object, or null (stand-in addition).</summary>
    public static string GetSwitchState(string switchGroup, GameObject gameObject)
    {
        lock (s_lock)
        {
            Dictionary<string, string> groups;
            string state;
            if (!ReferenceEquals(gameObject, null) && s_switches.TryGetValue(gameObject, out groups) && groups.TryGetValue(switchGroup, out state))
            {
                return state;
            }
            return null;
        }
    }

    /// <summary>The RTPC value last set on the object (or globally), or 0 (stand-in addition).</summary>
    public static float GetRTPCValue(string rtpcName, GameObject gameObject)
    {
        lock (s_lock)
        {
            Dictionary<string, float> values;
            float value;
            if (!ReferenceEquals(gameObject, null) && s_rtpcs.TryGetValue(gameObject, out values) && values.TryGetValue(rtpcName, out value))
            {
                return value;
            }
            return s_globalRtpcs.TryGetValue(rtpcName, out value) ? value : 0f;
        }
    }

    private static uint _post(uint eventId, string eventName, GameObject gameObject)
    {
        AkPostedEvent posted = new AkPostedEvent();
        posted.EventId = eventId;
        posted.EventName = eventName;
        posted.GameObject = gameObject;
        lock (s_lock)
        {
            s_lastPlayingId++;
            if (s_lastPlayingId == AK_INVALID_PLAYING_ID)
            {
                s_lastPlayingId++;
            }
            posted.PlayingId = s_lastPlayingId;
            PostedEvents.Add(posted);
        }
        return posted.PlayingId;
    }
}

/// <summary>Base of the Wwise trigger components; subclasses call triggerDelegate to fire the trigger.</summary>
public class AkTriggerBase : MonoBehaviour
{
    public delegate void Trigger(GameObject in_gameObject);

    public Trigger triggerDelegate = null;
}

namespace AK.Wwise
{
    /// <summary>Base of the Wwise object references set in the inspector: the object's name and its id.</summary>
    [Serializable]
    public abstract class BaseType
    {
        public string Name;

        public uint Id
        {
            get { return AkSoundEngine.GetIDFromString(Name); }
        }

        public bool IsValid()
        {
            return Id != AkSoundEngine.AK_INVALID_UNIQUE_ID;
        }
    }

    [Serializable]
    public class Event : BaseType
    {
        /// <summary>Posts the event on the object; returns the playing id (invalid when no event is set).</summary>
        public uint Post(GameObject gameObject)
        {
            if (!IsValid())
            {
                return AkSoundEngine.AK_INVALID_PLAYING_ID;
            }
            return AkSoundEngine.PostEvent(Name, gameObject);
        }

        public void Stop(GameObject gameObject, int transitionDuration = 0,
            AkCurveInterpolation curveInterpolation = AkCurveInterpolation.AkCurveInterpolation_Linear)
        {
            if (!IsValid())
            {
                return;
            }
            AkSoundEngine.ExecuteActionOnEvent(Id, AkActionOnEventType.AkActionOnEventType_Stop, gameObject,
                transitionDuration, curveInterpolation);
        }
    }
}
