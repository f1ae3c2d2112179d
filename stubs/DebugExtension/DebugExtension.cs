// Stand-in for the "Debug Extension" asset: scene-view debug shapes (points, circles, cylinders, bounds).
// Nothing is drawn and nothing is printed.
using UnityEngine;

public static class DebugExtension
{
    public static void DrawPoint(Vector3 position, Color color, float scale = 1.0f, float duration = 0, bool depthTest = true)
    {
    }

    public static void DrawPoint(Vector3 position, float scale = 1.0f, float duration = 0, bool depthTest = true)
    {
    }

    public static void DrawCircle(Vector3 position, Color color, float radius = 1.0f)
    {
    }

    public static void DebugCircle(Vector3 position, Color color, float radius = 1.0f, float duration = 0, bool depthTest = true)
    {
    }

    public static void DrawCylinder(Vector3 start, Vector3 end, Color color, float radius = 1.0f)
    {
    }

    public static void DrawBounds(Bounds bounds, float duration = 0, bool depthTest = true)
    {
    }
}
