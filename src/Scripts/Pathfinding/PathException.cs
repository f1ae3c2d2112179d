/*
 * Exception that records the world position at which a path operation failed; each constructor
 * stores it in Position, with an optional message and inner exception.
 */
using System;
using UnityEngine;

namespace RALRENOR.Pathfinding
{
	[Serializable]
	public class PathException : Exception
	{
		public Vector3 Position;

		public PathException (Vector3 pos)	{
			Position = pos;
		}
		public PathException (Vector3 pos, string message) : base(message)	{
			Position = pos;
		}
		public PathException (Vector3 pos, string message, Exception inner) : base(message, inner)	{
			Position = pos;
		}
	}
}
