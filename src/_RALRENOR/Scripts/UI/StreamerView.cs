using UnityEngine;

namespace RALRENOR.UI
{
	/// <summary>
	/// rough draft minimap. seems to work, but there're some artifacts due to the "minimap" camera's render inclusion patterns.
	///		Some things are visible that shouldn't be, like player's make-believe faces and you can see no-render particles and objects (h2)
	///		the purpose of the UI minimap is to give us a scaled down representation of the match without needing an ortho camera and textures, so it only works with live objects
	///		
	/// some optimizations will include culling dynamically spawned objects
	/// 
	/// some issues may arise with relative positions if the emitters don't retain transform heierarchies for whatever reason
	/// </summary>
	public class StreamerView : MonoBehaviour
	{
		
		GameObject m_minimap = null;
		public void SetMinimap(GameObject prefab)
		{
			// While this object is inactive the call does nothing, so the current minimap stays.
			if (!gameObject.activeInHierarchy) return;
			if (m_minimap != null)
			{
				// The old minimap is removed before the null check, so passing null just clears
				// it.
				Destroy(m_minimap);
			}

			if (prefab == null) return;

			m_minimap = Instantiate(prefab, transform);

			// These override the prefab's own local position and scale so the copy sits exactly on
			// this transform.
			m_minimap.transform.localPosition = Vector3.zero;
			m_minimap.transform.localScale = Vector3.one;
		}

	}
}
