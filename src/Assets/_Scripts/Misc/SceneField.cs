using System;
using UnityEngine;

namespace Utilities
{
	/// <summary>
	/// An inspector reference to a scene: holds the scene's path name (e.g. "Scenes/Arenas/Arena1"),
	/// which is what scene loading takes.
	/// </summary>
	[Serializable]
	public class SceneField
	{
		[SerializeField] private string m_SceneName = "";

		public string SceneName { get { return m_SceneName; } }

		public static implicit operator string(SceneField sceneField)
		{
			return sceneField != null ? sceneField.SceneName : null;
		}
	}
}
