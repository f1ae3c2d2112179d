/*
 * Base volume whose methods return placeholder answers: a zero random point, every point in
 * bounds, and a zero vector to center. Next and Prev link volumes together, and ExecuteInEditMode
 * lets Update run in the editor.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AmbientVolume : MonoBehaviour
{
    public bool DrawDebug;
    public AmbientVolume Next;
    public AmbientVolume Prev;

    protected virtual void Update()
    {
        
    }

    public virtual Vector3 GetRandomPointInsideVolume()
    {
        //Empty Base Class Behavior - should never be called
        return Vector3.zero;
    }

    public virtual bool IsPointWithinBounds(Vector3 point)
    {
        return true;
    }

    public virtual Vector3 GetVectorToCenter(Vector3 pointToCheckFrom)
    {
        return Vector3.zero;
    }

    protected virtual void OnDrawGizmosSelected()
    {

    }
}
