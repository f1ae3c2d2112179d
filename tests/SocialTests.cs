// The friends service on the in-process PlayFab and Photon (the invite, accept, unfriend and status
// cloud scripts run on the PlayFab stand-in), text chat between the start's chat window (MainUI's, opened by the realm
// of the start's scene booted to the main menu) and a copy of it, both connected to the in-process chat server, and the
// local player's voice settings.
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon.Chat;
using PlayFab;
using PlayFab.ClientModels;
using RALRENOR;
using RALRENOR.UI.Controllers;
using SSTP;
using UnityEngine;
using Xunit;

public class SocialTests : IDisposable
{
    private readonly ScratchDirectory m_dir = new ScratchDirectory();

    public SocialTests()
    {
        // Resets the engine, input axes, Photon and Photon Voice before each test, and again in
        // Dispose. No connection or room carries over between tests.
        Engine.Reset();
        Input.ResetInputAxes();
        PhotonNetwork.ResetState();
        PhotonVoiceNetwork.Disconnect();
    }

    public void Dispose()
    {
        PhotonNetwork.ResetState();
        PhotonVoiceNetwork.Disconnect();
        m_dir.Dispose();
    }

    // ---- friends service ----

    [Fact]
    public void FriendsAreListedByNameWithTheirPhotonPresenceAndOwnStatusIsPublished()
    {
        // Only the first sign-in starts a fresh service, so all three accounts live in the same
        // one. "me" signs in last, so AddFriend and the FriendsManager act as Thor.
        string zed = SignIn("zed", "Zed", true);
        string ann = SignIn("ann", "Ann", false);
        string me = SignIn("me", "Thor", false);
        AddFriend(zed);
        AddFriend(ann);
        var friends = new GameObject("FriendsManager").AddComponent<FriendsManager>();
        // Photon presence is looked up by user id, so Thor's Photon id is his PlayFab id.
        PhotonNetwork.AuthValues = new AuthenticationValues { UserId = me };
        PhotonNetwork.ConnectUsingSettings("1.0.0");
        Engine.RunFrames(2);
        // Puts Zed, under his PlayFab id, in a remote room. Zed is therefore online in STORM HALL,
        // while Ann has no Photon presence.
        PhotonNetwork.Server.CreateRemoteRoom("STORM HALL", new RoomOptions { MaxPlayers = 8 }, TypedLobby.Default, "Zed", zed);
        bool? listed = null;
        bool updated = false;

        // The list is fetched first. GetOnlineFriends then adds the Photon presence to the entries
        // it already has, and each call gets three frames for its replies.
        friends.GetFriends(ok => listed = ok);
        Engine.RunFrames(3);
        friends.GetOnlineFriends(() => updated = true);
        Engine.RunFrames(3);
        // Publishes Thor's own status as his "status" user data. The UserData helper reads it back
        // for the signed-in account.
        friends.SetStatus(FriendStatus.eStatus.InArena, "STORM HALL", Faction.Undead, 7);
        Engine.RunFrames(3);

        Assert.True(listed);
        Assert.True(updated);
        // Zed was added before Ann, yet the list comes back ordered by display name.
        Assert.Equal(new[] { "Ann", "Zed" }, friends.FriendList.ConvertAll(f => f.PlayfabFriend.TitleDisplayName));
        Assert.False(friends.GetFriend(ann).PhotonFriend.IsOnline);
        Assert.True(friends.GetFriend(zed).PhotonFriend.IsOnline);
        Assert.Equal("STORM HALL", friends.GetFriend(zed).PhotonFriend.Room);
        var status = JsonUtility.FromJson<FriendStatus>(UserData("status"));
        Assert.Equal("InArena", status.Status);
        Assert.Equal("STORM HALL", status.RoomName);
        Assert.Equal(7, status.SV);
    }

