/*
 * Tracks one game room. RoomCreationOptions carries the name, map faction, stat version and arena
 * type into the Room constructor. Room then keeps the list of gods present and derives player,
 * human and total counts from it. Adding or removing a god reports to GameManager, and removal
 * raises OnGodRemoved first. The chosen map is mirrored into the Photon room's custom properties,
 * and random room names are built from word lists that must be supplied before use.
 */
using ExitGames.Client.Photon;
using System;
using System.Collections.Generic;
using RALRENOR.Net;
using RALRENOR.UI.Controllers;
using UnityEngine;

namespace RALRENOR
{
	/// <summary>
	/// The shorter constructors default StatVersion to 0 and ArenaType to Public.
	/// </summary>
	public class RoomCreationOptions
	{
		public string Name { get; set; }
		public Faction Map { get; set; }
		public int StatVersion { get; set; }
		public CreateRoomController.eArenaType ArenaType { get; set; }
		public RoomCreationOptions(string name, Faction map)
		{
			Name = name;
			Map = map;
			StatVersion = 0;
			ArenaType = CreateRoomController.eArenaType.Public;
		}

		public RoomCreationOptions(string name, Faction map, int sv)
		{
			Name = name;
			Map = map;
			StatVersion = sv;
            ArenaType = CreateRoomController.eArenaType.Public;
        }

        public RoomCreationOptions(string name, Faction map, int sv, CreateRoomController.eArenaType arenaType)
        {
            Name = name;
            Map = map;
            StatVersion = sv;
            ArenaType = arenaType;
        }
    }
    /// <summary>
    /// Represents an in game Room where players can play the game (When we have multiple games going).
    /// God's facing each other across Rooms cannot affect each other.
    /// </summary>
    public class Room
	{
		public bool Joined { get; set; }
		public string Name { get; private set; }
		public Faction Map { get; set; }
		public int StatVersion { get; set; }
		public int RemoteNumPlayers { get; set; }
		public CreateRoomController.eArenaType ArenaType { get; set; }
		/// <summary>
		/// Counts only gods that are not spectators, whereas GetNumGodsInRoom counts every god.
		/// </summary>
		public int NumPlayers
		{
			get
			{
				int numPlayers = 0;
				for (int i = 0; i < Gods.Count; ++i)
				{
					numPlayers += (Gods[i].IsSpectator()) ? 0 : 1;
				}
				return numPlayers;
			}
		}
		public List<God> Gods { get; private set; }

		public Room(RoomCreationOptions options)
		{
			Name = options.Name;
			Map = options.Map;
			StatVersion = options.StatVersion;
			ArenaType = options.ArenaType;
            
            Gods = new List<God>();
        }

		public delegate void OnGodRemovedCallback(God god);
		public event OnGodRemovedCallback OnGodRemoved;

		public int GetNumGodsInRoom()
		{
			return Gods.Count;
		}

		/// <summary>
		/// Counts gods that are not AI, spectators included.
		/// </summary>
		public int GetNumHumanGodsInRoom()
		{
			var count = 0;
			for (int i = 0; i < Gods.Count; ++i)
			{
				if (!Gods[i].IsAI()) count++;
			}
			return count;
		}

		public void AddGodToRoom(God god)
		{
			// A duplicate throws before GameManager is told, so GameManager hears of each god once
			// per stay.
			if (Gods.Contains(god))
			{
				throw new Exception("God being added to Room but Room already thinks he's here. That's spooky shit.");
			}
			else
			{
				Gods.Add(god);
				GameManager.Instance.OnGodAddedToRoom(god);
			}
		}


		/// <summary>
		/// Starts as Invalid, so the first real map choice always writes to the room properties;
		/// choosing the same map again sends nothing.
		/// </summary>
		private Faction m_currentMap = Faction.Invalid;
		public void SetMapChosen(Faction mapFaction)
		{
			if (mapFaction != m_currentMap)
			{
				m_currentMap = mapFaction;

				//update the store
				Hashtable customProps = PhotonNetwork.room.CustomProperties;
				if (customProps == null)
				{
					customProps = new Hashtable();
				}

				if (!customProps.ContainsKey("map"))
				{
					customProps.Add("map", mapFaction);
				}
				else
				{
					customProps["map"] = mapFaction;
				}

				PhotonNetwork.room.SetCustomProperties(customProps);
			}
		}

		public void RemoveGodFromRoom(God god)
		{
			// An AI god may be removed even when it is absent from the list, but a missing human
			// god throws.
			if (!god.IsAI() && !Gods.Contains(god))
			{
				throw new Exception("Asking to remove a god from Room, but he's not in it. Now, that's really spooky.");
			}
			else
			{
				// Raised before the god leaves Gods, so subscribers still find it in the list.
				if (OnGodRemoved != null)
				{
					OnGodRemoved(god);
				}

				Gods.Remove(god);
				// Skipped when GameManager.Instance is null or destroyed, through Unity's
				// overloaded bool check.
				if (GameManager.Instance)
				{
					GameManager.Instance.OnGodLeftRoom(god);
				}
			}
		}

		/// <summary>
		/// Linear search that returns the first god whose GodID matches, or null if none does.
		/// </summary>
		public God FindGodWithID(string godID)
		{
			for (int i = 0; i < Gods.Count; ++i)
			{
				if (Gods[i].GodID == godID)
				{
					return Gods[i];
				}
			}

			return null;
		}

		/// <summary>
		/// Generate a random room name. For now, it's just an adjective and a noun
		/// </summary>
		private static string[] s_roomNameAdjectives = new string[] { };
		/// <summary>
		/// Both lists start empty; the random-name methods need at least one word in each, set
		/// through SetRoomNameAdjectives and SetRoomNameNouns.
		/// </summary>
		private static string[] s_roomNameNouns = new string[] { };

		public static string GetRandomRoomName()
		{
			return _getRandomRoomAdjective() + " " + _getRandomRoomNoun();
		}

		private static string _getRandomRoomAdjective()
		{
			// The integer overload of Range excludes its max, so rand covers every valid index.
			int rand = UnityEngine.Random.Range(0, s_roomNameAdjectives.Length);
            return _translate(s_roomNameAdjectives[rand]);
        }

		private static string _translate(string word)
		{
			// Each word is looked up through I2 Localization and upper-cased.
			return I2.Loc.LocalizationManager.GetTranslation(word).ToUpper();
		}

		private static string _getRandomRoomNoun()
		{
			int rand = UnityEngine.Random.Range(0, s_roomNameNouns.Length);
			return _translate(s_roomNameNouns[rand]);
		}

		/// <summary>
		/// Gets the valid room name adjectives from the netcode and populates our clients accordingly.
		/// </summary>
		public static void SetRoomNameAdjectives(List<string> adj)
		{
			// Replaces the whole list with an array copied from the given words.
			s_roomNameAdjectives = adj.ToArray();
		}

		public static void SetRoomNameNouns(List<string> nouns)
		{
			s_roomNameNouns = nouns.ToArray();
		}
        
    }
}
