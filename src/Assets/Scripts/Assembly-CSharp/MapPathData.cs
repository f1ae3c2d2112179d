/*
 * Holds precomputed navigation data for a 34 by 34 grid of cells in a form that binary
 * serialization can store. Each GridInfo keeps tables with one entry per grid cell, indexed as X +
 * Y * 34, plus bit flags for its own state and for its relation to each other cell. The Unity
 * Vector3 positions are excluded from serialization and rebuilt from their serializable copies
 * once loading finishes.
 */
using System.Runtime.Serialization;
using System.Linq;
using RALRENOR.AI;

[System.Serializable]
public class MapPathData
{
	[System.Serializable]
	public class GridInfo
    {
		[System.Flags]
		public enum GridStateBit
        {
			StatusEffect = 1
        }

		[System.Flags]
		public enum GridToGridStateBit
        {
			CanSee = 1
        }

		public byte ClosestNavEdge;
		/// <summary>
		/// Starts at ushort.MaxValue, which lies outside the 0 to 1155 range of cell indices.
		/// </summary>
		public ushort Position = ushort.MaxValue;
		/// <summary>
		/// One entry per target cell of the 34 by 34 grid, 1156 in all, using the same X + Y * 34
		/// indexing as GridToGridStatus.
		/// </summary>
		public ushort[] PathTo = new ushort[34*34];
		public System.Collections.Generic.List<ushort> Paths = new System.Collections.Generic.List<ushort>();
		public byte[] PathLength = new byte[34*34];
		public byte GridStatus = 0;
		public byte[] GridToGridStatus = new byte[34 * 34];

		public bool IsStatusEffect()
        {
			return (GridStatus & ((byte)GridStateBit.StatusEffect)) != 0;
        }

		public void SetState(GridStateBit state)
        {
			// Bits are only ever OR-ed in; nothing in this class clears a flag.
			GridStatus |= (byte)state;
        }

		// Grid to Grid Functions
		public bool CanSee(VectorI2 targetIndex)
        {
			return _getState(targetIndex, GridToGridStateBit.CanSee);
        }

		bool _getState(VectorI2 targetIndex, GridToGridStateBit state)
        {
			return (_getState(targetIndex) & (byte)state) != 0;
        }

		public void SetState(VectorI2 targetIndex, GridToGridStateBit state)
        {
			// Row-major index: target (3, 2) maps to slot 3 + 2 * 34 = 71.
			GridToGridStatus[targetIndex.X + targetIndex.Y * 34] |= (byte)state;
        }

		byte _getState(VectorI2 targetIndex)
        {
			// A target with X or Y of 34 or more reads as having no flags, so CanSee returns false
			// for it.
			if(targetIndex.X >= 34 || targetIndex.Y >= 34)
            {
				return 0;
            }
			return GridToGridStatus[targetIndex.X + targetIndex.Y * 34];
		}
	}

	[System.Serializable]
	public struct FineGridInfo {
		public ushort ClosestPoint;
	}

	public StaticPathFinder.SerializableVector3[] SerializedVector3s;
	[System.NonSerialized]
	public UnityEngine.Vector3[] Positions; // Filled out in post load
	public GridInfo[] Grid = new GridInfo[1156];
	public FineGridInfo[] FineGrid = new FineGridInfo[28900];

	[OnDeserialized]
	void OnDeserialized(StreamingContext context)
    {
		// Runs after deserialization and rebuilds Positions element by element from
		// SerializedVector3s, so both arrays keep the same order and length.
		Positions = SerializedVector3s.Select(sv => sv.ToV3()).ToArray();
    }

}
