// The spectator scaled view (ScaledViewNode.Update → ScaledViewManager.EnterScaledView/ExitScaledView: the desktop
// zoom through the start's boot scene, the VR blink on a hand-built rig), pointer modes (ControllerSetup and the
// game's straight and bezier pointer renderers), VR locomotion and comfort (the game's VRTK overrides:
// teleport compensation, the pointer origin follower, the tunnelling vignette), avatars (a remote god's
// RemotePlayer from God.OnPhotonInstantiate, the pose stream from Player._serialize, portal, name tag, medal).
// Personal space is covered by PlayerTests. No headset: the VRTK/OVR/SteamVR stand-ins are plain, so the
// rigs are built here as the scene holds them, with the controllers' pointer origins set as VRTK would set them.
using System;
using System.Collections.Generic;
using System.Reflection;
using RALRENOR;
using RALRENOR.GameStates;
using RALRENOR.Net;
using RALRENOR.UI.Controllers;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;
using VRStandardAssets.Utils;
using VRTK;
using Xunit;

public class VrAndAvatarTests : IDisposable
{
    /// <summary>
    /// Each test builds and tears down its own boot state; Dispose releases it, so objects and
    /// singletons made in one test do not carry into the next.
    /// </summary>
    private readonly CleanBoot m_boot = new CleanBoot();

    /// <summary>
    /// The weekly champion is static and outlives a test, so it is cleared here and again in
    /// Dispose; otherwise a champion set by the medal test could make an earlier or later test
    /// spawn a medal.
    /// </summary>
    public VrAndAvatarTests()
    {
        WeeklyLeaderboardController.Champion = null;
    }

    public void Dispose()
    {
        WeeklyLeaderboardController.Champion = null;
        m_boot.Dispose();
    }

    // ---- spectator scaled view ----

    [Fact]
    public void ClickingANodeWhileSpectatingZoomsTheDesktopCameraInAndResultsZoomItBackOut()
    {
        // Builds the real start scene and walks a new user into the realm, so the desktop camera,
        // the camera rig and the ScaledViewManager singleton are the ones the game itself creates.
        GameState root = Scene.Build();
        CleanBoot.FirstTimeUserToRealm(root);
        Match(GameManager.State.War);
        Camera eye = Camera.main;
        float nearClip = eye.nearClipPlane;
        // The node sits 20 units straight ahead of the main camera, so a ray from the screen
        // centre, where the mouse is put next, meets it.
        ScaledViewNode node = Arena.ObservationNode(null, eye.transform.position + eye.transform.forward * 20f); // the start's (a table holds one)
        ScaledViewManager view = ScaledViewManager.Instance;
        Transform rig = BootstrapMainUI.Instance.CameraRig.transform;

        // One frame with the cursor over the node is enough for hover: the assertion expects its
        // scale to grow to 1.4 before any click.
        Input.SimulateMousePosition(new Vector3(Screen.width / 2f, Screen.height / 2f, 0f));
        Engine.Step();
        float highlighted = node.transform.localScale.x;
        // The click enters the scaled view: the node hides itself, the camera's near clip shrinks
        // to 0.02 of its value and the desktop depth of field switches on, all at once, before the
        // zoom has moved the rig.
        InputLines.Run("click");
        bool hidden = !node.gameObject.activeSelf;
        float zoomedClip = eye.nearClipPlane;
        bool focus = view.NonVRDepthOfFieldComponent.enabled;
        // 200 frames give the zoom time to carry the rig within half a unit of the node.
        Engine.RunFrames(200);
        Vector3 zoomedAt = rig.position;
        // The GameManager is asleep, so its state is written straight into the private field;
        // moving to Results is what makes the view zoom back out.
        TestArena.SetPrivate(GameManager.Instance, "m_currState", GameManager.State.Results);
        Engine.RunFrames(200);

        Assert.Equal(1.4f, highlighted);
        Assert.True(hidden);
        // Worked example: with a near clip of 0.3 the zoomed clip would be 0.006; the comparison
        // uses 4 decimal places to allow for float rounding.
        Assert.Equal(nearClip * 0.02f, zoomedClip, 4);
        Assert.True(focus);
        Assert.True(Vector3.Distance(node.transform.position, zoomedAt) < 0.5f, zoomedAt + " vs " + node.transform.position);
        Assert.False(view.Enabled);
        Assert.Equal(1f, view.Scale);
        Assert.False(view.NonVRDepthOfFieldComponent.enabled);
        Assert.Equal(nearClip, eye.nearClipPlane);
        Assert.True(node.gameObject.activeSelf);
        // Only the horizontal distance is checked: after leaving, the rig must be at least 12
        // units from the world origin in x and z, whatever its height.
        Vector3 flat = new Vector3(rig.position.x, 0f, rig.position.z);
        Assert.True(flat.magnitude >= 12f, rig.position.ToString());
    }

