using System;
using UnityEngine;

namespace RALRENOR.GameModes.Trials
{
	[CreateAssetMenu(menuName = "RALRENOR/Trial Opponents")]
	public class TrialOpponents : ScriptableObject
	{
		/// <summary>
		/// All our possible opponent option that will randomly be picked for opponents within the war gameplay module
		/// </summary>
		public Opponent[] Opponents;


		/// <summary>
		/// Gets a random opponent out of our Opponents array
		/// </summary>
		public Opponent GetRandomOpponent()
		{	
			// The integer Range excludes the max, so the index runs from 0 to Length - 1. An empty
			// array throws here.
			var randomIndex = UnityEngine.Random.Range( 0, Opponents.Length );
			return Opponents[ randomIndex ];
		}

		/// <summary>
		/// Opponent class used to store data. Could definitely be expanded if we need to do more things randomly.
		/// </summary>
		[Serializable]
		public class Opponent
		{
			/// <summary>
			/// The name of our Opponent archetype
			/// </summary>
			public string NameTerm;

			/// <summary>
			/// The mask of the archetype which will be instantiated in the cutscene
			/// </summary>
			public GameObject Mask;
		}
	}
}
