// The start's scenes: the realm's menu states and pages (Codex, Achievements, Settings, Announcements, Tutorials, the mask shop), as the scenes and their prefabs hold them. Missing art is a blank placeholder.
using UnityEngine;

public static class Menus
{
    public static void Build()
    {
    }
}
