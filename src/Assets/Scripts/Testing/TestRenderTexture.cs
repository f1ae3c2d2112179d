/*
 * At Start, creates a 1280x1280 render texture with a 16-bit depth buffer, shows it in testImage,
 * and has the video player render clip into it, so the clip plays inside the UI image.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class TestRenderTexture : MonoBehaviour
{
    public Camera TestCamera;
    public RenderTexture TextureTest;

    public RawImage testImage;

    public VideoClip clip;
    public VideoPlayer player;

    void Start()
    {
        TextureTest = new RenderTexture(1280, 1280, 16, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default);
        testImage.texture = TextureTest;

        player.renderMode = VideoRenderMode.RenderTexture;
        player.targetTexture = TextureTest;
        player.clip = clip;
        player.Play();
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
