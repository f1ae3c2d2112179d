// The start's scenes: the developer's tools: the boot scene's developer banner, shown only while one of the developer
// switches (UserInfo.Current, set by an -INIT script) is on, as the scene holds it. Missing art is a blank placeholder.
using TMPro;
using UnityEngine;

public static class DevTools
{
    public static void Build()
    {
        Banner(Scene.Canvas2D);
    }

    // A blank text on the main 2D canvas that hides itself when the scene starts unless a developer switch is on.
    public static GameObject Banner(Transform canvas)
    {
        var banner = Scene.Add<TextMeshProUGUI>("DeveloperBanner", canvas).gameObject;
        banner.AddComponent<DisableWithUserSetting>().DisableIfUserSettingNotSet = ~UserInfo.Settings.None;
        return banner;
    }
}