    [Fact]
    public void InVrTheNodeIsReachedThroughABlinkThatShrinksTheRigAndRestoresThePointerOnLeaving()
    {
        // vrMode makes the bootstrap report a headset and gives the VRRig tooltip prefabs and
        // helpers, which the blink path uses.
        Rig rig = BuildRig(true);
        // The right hand is put into beam mode first so the test can check that leaving the scaled
        // view turns that beam back on and keeps the RightHand mode.
        rig.Straight[1].PointerOrigin = rig.Hands[1];
        rig.Setup.SwitchPointerMode(ControllerSetup.PointerMode.RightHand);
        Match(GameManager.State.War);
        TestArena.LocalPlayer(); // spectating: no god of its own
        var viewGo = new GameObject("ScaledViewManager");
        // The manager's object stays inactive while the component is added, so its Awake runs only
        // when the object is activated on the next lines.
        viewGo.SetActive(false);
        ScaledViewManager view = viewGo.AddComponent<ScaledViewManager>();
        viewGo.SetActive(true);
        TestArena.SetPrivate(view, "m_controllerSetup", rig.Setup); // what Player.GetPlayerControllerSetup gives
        ScaledViewNode node = Arena.ObservationNode(null, new Vector3(4f, 2f, 6f));
        VRRig vrRig = rig.VrRig;

        // Enters at scale 0.02 on the node; the call starts a fade rather than moving the rig at
        // once, so Enabled stays false while the blink is under way.
        view.EnterScaledView(0.02f, node.transform.position, null);
        // A second request during the fade must change nothing: the assertions expect the scale of
        // the first call (0.02, not 0.5) and the node's position, not the origin.
        view.EnterScaledView(0.5f, Vector3.zero, null); // while blinking: ignored
        bool enabledDuringFade = view.Enabled;
        // After 0.6 seconds the blink has finished: the SteamVR rig is scaled to 0.02 times
        // CameraScaleModifier and sits on the node, the camera height matches the node's y of 2,
        // the right beam and the node are hidden, and the eye's near clip is 0.5 × 0.02 = 0.01.
        Engine.RunFrames(Frames(0.6f));
        Vector3 scaleIn = rig.Vive.transform.localScale;
        Vector3 posIn = rig.Vive.transform.position;
        bool beamIn = rig.Straight[1].enabled;
        bool nodeIn = node.gameObject.activeSelf;
        float clipIn = rig.CenterEye.GetComponent<Camera>().nearClipPlane;
        float heightIn = vrRig.CameraHeight;
        // Leaving takes a second blink; 1.2 seconds lets it fade out and back in, after which the
        // fader's alpha is back to 0 and scale, near clip, beam, pointer mode and node are all
        // restored.
        view.ExitScaledView();
        Engine.RunFrames(Frames(1.2f));

        Assert.False(enabledDuringFade);
        Assert.Equal(Vector3.one * 0.02f * view.CameraScaleModifier, scaleIn);
        Assert.Equal(node.transform.position, posIn);
        Assert.Equal(2f, heightIn);
        Assert.Equal(0.5f * 0.02f, clipIn, 5);
        Assert.False(beamIn);
        Assert.False(nodeIn);
        Assert.False(view.Enabled);
        Assert.Equal(Vector3.one * view.CameraScaleModifier, rig.Vive.transform.localScale);
        Assert.Equal(0.5f, rig.CenterEye.GetComponent<Camera>().nearClipPlane);
        Assert.True(rig.Straight[1].enabled);
        Assert.Equal(ControllerSetup.PointerMode.RightHand, rig.Setup.pointerMode);
        Assert.True(node.gameObject.activeSelf);
        Assert.Equal(0f, vrRig.Fader.FadeAlpha);
    }

    // A GameManager in the given state, asleep, as a match has it.
    private static void Match(GameManager.State state)
    {
        // The object is inactive while PhotonView and GameManager are added and the checkpoint
        // list is filled, so the manager's activation finds a list instead of null.
        var gm = new GameObject("GameManager");
        gm.SetActive(false);
        gm.AddComponent<PhotonView>();
        gm.AddComponent<GameManager>().FillrateCheckpoints = new List<MagicFillrateCheckpoint>();
        gm.SetActive(true);
        // Disabling the manager stops its Update from advancing the state, so each test controls
        // the state by writing the private field.
        GameManager.Instance.enabled = false;
        TestArena.SetPrivate(GameManager.Instance, "m_currState", state);
    }

    private static int Frames(float seconds)
    {
        // Rounds up, so a wait never comes out shorter than the seconds asked for; a part frame
        // counts as a whole one.
        return (int)Math.Ceiling(seconds / Engine.FrameTime);
    }

    // ---- pointer modes ----

    [Fact]
    public void HandModeShowsThatHandsBeamFromAnAttachPointAndGazeModeAimsFromTheEye()
    {
        // BuildRig ends in gaze mode; the right straight renderer's pointer origin is set by hand,
        // as VRTK would set it once the controller is tracked.
        Rig rig = BuildRig();
        rig.Straight[1].PointerOrigin = rig.Hands[1];

        // RightHand mode turns on only the right straight beam, hides the gaze pointer and builds
        // a PointerAttach child under the hand at PointerAttachOffset (0, 0, 0.1), turned
        // PointerOriginRotationAngle (30°) about x; that attach point becomes the renderer's
        // origin and ControllerSetup.Pointer.
        rig.Setup.SwitchPointerMode(ControllerSetup.PointerMode.RightHand);
        Transform handPointer = ControllerSetup.Pointer;
        bool rightOn = rig.Straight[1].enabled, leftOn = rig.Straight[0].enabled, bezierOn = rig.Bezier[1].enabled;
        bool gazeShownInHandMode = rig.Gaze.gameObject.activeSelf;
        // Gaze mode turns the beam off, shows the gaze pointer and aims its ray from the centre
        // eye, which also becomes ControllerSetup.Pointer.
        rig.Setup.SwitchPointerMode(ControllerSetup.PointerMode.Gaze);

        Assert.True(rightOn);
        Assert.False(leftOn);
        Assert.False(bezierOn);
        Assert.False(gazeShownInHandMode);
        Assert.Same(rig.Straight[1], rig.Pointers[1].pointerRenderer);
        Assert.Equal("PointerAttach", handPointer.name);
        Assert.Same(rig.Hands[1], handPointer.parent);
        Assert.Equal(new Vector3(0f, 0f, 0.1f), handPointer.localPosition);
        // Rotations are compared by angle with a small tolerance, since a quaternion built from
        // Euler angles need not match component by component.
        Assert.True(Quaternion.Angle(Quaternion.Euler(30f, 0f, 0f), handPointer.localRotation) < 0.01f);
        Assert.Same(handPointer, rig.Straight[1].PointerOrigin);
        Assert.False(rig.Straight[1].enabled);
        Assert.True(rig.Gaze.gameObject.activeSelf);
        Assert.Same(rig.CenterEye.transform, rig.Gaze.rayTransform);
        Assert.Same(rig.CenterEye.transform, ControllerSetup.Pointer);
    }

