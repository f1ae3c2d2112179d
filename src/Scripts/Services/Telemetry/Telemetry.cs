/*
 * Collects gameplay telemetry as named events with parameter dictionaries and writes them to
 * PlayFab as player events. An event is opened with BeginEvent, and its parameters are read,
 * overwritten or incremented while it is open. EndEvent then moves it onto a dispatch queue, while
 * SendEvent queues directly and SendEventImmediate skips the queue. DispatchEvents writes every
 * queued event and empties the queue, and it runs again on destroy. The Quit flag ties into
 * application quit: WantsToQuit cancels a quit request to send session-end data, and a completed
 * write then calls Application.Quit once Quit is set.
 */
using System;
using System.Collections.Generic;
using PlayFab;
using PlayFab.ClientModels;
using RSG;
using RALRENOR;
using UnityEngine;
using UnityEngine.UI;

namespace RALRENOR {
public class Telemetry : SingletonBehaviour<Telemetry>
{
    /// <summary>
    /// Open events, searched in insertion order by name or parameter key; since BeginEvent removes
    /// a same-named event first, it holds at most one per name.
    /// </summary>
    private List<TelemetryBundle> m_bundleQueue = new List<TelemetryBundle>();

    /// <summary>
    /// Finished events not yet written; SendEvent fills it, and only DispatchEvents or ClearEvents
    /// empties it.
    /// </summary>
    private List<TelemetryBundle> m_dispatchQueue = new List<TelemetryBundle>();

    /// <summary>
    /// While true, quit requests pass WantsToQuit, and each successful or retried write calls
    /// Application.Quit.
    /// </summary>
    public bool Quit;

    public void Awake()
    {
        // Unity asks every wantsToQuit handler before closing; a false return from WantsToQuit
        // cancels that quit.
        Application.wantsToQuit += WantsToQuit;
    }

    //Helper functions
    public void BeginEvent(TelemetryBundle bundle)
    {
        // Restarting an event that is already open discards the old bundle and its parameter
        // values, so the event is replaced rather than duplicated.
        RemoveEvent(bundle.EventName);
        m_bundleQueue.Add(bundle);
    }

    public void BeginEvent(string eventName, Dictionary<string, object> eventParams, bool important = false)
    {
        TelemetryBundle bundle = new TelemetryBundle(eventName, eventParams, important);
        
        BeginEvent(bundle);
    }

    /// <summary>
    /// Returns the value from the first open event that has the key, so when two open events share
    /// a parameter name the older one wins; queued events are not searched.
    /// </summary>
    public object GetParam(string paramName)
    {
        for (int i = 0; i < m_bundleQueue.Count; i++)
        {
            var bundle = m_bundleQueue[i];
            if (bundle.EventParams.ContainsKey(paramName))
            {
                return bundle.EventParams[paramName];
            }
        }

        //we return whatever it is so the caller can choose how to care for this errno
        Debug.LogError("#TELEMETRY#" + __FUNCTION_._ + " param: " + paramName + " not found in any events, returning null - case sensitity issue?");
        return null;
    }

    public void SetParam(string paramName, object newValue)
    {
        bool found = false;
        // Unlike GetParam, this writes into every open event that has the key, and only logs when
        // none does; it never adds a missing key.
        for (int i = 0; i < m_bundleQueue.Count; i++)
        {
            var bundle = m_bundleQueue[i];
            if (bundle.EventParams.ContainsKey(paramName))
            {
                found = true;
                bundle.EventParams[paramName] = newValue;
            }
        }

        if (!found)
        {
            Debug.LogError("#TELEMETRY#" + __FUNCTION_._ + " param: " + paramName + " not found in any events, cannot set it - case sensitity issue?");
        }
    }

    public TelemetryBundle GetEventBundle(string eventName)
    {
        for (int i = 0; i < m_bundleQueue.Count; i++)
        {
            if (m_bundleQueue[i].EventName == eventName)
            {
                return m_bundleQueue[i];
            }
        }

        return null;
    }

