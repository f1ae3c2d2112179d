/*
 * Base for spawned ambient effects: subclasses apply a spawn rotation and call _endEffect to
 * notify the spawner.
 */
using UnityEngine;

public abstract class AmbientEffect : MonoBehaviour
{
	public int SpawnIndex { get; set; }

	public delegate void EffectEndDelegate(AmbientEffect effect);
	public EffectEndDelegate OnEffectEnded;

	protected void _endEffect()
	{
		OnEffectEnded.Invoke(this);
	}
	
	public abstract void SetupEffect(Vector3 rotation);
}
