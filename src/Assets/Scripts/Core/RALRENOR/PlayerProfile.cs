using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

using Steamworks;

using PlayFab;
using PlayFab.ClientModels;

using RSG;
using SSTP;
using RALRENOR.GameModes.Trials;
using Sigtrap.VrTunnellingPro;

namespace RALRENOR
{

    /// <summary>
    /// Wraps the persisted ProfileData with lazily built settings objects and prizes. It keeps one
    /// static CurrentPlayer, set through SetCurrentPlayer after a local or PlayFab load.
    /// </summary>
    public class PlayerProfile
    {
        // Current Player Instance
        public static PlayerProfile CurrentPlayer { get; private set; }

        // Trials Configuration Instance passed in through LoadProfile
        public static TheTrialsData TheTrialsData = null;

        // Profile Configurations
        public static int VersionNumber = 1;
        public static string ProfileFileName = "player.json";

        // God Levels instance gets passed in through LoadProfile
        public static GodLevels GodLevels = null;

        // private variables
        private ProfileData m_profileData;
        private String m_backingFile;
        private ComfortSettingsData m_comfortSettingsData;
        private PersonalSpaceSettingsData m_personalSpaceSettingsData;
        private PUNVoiceSettingsData m_voiceSettingsData;
        private TelemetryData m_telemetryData;

        // Controls Settings for Teleport
        private ControlsSettingsData m_controlsSettingsData;

        // Local File
        private bool m_localFile;

        #region Create & Load

        /// <summary>
        /// Serialized with JsonUtility, so the public field names are the JSON keys in the local
        /// file and in the PlayFab "data" entry. Renaming a field stops stored profiles from
        /// filling it.
        /// </summary>
        [Serializable]
        class ProfileData
        {

            // Constant Data
            public int VersionNumber;

            public string Name;
            public int Level;
            public int DivinityPoints;
            public int MPRating;
            /// <summary>
            /// Announcement ids start at 0, so -1 means none has been acknowledged yet.
            /// </summary>
            public int LastAnnouncementSeen = -1;
            public int MaskIndex;
            public bool FirstEverUser;
            public string voiceSettings;
            public string personalSpaceSettings;
            public string comfortSettings;
            public string tData;
            public string ctrlSettings;
            public TheTrialsInstance TheTrials;

            /// <summary>
            /// Progression only ever moves up: Level, DivinityPoints, MPRating and
            /// LastAnnouncementSeen take the larger of the two sides. Name, MaskIndex and the
            /// settings strings stay as this instance has them. TheTrials merging uses the static
            /// TheTrialsData, so LoadProfile must set it first.
            /// </summary>
            public void Merge(ProfileData otherData)
            {
                Level = Math.Max(otherData.Level, Level);
                DivinityPoints = Math.Max(otherData.DivinityPoints, DivinityPoints);
                MPRating = Math.Max(otherData.MPRating, MPRating);
                TheTrials = TheTrialsInstance.Merge(otherData.TheTrials, this.TheTrials, PlayerProfile.TheTrialsData);
                // Stays a first-time user only if both sides still are.
                this.FirstEverUser = this.FirstEverUser && otherData.FirstEverUser;
                this.LastAnnouncementSeen = Math.Max(otherData.LastAnnouncementSeen, this.LastAnnouncementSeen);
            }

            /// <summary>
            /// Defaults for a profile with no file. VersionNumber is stamped with the current
            /// static version, so a fresh profile never goes through the version 0 migration.
            /// </summary>
            public ProfileData()
            {
                VersionNumber = PlayerProfile.VersionNumber;
                Name = "unknown";
                Level = 0;
                DivinityPoints = 0;
                MPRating = 0;
                voiceSettings = "";
                personalSpaceSettings = "";
                comfortSettings = "";
                MaskIndex = 0;
                TheTrials = null;
                FirstEverUser = true;
                tData = "";
                ctrlSettings = "";
            }
        }

