/*
 * Asset holding per-card extra data, plus static helpers that read an entity prefab's animator
 * clips and average the attack clips' lengths and tagged event times. The helpers chain: prefab to
 * controller clips, filtered by an event tag and by ignored clip names, then averaged, with -1
 * standing for nothing found.
 */
using RALRENOR.AI;
using UnityEngine;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using JetBrains.Annotations;

namespace RALRENOR.Entities
{
    /// <summary>
    /// Extra data for the entities, can be expanded upon for additional values
    /// </summary>
    [CreateAssetMenu( menuName = "RALRENOR/EntityExtraDataList" )]
    public class EntityExtraDataList : ScriptableObject
    {
        /// <summary>
        /// Sentinel written to any average that could not be computed.
        /// </summary>
        private const int INVALID_VALUE = -1;

        public CommonData CommonData;

        public List<EntityExtraData> Data;

        public AnimationClip[] IgnoredClips;

        /// <summary>
        /// Gets the data for the Entity with the given card name
        /// </summary>
        /// <param name="cardName"></param>
        /// <returns></returns>
        public EntityExtraData GetData( CardName cardName )
        {
            // Indexes by the enum's integer value, so the list order must match CardName order; a
            // missing entry throws an out-of-range exception.
            return Data[ (int)cardName ];
        }

        private static void _getAnimInfo([NotNull] GameObject entityPrefab, [NotNull] AnimationClip[] ignoredClips, [NotNull] out float avgLength, [NotNull] out float avgAttackTime )
        {
            // Both outputs start at -1, so a prefab without an Animator or controller reports -1
            // for each.
            avgLength      = avgAttackTime = INVALID_VALUE;
            var animator = entityPrefab.GetComponentInChildren<Animator>();
            if( animator )
            {
                var rac = animator.runtimeAnimatorController;
                if( rac )
                {
                    _getAnimInfo( rac.animationClips, "meleeAttack", ignoredClips, out avgLength, out avgAttackTime );
                }
            }
        }

        private static void _getAnimInfo( [NotNull] AnimationClip[] animationClips, string tagStringParameter, [NotNull] AnimationClip[] ignoredClips, [NotNull] out float avgLength, [NotNull] out float avgAttackTime )
        {
            // A clip counts only if it has an event whose string parameter equals the tag and its
            // name is not in the ignored list.
            var clips = animationClips.Where(c=>_isAttackAnim(c, tagStringParameter, ignoredClips)).ToArray();
            _getAverage( clips.Select( clip => clip.length ).ToArray(), out avgLength );
            // Example: matching clips of 1.0 s and 1.5 s with tag events at 0.4 s and 0.6 s give
            // avgLength 1.25 and avgAttackTime 0.5.
            _getAverage( clips.Select( clip => _getTagTime( clip, tagStringParameter ) ).ToArray(), out avgAttackTime );
        }

        private static void _getAverage( float[] values, out float average )
        {
            average = values.Length != 0 ? values.Average() : INVALID_VALUE;
        }
        
        private static bool _isAttackAnim( [NotNull] AnimationClip clip, string tagStringParameter, [NotNull] AnimationClip[] ignoredClips )
        {
            bool hasTag = _hasTag( clip, tagStringParameter );
            // Matches ignored clips by name, not by reference.
            bool notIgnored = ignoredClips.FirstOrDefault( c => c.name == clip.name ) == null;

            return hasTag && notIgnored;
        }

        private static bool _hasTag( [NotNull] AnimationClip clip, string stringParameter )
        {
            return _getEvent( clip, stringParameter ) != null;
        }

        [CanBeNull]
        private static AnimationEvent _getEvent( [NotNull] AnimationClip clip, string stringParameter )
        {
            return clip.events.FirstOrDefault( evnt => evnt.stringParameter == stringParameter );
        }

        private static float _getTagTime( [NotNull] AnimationClip clip, string stringParameter )
        {
            var evnt = _getEvent( clip, stringParameter );
            // Uses the first event carrying the tag.
            if( evnt != null ) return evnt.time;

            return INVALID_VALUE;
        }


		/// <summary>
		/// Calls to this, including their argument evaluation, are compiled out unless LOGS_ENABLED
		/// is defined.
		/// </summary>
		[Conditional( "LOGS_ENABLED" )]
		[StringFormatMethod( "format" )]
		public static void _log( System.Object format, params System.Object[] args )
		{
		}
	}
}
