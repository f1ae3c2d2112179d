/*
 * Static helpers that map card data to a CardType and turn card names into their data objects.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using RALRENOR.AI;

namespace RALRENOR.Rules
{
	public static class RuleHelper
	{
		/// <summary>
		/// Checks run in order: unit, spell, trap, tower. The first match wins, and any spell maps
		/// to MajorSpell. With no match it logs an error and returns Unknown.
		/// </summary>
		public static CardType GetCardType( ChooserWidgetElementData data )
		{
			if( data.IsUnit() )
				return CardType.Unit;
			if( data.IsSpell() )
				return CardType.MajorSpell;
			if( data.IsTrap() )
				return CardType.Trap;
			if( data.IsTower() )
				return CardType.Tower;
			Debug.LogError( "no card type for:" + data.name );
			return CardType.Unknown;
		}

		public static IEnumerable<ChooserWidgetElementData> GetChooserWidgetElementDatas( this CommonData data, List<CardName> cards )
		{
			// Select is deferred, so GetCardData runs for each name only as the sequence is
			// enumerated, and again on every enumeration.
			return cards.Select( ( c ) => AIUtil.GetCardData( data, c ) );
		}
	}
}
