// Stand-in for VRTK 3.x (VR Toolkit): the SDK manager and SDK setups. No headset is present here, so a setup
// is "loaded" only when one is listed on the manager (TryLoadSDKSetup, or automatically on enable when
// autoLoadSetup is set); LoadedSetupChanged fires then, as in VRTK. VRTK_SDKManager.instance is null unless a
// GameObject carrying a VRTK_SDKManager exists.
using System.Collections.Generic;
using UnityEngine;

namespace VRTK
{
    public class VRTK_SDKSetup : MonoBehaviour
    {
        public GameObject modelAliasLeftController;
        public GameObject modelAliasRightController;
    }

    public class VRTK_SDKManager : MonoBehaviour
    {
        public struct LoadedSetupChangeEventArgs
        {
            public readonly VRTK_SDKSetup previousSetup;
            public readonly VRTK_SDKSetup currentSetup;
            public readonly string errorMessage;

            public LoadedSetupChangeEventArgs(VRTK_SDKSetup previousSetup, VRTK_SDKSetup currentSetup, string errorMessage)
            {
                this.previousSetup = previousSetup;
                this.currentSetup = currentSetup;
                this.errorMessage = errorMessage;
            }
        }

        public delegate void LoadedSetupChangeEventHandler(VRTK_SDKManager sender, LoadedSetupChangeEventArgs e);

        private static VRTK_SDKManager s_instance;
        private static readonly List<LoadedSetupChangeEventHandler> s_delayedSubscribers = new List<LoadedSetupChangeEventHandler>();

        public GameObject scriptAliasLeftController;
        public GameObject scriptAliasRightController;
        public VRTK_SDKSetup[] setups = new VRTK_SDKSetup[0];
        public bool autoLoadSetup = true;

        private VRTK_SDKSetup m_loadedSetup;

        public event LoadedSetupChangeEventHandler LoadedSetupChanged;

        /// <summary>The manager in the scene; null when no GameObject carries one.</summary>
        public static VRTK_SDKManager instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = FindObjectOfType<VRTK_SDKManager>();
                }
                return s_instance;
            }
        }

        /// <summary>Subscribes to LoadedSetupChanged of the current and of any later manager.</summary>
        public static void SubscribeLoadedSetupChanged(LoadedSetupChangeEventHandler callback)
        {
            if (callback != null && !s_delayedSubscribers.Contains(callback))
            {
                s_delayedSubscribers.Add(callback);
            }
        }

        public static void UnsubscribeLoadedSetupChanged(LoadedSetupChangeEventHandler callback)
        {
            s_delayedSubscribers.Remove(callback);
        }

        /// <summary>Loads the first non-null setup from the given list, starting at startIndex.</summary>
        public void TryLoadSDKSetup(int startIndex, bool tryToReinitialize, params VRTK_SDKSetup[] sdkSetups)
        {
            if (sdkSetups == null)
            {
                return;
            }
            // Any non-null setup loads here, with no check that its SDKs or a VR device can be
            // used, and tryToReinitialize is ignored; VRTK skips setups whose SDKs fail to
            // initialise.
            for (int i = Mathf.Max(0, startIndex); i < sdkSetups.Length; i++)
            {
                if (sdkSetups[i] != null)
                {
                    _load(sdkSetups[i], null);
                    return;
                }
            }
            _load(null, "No SDK setup could be loaded.");
        }

        /// <summary>
        /// tryUseLastLoadedSetup is ignored: the list is always tried from index 0, unlike VRTK,
        /// which first looks for the setup matching the VR device already loaded.
        /// </summary>
        public void TryLoadSDKSetupFromList(bool tryUseLastLoadedSetup = true)
        {
            TryLoadSDKSetup(0, false, setups);
        }

        protected virtual void Awake()
        {
            if (s_instance == null)
            {
                s_instance = this;
            }
        }

        protected virtual void OnEnable()
        {
            if (autoLoadSetup && m_loadedSetup == null && setups != null && setups.Length > 0)
            {
                TryLoadSDKSetupFromList();
            }
        }

        protected virtual void OnDestroy()
        {
            if (s_instance == this)
            {
                s_instance = null;
            }
        }

        private void _load(VRTK_SDKSetup setup, string error)
        {
            VRTK_SDKSetup previous = m_loadedSetup;
            if (previous == setup && error == null)
            {
                return;
            }
            if (previous != null && previous != setup)
            {
                previous.gameObject.SetActive(false);
            }
            m_loadedSetup = setup;
            if (setup != null)
            {
                setup.gameObject.SetActive(true);
            }

            LoadedSetupChangeEventArgs args = new LoadedSetupChangeEventArgs(previous, setup, error);
            LoadedSetupChangeEventHandler handler = LoadedSetupChanged;
            if (handler != null)
            {
                handler(this, args);
            }
            LoadedSetupChangeEventHandler[] delayed = s_delayedSubscribers.ToArray();
            for (int i = 0; i < delayed.Length; i++)
            {
                if (s_delayedSubscribers.Contains(delayed[i]))
                {
                    delayed[i](this, args);
                }
            }
        }
    }
}
