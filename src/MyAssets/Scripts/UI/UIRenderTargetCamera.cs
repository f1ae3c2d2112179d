/*
 * Renders a canvas through this object's camera into a render texture and shows that texture on a
 * renderer's material. Init sizes the texture to the canvas rect, places the camera on the canvas
 * and binds the texture. Update keeps the camera's aspect, size and placement in step each frame.
 * The two test methods switch the texture's source between a VideoPlayer and the camera.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine.Video;
using UnityEngine.UI;

namespace RALRENOR.UI
{
    public class UIRenderTargetCamera : MonoBehaviour
    {
        public Canvas Canvas;
        public Renderer Destination;
        public float Aspect;

		public VideoClip TestClip;
		public VideoPlayer TestPlayer;

		Camera m_camera;
        RenderTexture m_renderTexture;

        [Button]
        public void Awake()
        {
            if( Canvas && Destination ) {
                Init ( Canvas, Destination );
            }
        }

        public void Init( Canvas canvas, Renderer destination )
        {
            if( !m_camera )
                m_camera = GetComponent<Camera>();

            Canvas = canvas;
            Destination = destination;

            RectTransform rectTransform = canvas.GetComponent<RectTransform>();
            Vector2 rectSize = rectTransform.sizeDelta;
            // Width over height of the canvas rect: 1920 by 1080 gives about 1.78, and Update
            // applies this value to the camera.
            Aspect = rectSize.x / rectSize.y;

            _faceCanvas(canvas);
            RenderTexture tex = _createRenderTexture ( (int)rectSize.x, (int)rectSize.y );
            // The texture is bound to the material property named _TextureSample0.
            Destination.material.SetTexture ( "_TextureSample0", tex );
        }

		[Button]
		public void TestVideoClip()
        {
			if( m_renderTexture ) {
				// The camera is detached first, so the player is the only one writing to the
				// shared texture.
				m_camera.targetTexture = null;
				m_camera.enabled = false;

				TestPlayer = GetComponent<VideoPlayer>();
				TestPlayer.renderMode = VideoRenderMode.RenderTexture;
				TestPlayer.clip = TestClip;
				TestPlayer.targetTexture = m_renderTexture;
				TestPlayer.Play();
			}
		}

		[Button]
		public void ResetFromVideoClip()
		{
			if( m_renderTexture ) {
				m_camera.targetTexture = m_renderTexture;
				m_camera.enabled = true;
				
				TestPlayer.Stop();
				TestPlayer.targetTexture = null;
			}
		}

        RenderTexture _createRenderTexture ( int width, int height )
        {
            // Any earlier texture is released first, so repeated Init calls don't pile up
            // textures.
            _checkReleaseTexture();
            RenderTextureDescriptor descriptor = new RenderTextureDescriptor(width, height, RenderTextureFormat.ARGB32, 16);
            descriptor.useMipMap = true;
            // This overrides the 16-bit depth given to the constructor, leaving no depth buffer.
            descriptor.depthBufferBits = 0;
            m_renderTexture = new RenderTexture ( descriptor );
            m_renderTexture.filterMode = FilterMode.Trilinear;
            m_renderTexture.anisoLevel = 1;
            return m_camera.targetTexture = m_renderTexture;
        }

        void OnDestroy()
        {
            _checkReleaseTexture();	
		}

        void _checkReleaseTexture()
        {
            if( m_renderTexture ) {
                m_renderTexture.Release();
                Destroy ( m_renderTexture );
                m_renderTexture = null;
            }
        }

        void _faceCanvas( Canvas canvas )
        {
            transform.rotation = canvas.transform.rotation;
            transform.position = canvas.transform.position;
        }

        void Update()
        {
            m_camera.aspect = Aspect;
            // The orthographic size follows the object's world x-scale, so scaling the object
            // changes how much of the canvas fits in view.
            m_camera.orthographicSize = transform.lossyScale.x;

            if( Canvas ) {
                _faceCanvas ( Canvas );
            }
        }
    }
}
