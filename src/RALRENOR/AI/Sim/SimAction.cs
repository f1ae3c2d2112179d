 /*
  * A single planned card cast: which card, where and when. Actions order, equate and hash by those
  * three fields, which the list comparers rely on.
  */
 using System;
 using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

 namespace RALRENOR.AI.Sim
 {
     public class SimAction
     {
			public CardName Card;
			public Vector3 Position;
			public float CastTime;

	    /// <summary>
	    /// Matches lowercase vowels and underscores, which the abbreviated ToString strips.
	    /// </summary>
	    private static Regex s_abbrevRegex = new Regex(@"[aeiou_]");

		public void Reset(CardName card, Vector3 position, float castTime)
		{
			Card = card;
			Position = position;
			CastTime = castTime;
		}

	    /// <summary>
	    /// Orders by cast time, then card, then position, so earlier casts sort first. The class
	    /// does not declare IComparable; callers invoke this method directly.
	    /// </summary>
	    public int CompareTo(object obj)
	    {
		    var other = obj as SimAction;
		    int cmp = CastTime.CompareTo(other.CastTime);
		    if (cmp != 0)
		    {
			    return cmp;
		    }

		    cmp = Card.CompareTo(other.Card);
		    if (cmp != 0)
		    {
			    return cmp;
		    }

		    cmp = Position.CompareTo(other.Position);
		    if (cmp != 0)
		    {
			    return cmp;
		    }

		    return 0; // they are all equal
	    }

	    public override bool Equals(object obj)
		 {
			 var other = obj as SimAction;
			   return other != null &&
					 Card == other.Card &&
					 EqualityComparer<Vector3>.Default.Equals(Position, other.Position) &&
					 CastTime == other.CastTime;
			}

		 /// <summary>
		 /// Combines the same three fields that Equals compares, so equal actions hash alike.
		 /// </summary>
		 public override int GetHashCode()
		 {
			   var hashCode = 541362416;
			   hashCode = hashCode * -1521134295 + Card.GetHashCode();
				hashCode = hashCode * -1521134295 + EqualityComparer<Vector3>.Default.GetHashCode(Position);
			   hashCode = hashCode * -1521134295 + CastTime.GetHashCode();
			   return hashCode;
		 }

		 /// <summary>
		 /// Sums the god's cost for every card except Invalid; an empty list costs 0.
		 /// </summary>
		 public static float GetActionsCost(List<SimAction> actions, IGod god)
		 {
			 float cost = 0.0f;
			 foreach (var action in actions)
			 {
				 if (action.Card != CardName.Invalid)
				 {
					 cost += god.GetCardCost(action.Card);
				 }
			 }

			 return cost;
		 }

		 public override string ToString()
		 {
			 return ToString(false);
		 }

		 public string ToString(bool abbrev)
		 {
			 var cardName = Card.ToString();
			 if (abbrev)
			 {
				 // Example: a card name such as Goblin_King becomes GblnKng.
				 cardName = s_abbrevRegex.Replace(cardName, "");
			 }
			 return cardName + " " + Position.ToV2XZ();
		 }
	 }
 }
