/*
 * A scene singleton that holds the TheTrialsData asset and turns loaded trials state, or its
 * absence, into a usable TheTrialsInstance.
 */
using RALRENOR.AI;
using UnityEngine;

namespace RALRENOR.GameModes.Trials
{
	public class TheTrialsBehaviour : SingletonBehaviour<TheTrialsBehaviour>
	{
		public TheTrialsData Data;

		public TheTrialsInstance Deserialized(TheTrialsInstance instance)
		{
		    return Deserialized(instance, Data);
		}

		/// <summary>
		/// A null instance yields a fresh one built from data, and an existing one is relinked with
		/// PostDeserialize. Either way the returned object becomes TheTrialsInstance.Instance.
		/// </summary>
		public static TheTrialsInstance Deserialized(TheTrialsInstance instance, TheTrialsData data)
		{
			if (instance == null)
			{
				instance = new TheTrialsInstance(data);
			}
			else
			{
				instance.PostDeserialize(data);
			}
            return instance;

		}
	}
}
