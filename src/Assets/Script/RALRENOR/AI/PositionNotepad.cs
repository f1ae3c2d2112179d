/*
 * Keeps debug notes keyed by map position. Each position is snapped through the AI map's grid, so
 * every position in the same cell shares one entry.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using JetBrains.Annotations;
using UnityEngine;

namespace RALRENOR.AI
{
	public class PositionNotepad
	{
		private Dictionary<Vector3, List<string>> m_notes = new Dictionary<Vector3, List<string>>();
		private Vector3 m_curNote;
		private AIMapData m_aiMap;

		public PositionNotepad([NotNull] AIMapData aiMap)
		{
			if (aiMap == null)
				throw new ArgumentNullException("aiMap");
			m_aiMap = aiMap;
		}

		/// <summary>
		/// Calls to StartNote and AddNote are compiled out unless the TAKE_NOTES symbol is defined,
		/// and GetNote then returns null. Starting a note on a cell throws away any notes already
		/// there.
		/// </summary>
		[Conditional("TAKE_NOTES")]
		public void StartNote(Vector3 pos)
		{
			m_curNote = _round(pos);
			m_notes[m_curNote] = new List<string>();
		}

		[Conditional("TAKE_NOTES")]
		public void AddNote(string note)
		{
			if(m_notes.ContainsKey(m_curNote))
				m_notes[m_curNote].Add(note);
		}

		public List<string> GetNote(Vector3 pos)
		{
			pos = _round(pos);
			if (m_notes.ContainsKey(pos))
				return m_notes[pos];
			return null;
		}

		private Vector3 _round(Vector3 v)
		{
			var gridPos = m_aiMap.WorldToGrid(v);
			v = m_aiMap.GridToWorld(gridPos);
			return v;
		}
	}
}