        /// <summary>Creates a new <c>PlayerProfile</c> instance with default values. To create a <c>PlayerProfile</c> from
        /// a reliable source, look at <see cref="PlayerProfile.LoadFromFile">LoadFromFile</see>.
        /// </summary>
        /// <returns><c>PlayerProfile</c> with safe defaults ready for running the game without any files created.</returns>
        public static PlayerProfile CreateNew()
        {
            return new PlayerProfile();
        }

        /// <summary>Loads the <c>PlayerProfile</c> json file located at the <c>path</c>.
        /// To load the profile from the default path, please refer to <see cref="PlayerProfile.LoadProfile"> LoadProfile()</see>
        /// and thier behaviours regarding <see cref="PlayerProfile.CurrentPlayer">CurrentPlayer</see>.
        /// </summary>
        /// <param name="path">Path to the file. It can be relative, and the current directory will be taken.</param>
        /// <returns><c>PlayerProfile</c> object created from the file, or default values if the file does not exist.</returns>
        public static PlayerProfile LoadFromFile(String path)
        {
            return new PlayerProfile(path);
        }

        /// <summary>Load the Player Profile from playfab or, if Ignore Playfab flag is on, it loads the local json file.</summary>
        /// <returns><c>string</c> Promise containing the path of the file that was loaded, or an empty string when loaded from playfab</returns>
        public static IPromise<String> LoadProfile(GodLevels godLevels, TheTrialsData theTrialsData, bool forceLocal = false)
        {
            RALRENORLog.Critical("PlayerProfile.LoadProfile");
            // GodLevels is kept from the first call; later calls with a different instance do not
            // replace it. _validateGodLevel needs it to be set before any merge.
            if (GodLevels == null)
            {
                GodLevels = godLevels;
            }

            // Replaced on every call, unlike GodLevels, because ProfileData.Merge reads it during
            // the PlayFab load.
            TheTrialsData = theTrialsData;

            // The PlayFab path still reads the local file first and merges the online copy into
            // it. The promise then resolves with an empty string rather than a path.
            if (!UserInfo.Current.IgnorePlayfab && !forceLocal)
            {
                return LoadFromPlayFab(OnPlayfabProfileLoadSuccess, ProfileFileName);
            }
            else
            {
                return LoadLocalFile(OnLocalProfileLoadSuccess, ProfileFileName);
            }
        }

        /// <summary>Loads the local player profile, Always sets current player to the loaded file, regardless if successful or not, 
        /// as a default will be always loaded.</summary>
        /// <returns>Promise of <c>String</c> path loaded.</returns>
        public static IPromise<String> LoadLocalFile(Action<PlayerProfile> successFunc, String path)
        {
            Promise<String> myPromise = new Promise<string>();

            try
            {
                var player = PlayerProfile.LoadFromFile(ProfileFileName);
                successFunc(player);
                player.save();
                myPromise.Resolve(path);
            }
            catch (Exception ex)
            {
                myPromise.Reject(ex);
            }

            return myPromise;
        }

