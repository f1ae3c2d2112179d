/*
 * Asset holding the damage settings, navigation distance and offset used for automatic gibbing,
 * created through the asset menu.
 */
using RALRENOR.Entities;
using UnityEngine;

namespace RALRENOR
{
    [CreateAssetMenu(menuName = "RALRENOR/Util/GameData")]
    public class GameData : ScriptableObject
    {
        /// <summary>
        /// Serializable so it can be edited inline on the asset; explosionRange starts at 1 and
        /// explosionForce at 13 unless the asset overrides them.
        /// </summary>
        [System.Serializable]
        public class TakeDamageInfo
        {
            public bool         isExplosive;
            public float        explosionRange = 1.0f;
            public float        explosionForce = 13.0f;
            public EntityType   specificEntityType;
            public bool         ignoreInvulnerability;
            public bool         ignoreArmor;
        }

        public TakeDamageInfo   AutoGibDamage;
        public float            AutoGibNavDist = .3f;
        public Vector3          AutoGibOffset = Vector3.down * .3f;
    }
}
