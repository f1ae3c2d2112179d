// MinMaxRangeAttribute.cs
using System;
using UnityEngine;

/// <summary>
/// Holds a min and max pair, both set once through the constructor.
/// </summary>
public class MinMaxRangeAttribute : Attribute
{
    public float Min { get; private set; }
    public float Max { get; private set; }

    public MinMaxRangeAttribute(float min, float max)
    {
        Min = min;
        Max = max;
    }
}
