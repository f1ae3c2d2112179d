/*
 * Provides static helpers for the AI. It resolves card names and card data against a lazily loaded
 * CommonData, searches lists for the entry with the highest or lowest weight, and packs floats
 * into 0.1-step integers. It also estimates how long until a god can afford casts, and fills
 * pooled card-name lists with a god's melee, spell or ranged cards.
 */
using System;
using RALRENOR.Rules;
using UnityEngine;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace RALRENOR.AI
{
	public static class AIUtil
	{
		static CommonData s_commonData;

		/// <summary>
		/// Keyed by the exact input string, so "Foo" and "foo" are cached separately even though
		/// parsing ignores case.
		/// </summary>
		static Dictionary<string, CardName> m_getCardNameCache = new Dictionary<string, CardName>(100);

		[Conditional("AI_DEBUG")]
		[Conditional("RALRENOR_ENABLE_LOGGING")]
		public static void Assert(bool condition)
		{
		}

		[Conditional("RALRENOR_ENABLE_LOGGING")]
		[Conditional("AI_DEBUG")]
		public static void Assert(bool condition, string message)
		{
		}

		public static CardName GetCardName(EntityType entity)
		{
			return CommonData.GetCardName(entity);
		}

		/// <summary>
		/// Enum.Parse throws on an unknown name, in which case nothing is cached.
		/// </summary>
		public static CardName GetCardName(string cardName)
		{
			if (m_getCardNameCache.TryGetValue(cardName, out var cardEntry))
			{
				return cardEntry;
			}

			cardEntry = (CardName)Enum.Parse(typeof(CardName), cardName, ignoreCase: true);
			return m_getCardNameCache[cardName] = cardEntry;
		}

		public static T ParseEnum<T>(string enumValue)
		{
			return (T)Enum.Parse(typeof(T), enumValue, true);
		}

		/// <summary>
		/// Returns the index of the first largest value, or 0 for an empty list.
		/// </summary>
		public static int MaxIndex(IList<float> a)
		{
			float nDPSMax = float.MinValue;
			int iMax = 0;

			// Search for max
			for (int i = 0; i < a.Count; ++i)
			{
				if (a[i] > nDPSMax)
				{
					nDPSMax = a[i];
					iMax = i;
				}
			}

			return iMax;
		}

		/// <summary>
		/// Tries GameplayDataManager first and then the "CommonData" resource. The result stays in
		/// the static field until the setter replaces it.
		/// </summary>
		public static CommonData CommonData
		{
			get
			{
				if (s_commonData == null)
				{
					if (GameplayDataManager.Instance != null)
					{
						s_commonData = GameplayDataManager.Instance.Data;
					}

					if (s_commonData == null)
					{
						s_commonData = Resources.Load<CommonData>("CommonData");
					}
				}

				return s_commonData;
			}
			set => s_commonData = value;
		}

		public static SummonProperties GetSummonProperties(CardName name)
		{
			return CommonData.NecromancerSummonProperties;
		}

		public static ChooserWidgetElementData GetCardData(string googleName)
		{
			return GetCardData(CommonData, googleName);
		}

		public static ChooserWidgetElementData GetCardData(CardName googleName)
		{
			return GetCardData(CommonData, googleName);
		}

		/// <summary>
		/// Throws when the card is unknown, unlike the list overloads below, which return null.
		/// </summary>
		public static ChooserWidgetElementData GetCardData(CommonData commonData, string googleName)
		{
			var data = commonData.GetCardDataByName(googleName);
			if (data == null)
			{
				throw new ArgumentNullException("cardData", "no data for card named " + googleName);
			}

			return data;
		}

		public static ChooserWidgetElementData GetCardData(CommonData commonData, CardName googleName)
		{
			var data = commonData.GetCardDataByName(googleName);
			if (data == null)
			{
				throw new ArgumentNullException("cardData", "no data for card named " + googleName);
			}

			return data;
		}

		public static ChooserWidgetElementData GetCardData(List<ChooserWidgetElementData> cards, string cardName)
		{
			return GetCardData(cards, GetCardName(cardName));
		}

		public static ChooserWidgetElementData GetCardData(List<ChooserWidgetElementData> cards, CardName cardName)
		{
			foreach (var card in cards)
			{
				if (card.CardName == cardName)
				{
					return card;
				}
			}

			return null;
		}

		static float m_baseTime = 0.0f;

		/// <summary>
		/// The first call stores seconds since midnight as the base and returns 0; later calls
		/// return seconds elapsed since then.
		/// </summary>
		public static float DebugTime()
		{
			float t = (float)DateTime.Now.Subtract(DateTime.Today).TotalSeconds;
			if (m_baseTime <= 0.1f)
			{
				m_baseTime = t;
			}

			return t - m_baseTime;
		}

		/// <summary>
		/// Example: a cost of 3 cast twice is 6; with a pool of 4 and a fill rate of 1 the result
		/// is 2 seconds and the pool becomes -2. The ref pool is reduced even below zero, so
		/// chained calls account for earlier casts.
		/// </summary>
		public static float TimeTillCast(AITactics tactics, IGod god, CardName card, int castTimes, ref float magicPool)
		{
			if (god.MagicFillRate <= 0.0f)
			{
				RALRENORLog.Error("bad god.MagicFillRate:" + god.MagicFillRate);
			}

			float cost = god.GetCardCost(card) * castTimes;
			float t = (cost - magicPool) / god.MagicFillRate;
			magicPool = magicPool - cost;
			return Mathf.Max(t, 0);
		}

		/// <summary>
		/// Throws on an empty list; ties keep the first entry.
		/// </summary>
		public static T GetMax<T>(IList<T> list, Func<T, float> weight)
		{
			float max = float.MinValue;
			T value = default(T);

			if (list.Count == 0)
			{
				throw new Exception("trying to find max value of empty list");
			}

			for (int i = 0; i < list.Count; ++i)
			{
				var card = list[i];

				var wd = weight.Invoke(card);
				if (wd > max)
				{
					value = card;
					max = wd;
				}
			}

			return value;
		}

		/// <summary>
		/// Returns null for an empty list instead of throwing.
		/// </summary>
		public static T? GetMaxDefaultToNull<T>(IList<T> list, Func<T, float> weight) where T : struct
		{
			float max = float.MinValue;
			T? value = default(T?);

			for (int i = 0; i < list.Count; ++i)
			{
				var card = list[i];

				var wd = weight.Invoke(card);
				if (wd > max)
				{
					value = card;
					max = wd;
				}
			}

			return value;
		}

		public static T? GetMinValue<T>(IList<T> list, Func<T, float> weight) where T : struct
		{
			float min = float.MaxValue;
			T? value = default(T?);

			for (int i = 0; i < list.Count; ++i)
			{
				var card = list[i];

				var wd = weight.Invoke(card);
				if (wd < min)
				{
					value = card;
					min = wd;
				}
			}

			return value;
		}

		/// <summary>
		/// Extension form for reference types; returns null for an empty list and keeps the first
		/// entry on ties.
		/// </summary>
		public static T GetMinRef<T>(this IList<T> list, Func<T, float> weight) where T : class
		{
			float min = float.MaxValue;
			T value = default(T);

			for (int i = 0; i < list.Count; ++i)
			{
				var card = list[i];

				var wd = weight.Invoke(card);
				if (wd < min)
				{
					value = card;
					min = wd;
				}
			}

			return value;
		}

		/// <summary>
		/// Compares squared distances, which orders entries like real distances without a square
		/// root; returns null for an empty list.
		/// </summary>
		public static TestEntity GetClosest(IList<TestEntity> list, Vector3 pos)
		{
			float min = float.MaxValue;
			TestEntity value = null;

			for (int i = 0; i < list.Count; ++i)
			{
				var entity = list[i];

				var d = MathUtil.DistanceSq(pos, entity.GetPos());
				if (d < min)
				{
					value = entity;
					min = d;
				}
			}

			return value;
		}

		/// <summary>
		/// Stores tenths offset by 12.7 and rounds: 0 becomes 127, -12.7 becomes 0 and 12.8 becomes
		/// 255; Unpack8 reverses this.
		/// </summary>
		public static int Pack8(float f)
		{
			return ((int)((f + 12.7f) * 10.0f + 0.5f));
		}

		public static float Unpack8(int i)
		{
			return (i * 0.1f) - 12.7f;
		}

		/// <summary>
		/// Same tenths rounding without an offset: 2.34 becomes 23, which UnpackU8 turns back into
		/// 2.3.
		/// </summary>
		public static int PackU8(float f)
		{
			return ((int)((f) * 10.0f + 0.5f));
		}

		public static float UnpackU8(int i)
		{
			return (i * 0.1f);
		}

		public static CardInstance GetCardInHand(IGod god, CardName cardName)
		{
			return god.GetCardInstanceList().GetCardInstance(cardName);
		}

		public static bool HasCardInHand(IGod god, CardName cardName)
		{
			return GetCardInHand(god, cardName) != null;
		}

		/// <summary>
		/// Lists come from the shared pool and are cleared first, since a pooled list may still
		/// hold earlier entries. Melee means a unit with positive MaxSpeed that is not listed in
		/// WeakUnits.
		/// </summary>
		public static List<CardName> GetMeleeCards(AITacticsData data, IGod god)
		{
			var cards = AICache.CardListPool.GetObject();
			cards.Clear();

			foreach (var card in god.Cards)
			{
				if (card.IsUnit() && data.GetBattleStats(card).MaxSpeed > 0.0f &&
				    !_isWeak(data, card))
				{
					cards.Add(card.CardName);
				}
			}

			return cards;
		}

		private static bool _isWeak(AITacticsData data, ChooserWidgetElementData card)
		{
			return data.WeakUnits.Contains(card.CardName);
		}

		public static List<CardName> GetSpellCards(AITactics tactics, IGod god)
		{
			var cards = AICache.CardListPool.GetObject();
			cards.Clear();

			foreach (var card in god.Cards)
			{
				if (card.IsSpellMinor() || card.IsSpell())
				{
					cards.Add(card.CardName);
				}
			}

			return cards;
		}

		/// <summary>
		/// Ranged here means a unit whose UnitAttackMaxRange exceeds 1.5.
		/// </summary>
		public static List<CardName> GetRangedDefCards(AITactics tactics, IGod god)
		{
			var cards = AICache.CardListPool.GetObject();
			cards.Clear();

			foreach (var card in god.Cards)
			{
				if (card.IsUnit() && tactics.Data.GetBattleStats(card).UnitAttackMaxRange > 1.5f)
				{
					cards.Add(card.CardName);
				}
			}

			return cards;
		}

		public static bool FloatFromString(string s, out float f)
		{
			return float.TryParse(_stripNonnumbers(s), out f);
		}

		/// <summary>
		/// Keeps digits, commas, periods and minus signs, so "-12.5m" becomes "-12.5" before
		/// float.TryParse.
		/// </summary>
		static string _stripNonnumbers(string s)
		{
			return new string(s.Where(c => char.IsDigit(c) || c == ',' || c == '.' || c == '-').ToArray());
		}
	}
}
