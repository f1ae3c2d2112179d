// LocalSettings.json — saved keys merged with the defaults and revertible, audio volumes
// sent to the Wwise RTPCs, graphics (shadow preset, anti-aliasing, render scale) applied to the camera rig.
using System;
using System.IO;
using System.Reflection;
using RALRENOR;
using SSTP;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Xunit;

public class SettingsTests : IDisposable
{
    /// <summary>
    /// Each test class instance creates its own scratch directory and disposes it after the test.
    /// Because of that, the settings file written in one test is absent in the next.
    /// </summary>
    private readonly ScratchDirectory m_dir = new ScratchDirectory();
    private readonly Camera m_camera;
    private readonly PostProcessLayer m_layer;

    public SettingsTests()
    {
        // Clears the engine state before each test. Also clears the recorded Wwise events, so the
        // RTPC reads below see only this test's values.
        Engine.Reset();
        AkSoundEngine.PostedEvents.Clear();
        // The boot objects: the app root with its camera rig (kept inactive: only its camera is looked up).
        BootstrapMainUI main = new GameObject("BootstrapMainUI").AddComponent<BootstrapMainUI>();
        GameObject rig = new GameObject("CameraRig");
        rig.SetActive(false);
        main.CameraRig = rig.AddComponent<VRRig>();
        GameObject eye = new GameObject("Camera");
        eye.transform.SetParent(rig.transform);
        // The camera and its post-process layer are kept so the graphics assertions can check what
        // ApplySettings set on the rig.
        m_camera = eye.AddComponent<Camera>();
        m_layer = eye.AddComponent<PostProcessLayer>();
        // Loaded once per run of the game; each test is a new run.
        typeof(LocalSettings).GetField("m_loaded", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
    }

    public void Dispose()
    {
        m_dir.Dispose();
    }

    [Fact]
    public void SavedSettingsAreLoadedMergedWithDefaultsAppliedAndSavedBack()
    {
        // Semantic 0 with key 273 (KeyCode.UpArrow's value) overrides only the forward mapping.
        // Mappings not listed here, such as backward and push-to-talk, are expected to come from
        // the defaults.
        File.WriteAllText("LocalSettings.json",
            "{\"m_keymappingsData\":{\"KeyMappings\":[{\"Semantic\":0,\"MappingNameTerm\":\"MNU_Controls_Move_Forward\",\"Key\":273}]}," +
            "\"m_audioSettingsData\":{\"MasterVolume\":11,\"MusicVolume\":0,\"SFXVolume\":5.5,\"VoiceVolume\":10,\"CommentatorVolume\":10}," +
            "\"m_graphicsSettingsData\":{\"IsDefault\":true,\"resW\":1280,\"resH\":720,\"fullScrn\":false}}");

        // A fresh ShadowPresets asset serves as the preset source. IsDefault true in the saved
        // graphics means the default shadow and anti-aliasing settings are expected to be applied.
        LocalSettings.LoadSettings(ScriptableObject.CreateInstance<ShadowPresets>());

        KeyMappingsData keys = LocalSettings.KeyMappingData;
        Assert.Equal(KeyCode.UpArrow, keys.GetKeyForSemantic(KeyMappingsData.KeySemantic.CamMoveForward));
        Assert.Equal(KeyCode.S, keys.GetKeyForSemantic(KeyMappingsData.KeySemantic.CamMoveBackward));
        Assert.Equal(KeyCode.LeftControl, keys.GetKeyForSemantic(KeyMappingsData.KeySemantic.PushToTalk));
        // Saved volumes reach the RTPCs as follows: MasterVolume 11 reads back as 100, MusicVolume
        // 0 as 0, and SFXVolume 5.5 as 50 (to three decimals).
        Assert.Equal(100f, AkSoundEngine.GetRTPCValue(AudioSettingsData.MASTER_VOLUME_RTPC, null));
        Assert.Equal(0f, AkSoundEngine.GetRTPCValue(AudioSettingsData.MUSIC_VOLUME_RTPC, null));
        Assert.Equal(50f, AkSoundEngine.GetRTPCValue(AudioSettingsData.SFX_VOLUME_RTPC, null), 3);
        Assert.Equal(1280, Screen.width);
        Assert.Equal(ShadowResolution.High, QualitySettings.shadowResolution);
        Assert.Equal(2, QualitySettings.antiAliasing);
        Assert.True(m_camera.allowMSAA);

        // Reverting touches only the key mappings, and the save writes that back to the file.
        // After the reload, forward is W again while SFX is still 5.5.
        LocalSettings.RevertKeysToDefault();
        LocalSettings.SaveSettings();
        // Clears the private static loaded flag again. Without this, the second LoadSettings call
        // would not read the file just saved.
        typeof(LocalSettings).GetField("m_loaded", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        LocalSettings.LoadSettings(ScriptableObject.CreateInstance<ShadowPresets>());

        Assert.Equal(KeyCode.W, LocalSettings.KeyMappingData.GetKeyForSemantic(KeyMappingsData.KeySemantic.CamMoveForward));
        Assert.Equal(5.5f, LocalSettings.AudioData.SFXVolume);
    }

    [Fact]
    public void MissingSettingsFileStartsFromTheDefaults()
    {
        // This test writes no LocalSettings.json, so every value is expected to be a default.
        LocalSettings.LoadSettings(ScriptableObject.CreateInstance<ShadowPresets>());

        Assert.Equal(KeyCode.W, LocalSettings.KeyMappingData.GetKeyForSemantic(KeyMappingsData.KeySemantic.CamMoveForward));
        Assert.Equal(AudioSettingsData.DEFAULT_VOLUME, LocalSettings.AudioData.MasterVolume);
        Assert.True(LocalSettings.GraphicsData.IsDefault);
    }

    [Fact]
    public void VrGraphicsWithAnUnknownShadowPresetFallBackToTheDefaultPresetAndUseFxaa()
    {
        GraphicsSettingsData graphics = new GraphicsSettingsData
        {
            IsDefault = false,
            preset = new ShadowPresets.ShadowQualityPreset { id = "MNU_Removed" },
            vrAaAmount = GraphicsSettingsData.AAQuality.fxaa,
            texQlty = GraphicsSettingsData.TextureQuality.halved,
            renderScale = 1.4f,
            resW = 1920,
            resH = 1080,
        };
        // Preset ids are looked up in this asset. An unknown id is expected to be replaced by
        // "MNU_High", whose shadow distance is 150.
        graphics.SetShadowPresetsResource(ScriptableObject.CreateInstance<ShadowPresets>());
        // These start values differ from the expected results, so each assertion proves
        // ApplySettings wrote the value itself.
        QualitySettings.shadowDistance = 0f;
        QualitySettings.antiAliasing = 2;

        // With true, the VR fields take effect: vrAaAmount fxaa turns hardware MSAA off
        // (antiAliasing 0, no camera MSAA) and selects FXAA on the layer. renderScale 1.4 becomes
        // the eye texture scale, and the halved texture quality sets masterTextureLimit to 1.
        graphics.ApplySettings(true);

        Assert.Equal("MNU_High", graphics.preset.id);
        Assert.Equal(150f, QualitySettings.shadowDistance);
        Assert.Equal(1, QualitySettings.masterTextureLimit);
        Assert.Equal(0, QualitySettings.antiAliasing);
        Assert.False(m_camera.allowMSAA);
        Assert.Equal(PostProcessLayer.Antialiasing.FastApproximateAntialiasing, m_layer.antialiasingMode);
        Assert.Equal(1.4f, UnityEngine.XR.XRSettings.eyeTextureResolutionScale);
    }
}
