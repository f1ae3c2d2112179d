/*
 * Holds one telemetry event: its name, a parameter dictionary kept by reference, and whether a
 * failed write is retried.
 */
using System.Collections.Generic;

namespace RALRENOR {
public class TelemetryBundle
{
    public string EventName;
    public Dictionary<string, object>  EventParams;
    public bool Important;

    public TelemetryBundle(string eventName, Dictionary<string, object> eventParams, bool important = false)
    {
        EventName = eventName;
        EventParams = eventParams;
        Important = important;
    }
}
}
