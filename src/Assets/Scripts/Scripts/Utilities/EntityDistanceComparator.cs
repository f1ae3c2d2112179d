/*
 * Sorts (distance, entity) pairs by ascending distance and breaks exact ties by the entity's
 * NetId, so the order stays stable between runs.
 */
using System.Collections.Generic;
using RALRENOR.Entities;
using UnityEngine;

namespace RALRENOR.Util
{
    public class EntityDistanceComparator : IComparer<KeyValuePair<float, Entity>>
    {
        public int Compare(KeyValuePair<float, Entity> x, KeyValuePair<float, Entity> y)
        {
            if (x.Key == y.Key)
            {
                //ties broken by entity id
                return x.Value.NetId.CompareTo(y.Value.NetId);
            }
            return x.Key.CompareTo(y.Key);
        }
    }
}