        /// <summary>Load player profile from Playfab</summary>
        private static IPromise<String> LoadFromPlayFab(Action<PlayerProfile> successFunc, String path)
        {

            Promise<String> myPromise = new Promise<string>();

            // The local profile is the merge base. If its file is missing or unreadable it falls
            // back to defaults but keeps the path as backing file, so a later save() still writes
            // it.
            PlayerProfile currentPlayerProfile = new PlayerProfile(path);

            PlayFabClientAPI.GetUserData(
                new GetUserDataRequest()
                {
                    PlayFabId = PlayfabAuthenticator.PlayFabID,
                    Keys = null
                },
                (result) =>
                {
                    try
                    {
                        // With no "data" key the local profile is used unchanged, and prizes are
                        // not read either.
                        if (result.Data.ContainsKey("data"))
                        {
                            var strValue = result.Data["data"].Value;
                            var online = new PlayerProfile();
                            online.SetSerializedData(strValue);

                            // When merging is turned off, the online data is parsed but discarded.
                            if (!UserInfo.Current.DontMergeProfile)
                            {
                                currentPlayerProfile.MergeProfiles(online);
                            }
                            
                            // Get Prizes Object
                            //  check if there is a value
                            if (result.Data.ContainsKey("prizes"))
                            {
                                var strPrizes = result.Data["prizes"].Value;
                                currentPlayerProfile.DeSerializePrizes(strPrizes);
                            }
                        }

                        // Runs only when parsing and merging succeeded. Any exception above
                        // rejects with "MergeError" and CurrentPlayer is left untouched.
                        successFunc(currentPlayerProfile);
                        myPromise.Resolve("");
                    }
                    catch (Exception ex)
                    {
                        Debug.LogException(ex);
                        myPromise.Reject(new Exception("MergeError"));
                    }
                },
                (error) =>
                {
                    // Rejects with the numeric PlayFabErrorCode as the message text.
                    myPromise.Reject(new Exception(((int)error.Error).ToString()));
                }
            );

            return myPromise;
        }

        /// <summary>Called with PlayFab Profile is succesfully retreived.</summary>
        public static void OnPlayfabProfileLoadSuccess(PlayerProfile player)
        {
            // Forcing first-time user happens before the save below, so the forced flag is
            // persisted.
            if (UserInfo.Current.ForceFirstTimeUser) {
                player.FirstTimeUser = true;
            }

            // SetCurrentPlayer always returns true, so this save always runs. It runs before
            // LoadAllSettings, so it writes the settings strings exactly as loaded.
            if (SetCurrentPlayer(player))
            {
                player.save();
            }

            // Load settings after profile is loaded
            player.LoadAllSettings();
        }

        /// <summary>Called with Local profile loaded succesfully.</summary>
        public static void OnLocalProfileLoadSuccess(PlayerProfile player)
        {
            if (UserInfo.Current.ForceFirstTimeUser)
            {
                player.FirstTimeUser = true;
            }

            if (SetCurrentPlayer(player))
            {
                player.save();
            }

            // Load settings after profile is loaded
            player.LoadAllSettings();
        }

        /// <summary>
        /// The version check looks at the raw text before parsing. Data without a "VersionNumber"
        /// key is treated as version 0 and has its progression reset.
        /// </summary>
        public void SetSerializedData(String data)
        {
            // A plain substring test: the text "VersionNumber" anywhere in the data counts,
            // including inside a string value.
            bool versionString = _validateDataVersionExists(data);

            m_profileData = JsonUtility.FromJson<ProfileData>(data);

            // Only the missing-version case is migrated; any stored VersionNumber value is
            // accepted as it is.
            if (!versionString)
            {
                _handleInvalidData(0);
            }
        }

        /// Merge with an online profile.
        public PlayerProfile MergeProfiles(PlayerProfile onlineProfile)
        {
            m_profileData.Merge(onlineProfile.m_profileData);
            _validateGodLevel();
            return this;
        }

        private bool _validateDataVersionExists(String data)
        {
            if (data.Contains("VersionNumber"))
            {
                return true;
            }

            return false;
        }

        private void _handleInvalidData(int version)
        {
            // Handling Initial Profile Structure when we did not have a Version Number
            if (version == 0)
            {
                _handleVersion0Data();
            }
        }

        /// <summary>
        /// Version 0 data keeps Name, MaskIndex and settings, but Level, DivinityPoints, MPRating
        /// and trials progress go back to zero. The new version number means this runs only once.
        /// </summary>
        private void _handleVersion0Data()
        {
            _updateVersionNumber();

            this.m_profileData.Level = 0;
            this.m_profileData.DivinityPoints = 0;
            this.m_profileData.MPRating = 0;
            this.m_profileData.TheTrials = null;
        }

