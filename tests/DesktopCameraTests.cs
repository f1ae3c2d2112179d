// Desktop keyboard and mouse: in the realm the non-VR camera moves with W and S
// (ControllerLogic.UpdatePosRotNonVRCamera via PlayerControllerLogic.Update), through the start's boot scene.
using System;
using RALRENOR;
using RALRENOR.GameStates;
using RALRENOR.UI.Controllers;
using UnityEngine;
using Xunit;

/// <summary>
/// One clean boot per test, disposed after it.
/// </summary>
public class DesktopCameraTests : IDisposable
{
    private readonly CleanBoot m_boot = new CleanBoot();
    private GameState m_root;

    public void Dispose()
    {
        m_boot.Dispose();
    }

    [Fact]
    public void WAndSMoveTheRealmCameraForwardAndBack()
    {
        m_root = Scene.Build();
        CleanBoot.FirstTimeUserToRealm(m_root);
        Transform rig = BootstrapMainUI.Instance.CameraRig.transform;
        Vector3 before = rig.position;
        // S is held twice as long as W (60 waits against 30), so the rig must end more than a unit
        // behind where W left it. W must not change the rig's height to three decimals.
        InputLines.Run("hold W");
        InputLines.Run("wait 30");
        InputLines.Run("release W");
        Vector3 afterW = rig.position;
        InputLines.Run("hold S");
        InputLines.Run("wait 60");
        InputLines.Run("release S");

        // The state path confirms the realm's main menu is still the active state after the keys.
        Assert.Equal("InRealmState/MainMenuState", Program.StatePath(m_root));
        Assert.True(afterW.z > before.z + 1f, before + " -> " + afterW);
        Assert.Equal(before.y, afterW.y, 3);
        Assert.True(rig.position.z < afterW.z - 1f, afterW + " -> " + rig.position);
    }
}
