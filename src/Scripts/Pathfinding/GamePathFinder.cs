/*
 * Finds AI paths on the navmesh with agent type 0 and areas 0 and 3, the same settings as
 * PathUtil.FilterSmallWalkable, and returns the corner array. Both length queries total those
 * corners through PathUtil.PathLength, so an empty path measures 0.
 */
using System.Collections.Generic;
using RALRENOR.AI;
using UnityEngine;
using UnityEngine.AI;

namespace RALRENOR.Pathfinding
{
    public class GamePathFinder : IAIPathFinder
    {
        /// <summary>
        /// One array is shared by every failed query, so callers must not write into it.
        /// </summary>
        static Vector3[] m_emptyPath = new Vector3[0];
        
        public Vector3[] PathToPos(Vector3 source, Vector3 dest)
        {
            var path = new NavMeshPath();
            var filter = new NavMeshQueryFilter {
                agentTypeID = 0,
                areaMask = (1 << 0) | (1 << 3)
            };
            
            NavMesh.CalculatePath(source, dest, filter, path);
            var corners = path.corners;
            // A partial or invalid path is still returned when MathUtil.DistanceSq from its last
            // corner to dest is at most 0.1. Otherwise the empty array is returned.
            if (path.status != NavMeshPathStatus.PathComplete) {
                if (corners.Length == 0 || MathUtil.DistanceSq(corners[corners.Length-1], dest) > 0.1f) {
                    return m_emptyPath;
                }
            }
            return corners;
        }

        public List<Vector3> PathToPosPooled(Vector3 source, Vector3 dest) {
            // Always throws; callers must use PathToPos.
            throw new System.NotSupportedException();
        }

        public float PathLength(Vector3 source, Vector3 dest) {
            return PathUtil.PathLength (PathToPos (source, dest));
        }

        //same as path length for now, with game paths we have the correct nav mesh
        public float PathLengthRefined(Vector3 source, Vector3 dest)
        {
            return PathLength(source, dest);
        }
    }
}
