using System;
using UnityEngine;
using Random = UnityEngine.Random;

[Serializable]
public struct RangedFloat {
    public float MinValue;
    public float MaxValue;

    /// <summary>
    /// Returns a float between MinValue and MaxValue, both ends included.
    /// </summary>
    public float GetRandom() {
        return Random.Range(MinValue, MaxValue);
    }
}
