// The local Player prefab that IntroCutsceneState and InRealmState instantiate, made as the code expects it in
// desktop (non-VR) mode: the Player with its serialized settings, prefabs and child objects. Kept active under the
// start's inactive prefab holder, like an asset. Missing art is a blank placeholder.
using System.Collections.Generic;
using RALRENOR;
using RALRENOR.UI;
using UnityEngine;
using UnityEngine.UI.Extensions;

public static class PlayerPrefab
{
    public static Player Build(Transform parent)
    {
        var player = Add<Player>("Player", parent);
        player.ControllerNonVRSettings = ScriptableObject.CreateInstance<ControllerNonVRSettings>();
        player.ControllerNonVRSettings.LerpCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
        player.MaskList = ScriptableObject.CreateInstance<MaskData>();
        player.MaskList.MaskList = new List<MaskData.MaskAndLevel> { new MaskData.MaskAndLevel { MaskPrefab = NewObject("Mask", player.transform) } };
        player.PaperScrollPrefab = Add<PaperScroll>("PausePaperScroll", player.transform);
        player.PaperScrollPrefab.PaperScrollAnimator = Add<Animator>("Model", player.PaperScrollPrefab.transform);
        player.PaperScrollPrefab.ScrollSnap = Add<HorizontalScrollSnap>("ScrollSnap", player.PaperScrollPrefab.transform);
        player.PaperScrollPrefab.gameObject.AddComponent<FollowObject>();
        var scaledView = Add<ScaledViewManager>("ScaledViewManager", player.transform);
        scaledView.NonVRDepthOfFieldComponent = scaledView.gameObject.AddComponent<UnityStandardAssets.ImageEffects.DepthOfField>();
        Add<CameraPosition>("2DZoomOutPosition", scaledView.transform);
        return player;
    }

    private static GameObject NewObject(string name, Transform parent)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go;
    }

    private static T Add<T>(string name, Transform parent) where T : Component
    {
        return NewObject(name, parent).AddComponent<T>();
    }
}