        /// <summary>
        /// Runs after every merge, so a merged Level and DivinityPoints pair always fits the
        /// GodLevels table.
        /// </summary>
        private void _validateGodLevel()
        {

            // Do we have any XP left after moving all XP from level - limit to next level  ?
            var nextGodLevel = GodLevels.GetLevel(Level + 1);

            // If no god level, it means the current level is not a premade level
            if (nextGodLevel == null)
            {
                // No entry for Level + 1 means the level is at or past the top of the table. It is
                // clamped to the max level with zero points.
                m_profileData.Level = GodLevels.GetMaxLevel().Level;
                m_profileData.DivinityPoints = 0;
                return;
            }

            // Otherwise, we have to check if Divinity Points were set to something beyond our current god level.
            //    then it's an invalid state from a really old version
            if (GodLevels.IsXPInLevelBoundary(Level, DivinityPoints) == false)
            {
                // We should never have more than a Max level Boundary on previous versions, 
                //  so as a patch job, we can cap it back by 5 Xp to avoid tragedy in the future
                Debug.LogError(__FUNCTION_._ + " XP is not within bounds. Capping it back by 5");
                // Leaves the points just under the next threshold. For example, a next level
                // needing 100 XP sets DivinityPoints to 95.
                m_profileData.DivinityPoints = nextGodLevel.XpRequiredPerLevel - 5;
            }
        }

        /* Other functions */
        /// <summary>
        ///   Updates current player object. Overrides Player Name if there is a steam ID, because it must be master.
        /// </summary>
        /// <param name="profile">New to Current Player Profile Object</param>
        public static bool SetCurrentPlayer(PlayerProfile profile)
        {
            // Never changes, so callers that test the return value always take the true branch.
            bool result = true;

            // Steam Security - overrides Current Player Name with Steam Name
            if (UserInfo.Current.IgnoreSteam == false)
            {
                // The Steam persona name replaces the stored name only while the application is
                // playing, not in edit mode.
                if (Application.isPlaying) {
                    profile.Name = SteamFriends.GetPersonaName();
                }
            }

            // When a unit viewer state, it means we are in the profile editor,
            // and we do not want to update the Display Name
            if (UnitViewerState.InUnitViewer == false)
            {
                // When we play a game, we need to check if Steam name has changed
                // and update the online profile
                _updateDisplayName(profile.Name);
            }

            // Set Current Player
            CurrentPlayer = profile;

            // return
            return result;
        }

        /// <summary>
        /// Once one display name update succeeds, no further updates are sent during this run.
        /// </summary>
        private static bool m_updatePlayFabDisplayNameSuccessful = false;
        /// <summary>
        /// Only the public UpdateDisplayName checks this flag; SetCurrentPlayer and the retries
        /// call the private method directly.
        /// </summary>
        private static bool m_freeToUpdateDisplayName = true;

        public static void UpdateDisplayName(String name)
        {
            if (m_freeToUpdateDisplayName)
            {
                _updateDisplayName(name);
            }
        }

