// The local player, spectator points of interest, VR rig fades (desktop) and personal space: through the
// start's boot scene (Scene.Build) to the realm, where the local Player lives, or the game's own components.
using System;
using System.Collections.Generic;
using System.Linq;
using PlayFab;
using RALRENOR;
using RALRENOR.GameStates;
using RALRENOR.UI.Controllers;
using SSTP;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PlayerTests : IDisposable
{
    /// <summary>
    /// The boot keeps PlayFab sign-in enabled, and each test that wants to play offline sets
    /// IgnorePlayfab itself before building the scene.
    /// </summary>
    private readonly CleanBoot m_boot = new CleanBoot(ignorePlayfab: false);
    /// <summary>
    /// Build sets this, and ToRealm(false) uses the existing root, so a test can set up components
    /// between the build and the trip to the realm.
    /// </summary>
    private GameState m_root;

    public void Dispose()
    {
        m_boot.Dispose();
    }

    // ---- local player ----

    [Fact]
    public void SignedInPlayerTakesThePlayFabIdAsItsGuidAndSendsSessionStart()
    {
        // CreateAccount together with a custom ID leads to a custom-ID sign-in against the local
        // PlayFab service, whose written events the last assert checks.
        UserInfo.Current.CreateAccount = true;
        UserInfo.Current.PlayFabCustomID = "player-tester";

        ToRealm();
        Player player = Player.LocalPlayer;

        Assert.False(string.IsNullOrEmpty(PlayfabAuthenticator.PlayFabID));
        Assert.Equal(PlayfabAuthenticator.PlayFabID, player.PlayerGUID);
        Assert.Equal(Player.PlayerState.InRealm, player.State);
        Assert.True(player.SpectatorControls);
        Assert.Contains(PlayFabLocalService.WrittenEvents, e => e.EventName == "session_start");
    }

    [Fact]
    public void ACustomGuidInUserInfoOverridesThePlayFabId()
    {
        // Playing offline, the GUID set in UserInfo is expected to become the local player's GUID
        // instead of the authenticator's ID.
        UserInfo.Current.IgnorePlayfab = true;
        UserInfo.Current.PlayerGUID = "custom-guid";

        ToRealm();

        Assert.Equal("custom-guid", Player.LocalPlayer.PlayerGUID);
        Assert.NotEqual("custom-guid", PlayfabAuthenticator.PlayFabID);
    }

    // ---- spectator points of interest (realm, desktop) ----

    [Fact]
    public void NextAndPreviousViewKeysFlyTheRealmCameraBetweenPointsOfInterest()
    {
        UserInfo.Current.IgnorePlayfab = true;
        ToRealm();
        Transform rig = BootstrapMainUI.Instance.CameraRig.transform;
        var poi = UnityEngine.Object.FindObjectOfType<PointsOfInterest>();
        Vector3 home = poi.HomePosition.transform.position;
        Vector3 overlook = poi.TabTargetPosition.transform.position;

        // E is expected to fly the rig to the tab target and Q to fly it back home; each 300-frame
        // wait gives the flight time to finish, within a tolerance of 0.5.
        InputLines.Run("key E");
        InputLines.Run("wait 300");
        Vector3 afterNext = rig.position;
        InputLines.Run("key Q");
        InputLines.Run("wait 300");

        Assert.True(Vector3.Distance(afterNext, overlook) < 0.5f, afterNext + " vs " + overlook);
        Assert.True(Vector3.Distance(rig.position, home) < 0.5f, rig.position + " vs " + home);
    }

    // ---- controllers and gamepad (desktop joypad, gaze pointer) ----

    [Fact]
    public void WithAJoypadTheRightTriggerSubmitsTheSelectedButtonOncePerPull()
    {
        UserInfo.Current.IgnorePlayfab = true;
        Build();
        var setup = UnityEngine.Object.FindObjectOfType<ControllerSetup>();
        // The controller platform and hands are set after Build but before ToRealm(false), so the
        // realm starts with this configuration instead of a rebuilt one.
        setup.controllerPlatform = ControllerSetup.ControllerPlatform.NonVRJoypad;
        setup.LeftController = new GameObject("LeftHand");
        setup.RightController = new GameObject("RightHand");
        ToRealm(false);
        setup.SwitchPointerMode(ControllerSetup.PointerMode.Gaze); // as the comfort settings' control method does
        int clicks = 0;
        var button = new GameObject("JoypadButton").AddComponent<Button>();
        button.onClick.AddListener(() => clicks++);
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(button.gameObject);

        // Holding the trigger for ten frames is expected to give only one click; releasing it and
        // pulling again gives the second, so a submit fires once per pull and not once per frame.
        Input.SimulateAxis("RightTrigger", 1f);
        Engine.RunFrames(10);
        int afterHold = clicks;
        Input.SimulateAxis("RightTrigger", 0f);
        Engine.RunFrames(2);
        Input.SimulateAxis("RightTrigger", 1f);
        Engine.RunFrames(2);
        Input.SimulateAxis("RightTrigger", 0f);

        Assert.Equal(1, afterHold);
        Assert.Equal(2, clicks);
    }

    // ---- VR rig fades ----

    [Fact]
    public void RigFadeOutCompletesAfterItsDurationAndFadeInClearsTheView()
    {
        UserInfo.Current.IgnorePlayfab = true;
        Build();
        // One frame is stepped so the built scene's components have started before any fade is
        // requested.
        Engine.Step();
        VRRig rig = BootstrapMainUI.Instance.CameraRig;

        // After 0.5 s of a 1 s fade-out the fade is not yet done; after 1.1 s it is done with
        // alpha 1. Then a 0.2 s fade-in, checked after 0.3 s, clears alpha back to 0.
        rig.FadeOut(1f);
        Engine.RunFrames(Frames(0.5f));
        bool doneHalfway = rig.IsDoneFading();
        Engine.RunFrames(Frames(0.6f));
        bool doneAfter = rig.IsDoneFading();
        float fadedAlpha = rig.Fader.FadeAlpha;
        rig.FadeIn(0.2f);
        Engine.RunFrames(Frames(0.3f));

        Assert.False(doneHalfway);
        Assert.True(doneAfter);
        Assert.Equal(1f, fadedAlpha);
        Assert.True(rig.IsDoneFading());
        Assert.Equal(0f, rig.Fader.FadeAlpha);
    }

    [Fact]
    public void OfAFadeOutAndAFadeInAskedInOneFrameTheLastWins()
    {
        UserInfo.Current.IgnorePlayfab = true;
        Build();
        Engine.Step();
        VRRig rig = BootstrapMainUI.Instance.CameraRig;

        // Both requests come before any frame runs, and the fade-in is expected to replace the
        // fade-out, so the view ends clear.
        rig.FadeOut(0.1f);
        rig.FadeIn(0.1f);
        Engine.RunFrames(Frames(0.3f));

        Assert.True(rig.IsDoneFading());
        Assert.Equal(0f, rig.Fader.FadeAlpha);
    }

    // ---- personal space ----

    [Fact]
    public void AnotherPlayersMaskFadesWhenTheLocalPlayerComesCloseAndReturnsWhenHeLeaves()
    {
        Proximity(new PersonalSpaceSettingsData { GlobalRadius = 5f, FadeTime = 5f });
        Image mask;
        // The remote avatar sits at the origin and the local one 10 units away, which is outside
        // the radius of 5, so the remote mask stays visible.
        Avatar("Remote", new Vector3(0f, 0f, 0f), false, out mask);
        Image localMask;
        Transform local = Avatar("Local", new Vector3(10f, 0f, 0f), true, out localMask);
        Engine.RunFrames(Frames(0.5f));
        bool visibleWhenFar = mask.enabled;

        // At 2 units the local player is inside the radius of 5, so the remote mask is expected to
        // reach alpha 0 and be disabled, while the local player's own mask stays at alpha 1.
        local.position = new Vector3(2f, 0f, 0f);
        Engine.RunFrames(Frames(0.5f));
        float alphaWhenNear = mask.color.a;
        bool enabledWhenNear = mask.enabled;
        float localAlphaWhenNear = localMask.color.a;
        // Moving back to 10 units is expected to re-enable the remote mask at full alpha.
        local.position = new Vector3(10f, 0f, 0f);
        Engine.RunFrames(Frames(0.5f));

        Assert.True(visibleWhenFar);
        Assert.Equal(0f, alphaWhenNear);
        Assert.False(enabledWhenNear);
        Assert.True(mask.enabled);
        Assert.Equal(1f, mask.color.a);
        Assert.Equal(1f, localAlphaWhenNear);
    }

    [Fact]
    public void PersonalSpaceRadiusIsClampedAndKeptInTheSettings()
    {
        var settings = new PersonalSpaceSettingsData { GlobalRadius = 3f, FadeTime = 2f };
        // Init is passed this same settings object, so the asserts can read the clamped radius
        // back from it.
        var manager = Proximity(settings);

        // 0.5 is expected to clamp up to the manager's minimum and 50 down to its maximum, and
        // each clamped value is also written into the settings object.
        manager.SetGlobalRadius(0.5f);
        float low = settings.GlobalRadius;
        manager.SetGlobalRadius(50f);

        Assert.Equal(2f, manager.GlobalFadeTime);
        Assert.Equal(manager.MinGlobalRadius, low);
        Assert.Equal(manager.MaxGlobalRadius, manager.GlobalRadius);
        Assert.Equal(manager.MaxGlobalRadius, settings.GlobalRadius);
    }

    // ---- helpers ----

    private void Build()
    {
        m_root = Scene.Build();
    }

    // The boot scene, the splash, the intro, the first-time prompt answered No: the realm's main menu.
    private void ToRealm(bool build = true)
    {
        if (build) Build();
        CleanBoot.FirstTimeUserToRealm(m_root);
    }

    private static int Frames(float seconds)
    {
        // Ceiling rounds up, so a wait is never shorter than the seconds asked; with a frame time
        // of 0.02 s, 0.5 s gives 25 frames and 0.51 s gives 26.
        return (int)Math.Ceiling(seconds / Engine.FrameTime);
    }

    // A ProximityManager as the realm has it (BootstrapMainUI for its VR check), in desktop mode.
    private static ProximityManager Proximity(PersonalSpaceSettingsData settings)
    {
        var boot = new GameObject("BootstrapMainUI");
        // The object is created inactive so that the component's Awake does not run until
        // PlatformSettings has been assigned; activating it on the next line runs Awake with the
        // settings in place.
        boot.SetActive(false);
        boot.AddComponent<BootstrapMainUI>().PlatformSettings = ScriptableObject.CreateInstance<PlatformSettings>();
        boot.SetActive(true);
        var manager = new GameObject("ProximityManager").AddComponent<ProximityManager>();
        manager.Init(settings);
        return manager;
    }

    // A player's avatar: a proximity object with a mask image to fade. Another avatar (type 0) leaves it as it is;
    // the local player's fades it out.
    private static Transform Avatar(string name, Vector3 position, bool local, out Image mask)
    {
        var root = new GameObject(name);
        root.transform.position = position;
        var go = new GameObject(name + "Proximity");
        // Inactive until the helper and its fade list are in place, so the proximity components
        // wake up already configured.
        go.SetActive(false);
        go.transform.SetParent(root.transform, false);
        go.AddComponent<ProximityObject>();
        var helper = go.AddComponent<PlayerProximityHelper>();
        helper.FadeTypeList = new List<ProximityFadeType> { new ProximityFadeType { Type = 0, Fade = 1f, AltFade = 1f } };
        mask = new GameObject(name + "Mask").AddComponent<Image>();
        mask.transform.SetParent(root.transform, false);
        go.SetActive(true);
        // The objects to fade are given after activation, and IAmLocal decides whether this
        // avatar's own mask is faded.
        helper.SetObjectsToFade(new List<GameObject> { mask.gameObject });
        helper.IAmLocal(local);
        return root.transform;
    }
}
