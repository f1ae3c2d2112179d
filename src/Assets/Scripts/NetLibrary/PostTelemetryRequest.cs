/*
 * Posts telemetry text as multipart form data to a fixed logging endpoint through
 * NetManager.SendWebRequest, with exponential back-off on failures. Posting is skipped when the
 * config flag is off or before m_NoPostUntilTime. Each failure raises m_ErrorCount and pushes that
 * time out by e^m_ErrorCount seconds, and each success lowers the count by one.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace RALRENOR.OptNet
{
    // Designed to prevent spamming the server in the event the server is down or we have
    // bad network connectivity, in which case we will get a LOT of errors.
    internal class NetTelemetryRequestManager
    {
        private static readonly string k_CustomerToken = "YOUR_LOGGLY_CUSTOMER_TOKEN";
        private static readonly string k_EndpointUrl = $"http://logs-01.loggly.com/inputs/{k_CustomerToken}/tag/http/";
        private static readonly string k_LogPrefix = "#NetTelemetry# ";
        /// <summary>
        /// Caps m_ErrorCount, which bounds the wait at e^7, about 1097 seconds.
        /// </summary>
        private const int k_MaxErrorCount = 7;

        private NetManager m_NetManager;

        /// <summary>
        /// Measured in Time.unscaledTime, so pausing or time scale does not change the back-off.
        /// </summary>
        private float m_NoPostUntilTime;
        private int m_ErrorCount;

        public NetTelemetryRequestManager(NetManager netManager)
        {
            m_NetManager = netManager;
            m_NoPostUntilTime = 0f;
            m_ErrorCount = 0;
        }

        public void PostTelemetry(string postData, string tags = null)
        {
            bool enableNetTelemetry = (PlayfabConfig.Config != null) && PlayfabConfig.Config.EnableNetTelemetry;
            if (!enableNetTelemetry)
            {
                return;
            }

            // Don't even create the request unless we are able to send it.
            if (Time.unscaledTime < m_NoPostUntilTime)
            {
                return;
            }

            var netHostObj = m_NetManager;
            if (netHostObj == null)
            {
                RALRENORLog.Error("Cannot post telemetry; host object has been destroyed.");
                return;
            }

            var formData = new List<IMultipartFormSection> { new MultipartFormDataSection(postData) };

            // SendWebRequest receives a factory and an optional header initializer rather than a
            // built request. The tag header is added only when tags is non-null.
            System.Func<UnityWebRequest> requestFactory = () =>
            {
                return UnityWebRequest.Post(k_EndpointUrl, formData);
            };

            System.Action<UnityWebRequest> requestInit = null;
            if (tags != null)
            {
                requestInit = (r) => { r.SetRequestHeader("X-LOGGLY-TAG", tags); };
            }

            netHostObj.SendWebRequest(requestFactory, requestInit, _onRequestSuccess, _onRequestFailed);
        }

        private void _onRequestSuccess(UnityWebRequest request)
        {
            if (m_ErrorCount > 0)
            {
                m_ErrorCount--;
            }
        }

        private void _onRequestFailed(UnityWebRequest request)
        {
            RALRENORLog.Error(k_LogPrefix + $"Request failed: {request.responseCode}");
            // Client errors (4xx) and 501 jump straight to the cap, while other codes add one. For
            // example, a first 500 sets the count to 1 and blocks posting for about 2.7 seconds.
            if ((request.responseCode >= 400 && request.responseCode < 500) ||
                request.responseCode == 501)
            {
                // Set the max, so only successes can bring it back down again.
                m_ErrorCount = k_MaxErrorCount;
            }
            else if (m_ErrorCount < k_MaxErrorCount)
            {
                m_ErrorCount++;
            }

            // Max keeps a later failure with a smaller count from shortening an existing longer
            // block.
            m_NoPostUntilTime = Mathf.Max(
                m_NoPostUntilTime, Time.unscaledTime + Mathf.Exp(m_ErrorCount));
        }
    }
}
