using UnityEngine;

public class GizmoMeshDrawer : MonoBehaviour 
{
	public Mesh Mesh = null;

	private void OnDrawGizmos() 
	{
#if UNITY_EDITOR
		Gizmos.color = Color.magenta;
		Gizmos.DrawMesh(Mesh);
#endif
	}
}
