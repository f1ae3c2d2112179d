// The start's first scene: the objects that Unity would load from the boot scene.
using UnityEngine;

public static class Scene
{
    public static GameObject Build()
    {
        var root = new GameObject("Game");
        return root;
    }
}
