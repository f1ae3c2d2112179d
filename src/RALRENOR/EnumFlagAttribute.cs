/*
 * Marker PropertyAttribute with no data of its own, used to tag fields.
 */
using UnityEngine;

namespace RALRENOR
{
    public class EnumFlagAttribute : PropertyAttribute
    {
        public EnumFlagAttribute()
        {
        }
    }
}
