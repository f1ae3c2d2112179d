using JetBrains.Annotations;
using RALRENOR.OptNet;
using UnityEngine;
using UnityEngine.AI;

namespace RALRENOR.Entities
{
    /// <summary>
    /// Represents a client request (host or client) to create new Entity. This request is signaled to all
    /// clients and the unit is created on all clients.  Use this class to pass information about the unit
    /// creation request.
    /// </summary>
    public class EntitySpawnOptions
    {
        /// <summary>
        /// Specifies the orientation of newly placed units
        /// </summary>
        public enum FormationOrientation
        {
            /// <summary>
            /// Orientation of units will use the value specified in @ref FormationDirection
            /// </summary>
            Specified,

            /// <summary>
            /// Orientation of units will use the camera's forward vector.
            /// </summary>
            Camera,
            
            /// <summary>
            /// Orientation of units will face the enemy base.
            /// </summary>
            TeamFacing
        }
        
        /// <summary>
        /// Creates a new spawn request object.  
        /// </summary>
        /// <param name="prefab">
        /// Unit to instantiate, required.  Must be of type @ref NetEntity and it must be set as a network
        /// prefab.
        /// </param>
        /// <param name="spawnPosition">
        /// Position to instantiate the component.  If you are spawning more than 1 dude (@ref NumToSpawn > 1),
        /// then this is the position of the 1st dude.  If you need to fine tune the placement of subsequent
        /// dudes, set @ref NeedsFormation to true and set the prefab for formation via @ref FormationPrefab.
        /// </param>
        public EntitySpawnOptions([NotNull] NetEntity prefab, Vector3 spawnPosition)
        {
            if (prefab == null)
            {
                // [NotNull] only guides tools; this check enforces it at run time.
                throw new System.ArgumentNullException("prefab");
            }

            // NetId starts at -1 until a caller assigns one.
            NetId = -1;
            Prefab = prefab;
            SpawnPosition = spawnPosition;
            NumToSpawn = 1;
            InstanceParams = new GameNetWriter(0);
            NeedsFormation = false;
            WorldAligned = false;
            FormationOrient = FormationOrientation.TeamFacing;
            FormationDirection = Vector3.forward;
            PopCapTag = "";
            SpawnFacingOpponentHalf = false;

            // A prefab that is a NetEntity but not an Entity never faces the opponent's half by
            // default. Entities do only with the Sentry keyword. Callers can still override it
            // afterwards.
            Entity en = prefab as Entity;
            if (en != null)
            {
                if (en.KeywordStats != null && en.KeywordStats.Sentry)
                {
                    SpawnFacingOpponentHalf = true;
                }
            }
        }

        public NetEntity Prefab

        {
            get; 
            set;
        }

        public Vector3 SpawnPosition
        {
            get; 
            set;
        }
        
        /// <summary>
        /// Defaults to 1. SpawnPosition places only the first unit when this is larger.
        /// </summary>
        public int NumToSpawn
        {
            get;
            set;
        }
        
        public bool NeedsFormation
        {
            get; 
            set;
        }
        
        /// <summary>
        /// Not set by the constructor, so it is null until assigned, unlike PopCapTag, which starts
        /// as an empty string.
        /// </summary>
        public string FormationPrefab
        {
            get; 
            set;
        }

        public GameNetWriter InstanceParams 
        {
            get;
            set;
        }

        public bool WorldAligned 
        {
            get;
            set;
        }

        public FormationOrientation FormationOrient
        {
            get; 
            set;
        }

        /// <summary>
        /// Per the enum docs, this takes effect only when FormationOrient is Specified. Defaults to
        /// Vector3.forward.
        /// </summary>
        public Vector3 FormationDirection
        {
            get; 
            set;
        }
        
        public string PopCapTag
        {
            get;
            set;
        }

        public bool SpawnFacingOpponentHalf
        {
            get;
            set;
        }

        public int NetId {
            get;
            set;
        }
    }

}