    [Fact]
    public void SwitchingBackToAHandRebuildsItsAttachPointUnderTheHandNotUnderTheOldOne()
    {
        Rig rig = BuildRig();
        rig.Straight[1].PointerOrigin = rig.Hands[1];

        rig.Setup.SwitchPointerMode(ControllerSetup.PointerMode.RightHand);
        Transform first = ControllerSetup.Pointer;
        rig.Setup.SwitchPointerMode(ControllerSetup.PointerMode.Gaze);
        rig.Setup.SwitchPointerMode(ControllerSetup.PointerMode.RightHand);
        // The step lets Unity's deferred Destroy complete; only then has the old attach point gone
        // and the hand's child count dropped back to one.
        Engine.Step();

        // Unity's overloaded == reports a destroyed object as null, which Assert.Null on the
        // reference would not.
        Assert.True(first == null);
        Assert.Same(rig.Hands[1], ControllerSetup.Pointer.parent);
        // A single child proves the new attach point replaced the old one under the hand rather
        // than being added beside it or nested under it.
        Assert.Equal(1, rig.Hands[1].childCount);
        Assert.Same(rig.Hands[1], rig.Straight[1].OriginalParent);
    }

    [Fact]
    public void AHandWithoutAPointerOriginYetAimsFromTheEyeUntilTheOriginAppears()
    {
        Rig rig = BuildRig();

        // No pointer origin has been set for the left renderer, so the mode falls back to the
        // centre eye; a frame later it still does.
        rig.Setup.SwitchPointerMode(ControllerSetup.PointerMode.LeftHand);
        Transform before = ControllerSetup.Pointer;
        Engine.Step();
        Transform stillBefore = ControllerSetup.Pointer;
        rig.Straight[0].PointerOrigin = rig.Hands[0]; // as VRTK sets it once the controller is tracked
        // Once the origin exists, the next frame builds the left hand's attach point with no
        // further mode switch.
        Engine.Step();

        Assert.Same(rig.CenterEye.transform, before);
        Assert.Same(rig.CenterEye.transform, stillBefore);
        Assert.Same(rig.Hands[0], ControllerSetup.Pointer.parent);
        Assert.Equal("PointerAttach", ControllerSetup.Pointer.name);
    }

    [Fact]
    public void DisablingThePointerHidesEveryBeamAndResetBringsBackTheModeItHad()
    {
        Rig rig = BuildRig();
        rig.Bezier[1].PointerOrigin = rig.Hands[1];
        // The bezier renderer is the teleport pointer; its origin has to be set before the switch
        // for the mode to take hold on the right hand.
        rig.Setup.SwitchPointerMode(ControllerSetup.PointerMode.RightHandBezier);
        bool bezierOn = rig.Bezier[1].enabled;

        // DisablePointer hides every straight and bezier beam and the gaze pointer but keeps the
        // chosen mode, which ResetPointerMode then reapplies: only the right bezier comes back on,
        // and the right VRTK pointer uses it as its renderer.
        rig.Setup.DisablePointer();
        bool anyOn = rig.Straight[0].enabled || rig.Straight[1].enabled || rig.Bezier[0].enabled || rig.Bezier[1].enabled;
        rig.Setup.ResetPointerMode();

        Assert.True(bezierOn);
        Assert.False(anyOn);
        Assert.False(rig.Gaze.gameObject.activeSelf);
        Assert.True(rig.Bezier[1].enabled);
        Assert.False(rig.Bezier[0].enabled);
        Assert.Same(rig.Bezier[1], rig.Pointers[1].pointerRenderer);
        Assert.Equal(ControllerSetup.PointerMode.RightHandBezier, rig.Setup.pointerMode);

        // A flat-screen platform has no hand controllers: they are switched off whatever the mode.
        rig.Setup.controllerPlatform = ControllerSetup.ControllerPlatform.NonVRKeyboard;
        // Even with a hand mode requested, both controller aliases on the SDK manager are switched
        // off.
        rig.Setup.SwitchPointerMode(ControllerSetup.PointerMode.RightHand);
        Assert.False(rig.Sdk.scriptAliasLeftController.activeSelf);
        Assert.False(rig.Sdk.scriptAliasRightController.activeSelf);
    }

    [Fact]
    public void EachFrameTheEnabledUiModulesGetTheRigsSubmitButtonBack()
    {
        Rig rig = BuildRig();
        // A disabled module on the same event system is the control case: only enabled modules are
        // rewritten.
        var idle = rig.Boot.EventSystem.gameObject.AddComponent<StandaloneInputModule>();
        idle.enabled = false;
        idle.submitButton = "Idle";
        rig.Module.submitButton = "Submit";
        CurvedUIInputModule.Instance.submitButton = "Submit";

        // One frame sets every enabled module's submit button, the standalone one and the CurvedUI
        // one, to the ControllerSetup's UISubmitButton, which BuildRig sets to SubmitOculus; the
        // disabled module keeps its own.
        Engine.Step();

        Assert.Equal("SubmitOculus", rig.Module.submitButton);
        Assert.Equal("SubmitOculus", CurvedUIInputModule.Instance.submitButton);
        Assert.Equal("Idle", idle.submitButton);
    }