    /// <summary>
    /// The runtime type of valueToAdd picks the arithmetic: the stored value is converted to byte,
    /// int, float or double, and the sum is stored back as that type, e.g. a stored int 3 plus a
    /// float 1.5 becomes the float 4.5. Any other type leaves the value untouched with no log.
    /// Every open event holding the key is updated.
    /// </summary>
    public void IncrementNumericParam(string paramName, object valueToAdd)
    {
        for (int i = 0; i < m_bundleQueue.Count; i++)
        {
            var bundle = m_bundleQueue[i];
            if (bundle.EventParams.ContainsKey(paramName))
            {
                object currentValue = bundle.EventParams[paramName];
                
                try
                {
                    if (valueToAdd is byte)
                    {
                        // ChangeType throws when the stored value does not fit, e.g. an int 300 to
                        // byte, which lands in the catch and leaves the parameter as it was.
                        currentValue = Convert.ChangeType(currentValue, typeof(byte));
                        byte byteVal = (byte)currentValue;
                        
                        // The byte sum wraps in the default unchecked context, e.g. 250 plus 10
                        // stores 4.
                        byteVal += (byte)valueToAdd;

                        bundle.EventParams[paramName] = byteVal;
                    
                    }else if (valueToAdd is int)
                    {
                        currentValue = Convert.ChangeType(currentValue, typeof(int));
                        int intVal = (int)currentValue;
                        
                        intVal += (int)valueToAdd;

                        bundle.EventParams[paramName] = intVal;
                    
                    }else if (valueToAdd is float)
                    {
                        currentValue = Convert.ChangeType(currentValue, typeof(float));
                        float floatVal = (float)currentValue;
                        
                        floatVal += (float)valueToAdd;

                        bundle.EventParams[paramName] = floatVal;
                    
                    }else if (valueToAdd is double)
                    {
                        currentValue = Convert.ChangeType(currentValue, typeof(double));
                        double doubleVal = (double)currentValue;
                        
                        doubleVal += (double)valueToAdd;

                        bundle.EventParams[paramName] = doubleVal;
                    }
                }
                catch
                {
                    Debug.LogError("#TELEMETRY#" + __FUNCTION_._ + " the original param type cannot be converted from, " + currentValue.GetType() + " to " + valueToAdd.GetType());
                }
            }
        }
    }

    /// <summary>
    /// Only the first open event with this name is moved to the dispatch queue; nothing is written
    /// until DispatchEvents runs.
    /// </summary>
    public void EndEvent(string eventName)
    {
        for (int i = 0; i < m_bundleQueue.Count; i++)
        {
            var bundle = m_bundleQueue[i];
            if (bundle.EventName == eventName)
            {
                SendEvent(bundle);
                m_bundleQueue.Remove(bundle);

                return;
            }
        }
        
        Debug.LogError("#TELEMETRY#" + __FUNCTION_._ + " event not found, cannot end it: " + eventName );
    }

    /// <summary>
    /// Queued events wait for DispatchEvents; nothing here writes to PlayFab.
    /// </summary>
    public void SendEvent(TelemetryBundle bundle)
    {
        //queue the event up and we'll send it at the end of the battle
        m_dispatchQueue.Add(bundle);
        
    }

    public void SendEvent(string eventName, Dictionary<string, object> eventParams, bool important = false)
    {
        TelemetryBundle bundle = new TelemetryBundle(eventName, eventParams, important);
        SendEvent(bundle);
    }

    /// <summary>
    /// Writes at once without touching either queue.
    /// </summary>
    public void SendEventImmediate(TelemetryBundle bundle)
    {
        _trySendEvent(bundle);
        
    }

    public void SendEventImmediate(string eventName, Dictionary<string, object> eventParams, bool important = false)
    {
        TelemetryBundle bundle = new TelemetryBundle(eventName, eventParams, important);
        SendEventImmediate(bundle);
    }

    /// <summary>
    /// Writes are asynchronous, so the queue is cleared without waiting for results; a failed
    /// important write is retried from the request held by its callback, not from this queue.
    /// </summary>
    public void DispatchEvents()
    {
        for (int i = 0; i < m_dispatchQueue.Count; i++)
        {
            _trySendEvent(m_dispatchQueue[i]);
        }
        
        m_dispatchQueue.Clear();
    }

    /// <summary>
    /// Drops the first open event with the name without sending it; an unknown name is ignored
    /// without a log.
    /// </summary>
    public void RemoveEvent(string eventName)
    {
        for (int i = 0; i < m_bundleQueue.Count; i++)
        {
            var bundle = m_bundleQueue[i];
            if (bundle.EventName == eventName)
            {
                m_bundleQueue.Remove(bundle);
                
                return;
            }
        }
    }