    [Fact]
    public void AnAcceptedInviteBefriendsBothPlayersAndUnfriendingPartsThem()
    {
        string ann = SignIn("ann", "Ann", true);
        string me = SignIn("me", "Thor", false);
        var friends = new GameObject("FriendsManager").AddComponent<FriendsManager>();
        int answers = 0;

        // The second invite is made before any frame runs, while the first is still in flight. Its
        // callback is expected never to fire.
        friends.InviteFriend(ann, r => answers++);
        friends.InviteFriend(ann, r => answers++); // a second click while it is busy
        Engine.RunFrames(3);
        string sent = Listed(friends);
        // Signs in again as Ann without a fresh service, so she sees Thor's pending invite from
        // her side.
        SignIn("ann", "Ann", false);
        string received = Listed(friends);
        friends.AcceptInvite(me, r => answers++);
        Engine.RunFrames(3);
        // This status is published by Ann, who is signed in at this point. Thor reads it later
        // through GetStatus.
        friends.SetStatus(FriendStatus.eStatus.InArena, "STORM HALL", Faction.Undead, 7);
        Engine.RunFrames(3);
        string annSees = Listed(friends);
        SignIn("me", "Thor", false);
        string iSee = Listed(friends);
        FriendStatus annStatus = null;
        friends.GetStatus(ann, r => annStatus = JsonUtility.FromJson<FriendStatus>(r.data));
        Engine.RunFrames(3);
        friends.UnFriend(ann, r => answers++);
        Engine.RunFrames(3);

        // Three answers: the first invite, the accept and the unfriend. The duplicate invite adds
        // none.
        Assert.Equal(3, answers);
        Assert.Equal("Ann:InviteSent", sent);
        Assert.Equal("Thor:InviteRequested", received);
        Assert.Equal("Thor:RALRENORFriends", annSees);
        Assert.Equal("Ann:RALRENORFriends", iSee);
        Assert.Equal("STORM HALL", annStatus.RoomName);
        // After the unfriend, both Thor's list and, once signed in again, Ann's list are empty, so
        // Listed joins nothing into "".
        Assert.Equal("", Listed(friends));
        SignIn("ann", "Ann", false);
        Assert.Equal("", Listed(friends));
    }

    // ---- text chat ----

    [Fact]
    public void ChatReachesTheOtherWindowInGlobalAndArenaMessagesOnlyThoseInTheArena()
    {
        using (var boot = new CleanBoot())
        {
            boot.ReturningPlayerToMainMenu(); // Thor's game: his chat window opens once the camera has flown in
            var thor = ChatController.Instance;
            // The copy is placed under the same parent as Thor's window and stands for Freya's
            // window.
            var freyas = UnityEngine.Object.Instantiate(thor.gameObject, thor.transform.parent); // as the scene holds it
            // Waits up to 200 frames for Thor's window to be shown after the camera fly-in.
            CleanBoot.RunUntil(() => thor.gameObject.activeSelf, 200);
            var freya = Open(freyas, "Freya");
            Engine.RunFrames(5);

            Say(thor, "hello");
            string freyaGlobal = freya.CurrentChannelText.text;
            // Read after Thor sent a message with his input field still focused. While typing, the
            // forward mapping is expected to report KeyCode.None.
            var keyWhileTyping = LocalSettings.KeyMappingData.GetKeyForSemantic(KeyMappingsData.KeySemantic.CamMoveForward);
            // Thor switches to the arena channel, so "good game" goes only there. Freya, still on
            // Global, must not see it until she joins the same arena.
            thor.ArenaJoined("STORM HALL");
            Engine.RunFrames(2);
            Say(thor, "good game");
            string freyaAfterArenaMessage = freya.CurrentChannelText.text;
            freya.ArenaJoined("STORM HALL");
            Engine.RunFrames(2);
            string freyaArena = freya.CurrentChannelText.text;
            // Leaving the arena returns Thor to Global, whose text holds "hello" but not the arena
            // message.
            thor.ArenaLeft("STORM HALL");
            Engine.RunFrames(2);
            // Unfocusing the input field restores the key mappings, so forward reads W again in
            // the last assertion.
            thor.InputFieldChat.DeactivateInputField();
            Engine.RunFrames(2);

            Assert.Contains("hello", freyaGlobal);
            Assert.Contains("Thor", freyaGlobal);
            Assert.Equal(KeyCode.None, keyWhileTyping);
            Assert.DoesNotContain("good game", freyaAfterArenaMessage);
            Assert.Contains("good game", freyaArena);
            Assert.Contains("hello", thor.CurrentChannelText.text); // back on Global
            Assert.DoesNotContain("good game", thor.CurrentChannelText.text);
            Assert.Equal(KeyCode.W, LocalSettings.KeyMappingData.GetKeyForSemantic(KeyMappingsData.KeySemantic.CamMoveForward));
        }
    }

    // ---- voice chat ----