    [Fact]
    public void StraightPointerTargetsUiOutsideBattleAndGameplayInBattleAndHidesForNoInputOrScaledView()
    {
        var arena = new TestArena();
        Rig rig = BuildRig();
        var ui = new GameObject("UiPolicy").AddComponent<VRTK_PolicyList>();
        var play = new GameObject("PlayPolicy").AddComponent<VRTK_PolicyList>();
        RALRENOR_StraightPointerRenderer beam = rig.Straight[1];
        // Both right-hand renderers share the two policy lists, so the assertions can tell by
        // identity which one the VRTK pointer is targeting.
        beam.PlayerUiPolicyList = rig.Bezier[1].PlayerUiPolicyList = ui;
        beam.PlayerGameplayPolicyList = rig.Bezier[1].PlayerGameplayPolicyList = play;
        rig.Setup.SwitchPointerMode(ControllerSetup.PointerMode.RightHand);

        // The assertions expect the UI list while choosing arenas, the gameplay list once the
        // state is War, the UI list again while paused, and the UI list when no singletons are
        // left at all.
        Engine.Step(); // in a room, choosing arenas
        VRTK_PolicyList choosing = rig.Pointers[1].targetListPolicy;
        float roomCursor = beam.cursorScaleMultiplier;
        TestArena.SetPrivate(GameManager.Instance, "m_currState", GameManager.State.War);
        Engine.Step();
        VRTK_PolicyList war = rig.Pointers[1].targetListPolicy;
        TestArena.SetPrivate(GameManager.Instance, "Paused", true);
        Engine.Step();
        VRTK_PolicyList paused = rig.Pointers[1].targetListPolicy;
        // With the singletons cleared there is no game state to read, and the assertions expect
        // the UI list and a cursor scale of 20, against 5 while in the room.
        TestArena.ClearSingletons();
        Engine.Step();

        Assert.Same(ui, choosing);
        Assert.Equal(5f, roomCursor);
        Assert.Same(play, war);
        Assert.Same(ui, paused);
        Assert.Same(ui, rig.Pointers[1].targetListPolicy);
        Assert.Equal(20f, beam.cursorScaleMultiplier);

        // A solid target in front of the hand: valid, unless input is blocked.
        var target = new GameObject("Target").AddComponent<BoxCollider>();
        target.transform.position = new Vector3(0f, 0f, 5f);
        beam.PointerOrigin = rig.Hands[1];
        rig.Setup.SwitchPointerMode(ControllerSetup.PointerMode.RightHand);
        rig.Straight[1].PointerOriginGameObject.transform.position = Vector3.zero;
        beam.UpdateRenderer();
        var seen = beam.tracerVisibility;
        // Blocking input on the bootstrap turns both tracer and cursor AlwaysOff on the next
        // UpdateRenderer, even with a target in reach.
        rig.Boot.NoInput = true;
        beam.UpdateRenderer();
        Assert.Equal(VRTK_BasePointerRenderer.VisibilityStates.AlwaysOn, seen);
        Assert.Equal(VRTK_BasePointerRenderer.VisibilityStates.AlwaysOff, beam.tracerVisibility);
        Assert.Equal(VRTK_BasePointerRenderer.VisibilityStates.AlwaysOff, beam.cursorVisibility);

        // A ScaledViewManager is created for this check; with Enabled set true the straight beam
        // reports itself not visible.
        var scaled = new GameObject("ScaledView").AddComponent<ScaledViewManager>();
        bool visible = beam.IsVisible();
        scaled.Enabled = true;
        Assert.True(visible);
        Assert.False(beam.IsVisible());

        // The bezier (teleport) pointer targets gameplay even outside a room.
        rig.Bezier[1].PointerOrigin = rig.Hands[1];
        rig.Setup.SwitchPointerMode(ControllerSetup.PointerMode.RightHandBezier);
        // The state is still the singleton-free one, yet after a frame the pointer targets the
        // gameplay list, unlike the straight beam.
        Engine.Step();
        Assert.Same(play, rig.Pointers[1].targetListPolicy);
    }

    // ---- VR locomotion and comfort ----

    [Fact]
    public void TeleportsPutTheHeadsetOverTheTargetAndKeepThePlayAreasHeight()
    {
        // The play area sits at y 1 with the headset offset inside it by (0.5, 1.7, -0.25), so
        // each teleport must cancel that offset and keep the play area's height.
        var playArea = new GameObject("PlayArea").transform;
        playArea.position = new Vector3(0f, 1f, 0f);
        var headset = new GameObject("Headset").transform;
        headset.SetParent(playArea, false);
        headset.localPosition = new Vector3(0.5f, 1.7f, -0.25f);
        var dash = new GameObject("Dash").AddComponent<RALRENOR_DashTeleport>();
        var height = new GameObject("HeightAdjust").AddComponent<RALRENOR_HeightAdjustTeleport>();
        // Both teleporters get the same play area and headset, written into their private fields
        // as VRTK would fill them.
        foreach (VRTK_BasicTeleport t in new VRTK_BasicTeleport[] { dash, height })
        {
            TestArena.SetPrivate(t, "playArea", playArea);
            TestArena.SetPrivate(t, "headset", headset);
        }

        // Worked example: target (10, 4, 20) minus the headset's horizontal offset (0.5, -0.25)
        // gives (9.5, 20.25) in x and z, while y stays at the play area's 1 instead of 4.
        dash.ForceTeleport(new Vector3(10f, 4f, 20f));
        Vector3 afterDash = playArea.position;
        // The offset inside the play area is unchanged, so target (-3, 6, 2) gives (-3.5, 1,
        // 2.25), again ignoring the target's height.
        height.ForceTeleport(new Vector3(-3f, 6f, 2f));

        Assert.Equal(new Vector3(9.5f, 1f, 20.25f), afterDash);
        Assert.Equal(new Vector3(-3.5f, 1f, 2.25f), playArea.position);
    }

