// J94 desktop keyboard and mouse: in the realm the non-VR camera moves with W and S
// (ControllerLogic.UpdatePosRotNonVRCamera via PlayerControllerLogic.Update), through the start's boot scene.
using System;
using RALRENOR;
using RALRENOR.GameStates;
using RALRENOR.UI.Controllers;
using UnityEngine;
using Xunit;

public class DesktopCameraTests : IDisposable
{
    private readonly ScratchDirectory m_dir = new ScratchDirectory();
    private readonly string m_previousDataPath = Application.persistentDataPath;
    private GameState m_root;

    public DesktopCameraTests()
    {
        Engine.Reset();
        typeof(RALRENOR.LocalSettings).GetField("m_loaded", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false); // settings loaded by another test
        PlayFab.PlayFabLocalService.Reset();
        PhotonNetwork.ResetState();
        PlayfabAuthenticator.PlayFabID = null;
        PlayfabAuthenticator.IsAuthenticated = false;
        PlayfabConfig.Config = null;
        QuitGameController.Quitting = false;
        UserInfo.Current = ScriptableObject.CreateInstance<UserInfo>();
        UserInfo.Current.IgnorePlayfab = true;
        UserInfo.Current.IgnoreSteam = true;
        Application.SetPersistentDataPath(m_dir.Path);
    }

    public void Dispose()
    {
        Application.SetPersistentDataPath(m_previousDataPath);
        m_dir.Dispose();
    }

    [Fact]
    public void WAndSMoveTheRealmCameraForwardAndBack()
    {
        m_root = Scene.Build();
        InputLines.Run("wait 10");
        InputLines.Run("key space");
        for (int i = 0; i < 3000 && Program.StatePath(m_root) != "InRealmState/FirstTimeUserState"; ++i) Engine.Step();
        InputLines.Run("wait 100");
        InputLines.Run("click NoButton");
        InputLines.Run("wait 100");
        Transform rig = BootstrapMainUI.Instance.CameraRig.transform;
        Vector3 before = rig.position;
        InputLines.Run("hold W");
        InputLines.Run("wait 30");
        InputLines.Run("release W");
        Vector3 afterW = rig.position;
        InputLines.Run("hold S");
        InputLines.Run("wait 60");
        InputLines.Run("release S");

        Assert.Equal("InRealmState/MainMenuState", Program.StatePath(m_root));
        Assert.True(afterW.z > before.z + 1f, before + " -> " + afterW);
        Assert.Equal(before.y, afterW.y, 3);
        Assert.True(rig.position.z < afterW.z - 1f, afterW + " -> " + rig.position);
    }
}