        /// <summary>
        /// Returns without a request when PlayFab is ignored, the client is not authenticated, or a
        /// name was already set.
        /// </summary>
        private static void _updateDisplayName(String name)
        {
            // We always need to exit in this scenarios
            if (UserInfo.Current.IgnorePlayfab || !PlayfabAuthenticator.IsAuthenticated || m_updatePlayFabDisplayNameSuccessful)
            {
                return;
            }

            // Prevent more requests
            m_freeToUpdateDisplayName = false;

            Debug.Log("#PLAYFAB# Calling UpdateUserTitleDisplayName trying to set: " + name);

            PlayFabClientAPI.UpdateUserTitleDisplayName(
                new UpdateUserTitleDisplayNameRequest()
                {
                    DisplayName = name
                },
                (result) =>
                {
                    // Set flags
                    m_freeToUpdateDisplayName = true;
                    m_updatePlayFabDisplayNameSuccessful = true;

                    Debug.Log("#PLAYFAB# UpdateUserTitleDisplayName set: " + name);
                },
                (error) =>
                {
                    Debug.Log("#PLAYFAB# UpdateUserTitleDisplayName FAILED to set: " + name);

                    // In case of an invalid name, try to append some random, because names must be unique in Playfab
                    if (error.Error == PlayFabErrorCode.UsernameNotAvailable || error.Error == PlayFabErrorCode.NameNotAvailable)
                    {
                        // Range with ints excludes the upper bound, so the suffix is 100 to 9999.
                        var randomNumber = UnityEngine.Random.Range(100, 10000);
                        // Each retry appends to the previous attempt, so repeated collisions grow
                        // the name, e.g. "Player_4821" then "Player_4821_377".
                        var newName = name + "_" + randomNumber;
                        Debug.Log("#PLAYFAB# Trying new Username: " + newName);

                        // Recursive call!
                        _updateDisplayName(newName);
                    }
                    // In case of swear words, set a silly auto generated name
                    else if (error.Error == PlayFabErrorCode.ProfaneDisplayName)
                    {
                        var newName = "$@&%*!";
                        Debug.Log("#PLAYFAB# Trying new Username: " + newName);

                        // Recursive call!
                        _updateDisplayName(newName);
                    }

                    // Release flag
                    m_freeToUpdateDisplayName = true;
                });
        }

        #endregion

        #region Access Data

        /// <summary>
        /// The Player's chosen name.
        /// Don't mind  overriding our chosen name, it will be override by steam name at login
        /// </summary>
        /// <returns>The name.</returns>
        public String Name
        {
            get { return m_profileData.Name; }
            set { m_profileData.Name = value; }
        }

        public bool LocalProfile
        {
            get { return m_localFile; }
            set { m_localFile = value; }
        }

        public int Level
        {
            get { return m_profileData.Level; }
        }

        public int DivinityPoints
        {
            get { return m_profileData.DivinityPoints; }
        }

        public int LastAnnouncementSeen
        {
            get { return m_profileData.LastAnnouncementSeen; }
        }

        public int MPRating
        {
            get
            {
                return m_profileData.MPRating;
            }

            set
            {
                m_profileData.MPRating = value;
            }
        }

        /// <summary>
        /// Once prizes are loaded, the mask lives in Prizes.MaskPrizes and the ProfileData value is
        /// neither read nor written.
        /// </summary>
        public int MaskIndex {
            get {
                if (this.Prizes == null)
                {
                    return m_profileData.MaskIndex;
                } else               
                    return this.Prizes.MaskPrizes.MaskIndex;
            }
            set {
                if (this.Prizes == null)
                {
                    m_profileData.MaskIndex = value;
                }
                else
                {
                    this.Prizes.MaskPrizes.MaskIndex = value;
                }
            }
        }

        public bool FirstTimeUser {
            get {
                return m_profileData.FirstEverUser;
            }
            set {
                m_profileData.FirstEverUser = value;
            }
        }

        #endregion

        #region User Settings
        // Load all Settings at once
        public void LoadAllSettings()
        {
            // Each loader only builds its object when it is still null, so calling this again
            // keeps the in-memory settings. A changed settings string is not re-read.
            LoadComfortSettings();
            LoadVoiceSettings();
            LoadPersonalSpaceSettings();
            LoadTrialsSettings();
            LoadTelemetryData();
            LoadControlsSettings();
        }

        /// <summary>
        ///  Save All settings and       save()
        /// </summary>
        public void SaveAllSettings()
        {
            // Each part is only serialized into ProfileData here; the single save() at the end
            // writes everything once.
            SaveVoiceSettings(false);
            SavePersonalSpaceSettings(false);
            SaveComfortSettings(false);
            SaveTrialsSettings(false);
            SaveTelemetryData(false);
            SaveControlsSettings(false);

            save();
        }

