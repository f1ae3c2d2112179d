/*
 * Implements IPathfinder for a TestEntity that only answers path queries. GetPath gives a
 * two-point path from the entity's current position to the world origin, while HasPath reports
 * false and the remaining distance is 0. Every other member throws NotImplementedException, so
 * callers must not steer, stop or configure an entity that uses it.
 */
using System;
using JetBrains.Annotations;
using RALRENOR.Pathfinding;
using UnityEngine;
using UnityEngine.AI;

namespace RALRENOR.AI
{
    /// <summary>
    /// This pathfinder should not be used to walk, just keeps track of start and end points for pathing
    /// if needed.
    /// </summary>
    public class DumbPathfinder : IPathfinder
    {
        /// <summary>
        /// Read on each GetPath call, so the start point follows the entity's current position
        /// rather than its position at construction.
        /// </summary>
        private TestEntity m_entity;

        public DumbPathfinder( TestEntity e )
        {
            m_entity = e;
        }

        public void WarpTo( float x, float y, float z )
        {
            throw new NotImplementedException();
        }

        public bool MoveTo( float x, float y, float z )
        {
            throw new NotImplementedException();
        }

        public void Stop()
        {
            throw new NotImplementedException();
        }

        public void Resume()
        {
            throw new NotImplementedException();
        }

        public Vector3 GetVelocity()
        {
            throw new NotImplementedException();
        }

        public float GetSpeed()
        {
            throw new NotImplementedException();
        }

        public void SetSpeed( float speed )
        {
            throw new NotImplementedException();
        }

        public float GetAngularSpeed()
        {
            throw new NotImplementedException();
        }

        public void SetAngularSpeed( float speed )
        {
            throw new NotImplementedException();
        }

        public void Disable()
        {
            throw new NotImplementedException();
        }

        public void Enable()
        {
            throw new NotImplementedException();
        }

        public bool IsEnabled()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Always 0, so a caller that checks remaining distance treats the entity as already at its
        /// destination.
        /// </summary>
        public float GetDistanceToDestination()
        {
            return 0.0f;
        }

        public NavMeshPath GetNavPath()
        {
            throw new NotImplementedException();
        }

        public Vector3 GetNextPosition()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Reports no path even though GetPath still returns a two-point array.
        /// </summary>
        public bool HasPath()
        {
            return false;
        }

        public bool PathPending()
        {
            throw new NotImplementedException();
        }

        public Vector3[] GetPath()
        {
            // The end point is always Vector3.zero, whatever the entity is doing.
            return new[] { this.m_entity.GetPos(), Vector3.zero };
        }

        public void SetCollisionRadius( float radius )
        {
            throw new NotImplementedException();
        }

        public void SetAgentType( int agentType )
        {
            throw new NotImplementedException();
        }

        public int GetAgentType()
        {
            throw new NotImplementedException();
        }

        public float GetCollisionRadius()
        {
            throw new NotImplementedException();
        }

        public void OverridePath( NavMeshPath path )
        {
            throw new NotImplementedException();
        }

        public NavMeshPath DirtyCalculatePath( Vector3 startPos, Vector3 endPos )
        {
            throw new NotImplementedException();
        }

        public bool IsStopped()
        {
            throw new NotImplementedException();
        }

        public void SetAvoidancePriority( int priority )
        {
            throw new NotImplementedException();
        }

        public int GetAvoidancePriority()
        {
            throw new NotImplementedException();
        }

    }
}
