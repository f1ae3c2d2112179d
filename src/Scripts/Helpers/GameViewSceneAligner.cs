/*
 * Declares a scene-view camera field and an Update that does nothing each frame.
 */
using UnityEngine;

public class GameViewSceneAligner : MonoBehaviour
{
	private Camera m_sceneViewCamera;

	private void Update()
	{

	}
}
