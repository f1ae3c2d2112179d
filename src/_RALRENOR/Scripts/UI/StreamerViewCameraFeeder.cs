/*
 * Gives each rendered camera frame to a RawImage as its texture, then copies the frame unchanged
 * to the camera's output.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RALRENOR.UI
{
	public class StreamerViewCameraFeeder : MonoBehaviour
	{
		public RawImage targetImage;

		void OnRenderImage(RenderTexture source, RenderTexture destination)
		{
			targetImage.texture = source;
			Graphics.Blit(source, destination);
		}
	}
}
