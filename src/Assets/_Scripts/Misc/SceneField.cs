using System;

namespace Utilities
{
	/// <summary>
	/// An inspector reference to a scene: holds the scene's path name (e.g. "Scenes/Arenas/Arena1"),
	/// which is what scene loading takes.
	/// </summary>
	[Serializable]
	public class SceneField
	{
		public string SceneName = "";

		public static implicit operator string(SceneField sceneField)
		{
			return sceneField != null ? sceneField.SceneName : null;
		}
	}
}
