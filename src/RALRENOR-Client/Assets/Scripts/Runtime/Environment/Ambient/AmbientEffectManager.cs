/*
 * Spawns randomly chosen ambient effect prefabs at random spawn points after random intervals
 * between MinSpawnTime and MaxSpawnTime. Each spawn point holds at most one live effect:
 * m_activeEffects is keyed by point index, and an effect frees its slot through OnEffectEnded,
 * which calls RemoveAmbientEffect with the SpawnIndex it was given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Authentication.ExtendedProtection;

using Sirenix.OdinInspector;

using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.Timeline;



public class AmbientEffectManager : MonoBehaviour
{
    public List<Transform> SpawnPositions;
    public List<AmbientEffect> EffectsToInstantiate;

    public float MinSpawnTime;
    public float MaxSpawnTime;

    [Range(0.0f, 360.0f)]
    public float MaxRotationX;
    [Range(0.0f, 360.0f)]
    public float MaxRotationY;
    [Range(0.0f, 360.0f)]
    public float MaxRotationZ;

    /// <summary>
    /// Created in Start, so _createEffect and TestCreateEffect need Start to have run first.
    /// </summary>
    private Dictionary<int, AmbientEffect> m_activeEffects;

    private float m_spawnTimer;
    private float m_timeToSpawn;

    private void Awake()
    {
    }

    private void Start()
    {
        m_spawnTimer = 0.0f;
        m_activeEffects = new Dictionary<int, AmbientEffect>();
        m_timeToSpawn = UnityEngine.Random.Range(MinSpawnTime, MaxSpawnTime);
    }

    private void Update()
    {
        // Time only accrues while below the target; the frame that passes it spawns instead and
        // rolls a new interval.
        if (m_spawnTimer > m_timeToSpawn)
        {
            _createEffect();
            m_spawnTimer = 0.0f;
            m_timeToSpawn = UnityEngine.Random.Range(MinSpawnTime, MaxSpawnTime);
        }
        else
        {
            m_spawnTimer += Time.deltaTime;
        }
    }

    [Button]
    public void TestCreateEffect()
    {
        _createEffect();
    }

    private void _createEffect()
    {
        int effectToSpawn = UnityEngine.Random.Range(0, EffectsToInstantiate.Count);
        int spawnLocation = UnityEngine.Random.Range(0, SpawnPositions.Count);
        // An occupied point skips this spawn entirely; the timer still resets, so nothing is tried
        // again until the next interval.
        if (!m_activeEffects.ContainsKey(spawnLocation))
        {
            //create the effect into the world
            AmbientEffect prefab = EffectsToInstantiate[effectToSpawn];
            Transform pos = SpawnPositions[spawnLocation];
            AmbientEffect effect = Instantiate(prefab, pos);
            effect.OnEffectEnded += RemoveAmbientEffect;

            // Each axis gets a random angle from 0 up to its maximum, handed to SetupEffect as one
            // vector.
            float x = UnityEngine.Random.Range(0.0f, MaxRotationX);
            float y = UnityEngine.Random.Range(0.0f, MaxRotationY);
            float z = UnityEngine.Random.Range(0.0f, MaxRotationZ);
            Vector3 rotation = new Vector3(x, y, z);
            
            effect.SetupEffect(rotation);
            
            // Stored on the effect so RemoveAmbientEffect can find its dictionary key when it
            // ends.
            effect.SpawnIndex = spawnLocation;
            
            m_activeEffects.Add(spawnLocation, effect);
        }
 
    }
    
    public void RemoveAmbientEffect(AmbientEffect effect)
    {
        m_activeEffects.Remove(effect.SpawnIndex);
    }

    public void DestroyAllEffects()
    {
        foreach (KeyValuePair<int, AmbientEffect> kvp in m_activeEffects)
        {
            Destroy(kvp.Value.gameObject);
        }
        
        // Emptying the dictionary frees every spawn point at once.
        m_activeEffects.Clear();
    }
}