    [Fact]
    public void APointerFollowerReEnabledOnTheRawControllerRebuildsThePointerOnce()
    {
        Rig rig = BuildRig();
        rig.Straight[1].PointerOrigin = rig.Hands[1];
        rig.Setup.SwitchPointerMode(ControllerSetup.PointerMode.RightHand);
        // The follower sits on the renderer's pointer-origin object; mode setup gives it one.
        var follow = rig.Straight[1].PointerOriginGameObject.GetComponent<RALRENOR_TransformFollow>();

        // Following the attach point: nothing to mend.
        follow.gameObjectToFollow = ControllerSetup.Pointer.gameObject;
        // Pointed at the attach point it already follows, re-enabling changes nothing, and the
        // next frame keeps the same ControllerSetup.Pointer.
        follow.enabled = true;
        Transform attach = ControllerSetup.Pointer;
        Engine.Step();
        Transform afterAttachFollow = ControllerSetup.Pointer;

        // Re-enabled on the bare hand (as VRTK does on a new SDK setup): the pointer mode is applied again.
        follow.enabled = false;
        // Dropping the cached transforms makes the follower take up the new target instead of
        // keeping the old one.
        follow.ClearCacheTransforms();
        follow.gameObjectToFollow = rig.Hands[1].gameObject;
        follow.enabled = true;
        // Re-enabled on the raw hand, the mode is applied again and a new attach point is built
        // under the hand; the extra frame after it shows the rebuild happens once and does not
        // repeat.
        Engine.Step();
        Transform rebuilt = ControllerSetup.Pointer;
        Engine.Step();

        Assert.Same(attach, afterAttachFollow);
        Assert.NotSame(attach, rebuilt);
        Assert.Same(rig.Hands[1], rebuilt.parent);
        Assert.Same(rebuilt, ControllerSetup.Pointer);
    }

    [Fact]
    public void TunnelVignetteTakesThePlatformsSettingsAndIsOffWithoutVr()
    {
        Rig rig = BuildRig();
        // Each overlay is created while a different platform is set, then stepped once; all three
        // are checked at the end.
        rig.Setup.controllerPlatform = ControllerSetup.ControllerPlatform.Oculus;
        RALRENOR_TunnelOverlay oculus = Tunnel();
        Engine.Step();
        rig.Setup.controllerPlatform = ControllerSetup.ControllerPlatform.SteamVR;
        RALRENOR_TunnelOverlay vive = Tunnel();
        Engine.Step();
        rig.Setup.controllerPlatform = ControllerSetup.ControllerPlatform.Simulator;
        RALRENOR_TunnelOverlay simulator = Tunnel();
        Engine.Step();
        // The base value is overwritten on the next frame, so the Oculus overlay reads 0.2 again.
        oculus.maximumEffectSize = 0.9f; // a base value set elsewhere: the platform's override wins each frame
        Engine.Step();
        // Only the overlay created after VR is disabled is deactivated; the ones made earlier stay
        // active.
        rig.VrRig.DisableVR = true;
        RALRENOR_TunnelOverlay off = Tunnel();
        Engine.Step();

        Assert.Equal(0.2f, oculus.maximumEffectSize);
        Assert.Equal(0.3f, oculus.featherSize);
        Assert.Equal(0.4f, vive.maximumEffectSize);
        Assert.Equal(0.25f, vive.smoothingTime);
        // Simulator has no override set by Tunnel(), and the assertion expects 0.65 for it.
        Assert.Equal(0.65f, simulator.maximumEffectSize);
        Assert.True(oculus.gameObject.activeSelf);
        Assert.False(off.gameObject.activeSelf);
    }

    private static RALRENOR_TunnelOverlay Tunnel()
    {
        var tunnel = new GameObject("Tunnel").AddComponent<RALRENOR_TunnelOverlay>();
        // Only the Oculus and SteamVR overrides are filled in; the Simulator case runs with none.
        tunnel.maximumEffectSizeOculusOverride = 0.2f;
        tunnel.featherSizeOculusOverride = 0.3f;
        tunnel.maximumEffectSizeSteamVROverride = 0.4f;
        tunnel.smoothingTimeSteamVROverride = 0.25f;
        return tunnel;
    }

    // ---- avatars ----

    [Fact]
    public void ARemoteGodGetsItsMaskAndANameTagWithItsRank()
    {
        // Spawns another player's god as Photon would; the RemotePlayer prefab is cloned and the
        // god is put under it.
        God god = RemoteGod(false);
        RemotePlayer remote = UnityEngine.Object.FindObjectOfType<RemotePlayer>();
        // Mask, name tag and rank are set up on the god's first Update, so nothing is checked
        // before that step.
        Engine.Step(); // the god's first Update: OnInit

        PlayerName tag = UnityEngine.Object.FindObjectOfType<PlayerName>();
        Assert.Same(remote.transform, god.transform.parent);
        // The mask index in the instantiation data is 1, and only entry 1 is named MaskB, so
        // finding its clone proves that index was used.
        Assert.NotNull(GameObject.Find("MaskB(Clone)"));
        Assert.Equal("PlayerNameLocator", tag.transform.parent.name);
        Assert.Equal("Athena", tag.Text.text);
        // The level is 6 and the masks unlock at 0, 5 and 10, so the assertion expects the icon of
        // the entry unlocked at 5, named Rank5.
        Assert.Equal("6", tag.RankParamsManager.GetParameterValue("Level"));
        Assert.Equal("Rank5", tag.RankImage.sprite.name);
    }