        #region Voice Settings
        /// <summary> 
        /// Voice Settings Serialized Data.
        /// </summary>
        /// <returns>The Voice Settings Data.</returns>
        public String VoiceSettingsData
        {
            get { return m_profileData.voiceSettings; }
            set { m_profileData.voiceSettings = value; }
        }

        public SSTP.PUNVoiceSettingsData VoiceSettings
        {
            get { return m_voiceSettingsData; }
        }

        public void LoadVoiceSettings()
        {            
            // Deserialized once. An empty string, as in a new or version 0 profile, gives default
            // voice settings.
            if (m_voiceSettingsData == null)
            {
                // Deserialize voice settings
                if (!String.IsNullOrEmpty(VoiceSettingsData))
                {
                    m_voiceSettingsData = JsonUtility.FromJson<PUNVoiceSettingsData>(VoiceSettingsData);
                }
                else // if not, initialize with default settings
                {
                    // Default voice Settings
                    m_voiceSettingsData = new PUNVoiceSettingsData();
                }
            }
        }

        public void SaveVoiceSettings(bool save = true)
        {
            // Serializes the in-memory object, so LoadVoiceSettings must have created it first.
            // The same holds for the other Save*Settings methods.
            var jsonSettings = JsonUtility.ToJson(m_voiceSettingsData);
            this.VoiceSettingsData = jsonSettings;

            if (save)
                this.save();
        }
        #endregion

        #region Personal Space Settings
        public String PersonalSpaceSettingsData
        {
            get { return m_profileData.personalSpaceSettings; }
            set { m_profileData.personalSpaceSettings = value; }
        }

        public PersonalSpaceSettingsData PersonalSpaceSettings
        {
            get { return m_personalSpaceSettingsData; }
        }

        public void LoadPersonalSpaceSettings()
        {
            if (m_personalSpaceSettingsData == null)
            {
                // Deserialize personal space settings
                if (!String.IsNullOrEmpty(PersonalSpaceSettingsData))
                {
                    m_personalSpaceSettingsData = JsonUtility.FromJson<PersonalSpaceSettingsData>(PersonalSpaceSettingsData);
                }
                else // if not, initialize with default settings
                {
                    // Default personal space Settings
                    m_personalSpaceSettingsData = new PersonalSpaceSettingsData();
                }
            }
        }

        public void SavePersonalSpaceSettings(bool save = true)
        {
            var settings = JsonUtility.ToJson(m_personalSpaceSettingsData);
            this.PersonalSpaceSettingsData = settings;
            if (save)
                this.save();
        }
        #endregion

        #region Telemetry Data
        public String TelemetryData
        {
            get { return m_profileData.tData; }
            set { m_profileData.tData = value; }
        }

        public TelemetryData Telemetry
        {
            get { return m_telemetryData; }
        }

        public void LoadTelemetryData()
        {
            if (m_telemetryData == null)
            {
                if (!string.IsNullOrEmpty(this.TelemetryData))
                {
                    m_telemetryData = JsonUtility.FromJson<TelemetryData>(this.TelemetryData);
                }
                else
                {
                    m_telemetryData = new TelemetryData();
                }
            }
        }

        public void SaveTelemetryData(bool save = true)
        {
            var json = JsonUtility.ToJson(m_telemetryData);
            this.TelemetryData = json;
            if (save)
                this.save();
        }
        #endregion

        #region Trials Mode

        public TheTrialsInstance LoadTrialsSettings()
        {
            // Deserialized into the TheTrialsBehaviour singleton, so that behaviour must exist in
            // the scene when settings load.
            return SingletonBehaviour<TheTrialsBehaviour>.Instance.Deserialized(m_profileData.TheTrials);
        }

        public void SetTrialsData(TheTrialsData data)
        {
            TheTrialsBehaviour.Deserialized(m_profileData.TheTrials, data);
        }

