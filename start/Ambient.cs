// The start's scenes: the ambient world, the scenes' look and the sound hooks, as the scenes and their prefabs hold them. Missing art is a blank placeholder.
using UnityEngine;

public static class Ambient
{
    public static void Build()
    {
    }
}