    [Fact]
    public void TheLocalPoseStreamPlacesTheRemoteAvatarAtOnceThenSmoothlyAndPortalsItIn()
    {
        Rig rig = null;
        // The rig is built before the prefabs are made, so RemoteGod finds the ControllerSetup and
        // gives it the hand model prefabs the remote avatar uses.
        God god = RemoteGod(true, () => rig = BuildRig());
        RemotePlayer remote = UnityEngine.Object.FindObjectOfType<RemotePlayer>();
        Engine.Step();
        GameObject mask = GameObject.Find("MaskB(Clone)");
        God local = LocalGod();
        Transform eye = Camera.main.transform;
        // The local player's left hand object is taken from its private field, so the test can
        // move it and see the remote hand follow.
        GameObject leftHand = (GameObject)TestArena.GetPrivate(Player.LocalPlayer, "m_leftHand");

        eye.position = new Vector3(1f, 2f, 3f);
        leftHand.transform.position = new Vector3(5f, 1f, 0f);
        // The first packet places the remote avatar and its left hand exactly where the local eye
        // and hand are, with no smoothing.
        Send(local, god);
        Vector3 placed = remote.transform.position;
        Transform remoteLeft = GameObject.Find("LeftHandModel(Clone)").transform;
        Vector3 leftPlaced = remoteLeft.position;
        // The portal opens at the eye's position plus PortalYOffset: (1, 2, 3) with -0.5 on y
        // gives (1, 1.5, 3); while it plays, the mask is held under the portal's Animated object.
        var portal = GameObject.Find("Portal(Clone)");
        Vector3 portalAt = portal.transform.position;
        bool maskInAnimation = mask.transform.parent.name == "Animated";
        // PortalTime is 1 second, so after 1.1 seconds the portal is destroyed and the mask is
        // back under the RemotePlayer at zero local offset.
        Engine.RunFrames(Frames(1.1f));
        // The eye jumps 10 units in x; one frame after the second packet the avatar must be past
        // 1.1 but short of 10, so later packets are eased toward, not snapped to.
        eye.position = new Vector3(11f, 2f, 3f);
        Send(local, god);
        Engine.Step();
        Vector3 smoothed = remote.transform.position;

        Assert.Equal(new Vector3(1f, 2f, 3f), placed);
        Assert.Equal(new Vector3(5f, 1f, 0f), leftPlaced);
        Assert.Equal(new Vector3(1f, 1.5f, 3f), portalAt);
        Assert.True(maskInAnimation);
        Assert.True(portal == null);
        Assert.Same(remote.transform, mask.transform.parent);
        Assert.Equal(Vector3.zero, mask.transform.localPosition);
        Assert.True(smoothed.x > 1.1f && smoothed.x < 10f, smoothed.ToString());

        // Hands put away (a gamepad): the remote hands hide.
        TestArena.SetPrivate(Player.LocalPlayer, "m_isUsingHands", false);
        Send(local, god);
        Engine.Step();
        Assert.False(remoteLeft.gameObject.activeSelf);
    }

    [Fact]
    public void TheWeeklyChampionWearsAMedalWhileTheTitleIsTheirs()
    {
        God god = RemoteGod(false);
        // The champion id matches the GUID in the remote god's instantiation data.
        WeeklyLeaderboardController.Champion = new PlayFab.ClientModels.PlayerLeaderboardEntry { PlayFabId = "player-athena" };
        // Half a second in, there is still no medal, so the champion check does not run on the
        // first frames.
        Engine.RunFrames(Frames(0.5f));
        bool beforeCheck = GameObject.Find("Medal(Clone)") != null;
        // By 2.1 seconds in all, the medal has appeared on the mask's ChampionMedalLocator.
        Engine.RunFrames(Frames(1.6f));
        GameObject medal = GameObject.Find("Medal(Clone)");
        string wornOn = medal.transform.parent.name;
        // Another player takes the title; within 2.1 seconds the medal is removed.
        WeeklyLeaderboardController.Champion = new PlayFab.ClientModels.PlayerLeaderboardEntry { PlayFabId = "someone-else" };
        Engine.RunFrames(Frames(2.1f));

        Assert.False(beforeCheck);
        Assert.Equal("ChampionMedalLocator", wornOn);
        Assert.True(medal == null);
    }

    private static void Send(God from, God to)
    {
        // Runs the serialisation path without a network: the sender writes into a writing stream
        // and the receiver reads a new stream built from those bytes.
        var info = new PhotonMessageInfo(PhotonNetwork.player, 0, null);
        var stream = new PhotonStream(true, null);
        from.OnPhotonSerializeView(stream, info);
        to.OnPhotonSerializeView(new PhotonStream(false, stream.ToArray()), info);
    }

    // The local player's god with Player._serialize hooked in, as Player does on entering a room; its hands are the
    // controllers' (Player._setupHands).
    private static God LocalGod()
    {
        // Creates the local player through the test arena before its hand fields are set.
        TestArena.LocalPlayer();
        Player player = Player.LocalPlayer;
        TestArena.SetPrivate(player, "m_isUsingHands", true);
        TestArena.SetPrivate(player, "m_leftHand", new GameObject("LocalLeft"));
        TestArena.SetPrivate(player, "m_rightHand", new GameObject("LocalRight"));
        God god = new GameObject("LocalGod").AddComponent<God>();
        // Player._serialize is private, so it is found by reflection and bound to this player as
        // an Action<PhotonStream>, the hook type God takes.
        MethodInfo serialize = typeof(Player).GetMethod("_serialize", BindingFlags.Instance | BindingFlags.NonPublic);
        god.RegisterSerializerHook(0, (Action<PhotonStream>)Delegate.CreateDelegate(typeof(Action<PhotonStream>), player, serialize));
        return god;
    }

