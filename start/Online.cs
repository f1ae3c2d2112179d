// The start's scenes: online play: the launch overrides, Quick Match, Arenas, the arena lobby, chat, friends, as the scenes and their prefabs hold them. Missing art is a blank placeholder.
using UnityEngine;

public static class Online
{
    public static void Build()
    {
    }
}
