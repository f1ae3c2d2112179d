/*
 * Runs the in-game Photon chat panel. It keeps one ChatClient connected while the chat canvas is
 * open, subscribes it to the global channel plus at most one arena channel, and shows each
 * subscribed channel as a toggle button. Update pumps the client with Service, which calls the
 * IChatClientListener methods below, so subscription results and incoming messages are handled
 * inside Update. Opening the canvas connects and closing it disconnects; the channel list survives
 * a disconnect, so OnConnected can resubscribe to everything. Typed text is published to the
 * active channel with a timestamp and a per-session hex username colour, and the active channel's
 * whole history is redrawn into one text field.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.Chat;
using TMPro;
using System.Collections.Generic;
using System;
using RALRENOR.Util;
using static GameObjectExtensions;

namespace RALRENOR.UI.Controllers
{
    public class ChatController : Controller, IChatClientListener, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// Set in Awake and cleared in OnDestroy, so it refers to the most recently awakened
        /// controller until that one is destroyed.
        /// </summary>
        public static ChatController Instance { get; private set; }
        public static bool HasInstance { get { return Instance != null; } }

        public void Awake()
        {
            Instance = this;
            // The controller object starts inactive, so Start and the first Connect only run once
            // something activates it.
            gameObject.SetActive(false);

            m_chatCanvasRaycaster = ChatCanvas.GetComponent<GraphicRaycaster>();
            m_buttonsPanelRaycaster = ButtonsPanel.GetComponent<GraphicRaycaster>();
        }

        public bool CursorOverChat { get; private set; }
        public string UserName { get; set; }

        #region Event Methods

        public override void OnDestroy()
        {
            Instance = null;
        }

        public void Start()
        {
            m_channelList.Add(GLOBAL_CHAT_CHANNEL);

            // A name set before Start is kept; only a null or empty name falls back to the current
            // player profile.
            if (string.IsNullOrEmpty(UserName))
            {
                UserName = PlayerProfile.CurrentPlayer.Name;
            }

            if (string.IsNullOrEmpty(PhotonNetwork.PhotonServerSettings.ChatAppID))
            {
                _log("You need to set the chat app ID in the PhotonServerSettings file in order to continue.");
                return;
            }

            // Connect right away and stay connected
            Connect();

            // Origin state for checking open/closed toggling
            m_chatCanvasOpen = LocalSettings.ChatData.Enabled;

            // Picks a random entry from UsernameColorList and turns it into a six-digit hex
            // string; with the default list, pure red gives "FF0000". Random.Range with int
            // arguments excludes the upper bound, so any index it returns is valid for a non-empty
            // list.
            Color randomColor = UsernameColorList[UnityEngine.Random.Range(0, UsernameColorList.Length)];
            m_usernameColor = ColorUtility.ToHtmlStringRGB(randomColor);
        }

        public void Connect()
        {
            // A client already connected to the front end is reused; a missing client, or one in
            // any other state (including one still connecting), is replaced by a new client.
            if (ChatClient == null || ChatClient.State != ChatState.ConnectedToFrontEnd)
            {
                _log("Connecting to chat with AppVersion: " + BootstrapMainUI.DefaultLobbyName);
                ChatClient = new ChatClient(this);
                // The lobby name is passed in the app version slot, so only clients built with the
                // same lobby name share chat; the username becomes the authentication user id.
                ChatClient.Connect(PhotonNetwork.PhotonServerSettings.ChatAppID, BootstrapMainUI.DefaultLobbyName, new ExitGames.Client.Photon.Chat.AuthenticationValues(UserName));
                ChatClient.ChatRegion = PHOTON_CHAT_REGION;
                CurrentChannelText.text = "Connecting to chat...";
                _log("Connecting as: " + this.UserName);
            }
        }

        public void Disconnect()
        {
            if (ChatClient != null)
            {
                // Only the toggle buttons are removed here; m_channelList keeps its entries, so
                // the next OnConnected subscribes to the same channels again.
                foreach (var channel in m_channelList.ToArray())
                {
                    RemoveChannelButton(channel);
                }

                ChatClient.Disconnect();
                ChatClient = null;
                CurrentChannelText.text = "Not connected to chat.";
                InputFieldChat.text = "";
                // Clearing this stops the CanChat check at the end of Update from calling
                // Disconnect again.
                m_connected = false;
                _log("Disconnecting from chat");
            }
        }

        public void OnApplicationQuit()
        {
            if (ChatClient != null)
            {
                ChatClient.Disconnect();
            }
        }

        public override void Update()
        {
            if (ChatClient != null)
            {
                // Service sends and receives queued chat traffic and fires this object's listener
                // callbacks; without it, no connection completes and no messages arrive.
                this.ChatClient.Service();
            }
            
            // Disable key mappings while the chat window is open
            if (InputFieldChat.isFocused && !m_keysDisabled)
            {
                // m_keysDisabled makes this edge-triggered: DisableKeys runs once when the field
                // gains focus, and EnableKeys runs once when it loses focus, not every frame.
                LocalSettings.KeyMappingData.DisableKeys();
                m_keysDisabled = true;
            }
            else if (!InputFieldChat.isFocused && m_keysDisabled)
            {
                LocalSettings.KeyMappingData.EnableKeys();
                m_keysDisabled = false;
            }
            
            // The cached state is compared with the canvas every frame, so opening or closing the
            // canvas from anywhere triggers exactly one Connect or Disconnect, on the frame the
            // change is seen.
            if (m_chatCanvasOpen != ChatCanvas.GetActive())
            {
                m_chatCanvasOpen = ChatCanvas.GetActive();

                if (m_chatCanvasOpen)
                {
                    Connect();
                }
                else
                {
                    if (SettingsPanel.GetActive())
                    {
                        SettingsPanel.SetActive(false);
                    }

                    Disconnect();
                }
            }
            
            if (Input.GetKeyUp(KeyCode.Return) && !InputFieldChat.isFocused)
            {
                if (!m_ignoreNextChatFocus)
                {
                    InputFieldChat.Select();
                    InputFieldChat.ActivateInputField();
                }
                // We ignore the return key one time because this is usually for lowering 
                // a chat sent by the player we don't want it to focus the textbox instantly
                else
                {
                    m_ignoreNextChatFocus = false;
                }
            }

            // Fires only after OnConnected has succeeded. Once torn down, Update only calls
            // Connect again when the canvas next changes from closed to open.
            if (ChatClient != null && !ChatClient.CanChat && m_connected)
            {
                Disconnect();
            }
        }

        #endregion

        #region Button Handling

        public void OnEnterSend()
        {
            // Sends only if Return went down this frame, so ending the edit any other way leaves
            // the text in the field.
            if (Input.GetKeyDown(KeyCode.Return))
            {
                SendChatMessage(InputFieldChat.text);
                InputFieldChat.text = "";
            }
        }

        public void OnClickSend()
        {
            SendChatMessage(InputFieldChat.text);
            InputFieldChat.text = "";
        }

        /// <summary>Sends the text from the Chat InputField to the public channel.</summary>
        private void SendChatMessage(string inputLine)
        {
            if (string.IsNullOrWhiteSpace(inputLine) || ChatClient == null)
            {
                // Set when nothing is sent, so the key-up of the same Return press does not put
                // focus straight back into the field.
                m_ignoreNextChatFocus = true;
                return;
            }

            // Uses the UTC time with a 12-hour "hh" hour. For example, 15:07 UTC, colour FF0000
            // and the text "hi" are published as "[03:07]/FF0000/hi".
            string timeStamp = "[" + System.DateTime.UtcNow.ToString("hh:mm") + "]";
            // The message goes to whichever channel ShowChannel last made active.
            ChatClient.PublishMessage(m_activeChannel, timeStamp + "/" + m_usernameColor + "/" + inputLine);

            InputFieldChat.Select();
            InputFieldChat.ActivateInputField();
        }
        #endregion

        #region IChatClientListener
        public void DebugReturn(ExitGames.Client.Photon.DebugLevel level, string message)
        {
            if (level == ExitGames.Client.Photon.DebugLevel.ERROR)
            {
                UnityEngine.Debug.LogError(message);
            }
            else if (level == ExitGames.Client.Photon.DebugLevel.WARNING)
            {
                UnityEngine.Debug.LogWarning(message);
            }
            else
            {
                UnityEngine.Debug.Log(message);
            }
        }

        public void OnConnected()
        {
            // m_channelList holds Global (added in Start) plus the current arena channel, if any,
            // so one Subscribe call restores both after a reconnect.
            if (this.m_channelList != null && this.m_channelList.Count > 0)
            {
                // Subscribe to auto-join channels
                this.ChatClient.Subscribe(m_channelList.ToArray(), HistoryLengthToFetch);
            }

            this.ChatClient.SetOnlineStatus(ChatUserStatus.Online);
            // Marks a completed connection for the CanChat check in Update.
            m_connected = true;
        }

        public void OnDisconnected()
        {
        }

        public void OnChatStateChange(ChatState state)
        {
            _log(state.ToString());
        }

        public void ArenaJoined(string channelName)
        {
            // Only one arena channel is held at a time, so joining a new arena first drops the
            // previous arena channel.
            if (m_currentArenaChannel.IsNullOrEmpty() == false)
            {
                UnsubscribeFromCurrentArenaChannel();
            }

            m_channelList.Add(channelName);
            m_currentArenaChannel = channelName;

            // If chat is not possible yet, the channel stays in m_channelList and OnConnected
            // subscribes to it later.
            if (this.ChatClient != null && this.ChatClient.CanChat)
            {
                this.ChatClient.Subscribe(new string[] { channelName }, this.HistoryLengthToFetch);
            }
        }

        public void ArenaLeft(string channelName)
        {
            // Leaving any arena other than the current one is ignored.
            if (channelName == m_currentArenaChannel)
            {
                UnsubscribeFromCurrentArenaChannel();
            }
        }

        private void UnsubscribeFromCurrentArenaChannel()
        {
            if (this.ChatClient != null && this.ChatClient.CanChat)
            {
                this.ChatClient.Unsubscribe(new string[] { m_currentArenaChannel });
            }
            // The list entry and the field are cleared even when no unsubscribe could be sent; the
            // toggle button only goes away through OnUnsubscribed or Disconnect.
            m_channelList.Remove(m_currentArenaChannel);
            m_currentArenaChannel = null;
        }

        public void OnSubscribed(string[] channels, bool[] results)
        {
            // Each listed channel gets a toggle and the saved timestamp setting, without reading
            // the results array. Afterwards the first channel of this batch becomes active, so
            // each subscription switches the view.
            foreach (var channel in channels)
            {
                // Instantiate channel button
                if (ChannelToggleToInstantiate != null)
                {
                    InstantiateChannelButton(channel);
                }

                ChatChannel cc = this._getChatChannel(channel);

                if (cc != null)
                {
                    cc.TimeStampsEnabled = LocalSettings.ChatData.TimestampsEnabled;
                }
            }

            _log("OnSubscribed: " + string.Join(", ", channels));

            // Select the first channel by default
            ShowChannel(channels[0]);
        }

        private void InstantiateChannelButton(string channelName)
        {
            // Each channel keeps at most one toggle, so repeated subscriptions or private messages
            // reuse it.
            if (m_channelToggles.ContainsKey(channelName))
            {
                _log("Skipping creation for an existing channel toggle.");
                return;
            }

            // The template toggle is cloned, enabled, given its channel through ChannelSelector,
            // and parented beside the template; the false argument keeps the clone's local layout
            // values instead of its world position.
            var tb = GameObject.Instantiate(ChannelToggleToInstantiate);
            tb.gameObject.SetActive(true);
            tb.GetComponentInChildren<ChannelSelector>().SetChannel(channelName);
            tb.transform.SetParent(ChannelToggleToInstantiate.transform.parent, false);

            // Make sure we're at the top of the list
            if (channelName == GLOBAL_CHAT_CHANNEL && tb.transform.GetSiblingIndex() > 1)
            {
                // Global is moved to the top only when its sibling index is above 1; at index 0 or
                // 1 it stays where it is.
                _log("Setting Global as first sibling");
                tb.transform.SetAsFirstSibling();
            }

            m_channelToggles.Add(channelName, tb);
        }

        private void RemoveChannelButton(string channelName)
        {
            if (m_channelToggles.ContainsKey(channelName))
            {
                GameObject.Destroy(m_channelToggles[channelName].gameObject);
                m_channelToggles.Remove(channelName);
                _log("Removed channel toggle for " + channelName + "'");

                // If we removed the active channel, activate the next channel if there is one
                if (channelName == m_activeChannel && m_channelToggles.Count > 0)
                {
                    // The dictionary's enumeration order decides which remaining channel becomes
                    // active; its toggle is switched on after ShowChannel draws it.
                    var enumerator = m_channelToggles.GetEnumerator();
                    enumerator.MoveNext();
                    ShowChannel(enumerator.Current.Key);
                    enumerator.Current.Value.isOn = true;
                }
            }
            else
            {
                _log("Can't remove channel toggle for '" + channelName + "' because it does not exist");
            }
        }

        public void OnUnsubscribed(string[] channels)
        {
            foreach (var channel in channels)
            {
                RemoveChannelButton(channel);
            }
        }

        // From IChatClientListener
        public void OnGetMessages(string channelName, string[] senders, object[] messages)
        {
            // Only the active channel is redrawn; messages for other channels stay in the client's
            // channel objects and appear when that channel is shown.
            if (channelName.Equals(m_activeChannel))
            {
                ShowChannel(this.m_activeChannel);
            }
        }

        public void OnPrivateMessage(string sender, object message, string channelName)
        {
            // A private channel gets its toggle when its first message arrives.
            InstantiateChannelButton(channelName);

            byte[] msgAsBytes = message as byte[];
            if (msgAsBytes != null)
            {
                _log("Message with byte[].Length: " + msgAsBytes.Length);
            }
            if (m_activeChannel.Equals(channelName))
            {
                ShowChannel(channelName);
            }
        }

        public void AddMessageToSelectedChannel(string msg)
        {
            ChatChannel channel = null;
            if (ChatClient == null)
            {
                return;
            }
            bool found = ChatClient.TryGetChannel(m_activeChannel, out channel);
            if (!found)
            {
                _log("AddMessageToSelectedChannel failed to find channel: " + m_activeChannel);
                return;
            }

            if (channel != null)
            {
                // The message is added only to the local channel object, under the sender "Bot".
                // Nothing is published, and the text appears the next time ShowChannel draws this
                // channel.
                channel.Add("Bot", msg); // Public Log Message
            }
        }

        public void ShowChannel(string channelName)
        {
            // A null or empty name is ignored, which covers calls made before any channel has been
            // shown.
            if (string.IsNullOrEmpty(channelName))
            {
                return;
            }

            ChatChannel channel = _getChatChannel(channelName);
            if (channel != null)
            {
                this.m_activeChannel = channelName;
                // The full history text replaces the field's content, so each redraw rebuilds the
                // whole channel.
                CurrentChannelText.text = channel.ToStringMessages();

                // Afterwards only the shown channel's toggle is on.
                foreach (KeyValuePair<string, Toggle> channelToggle in m_channelToggles)
                {
                    channelToggle.Value.isOn = channelToggle.Key == channelName;
                }
            }
        }

        public void OnStatusUpdate(string user, int status, bool gotMessage, object message)
        {
        }
        #endregion

        #region OnPointer...
        public void OnPointerEnter(PointerEventData eventData)
        {
            CursorOverChat = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            CursorOverChat = false;
        }
        #endregion

        public void ToggleTimeStamps(bool enabled)
        {
            if (ChatClient != null)
            {
                // Only public channels change; the redraw then applies the new setting straight
                // away.
                foreach (var publicChannel in ChatClient.PublicChannels)
                {
                    publicChannel.Value.TimeStampsEnabled = enabled;
                }
                ShowChannel(m_activeChannel);
            }
        }

        public GraphicRaycaster GetGraphicRaycaster()
        {
            // Returns the raycaster of whichever UI layer is visible: the chat canvas while it is
            // open, otherwise the buttons panel.
            return ChatCanvas.GetActive() ? m_chatCanvasRaycaster : m_buttonsPanelRaycaster;
        }

        #region Private Methods
        ChatChannel _getChatChannel(string channelName)
        {
            ChatChannel channel = null;
            // Requires ChatClient to be set. A missing channel also loses its toggle, so the
            // buttons do not keep showing channels the client no longer has.
            bool found = ChatClient.TryGetChannel(channelName, out channel);
            if (!found)
            {
                _log("ShowChannel failed to find channel: " + channelName);
                // Cleanly remove the channel button since it doens't have a channel
                RemoveChannelButton(channelName);
                return null;
            }

            return channel;
        }

        private static void _log(string log)
        {
        }
        #endregion

        #region Fields - GameObjects
        /// <summary>
        /// Number of past messages requested on each Subscribe call.
        /// </summary>
        public int HistoryLengthToFetch;
        public ChatClient ChatClient;
        public GameObject ChatCanvas;
        public GameObject ButtonsPanel;
        public GameObject SettingsPanel;
        public TMP_InputField 	InputFieldChat;
        public TextMeshProUGUI	CurrentChannelText;
        public Toggle			ChannelToggleToInstantiate;
        /// <summary>
        /// Defaults to pure red, green and blue; Start picks one of these per session.
        /// </summary>
        public Color[]			UsernameColorList = new Color[] { new Color(1f, 0f, 0f), new Color(0f, 1f, 0f), new Color(0f, 0f, 1f) };
        #endregion

        #region Fields - Constants
        private const string PHOTON_CHAT_APP_VERSION = "1.0";
        private const string PHOTON_CHAT_REGION = "US";    // Chat server region
        private const string GLOBAL_CHAT_CHANNEL = "Global";
        #endregion

        #region Fields - Other
        private GraphicRaycaster m_chatCanvasRaycaster;
        private GraphicRaycaster m_buttonsPanelRaycaster;
        /// <summary>
        /// Channels to subscribe to on connect. This differs from m_channelToggles, which holds
        /// only channels that currently have a button.
        /// </summary>
        private List<string> m_channelList = new List<string>();
        private string m_activeChannel;
        private string m_currentArenaChannel;
        /// <summary>
        /// True from OnConnected until Disconnect.
        /// </summary>
        private bool m_connected = false;
        private bool m_keysDisabled = false;
        private bool m_chatCanvasOpen;
        /// <summary>
        /// Set by a send with nothing to send; it skips exactly one Return-driven refocus and is
        /// then cleared.
        /// </summary>
        private bool m_ignoreNextChatFocus;
        private string m_usernameColor;
        private readonly Dictionary<string, Toggle> m_channelToggles = new Dictionary<string, Toggle>();
        
        #endregion
    }
}
