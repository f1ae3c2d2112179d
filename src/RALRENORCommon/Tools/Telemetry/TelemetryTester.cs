/*
 * Inspector tool for exercising the Telemetry singleton by hand. Each Odin [Button] method
 * forwards the fields set in the inspector to one Telemetry call, and SendEvent and BeginEvent
 * first build a bundle from EventName and the paired parameter lists.
 */
using Sirenix.OdinInspector;
using System.Collections.Generic;
using RALRENOR;
using UnityEngine;

/// <summary>
/// Runs in edit mode, so the buttons can be used without entering play mode.
/// </summary>
[ExecuteInEditMode]
public class TelemetryTester : MonoBehaviour
{

    public string EventName;
    public List<string> ParamName;
    public List<string> ParamValue;
    public string ParamToUpdate;

    public int ParamIntValue;
    public float ParamFloatValue;


    [Button]
    public void SendEvent()
    {
        SingletonBehaviour<Telemetry>.Instance.SendEvent(_createBundle());
    }

    [Button]
    public void BeginEvent()
    {
        SingletonBehaviour<Telemetry>.Instance.BeginEvent(_createBundle());
    }

    [Button]
    public void SetIntParam()
    {
        SingletonBehaviour<Telemetry>.Instance.SetParam(ParamToUpdate, ParamIntValue);
    }

    [Button]
    public void SetFloatParam()
    {
        SingletonBehaviour<Telemetry>.Instance.SetParam(ParamToUpdate, ParamFloatValue);
    }

    [Button]
    public void IncrementNumericIntParam()
    {
        SingletonBehaviour<Telemetry>.Instance.IncrementNumericParam(ParamToUpdate, ParamIntValue);
    }

    [Button]
    public void IncrementNumericFloatParam()
    {
        SingletonBehaviour<Telemetry>.Instance.IncrementNumericParam(ParamToUpdate, ParamFloatValue);
    }

    [Button]
    public void EndEvent()
    {
        SingletonBehaviour<Telemetry>.Instance.EndEvent(EventName);
    }

    [Button]
    public void Dispatch()
    {
        SingletonBehaviour<Telemetry>.Instance.DispatchEvents();
    }

    [Button]
    public void ClearEvents()
    {
        SingletonBehaviour<Telemetry>.Instance.ClearEvents();
    }

    TelemetryBundle _createBundle()
    {
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        // Names and values are paired by index: ParamValue needs at least as many entries as
        // ParamName, every value is sent as a string, and a repeated name makes Dictionary.Add
        // throw ArgumentException.
        for (int index = 0; index < ParamName.Count; ++index)
        {
            parameters.Add(ParamName[index], ParamValue[index]);
        }

        return new TelemetryBundle(EventName, parameters, false);
    }

}
