/*
 * Maps a camera distance to a scale factor by linear interpolation between two distance and scale
 * points, clamped to the scale range.
 */
using System;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;

namespace RALRENOR.UI
{
    [Serializable]
    public class DistanceScaler
    {
        public float ScaleMinimum = 1.0f;
        public float ScaleMinimumDistance = 8f;
        public float ScaleMaximum = 2.0f;
        public float ScaleMaximumDistance = 24.5f;

        public float GetScale(float distanceFromCamera)
        {
            //y = mx + b
            //b = y - mx
            var m = (ScaleMaximum - ScaleMinimum) / (ScaleMaximumDistance - ScaleMinimumDistance);
            var b = ScaleMaximum - m * ScaleMaximumDistance;
            // With the defaults, distance 16.25 lies halfway between 8 and 24.5 and gives 1.5;
            // anything nearer than 8 clamps to 1.
            return Mathf.Clamp(m * distanceFromCamera + b, ScaleMinimum, ScaleMaximum);
        }
    }
}
