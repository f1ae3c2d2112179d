// The local Player prefab that IntroCutsceneState and InRealmState instantiate, made as the code expects it in
// desktop (non-VR) mode: the Player with its non-VR camera settings, the game's mask list (blank masks) and its pause scroll (prefabs
// beside it under the start's inactive holder; the scroll's pages are ArenaScreens'), and the scaled-view manager that its Update
// reads, as a child.
// Missing art is a blank placeholder.
using System.IO;
using RALRENOR;
using RALRENOR.UI;
using UnityEngine;
using UnityEngine.UI.Extensions;
using UnityStandardAssets.ImageEffects;

public static class PlayerPrefab
{
    public static Player Build(Transform parent)
    {
        var player = Add<Player>("Player", parent);
        player.ControllerNonVRSettings = ScriptableObject.CreateInstance<ControllerNonVRSettings>();
        player.ControllerNonVRSettings.LerpCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
        player.MaskList = ScriptableObject.CreateInstance<MaskData>();
        JsonUtility.FromJsonOverwrite(File.ReadAllText(Path.Combine(Scene.DataFolder, "MaskData.json")), player.MaskList);
        var maskPrefab = NewObject("Mask", parent);
        foreach (var mask in player.MaskList.MaskList)
            mask.MaskPrefab = maskPrefab;
        // The pause scroll, laid out as the menu scroll; its model (animator, mesh) a child that can go on the scroll layer.
        player.PaperScrollPrefab = Add<PaperScroll>("PausePaperScroll", parent);
        player.PaperScrollPrefab.gameObject.AddComponent<FollowObject>();
        player.PaperScrollPrefab.PaperScrollAnimator = Add<Animator>("Model", player.PaperScrollPrefab.transform);
        player.PaperScrollPrefab.PaperScrollAnimator.runtimeAnimatorController = Scene.ScrollAnimations(false);
        player.PaperScrollPrefab.PaperScrollAnimator.updateMode = AnimatorUpdateMode.UnscaledTime; // it turns pages while the time is stopped
        Add<SkinnedMeshRenderer>("ScrollMesh", player.PaperScrollPrefab.PaperScrollAnimator.transform).sharedMaterial = new Material(Shader.Find("Standard"));
        var scrollCanvas = Add<Canvas>("Canvas", player.PaperScrollPrefab.transform);
        player.PaperScrollPrefab.CanvasGroup = scrollCanvas.gameObject.AddComponent<CanvasGroup>();
        player.PaperScrollPrefab.CurvedUISettings = scrollCanvas.gameObject.AddComponent<CurvedUI.CurvedUISettings>();
        player.PaperScrollPrefab.ScrollSnap = Add<HorizontalScrollSnap>("Pages", scrollCanvas.transform);
        var scaledView = Add<ScaledViewManager>("ScaledViewManager", player.transform);
        scaledView.NonVRDepthOfFieldComponent = scaledView.gameObject.AddComponent<DepthOfField>();
        Add<CameraPosition>("ZoomOutPosition", scaledView.transform);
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
