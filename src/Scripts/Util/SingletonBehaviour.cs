using UnityEngine;

/// <summary>
/// Base of the scene-wide managers: one live instance per type. Instance finds the component in the
/// scene the first time it is asked for, and creates it on a new GameObject when the scene has none.
/// </summary>
public abstract class SingletonBehaviour<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T s_instance;
	private static bool s_applicationQuitting;

	public static T Instance
	{
		get
		{
			if (s_instance == null)
			{
				if (s_applicationQuitting)
				{
					return null;
				}

				s_instance = FindObjectOfType<T>();
				if (s_instance == null)
				{
					s_instance = new GameObject(typeof(T).Name).AddComponent<T>();
				}
			}
			return s_instance;
		}
	}

	public virtual void OnDestroy()
	{
		if (s_instance == this)
		{
			s_instance = null;
		}
	}

	protected virtual void OnApplicationQuit()
	{
		s_applicationQuitting = true;
	}
}

/// <summary>
/// Base of the config assets of which a single one exists: loaded from Resources under the type's
/// name, or created with the defaults when no asset is there.
/// </summary>
public abstract class SingletonScriptableObject<T> : ScriptableObject where T : ScriptableObject
{
	private static T s_instance;

	public static T Instance
	{
		get
		{
			if (s_instance == null)
			{
				s_instance = Resources.Load<T>(typeof(T).Name);
				if (s_instance == null)
				{
					s_instance = CreateInstance<T>();
				}
			}
			return s_instance;
		}
	}
}