        public void SaveTrialsSettings(bool save = true)
        {
            // Stores the shared TheTrialsInstance.Instance, so the next serialization captures its
            // state at that moment.
            m_profileData.TheTrials = TheTrialsInstance.Instance;

            if (save)
            {
                this.save();
            }
        }
        #endregion

        #region Comfort Settings
        public String ComfortSettingsData
        {
            get { return m_profileData.comfortSettings; }
            set { m_profileData.comfortSettings = value; }
        }

        public ComfortSettingsData ComfortSettings
        {
            get { return m_comfortSettingsData; }
        }


        public void LoadComfortSettings()
        {
            if (m_comfortSettingsData == null)
            {
                // Deserialize comfort settings
                if (!String.IsNullOrEmpty(ComfortSettingsData))
                {
                    m_comfortSettingsData = JsonUtility.FromJson<ComfortSettingsData>(ComfortSettingsData);
                }
                else // if not, initialize with default settings
                {
                    // Default comfort Settings
                    m_comfortSettingsData = new ComfortSettingsData();
                }
            }
        }

        public void SaveComfortSettings(bool save = true)
        {
            var json = JsonUtility.ToJson(m_comfortSettingsData);
            this.ComfortSettingsData = json;
            if (save)
                this.save();
        }
        #endregion

        #region Tunelling Settings

        public static void SetTunnelling(bool value)
        {
            Tunnelling tunnelling = GameObject.FindObjectOfType<Tunnelling>();
            // Scenes without a Tunnelling component are skipped. When one exists, the motion
            // target is set to the Player before enabling.
            if (tunnelling)
            {
                tunnelling.motionTarget = GameObject.FindObjectOfType<Player>().transform;
                tunnelling.enabled = value;
            }
        }

        #endregion

        #region Controls Settings

        /// <summary>
        /// Get/Set Controls Settings Serialized String.
        /// </summary>
        /// <returns>The Controls Settings Data.</returns>
        public String ControlsSettingsData
        {
            get { return m_profileData.ctrlSettings; }
            set { m_profileData.ctrlSettings = value; }
        }

        public ControlsSettingsData ControlsSettings
        {
            get { return m_controlsSettingsData; }
        }

        public void LoadControlsSettings()
        {
            if (m_controlsSettingsData == null)
            {
                // Deserialize control settings
                if (!String.IsNullOrEmpty(ControlsSettingsData))
                {
                    m_controlsSettingsData = JsonUtility.FromJson<ControlsSettingsData>(ControlsSettingsData);
                }
                else // if not, initialize with default conrols
                {
                    // Default controls Settings
                    m_controlsSettingsData = new ControlsSettingsData();
                }
            }
        }

        public void SaveControlsSettings(bool save = true)
        {
            var jsonSettings = JsonUtility.ToJson(m_controlsSettingsData);
            this.ControlsSettingsData = jsonSettings;

            if (save)
                this.save();
        }
        #endregion

        #endregion

        #region Prizes

        private Prizes m_prizes;

        public Prizes Prizes
        {
            get { return m_prizes; }
        }

        public void DeSerializePrizes(String strPrizes)
        {
            try
            {
                m_prizes = JsonUtility.FromJson<Prizes>(strPrizes);
            }
            catch (Exception ex)
            {
                Debug.Log("#PLAYFAB# Got Prizes, but got exception trying to de serialize: " + ex);
            }
        }
        #endregion

        #region Player Progression

        public void IncrementLevel()
        {
            m_profileData.Level++;
        }

        public void AwardDivinityPoints(int points)
        {
            // Points replace the current value rather than add to it. An out-of-bounds value is
            // logged but still stored.
            var newDivinityPoints = points;

            // Log an error when the points are outside the current level's boundary
            if (GodLevels.IsXPInLevelBoundary(Level, points) == false)
            {
                Debug.LogError(__FUNCTION_._ + " XP is not within bounds");
            }

            // Update DP
            m_profileData.DivinityPoints = newDivinityPoints;
        }

