/*
 * Asset that describes a map scene and an arena scene together with sky, fog and lens-effect
 * settings. LoadMap and LoadArena add their scene on top of the scenes already open. After a scene
 * finishes loading, the arena becomes the active scene and the environment lighting is refreshed.
 */
using RALRENOR.Maps;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Audio;

[CreateAssetMenu(menuName = "RALRENOR/Scene/SceneData")]
public class SceneData : ScriptableObject
{
    public Utilities.SceneField MapScene;
    public Utilities.SceneField ArenaScene;
    public bool OnlyLoadSceneObjects;
    public MapConfig MapConfig;

    public Material SkyMaterial = null;
    public TransitionMaskFX TransitionMaskPrefab;

    public bool fogEnabled = true;
    public Color fogColour = Color.grey;
    public FogMode fogMode = FogMode.Linear;
    public float fogStartDistance = 200;
    public float fogEndDistance = 3000;

    public float Range = 500f;
    public float Intensity = 0.5f;
    public float Threshold = 0.7f;
    public bool LensDirt;
    public bool LensStarburst;
    public bool BokehFilter;
    public bool LensFlare;
    public bool LensGlare;

    public void LoadMap()
    {
        SceneManager.LoadScene(MapScene, LoadSceneMode.Additive);
    }

    public void LoadArena()
    {
        SceneManager.LoadScene(ArenaScene, LoadSceneMode.Additive);
        // LoadScene finishes on the next frame, so subscribing right after the call still catches
        // the load event.
        SceneManager.sceneLoaded += _onSceneLoaded;
    }

    void _onSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // Strips any folder path: "Assets/Scenes/Arena01" gives start 14 and length 7, which
        // yields "Arena01". With no slash, start is 0 and the whole name is kept. endIndex is used
        // as a length.
        int startIndex = ArenaScene.SceneName.LastIndexOf("/") + 1;
        int endIndex = ArenaScene.SceneName.Length - startIndex;

        SceneManager.SetActiveScene(
            SceneManager.GetSceneByName(ArenaScene.SceneName.Substring(startIndex, endIndex)));

        // Recomputes ambient lighting from the newly active scene's environment.
        DynamicGI.UpdateEnvironment();

        // Unsubscribes so the handler runs once for each LoadArena call.
        SceneManager.sceneLoaded -= _onSceneLoaded;
    }
}
