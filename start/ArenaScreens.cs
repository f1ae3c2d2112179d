// The start's scenes: the in-match screens: the pause menu and its pages, the minimap, toasts, the streamer view, spectating, as the scenes and their prefabs hold them. Missing art is a blank placeholder.
using UnityEngine;

public static class ArenaScreens
{
    public static void Build()
    {
    }
}
