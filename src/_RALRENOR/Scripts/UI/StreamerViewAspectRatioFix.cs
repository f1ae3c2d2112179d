using UnityEngine;
using UnityEngine.UI;

namespace RALRENOR.UI
{
	public class StreamerViewAspectRatioFix : MonoBehaviour
	{
		/// <summary>
		/// used by editor to make window large by default
		/// </summary>
		public float xLeft;

		/// <summary>
		/// used by editor to make window large by default
		/// </summary>
		public float xRight;

		RawImage rawImage;
		RectTransform rectTransform;
		void Start()
		{
			rawImage = GetComponent<RawImage>();
			rectTransform = GetComponent<RectTransform>();
		}

		void Update()
		{

			if (rawImage.texture != null)
			{
				var stretchX = xLeft;
				var stretchXRight = xRight;
				// Landscape or square textures halve both edges. For example, xLeft 0, xRight 1
				// and 512x512 give a span of 0.5, a size of 2W by 2W and an x of 0.5W.
				if (rawImage.texture.width >= rawImage.texture.height)
				{
					stretchX = stretchX / 2;
					stretchXRight = stretchXRight / 2;
				}
				// If xRight equals xLeft after halving, the span is zero and these divisions go
				// infinite.
				var aspect = rawImage.texture.height / (float)(rawImage.texture.width * (stretchXRight - stretchX));

				rectTransform.sizeDelta = new Vector2(Screen.width / (stretchXRight - stretchX), Screen.width * aspect);

				rectTransform.localPosition = new Vector3((Screen.width * (1 - (stretchXRight - stretchX))) + (Screen.width * stretchX), 0, 0);
			}
		}
	}
}
