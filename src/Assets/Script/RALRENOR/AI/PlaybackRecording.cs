/*
 * Stores recorded frames as per-seat lists of entity positions and lets the inspector prune frames
 * that repeat the frame before them. Two frames are equal when their team counts, entity counts
 * and positions match in list order; CardName is not compared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector;
using UnityEngine;

namespace RALRENOR.AI
{
	/// <summary>
	/// Take a snapshot of the gamestate every frame. Can be played back later to draw.
	/// </summary>
	public class PlaybackRecording : ScriptableObject
	{
		[Serializable]
		public class PlaybackFrame
		{
			[HideInInspector] public List<PlaybackTeam> Teams = new List<PlaybackTeam>();

			[Serializable]
			public class PlaybackTeam
			{
				public List<PlaybackEntity> Entities = new List<PlaybackEntity>();

				[Serializable]
				public class PlaybackEntity
				{
					public CardName CardName;
					public Vector3 Position;
				}
			}
		}
		public List<PlaybackFrame> Frames = new List<PlaybackFrame>();

		public string Map;

		[Button]
		public void Prune()
		{
			var cuttable = _getCuttable();
			// Frames are removed by reference, since PlaybackFrame does not override Equals.
			Frames.RemoveAll(f => cuttable.Contains(f));
		}

		private List<PlaybackFrame> _getCuttable()
		{
			var cuttable = new List<PlaybackFrame>();
			// Each frame is compared with its neighbour in the unpruned list, so a run A, A, A
			// marks the second and third frames and keeps only the first.
			for (int i = 1; i < Frames.Count; i++)
			{
				var thisFrame = Frames[i-1];
				var nextFrame = Frames[i];
				if (_framesEqual(thisFrame, nextFrame))
					cuttable.Add(nextFrame);
			}
			return cuttable;
		}

		public bool FrameIsDupe(int i)
		{
			// The first frame has no frame before it, so it is never a duplicate.
			if(i == 0)
				return false;
			var thisFrame = Frames[i-1];
			var nextFrame = Frames[i];
			return _framesEqual(thisFrame, nextFrame);
		}

		public int CuttableFrames()
		{
			return _getCuttable().Count;
		}

		private bool _framesEqual(PlaybackFrame frame, PlaybackFrame frame2)
		{
			if (frame.Teams.Count != frame2.Teams.Count)
				return false;
			for (int i = 0; i < frame.Teams.Count; i++)
			{
				var team = frame.Teams[i];
				var otherTeam = frame2.Teams[i];
				if (team.Entities.Count != otherTeam.Entities.Count)
					return false;
				for (int j = 0; j < team.Entities.Count; j++)
				{
					var ePos = team.Entities[j];
					var otherEPos = otherTeam.Entities[j];
					// Uses Unity's Vector3 inequality, which treats positions that differ by a
					// tiny amount as equal.
					if (ePos.Position != otherEPos.Position)
						return false;
				}
			}
			return true;
		}
	}
}