    [Fact]
    public void OpenMicSendsOnlyAboveTheThresholdAndPushToTalkOrMuteStartSilent()
    {
        PhotonNetwork.ConnectUsingSettings("1.0.0");
        Engine.RunFrames(2);
        PhotonNetwork.CreateRoom("STORM HALL");
        Engine.RunFrames(2);
        PhotonVoiceNetwork.Connect();
        var recorder = new GameObject("God").AddComponent<PhotonVoiceRecorder>();
        var voice = new GameObject("Voice").AddComponent<PUNVoiceController>();
        // The same settings object is passed to Init. Threshold changes and calibration write back
        // into it, as the m_threshold assertions show.
        var openMic = new PUNVoiceSettingsData { m_threshold = 0.1f };

        // With a 0.1 threshold and no input above it, the open mic is expected not to transmit.
        voice.Init(openMic, false);
        bool sentAboveSilence = voice.IsTransmitting();
        float lowered = 1f;
        // Each step is 0.05, as the raise from 0 shows. Starting from 0.1, two steps reach 0, and
        // the other four leave it clamped at 0.
        for (int i = 0; i < 6; i++)
            lowered = voice.DecreaseThreshold(true);
        bool sentAtZero = voice.IsTransmitting();
        float raised = voice.IncreaseThreshold(false);
        bool sentAfterRaise = voice.IsTransmitting();
        voice.Calibrate();
        // Runs 2.1 s of frames, at 0.02 s per frame about 105 frames, for the calibration to
        // finish and set the threshold.
        Engine.RunFrames((int)(2.1f / Engine.FrameTime));
        bool sentAfterCalibration = voice.IsTransmitting();
        // Push-to-talk and self-mute are both expected to leave the recorder's Transmit off right
        // after Init, even with a zero threshold.
        voice.Init(new PUNVoiceSettingsData { m_useNonVRPushToTalk = true, m_threshold = 0f }, false);
        bool pushToTalkTransmit = recorder.Transmit;
        voice.Init(new PUNVoiceSettingsData { m_muteSelf = true, m_threshold = 0f }, false);
        bool mutedTransmit = recorder.Transmit;

        Assert.False(sentAboveSilence);
        Assert.Equal(0f, lowered);
        Assert.Equal(0f, openMic.m_threshold);
        Assert.True(sentAtZero);
        Assert.Equal(0.05f, raised, 4);
        Assert.False(sentAfterRaise);
        Assert.True(sentAfterCalibration); // silence calibrates the threshold down to nothing, and saves it
        Assert.Equal(0f, openMic.m_threshold);
        Assert.False(pushToTalkTransmit);
        Assert.False(mutedTransmit);
    }

    // ---- helpers ----

    // Signs a PlayFab account in by custom id (the first call starts a fresh service) and names it.
    private static string SignIn(string customId, string displayName, bool fresh)
    {
        if (fresh)
        {
            ProgressSignIn.SignIn(customId);
        }
        else
        {
            // Clearing the id and the authenticated flag makes Authenticate sign in anew under the
            // given custom id, in the service already running.
            PlayfabAuthenticator.PlayFabID = null;
            PlayfabAuthenticator.IsAuthenticated = false;
            UserInfo.Current.PlayFabCustomID = customId;
            new PlayfabAuthenticator().Authenticate();
            Engine.RunFrames(3);
        }
        // Renames whichever account is signed in now, and the two frames let the reply arrive
        // before the id is returned.
        PlayFabClientAPI.UpdateUserTitleDisplayName(new UpdateUserTitleDisplayNameRequest { DisplayName = displayName }, r => { }, e => { });
        Engine.RunFrames(2);
        return PlayfabAuthenticator.PlayFabID;
    }

    // The friends list as the service gets it: name and relationship of each entry.
    private static string Listed(FriendsManager friends)
    {
        // Fetches the list again so the entries reflect the account signed in at the moment. The
        // names are joined with commas, so an empty list gives "".
        friends.GetFriends();
        Engine.RunFrames(3);
        return string.Join(",", friends.FriendList.ConvertAll(f => f.PlayfabFriend.TitleDisplayName + ":" + f.GetStatus()));
    }

    private static void AddFriend(string playFabId)
    {
        PlayFabClientAPI.AddFriend(new AddFriendRequest { FriendPlayFabId = playFabId }, r => { }, e => { });
        Engine.RunFrames(2);
    }

    private static string UserData(string key)
    {
        string value = null;
        // Reads the signed-in account's user data. If the call fails, value stays null.
        PlayFabClientAPI.GetUserData(new GetUserDataRequest(), r => value = r.Data[key].Value, e => { });
        Engine.RunFrames(2);
        return value;
    }

    // Another player's chat window (a copy of the start's), woken (it hides itself), then opened under the player's name.
    private static ChatController Open(GameObject window, string userName)
    {
        var chat = window.GetComponent<ChatController>();
        // The name is set before the window wakes, so it is in place when activation opens it.
        chat.UserName = userName;
        window.SetActive(true);
        window.SetActive(true);
        return chat;
    }

    private static void Say(ChatController chat, string text)
    {
        chat.InputFieldChat.text = text;
        // Sends whatever the input field holds on the window's current channel. Three frames let
        // the chat server deliver it to the other window.
        chat.OnClickSend();
        Engine.RunFrames(3);
    }
}