    /// <summary>
    /// Discards open and queued events alike, so anything not yet dispatched is never sent.
    /// </summary>
    public void ClearEvents()
    {
        m_bundleQueue.Clear();
        m_dispatchQueue.Clear();
    }

    private void _trySendEvent(TelemetryBundle bundle)
    {
        if(UserInfo.Current.IgnorePlayfab)
            return;
        
        var request = new WriteClientPlayerEventRequest()
        {
            EventName = bundle.EventName,
            Body = bundle.EventParams
        };
        
        _trySendEvent(request, bundle.Important);
    }

    private void _trySendEvent(WriteClientPlayerEventRequest request, bool important = false)
    {
        // The check is repeated here because the retry path calls this overload directly.
        if(UserInfo.Current.IgnorePlayfab)
            return;
        
        // Then runs whenever the promise resolves, which includes the not-authenticated case and
        // PlayFab errors on ordinary events; Catch runs only when an important write is rejected.
        _writeEvent( request, important).Then( r => { _successfullWrite(); })
            .Catch(ex => {_retryOnError(request);});
    }

    private void _successfullWrite()
    {
        if (Quit)
        {
            //its been waiting, now we can quit
            Application.Quit();
        }
    }

    /// <summary>
    /// The retry uses the default important = false, so a second failure resolves with the error
    /// text instead of rejecting, which limits each request to one retry. Quit is checked right
    /// after starting the retry, without waiting for it.
    /// </summary>
    private void _retryOnError(WriteClientPlayerEventRequest request)
    {
        _trySendEvent(request);
        
        if (Quit)
        {
            //its been waiting, now we can quit
            Application.Quit();
        }
    }
    
    /// <summary>
    /// Wrapper around catching playfab errors and trying to re-authenticate
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    private IPromise<string> _writeEvent(WriteClientPlayerEventRequest request, bool important = false)
    {
        // Resolves with the event id on success and otherwise with a status string; it is rejected
        // only for an important event whose error cannot be retried.
        Promise<string> promise = new Promise<string>();

        if (!PlayfabAuthenticator.IsAuthenticated)
        {
            // Without authentication nothing is sent and the promise resolves at once, so the
            // event counts as done and is not queued again.
            promise.Resolve("NotAuthenticated");
            return promise;
        }
            
        if (important)
        {
            //if its important we want to retry on failure
            PlayFabClientAPI.WritePlayerEvent(request, (response)=> _onEventSuccess(response, promise), (error)=> _onEventFailure(error, promise));
        }
        else
        {
            // Ordinary events turn a PlayFab error into a resolved value holding the error name,
            // so their failures never reach the retry path.
            PlayFabClientAPI.WritePlayerEvent(request, (response)=> promise.Resolve(response.EventId), (error)=> promise.Resolve(error.Error.ToString()));
        }

        return promise;
    }
    
    private void _onEventSuccess(WriteEventResponse response, Promise<string> promise)
    {
        promise.Resolve(response.EventId);
    }
    
    //fail silently, just leave logging of errors to the fatal handler
    private void _onEventFailure(PlayFabError error, Promise<string> promise)
    {
        // When CanRetryOnError returns true this method leaves the promise unsettled, and only the
        // callback handed to CanRetryOnError can resolve it; otherwise the rejection triggers
        // _retryOnError.
        if(!PlayfabAuthenticator.CanRetryOnError(error, ()=> promise.Resolve("NotAuthenticated")))
        {
            promise.Reject(new Exception(error.Error.ToString()));
            return;
        }
    }

    public override void OnDestroy()
    {
        // Writes anything still queued before the singleton is torn down.
        DispatchEvents();
        base.OnDestroy();
    }


    /// <summary>
    /// Returning false cancels this quit; SendSessionEndTelemetry sets Quit and dispatches, and a
    /// completed write then calls Application.Quit, which comes back here and is let through.
    /// </summary>
    private static bool WantsToQuit()
    {
        if (SingletonBehaviour<Telemetry>.Instance.Quit)
        {
            //its been asked, we are bypassing the system to allow quit
            return true;
        }
        
        TelemetryHelper.SendSessionEndTelemetry();
        //playfab wont get the end event because its saying the app quit so quickly, this should give it time to network

        return false;
    }
}
}