    // Another player's god as Photon instantiates it here (God.OnPhotonInstantiate, not ours): GUID, mask 1, XP,
    // level 6, name, platform, hands. The RemotePlayer prefab carries the mask list, the name tag, the portal, the
    // medal. beforeSpawn builds what the scene holds first (a controller rig, for the hand models).
    private static God RemoteGod(bool hands, Action beforeSpawn = null)
    {
        // A fresh arena, narrator and profile give the spawn path the singletons and current
        // player it reads.
        new TestArena();
        new GameObject("Narrator").AddComponent<RALRENOR.UI.Narrator>().AudioPlayer = TestArena.Audio<RALRENOR.Audio.NarratorAudioPlayer>();
        var profile = PlayerProfile.CreateNew();
        // CurrentPlayer's setter is not public, so it is invoked through reflection with the new
        // profile.
        typeof(PlayerProfile).GetProperty("CurrentPlayer").GetSetMethod(true).Invoke(null, new object[] { profile });
        TestArena.SetPrivate(GameManager.Instance, "m_leaderBoard", new Leaderboard()); // as the room's "lb" gives it
        PhotonNetwork.offlineMode = false; // out of the offline room: a view owned by player 2 is not ours
        if (beforeSpawn != null) beforeSpawn();

        // The templates live under an inactive root so they never run themselves; their clones are
        // made active and do.
        var assets = new GameObject("Assets");
        assets.SetActive(false);
        var masks = ScriptableObject.CreateInstance<MaskData>();
        masks.MaskList = new List<MaskData.MaskAndLevel>();
        // Three masks unlock at levels 0, 5 and 10, each with a name-tag and medal locator and a
        // rank icon named after its unlock level.
        for (int i = 0; i < 3; ++i)
        {
            var maskPrefab = Child<Transform>(i == 1 ? "MaskB" : "Mask" + i, assets).gameObject;
            Child<Transform>("PlayerNameLocator", maskPrefab);
            Child<Transform>("ChampionMedalLocator", maskPrefab);
            var icon = Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), Vector2.zero);
            icon.name = "Rank" + (i * 5);
            masks.MaskList.Add(new MaskData.MaskAndLevel { MaskPrefab = maskPrefab, UnlockLevel = i * 5, MaskRankIcon = icon, MaskTitleID = "Mask" + i });
        }

        RemotePlayer remote = Child<RemotePlayer>("RemotePlayer", assets);
        remote.MaskList = masks;
        PlayerName tag = Child<PlayerName>("PlayerName", assets);
        tag.Text = Child<TextMeshPro>("Text", tag.gameObject);
        tag.RankParamsManager = Child<I2.Loc.LocalizationParamsManager>("Rank", tag.gameObject);
        tag.RankImage = Child<Image>("RankImage", tag.gameObject);
        tag.MaskList = masks;
        remote.PlayerNameSlot = tag;
        GodEnterArena portal = Child<GodEnterArena>("GodEnterArena", assets);
        portal.AnimatedObject = Child<Transform>("Animated", portal.gameObject).gameObject;
        portal.PortalPrefab = Child<Transform>("Portal", assets).gameObject;
        // PortalYOffset and PortalTime set where the portal opens and how long it lasts, which is
        // what the pose test's expected positions and waits are worked from.
        portal.PortalYOffset = -0.5f;
        portal.PortalTime = 1f;
        remote.GodArenaBehaviourPrefab = portal.gameObject;
        remote.ChampionMedalPrefab = Child<Transform>("Medal", assets).gameObject;
        ControllerSetup setup = UnityEngine.Object.FindObjectOfType<ControllerSetup>();
        // The hand models are added only when a ControllerSetup already exists, that is, when
        // beforeSpawn built a rig.
        if (setup != null)
        {
            setup.LeftHandPrefab = Child<Transform>("LeftHandModel", assets).gameObject;
            setup.RightHandPrefab = Child<Transform>("RightHandModel", assets).gameObject;
        }

        var godGo = new GameObject("RemoteGod");
        // The object stays inactive until the view's owner and instantiation data are set, so God
        // and PhotonView start with them in place.
        godGo.SetActive(false);
        PhotonView view = godGo.AddComponent<PhotonView>();
        view.ownerId = 2;
        view.instantiationData = new object[] { "player-athena", 1, 1500, 6, "Athena", (int)ControllerSetup.ControllerPlatform.Oculus, hands };
        God god = godGo.AddComponent<God>();
        god.RemotePlayerPrefab = remote;
        godGo.SetActive(true);
        // The call is made by hand with the view in the message info, as Photon would deliver it
        // on instantiation.
        god.OnPhotonInstantiate(new PhotonMessageInfo(null, 0, view));
        return god;
    }

    private static T Child<T>(string name, GameObject parent) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        // A Transform already exists on every new GameObject and is returned as is; any other
        // component type is added.
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    // ---- helpers ----

    private sealed class Rig
    {
        public BootstrapMainUI Boot;
        public StandaloneInputModule Module;
        public VRRig VrRig;
        public VRTK_SDKManager Sdk;
        public ControllerSetup Setup;
        public VRTK_Pointer[] Pointers = new VRTK_Pointer[2];
        public RALRENOR_StraightPointerRenderer[] Straight = new RALRENOR_StraightPointerRenderer[2];
        public RALRENOR_BezierPointerRenderer[] Bezier = new RALRENOR_BezierPointerRenderer[2];
        public Transform[] Hands = new Transform[2];
        public GameObject CenterEye;
        public OVRGazePointer Gaze;
        public SteamVR_ControllerManager Vive;
    }

    // A VR camera rig as the scene holds it, on an Oculus: the bootstrap (its event system and input module), the
    // VRTK SDK manager with a pointer on each controller and the game's straight and bezier renderers under it, the
    // hands the controllers' pointer origins sit on, the centre eye, the gaze pointer, the ControllerSetup.
    // With vrMode the bootstrap says the game runs on a headset and the SteamVR rig carries the VRRig.
    private static Rig BuildRig(bool vrMode = false)
    {
        // The bootstrap stays inactive until its mode, platform settings, event system and input
        // module are set, so its startup sees them.
        var rig = new Rig();
        var boot = new GameObject("BootstrapMainUI");
        boot.SetActive(false);
        rig.Boot = boot.AddComponent<BootstrapMainUI>();
        rig.Boot.isVRMode = vrMode;
        rig.Boot.PlatformSettings = ScriptableObject.CreateInstance<PlatformSettings>();
        var events = new GameObject("EventSystem");
        events.transform.SetParent(boot.transform, false);
        rig.Boot.EventSystem = events.AddComponent<EventSystem>();
        rig.Module = events.AddComponent<StandaloneInputModule>();
        boot.SetActive(true);

        var sdk = new GameObject("VRTK_SDKManager");
        rig.Sdk = sdk.AddComponent<VRTK_SDKManager>();
        for (int i = 0; i < 2; ++i)
        {
            var controller = new GameObject(i == 0 ? "LeftController" : "RightController");
            controller.transform.SetParent(sdk.transform, false);
            rig.Pointers[i] = controller.AddComponent<VRTK_Pointer>();
            var renderers = new GameObject("PointerRenderer");
            renderers.transform.SetParent(controller.transform, false);
            rig.Straight[i] = renderers.AddComponent<RALRENOR_StraightPointerRenderer>();
            rig.Bezier[i] = renderers.AddComponent<RALRENOR_BezierPointerRenderer>();
            // The hands are separate root objects, not under the controllers; tests attach them by
            // setting a renderer's PointerOrigin.
            rig.Hands[i] = new GameObject(i == 0 ? "LeftHand" : "RightHand").transform;
            rig.Hands[i].position = new Vector3(i == 0 ? -0.3f : 0.3f, 1f, 0f);
        }
        // The SDK manager's controller aliases are the pointer objects, which is what the
        // flat-screen case switches off.
        rig.Sdk.scriptAliasLeftController = rig.Pointers[0].gameObject;
        rig.Sdk.scriptAliasRightController = rig.Pointers[1].gameObject;

        var vive = new GameObject("SteamVR");
        vive.transform.SetParent(sdk.transform, false);
        rig.Vive = vive.AddComponent<SteamVR_ControllerManager>();
        rig.CenterEye = new GameObject("CenterEye");
        rig.CenterEye.transform.SetParent(vive.transform, false);
        // The centre eye's near clip starts at 0.5, the value the scaled view scales down and
        // restores.
        rig.CenterEye.AddComponent<Camera>().nearClipPlane = 0.5f;
        rig.Gaze = new GameObject("GazePointer").AddComponent<OVRGazePointer>();

        var cameraRig = new GameObject("CameraRig");
        // The camera rig stays inactive until the fade component and, in VR mode, the tooltip
        // prefabs and helpers are in place, so VRRig finds them when it starts.
        cameraRig.SetActive(false);
        cameraRig.transform.SetParent(vive.transform, false);
        cameraRig.AddComponent<VRCameraFade>();
        rig.VrRig = cameraRig.AddComponent<VRRig>();
        if (vrMode)
        {
            for (int i = 0; i < 2; ++i)
            {
                // Each tooltip prefab is inactive with one object tooltip under it; the helper's
                // two widths are the line width in the scaled view and in normal view.
                var tips = new GameObject("Tooltips");
                tips.SetActive(false);
                tips.AddComponent<VRTK_ControllerTooltips>();
                new GameObject("Tip").AddComponent<VRTK_ObjectTooltip>().transform.SetParent(tips.transform, false);
                var helper = new GameObject("TooltipHelper").AddComponent<ControllerTooltipsHelper>();
                helper.ScaledViewLineWidth = 0.01f;
                helper.NormalLineWidth = 0.5f;
                if (i == 0) { rig.VrRig.LeftControllerTooltipsPrefab = tips; rig.VrRig.TooltipHelperLeft = helper; }
                else { rig.VrRig.RightControllerTooltipsPrefab = tips; rig.VrRig.TooltipHelperRight = helper; }
            }
        }
        cameraRig.SetActive(true);
        rig.Boot.CameraRig = rig.VrRig;

        var setupGo = new GameObject("ControllerSetup");
        // The ControllerSetup is filled while inactive, so its startup sees the platform, submit
        // button, centre eye, both controllers, the attach offset and the 30° origin rotation.
        setupGo.SetActive(false);
        rig.Setup = setupGo.AddComponent<ControllerSetup>();
        rig.Setup.controllerPlatform = ControllerSetup.ControllerPlatform.Oculus;
        rig.Setup.UISubmitButton = "SubmitOculus";
        rig.Setup.CenterEye = rig.CenterEye;
        rig.Setup.LeftController = rig.Pointers[0].gameObject;
        rig.Setup.RightController = rig.Pointers[1].gameObject;
        rig.Setup.PointerAttachOffset = new Vector3(0f, 0f, 0.1f);
        rig.Setup.PointerOriginRotationAngle = 30f;
        setupGo.SetActive(true);
        Engine.Step(); // Start: gaze
        return rig;
    }
}