        #endregion

        #region Announcements

        public bool IsLevelLocked(int unlockedAtLevel)
        {
            if (UserInfo.Current.UnlockAll)
            {
                return false;
            }

            // Unlocks at the level itself, so Level 3 with unlockedAtLevel 3 is unlocked.
            return Level < unlockedAtLevel;
        }

        public bool IsLevelUnlocked(int unlockedAtLevel)
        {
            return !IsLevelLocked(unlockedAtLevel);
        }

        // Announcement Ids start at 0
        public void AcknowledgeAnnouncement(int announcementId)
        {
            // Only moves forward; acknowledging an older or the same id changes nothing.
            if (announcementId > LastAnnouncementSeen)
            {
                m_profileData.LastAnnouncementSeen = announcementId;
            }
        }

        #endregion

        #region Save/Load Data
        /// <summary>
        /// No backing file is set here, so save() on a profile from CreateNew throws until
        /// saveToFile has been called.
        /// </summary>
        protected PlayerProfile()
        {
            this.m_profileData = new ProfileData();
        }

        protected PlayerProfile(String path)
        {

            try
            {
                // Any read or parse failure, including a missing file, falls through to defaults
                // instead of propagating.
                System.String contents = System.IO.File.ReadAllText(path);
                SetSerializedData(contents);

            }
            catch (System.Exception ex)
            {
                Debug.LogError(ex);
                this.m_profileData = new ProfileData();
            }

            // Set local profile
            this.LocalProfile = true;
            // Set even when loading failed, so the first save() creates the file at this path.
            this.m_backingFile = path;
        }

        ///<summary>
        ///Saves profile as a json string
        ///</summary>
        public String toJson()
        {
            return JsonUtil.Serialize(m_profileData, /* pretty */ false);
        }

        ///<summary>
        ///Saves profile as a json file to path, and subsequent calls to save()
        ///will save to path.
        ///</summary>
        public void saveToFile(String path)
        {
            System.IO.File.WriteAllText(path, toJson());
            m_backingFile = path;
        }

        ///<summary>
        ///Saves profile to file that it's loaded from or last saveToFile(path)'d
        ///</summary>
        public void save()
        {
            // The PlayFab upload is sent before the backing-file check, so a profile without a
            // file still uploads and then throws.
            _updateVersionNumber();
            saveToPlayFab();

            if (m_backingFile == null)
            {
                throw new System.Exception("trying to save() a PlayerProfile that's never been saveToFile()'d before.");
            }
            saveToFile(m_backingFile);
        }

        private void _updateVersionNumber()
        {
            this.m_profileData.VersionNumber = VersionNumber;
        }

        public void saveToPlayFab()
        {
            // Don't save anything to playfab
            if (UserInfo.Current.IgnorePlayfab == false)
            {
                try
                {
                    var strData = this.toJson();


                    // A profile with no prizes sends a null value for the "prizes" key.
                    var strPrizes = (this.Prizes != null) ? this.Prizes.toJson() : null;

                    PlayFabClientAPI.UpdateUserData(
                        new UpdateUserDataRequest()
                        {
                            Data = new Dictionary<string, string>() {
                            {"data", strData },
                            {"prizes", strPrizes }
                        },
                        },
                        (result) =>
                        {
                        },
                        (error) =>
                        {
                            RALRENORLog.Critical("#PLAYFAB# " + __FUNCTION_._ + "Got error setting user data");
                            Debug.Log(error.GenerateErrorReport());
                        }
                    );
                }
                catch (Exception)
                {
                    RALRENORLog.Critical("#PLAYFAB# " + __FUNCTION_._ + "Error trying to set user data, most probable cause not Authenticated.");
                }
            }
        }
        #endregion
    }
}
