/*
 * Draws a 2D HUD minimap from a base image and three pooled sets of child images: regions, entity
 * markers and dark-shroud spell areas, each placed by rotating world X/Z into map space. Start
 * picks the small or large layout from the saved HUD settings, allocates the base image and
 * creates the layer parents. Each Update handles the size and corner keys, slides the map in or
 * out, and rebuilds everything through Refresh on entry to play. Every frame it also recolors
 * regions, moves markers and frees those of destroyed entities, and keeps spell overlays in line
 * with GameManager's list. The three dictionaries own their pooled objects, and every removal
 * frees the object back to its pool.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using RALRENOR.AI;
using RALRENOR.GameModes.Trials;
using RALRENOR.Entities;
using RALRENOR.Net;
using SSTP;
using VRTK;
using System;
using RALRENOR.Audio;

namespace RALRENOR.UI
{
	public class Minimap : MonoBehaviour
	{
		public MinimapData smallData;
		public MinimapData largeData;
		public MinimapDataShared sharedData;

		public Sprite[] regionSpritesSmall;
		public Sprite[] regionSpritesLarge;

		private ObjectPool regionPool;
		private ObjectPool markerPool;
		private ObjectPool spellPool;

		/// <summary>
		/// Active layout, either smallData or largeData; switching to Off keeps the last one, so
		/// scale and sizes stay as they were while hidden.
		/// </summary>
		private MinimapData data;

		private Dictionary<Region, GameObject> regions;
		private Dictionary<Entity, GameObject> markers;
		private Dictionary<GameManager.MinimapSpell, GameObject> spells;

		/// <summary>
		/// Allocated from the region pool but kept out of the regions dictionary, so Refresh
		/// resizes it instead of freeing it.
		/// </summary>
		private GameObject baseObject;
		private Transform mapParent;
		private Transform trapParent;
		private Transform unitParent;
		private Transform towerParent;
		private Transform flagTowerParent;
		private Transform spellParent;

		private bool needToRefresh = false;
		private bool showing = false;

		/// <summary>
		/// Range -1 to 1, with 1 fully shown and -1 hidden; it multiplies the anchored X position,
		/// so hiding mirrors the map across its anchored screen edge.
		/// </summary>
		private float offscreenOffsetTarget = -1f; // keep track of what the offset should be
		private float offscreenOffset = -1f; // offscreen offset (moving in and out)
		private float viewAngle = 0f; // account for directional movements

		private GameManager.State previousState = GameManager.State.INVALID;

		/// <summary>
		/// 0 to 1 lerp factor between PositionBottom and PositionBottomPFW, used only for the
		/// bottom corners outside VR.
		/// </summary>
		private float PFWOffsetTarget = 0f; // we move the map slightly to account for PFW's UI
		private float PFWOffset = 0f; // we want a smooth lerp

		private void Start()
		{
			// Any state other than Small, including Off, starts with the large layout.
			if (LocalSettings.HUDData.minimapState == HUDSettingsData.MinimapState.Small)
			{
				data = smallData;
			}
			else
			{
				data = largeData;
			}

			regionPool = ObjectPoolManager.GetPool(sharedData.RegionPrefab.name);
			markerPool = ObjectPoolManager.GetPool(sharedData.MarkerPrefab.name);
			spellPool = ObjectPoolManager.GetPool(sharedData.SpellPrefab.name);

			bool newAlloc;

			baseObject = regionPool.Alloc(Vector3.zero, Quaternion.identity, out newAlloc);
			baseObject.transform.localPosition = Vector3.zero;
			baseObject.transform.SetParent(this.transform, false);
			// Images are sized to the sprite's pixel rect, here and for every region, marker and
			// overlay below.
			baseObject.GetComponent<RectTransform>().sizeDelta = new Vector2(data.BaseSprite.rect.width, data.BaseSprite.rect.height);
			baseObject.GetComponent<Image>().sprite = data.BaseSprite;
			baseObject.GetComponent<Image>().color = new Color(1f, 1f, 1f, sharedData.BaseAlpha);

			regions = new Dictionary<Region, GameObject>();
			markers = new Dictionary<Entity, GameObject>();
			spells = new Dictionary<GameManager.MinimapSpell, GameObject>();

			// Sibling order sets draw order in Unity UI: the base first, then map regions, flag
			// towers, towers, units and spells on top.
			mapParent = new GameObject("Map").transform;
			mapParent.SetParent(this.transform, false);
			flagTowerParent = new GameObject("FlagTowers").transform;
			flagTowerParent.SetParent(this.transform, false);
			towerParent = new GameObject("Towers").transform;
			towerParent.SetParent(this.transform, false);
			unitParent = new GameObject("Units").transform;
			unitParent.SetParent(this.transform, false);
			spellParent = new GameObject("Spells").transform;
			spellParent.SetParent(this.transform, false);

			// Both offscreen values start at -1, so the first placement puts the map in its hidden
			// position and Show later slides it in.
			UpdateMinimapPosition();
			this.transform.localScale = data.Scale;
			// Regions are only built inside Refresh, so this flag makes the first in-play frame
			// build them.
			needToRefresh = true;
		}

		private void Update()
		{
			// Seat 1 sees the map rotated by 180 degrees and any other seat sees it unrotated;
			// with no God the previous angle stays.
			if (Player.LocalPlayer.God != null)
			{
				switch (Player.LocalPlayer.God.SeatNumber)
				{
					case 0:
						viewAngle = 0f;
						break;
					case 1:
						viewAngle = 180f;
						break;
					default:
						viewAngle = 0f;
						break;
				}
			}

			// The toggle key cycles Off, Small, Large, Off. Leaving Off always lands on Small, and
			// the refresh flag rebuilds regions because their sprite set depends on this state.
			if (Input.GetKeyDown(LocalSettings.KeyMappingData.GetKeyForSemantic(KeyMappingsData.KeySemantic.MinimapToggle)))
			{
				switch (LocalSettings.HUDData.minimapState)
				{
					case HUDSettingsData.MinimapState.Off:
						LocalSettings.HUDData.minimapState = HUDSettingsData.MinimapState.Small;
						data = smallData;
						this.transform.localScale = data.Scale;
						break;
					case HUDSettingsData.MinimapState.Small:
						LocalSettings.HUDData.minimapState = HUDSettingsData.MinimapState.Large;
						data = largeData;
						this.transform.localScale = data.Scale;
						break;
					case HUDSettingsData.MinimapState.Large:
						LocalSettings.HUDData.minimapState = HUDSettingsData.MinimapState.Off;
						break;
				}
				needToRefresh = true;
				LocalSettings.SaveSettings();
			}

			// The position key cycles TopLeft, TopRight, BottomLeft, BottomRight and back; the new
			// anchors apply in the UpdateMinimapPosition call just below.
			if (Input.GetKeyDown(LocalSettings.KeyMappingData.GetKeyForSemantic(KeyMappingsData.KeySemantic.MinimapPosition)))
			{
				switch (LocalSettings.HUDData.minimapLocation)
				{
					case HUDSettingsData.MinimapLocation.TopLeft:
						LocalSettings.HUDData.minimapLocation = HUDSettingsData.MinimapLocation.TopRight;
						break;
					case HUDSettingsData.MinimapLocation.TopRight:
						LocalSettings.HUDData.minimapLocation = HUDSettingsData.MinimapLocation.BottomLeft;
						break;
					case HUDSettingsData.MinimapLocation.BottomLeft:
						LocalSettings.HUDData.minimapLocation = HUDSettingsData.MinimapLocation.BottomRight;
						break;
					case HUDSettingsData.MinimapLocation.BottomRight:
						LocalSettings.HUDData.minimapLocation = HUDSettingsData.MinimapLocation.TopLeft;
						break;
				}
				LocalSettings.SaveSettings();
			}

			UpdateMinimapPosition();

			bool shouldHide = false;
			// Because && binds tighter than ||, the play window is any state whose enum value lies
			// from PrepareForWar to SuddenDeath, or UnitViewer. Refresh runs once on entry, and
			// leaving the window rearms the flag.
			if ((int)GameManager.Instance.GameState >= (int)GameManager.State.PrepareForWar &&
				(int)GameManager.Instance.GameState <= (int)GameManager.State.SuddenDeath ||
				GameManager.Instance.GameState == GameManager.State.UnitViewer)
			{
				if (needToRefresh)
				{
#pragma warning disable CS0219 // Variable is assigned but its value is never used
					shouldHide = false;
#pragma warning restore CS0219 // Variable is assigned but its value is never used
					needToRefresh = false;
					Refresh();
				}
			}
			else
			{
				needToRefresh = true;
				shouldHide = true;
			}

			// Lets flag-tower markers redraw their game-mode icons once on every state change,
			// even when no tower is taking damage.
			bool stateChanged = false;
			if (GameManager.Instance.GameState != previousState)
			{
				stateChanged = true;
				previousState = GameManager.Instance.GameState;
			}

			bool minimapOff = false;
			if (LocalSettings.HUDData.minimapState == HUDSettingsData.MinimapState.Off)
			{
				minimapOff = true;
			}

			// Show and Hide only set the slide target; UpdateMinimapPosition moves the map toward
			// it over the following frames.
			if (shouldHide || minimapOff)
			{
				if (showing)
				{
					Hide();
				}
			}
			else if (!showing)
			{
				Show();
			}

			foreach (KeyValuePair<Region, GameObject> kv in regions)
			{
				if (kv.Key.OwnerGod != null && markers.Count > 0) // markers.Count > 0 -- flourish of a hack to make it so regions aren't colored before the game has started sufficiently
				{
					kv.Value.GetComponent<Image>().color = Color.Lerp(kv.Key.OwnerGod.TeamColor,
														sharedData.RegionBlendColor,
														sharedData.RegionBlendAmount);
				}
				else
				{
					kv.Value.GetComponent<Image>().color = sharedData.NeutralRegionColor;
				}

				// Region images all sit at the map origin, so rotating each one about its center
				// by viewAngle turns the whole map for seat 1.
				kv.Value.transform.localEulerAngles = new Vector3(0f, 0f, viewAngle);
			}

			// The static buffer collects keys to remove, because the dictionary can't be changed
			// while the foreach below runs over it.
			s_reusableMarkerKeysCount = 0;

			foreach (KeyValuePair<Entity, GameObject> kv in markers)
			{
				Entity entity = kv.Key;
				GameObject marker = kv.Value;

				// A destroyed Unity object compares equal to null while its reference still works
				// as a dictionary key, so the removal loop below can still find it.
				if (entity == null || marker == null)
				{
					s_reusableMarkerKeys[s_reusableMarkerKeysCount++] = entity;
					continue;
				}

				UpdateMarkerPosition(marker, entity.transform.position);
				// The marker follows the entity's active state; the checks below can still turn it
				// off for this frame.
				marker.SetActive(entity.gameObject.GetActive());

				if (entity.IsType(EntityType.FlagTower))
				{
					if (entity.IsDestroyed())
					{
						// A flag tower destroyed in the current phase shows the dead sprite
						// without flashing; one destroyed in an earlier phase is hidden.
						if ((entity as FlagTower).WasDestroyedThisPhase())
						{
							marker.GetComponent<Image>().color = Color.white;
							SetMarkerSprites(marker, data.StrongholdDeadSprite);

							marker.GetComponent<MinimapMarkerFlash>().SetFlashing(false, 1f);
						}
						else
						{
							marker.SetActive(false);
						}
					}
					else
					{
						// Stronghold icons are recomputed only while the tower is taking damage or
						// on the frame the game state changes.
						if ((entity as FlagTower).IsTakingDamage || stateChanged)
						{
							UpdateStronghold(entity, marker);
						}

						bool hurtFlash = (entity as FlagTower).IsTakingDamage;
						// White is the color set for shielded and dead strongholds, so those never
						// hurt-flash.
						if (marker.GetComponent<Image>().color == Color.white)
						{
							hurtFlash = false;
						}
						// The health percent sets the flash speed; lower health means a larger
						// input to FlashCurve.
						marker.GetComponent<MinimapMarkerFlash>().SetFlashing(hurtFlash, (entity as FlagTower).GetHealthPercent());
					}
				}
				else
				{
					if (entity.IsA(EntityType.Tower))
					{
						// Towers take the owner's Color every frame, replacing the TeamColor they
						// were created with.
						marker.GetComponent<Image>().color = entity.OwnerGod.Color;
					}

					if (entity.IsDestroyed())
					{
						marker.SetActive(false);
					}

					// check for dark shroud (can't see them)
					if (!Player.LocalPlayer.God.IsSpectator() && entity.IsA(EntityType.Unit))
					{
						// For a non-spectator viewer, own units carrying the enemy dark shroud
						// effect and other players' units carrying the ally effect are hidden.
						if ((entity.OwnerGod == Player.LocalPlayer.God && entity.HasStatusEffect(sharedData.DarkShroudEffectEnemy)) ||
							(entity.OwnerGod != Player.LocalPlayer.God && entity.HasStatusEffect(sharedData.DarkShroudEffectAlly)))
						{
							marker.SetActive(false);
						}
					}
				}
			}

			for (int i = 0; i < s_reusableMarkerKeysCount; ++i)
			{
				// The Unity bool conversion skips freeing a marker object that was already
				// destroyed, but its entry is still removed.
				if (markers[s_reusableMarkerKeys[i]])
				{
				markerPool.Free(markers[s_reusableMarkerKeys[i]]);
				}

				markers.Remove(s_reusableMarkerKeys[i]);
			}

			// Runs after cleanup, so entities that appeared this frame get markers right away.
			AddMarkers();

			Extensions.StripKeysWithNullValues(spells);

			List<GameManager.MinimapSpell> currentSpells = GameManager.Instance.GetMinimapSpells();
			// The keys are copied so that spells can be removed from the dictionary inside the
			// loop.
			var mapSpells = new List<GameManager.MinimapSpell>(spells.Keys);
			foreach (GameManager.MinimapSpell key in mapSpells)
			{
				GameObject spell = spells[key];
				// Spells that GameManager no longer reports are returned to the pool.
				if (key == null || !currentSpells.Contains(key))
				{
					spellPool.Free(spell);
					spells.Remove(key);
					continue;
				}

				CardName card = key.type;
				switch (card)
				{
					// The child overlay flashes at a fixed 0.5, which feeds FlashCurve an input of
					// 0.5 for the speed.
					case CardName.DarkShroud:
						// sub-object flash
						spell.transform.GetChild(0).GetComponent<MinimapMarkerFlash>().SetFlashing(true, 0.5f);
						break;
				}
			}

			AddSpells();
		}

		private void UpdateMinimapPosition()
		{
			// The null check matters because Start also calls this, possibly before a GameManager
			// exists.
			if (GameManager.Instance != null && GameManager.Instance.GameState == GameManager.State.PrepareForWar)
			{
				PFWOffsetTarget = 1f;
			}
			else
			{
				PFWOffsetTarget = 0f;
			}

			// shift for PFW UI
			if (PFWOffset > PFWOffsetTarget)
			{
				// Each offset moves toward its target by speed times frame time, and the clamp
				// stops any overshoot. For example, 0.95 with speed 2 and a 0.05 s frame reaches
				// 1.05 and is clamped to 1.
				PFWOffset -= sharedData.PFWOffsetSpeed * Time.deltaTime;
			}
			else if (PFWOffset < PFWOffsetTarget)
			{
				PFWOffset += sharedData.PFWOffsetSpeed * Time.deltaTime;
			}

			PFWOffset = Mathf.Clamp(PFWOffset, 0f, 1f);

			// move in/out offscreen
			if (offscreenOffset > offscreenOffsetTarget)
			{
				offscreenOffset -= sharedData.OffscreenSpeed * Time.deltaTime;
			}
			else if (offscreenOffset < offscreenOffsetTarget)
			{
				offscreenOffset += sharedData.OffscreenSpeed * Time.deltaTime;
			}

			offscreenOffset = Mathf.Clamp(offscreenOffset, -1f, 1f);

			// Right-side corners negate X so that a positive configured X moves the map inward
			// from the right edge; top corners ignore the PFW shift.
			switch (LocalSettings.HUDData.minimapLocation)
			{
				case HUDSettingsData.MinimapLocation.TopLeft:
					GetComponent<RectTransform>().anchorMin = new Vector2(0f, 1f);
					GetComponent<RectTransform>().anchorMax = new Vector2(0f, 1f);
					GetComponent<RectTransform>().anchoredPosition = new Vector3(data.PositionTop.x * offscreenOffset, data.PositionTop.y, 0f);
					break;
				case HUDSettingsData.MinimapLocation.TopRight:
					GetComponent<RectTransform>().anchorMin = new Vector2(1f, 1f);
					GetComponent<RectTransform>().anchorMax = new Vector2(1f, 1f);
					GetComponent<RectTransform>().anchoredPosition = new Vector3(-data.PositionTop.x * offscreenOffset, data.PositionTop.y, 0f);
					break;
				case HUDSettingsData.MinimapLocation.BottomLeft:
					GetComponent<RectTransform>().anchorMin = new Vector2(0f, 0f);
					GetComponent<RectTransform>().anchorMax = new Vector2(0f, 0f);
					if (BootstrapMainUI.Instance.isVRMode)
					{
						// don't want to translate the map itself (2D UI), we want to translate the whole script GameObject as one thing
						GetComponent<RectTransform>().anchoredPosition = new Vector3(data.PositionBottom.x * offscreenOffset, data.PositionBottom.y, 0f);
					}
					else
					{
						// Example: PositionBottom.x 200, PositionBottomPFW.x 300 and PFWOffset 0.5
						// give 250; when hidden, offscreenOffset -1 turns this into -250.
						GetComponent<RectTransform>().anchoredPosition = new Vector3(Mathf.Lerp(data.PositionBottom.x, data.PositionBottomPFW.x, PFWOffset) * offscreenOffset, Mathf.Lerp(data.PositionBottom.y, data.PositionBottomPFW.y, PFWOffset), 0f);
					}
					break;
				case HUDSettingsData.MinimapLocation.BottomRight:
					GetComponent<RectTransform>().anchorMin = new Vector2(1f, 0f);
					GetComponent<RectTransform>().anchorMax = new Vector2(1f, 0f);
					if (BootstrapMainUI.Instance.isVRMode)
					{
						// don't want to translate the map itself (2D UI), we want to translate the whole script GameObject as one thing
						GetComponent<RectTransform>().anchoredPosition = new Vector3(-data.PositionBottom.x * offscreenOffset, data.PositionBottom.y, 0f);
					}
					else
					{
						GetComponent<RectTransform>().anchoredPosition = new Vector3(-Mathf.Lerp(data.PositionBottom.x, data.PositionBottomPFW.x, PFWOffset) * offscreenOffset, Mathf.Lerp(data.PositionBottom.y, data.PositionBottomPFW.y, PFWOffset), 0f);
					}
					break;
			}
		}

		/// <summary>
		/// Frees every pooled region, marker and spell, resizes the base for the current layout,
		/// then builds all three again. Only this path creates regions.
		/// </summary>
		public void Refresh()
		{
			// hide all current stuff first: in case anything has changed
			var regionKeys = new List<Region>(regions.Keys);
			foreach (Region key in regionKeys)
			{
				GameObject region = regions[key];
				regionPool.Free(region);
				regions.Remove(key);
			}

			var markerKeys = new List<Entity>(markers.Keys);
			foreach (Entity key in markerKeys)
			{
				GameObject marker = markers[key];
				markerPool.Free(marker);
				markers.Remove(key);
			}

			var spellKeys = new List<GameManager.MinimapSpell>(spells.Keys);
			foreach (GameManager.MinimapSpell key in spellKeys)
			{
				GameObject spell = spells[key];
				spellPool.Free(spell);
				spells.Remove(key);
			}

			// finally, refresh base and objects
			baseObject.GetComponent<RectTransform>().sizeDelta = new Vector2(data.BaseSprite.rect.width, data.BaseSprite.rect.height);
			baseObject.GetComponent<Image>().sprite = data.BaseSprite;

			AddRegions();
			AddMarkers();
			AddSpells();
		}

		public void Show()
		{
			offscreenOffsetTarget = 1f;
			showing = true;
		}

		public void Hide()
		{
			offscreenOffsetTarget = -1f;
			showing = false;
		}


		/// <summary>
		/// Rotates the world X/Z pair by viewAngle, ignores Y, and scales WorldRadius to MapRadius.
		/// With WorldRadius 100 and MapRadius 50, world (20, 40) maps to (10, 20) at 0 degrees and
		/// to about (-10, -20) at 180.
		/// </summary>
		private Vector2 WorldToMap(Vector3 position)
		{
			float sinAngle = Mathf.Sin(viewAngle * Mathf.Deg2Rad);
			float cosAngle = Mathf.Cos(viewAngle * Mathf.Deg2Rad);
			return new Vector2(position.x * cosAngle - position.z * sinAngle,
				position.x * sinAngle + position.z * cosAngle) / sharedData.WorldRadius * data.MapRadius;
		}

		private GameObject CreateMarker(Entity entity, Color color)
		{
			bool newAlloc;

			GameObject marker = markerPool.Alloc(Vector3.zero, Quaternion.identity, out newAlloc);
			// Only a newly created pool object gets unit scale; a reused one keeps its last scale.
			if (newAlloc == true)
			{
				marker.transform.localScale = Vector3.one;
			}

			marker.transform.localPosition = WorldToMap(entity.transform.position);

			// The exact FlagTower check runs before the broader Tower check, so flag towers land
			// in their own layer. Entities of any other kind are shrunk to zero scale and are not
			// reparented.
			if (entity.IsType(EntityType.FlagTower))
			{
				marker.transform.SetParent(flagTowerParent, false);
				SetMarkerSprites(marker, data.StrongholdSprite);
			}
			else if (entity.IsA(EntityType.Tower))
			{
				marker.transform.SetParent(towerParent, false);
				SetMarkerSprites(marker, data.TowerSprite);
			}
			else if (entity.IsA(EntityType.Unit))
			{
				marker.transform.SetParent(unitParent, false);
				SetMarkerSprites(marker, data.UnitSprite);
			}
			else
			{
				marker.transform.localScale = Vector3.zero;
				SetMarkerSprites(marker, data.UnitSprite);
			}

			marker.GetComponent<Image>().color = color;

			markers.Add(entity, marker);

			// UpdateStronghold replaces the passed color with TeamColor and chooses the icon
			// sprites.
			if (entity.IsType(EntityType.FlagTower))
			{
				UpdateStronghold(entity, marker);
			}

			marker.SetActive(entity.gameObject.GetActive());

			return marker;
		}

		/// <summary>
		/// The priority is shielded (white ghost sprite), then has the king, then doesn't have the
		/// king, then an orderly-destruction number from 1 to 6 as the overlay. Without a populated
		/// seat 1 and a game mode, or with any other number, only the plain stronghold sprite is
		/// shown.
		/// </summary>
		private void UpdateStronghold(Entity entity, GameObject obj)
		{
			obj.GetComponent<Image>().color = entity.OwnerGod.TeamColor;

			if (GameManager.Instance.GetSeat(1) != null &&
				GameManager.Instance.GetGodInSeat(1) != null &&
				EntityManager.Instance.GetAllEntitiesOfGod(GameManager.Instance.GetGodInSeat(1)).Count > 0 &&
				GameManager.Instance.GameModeInstance != null)
			{
				if ((GameManager.Instance.GameModeInstance as BaseGameMode).IsTowerShielded(entity as Tower))
				{
					obj.GetComponent<Image>().color = Color.white;

					SetMarkerSprites(obj, data.StrongholdGhostSprite);
				}
				else if ((GameManager.Instance.GameModeInstance as BaseGameMode).DoesTowerHaveTheKing(entity as Tower))
				{
					SetMarkerSprites(obj, data.StrongholdSprite, data.StrongholdKingSprite);
				}
				else if ((GameManager.Instance.GameModeInstance as BaseGameMode).DoesTowerNotHaveTheKing(entity as Tower))
				{
					SetMarkerSprites(obj, data.StrongholdSprite, data.StrongholdNoKingSprite);
				}
				else
				{
					switch ((GameManager.Instance.GameModeInstance as BaseGameMode).GetTowerOrderlyDestructionNumber(entity as Tower))
					{
						case 1:
							SetMarkerSprites(obj, data.StrongholdSprite, data.Stronghold1Sprite);
							break;
						case 2:
							SetMarkerSprites(obj, data.StrongholdSprite, data.Stronghold2Sprite);
							break;
						case 3:
							SetMarkerSprites(obj, data.StrongholdSprite, data.Stronghold3Sprite);
							break;
						case 4:
							SetMarkerSprites(obj, data.StrongholdSprite, data.Stronghold4Sprite);
							break;
						case 5:
							SetMarkerSprites(obj, data.StrongholdSprite, data.Stronghold5Sprite);
							break;
						case 6:
							SetMarkerSprites(obj, data.StrongholdSprite, data.Stronghold6Sprite);
							break;
						default:
							SetMarkerSprites(obj, data.StrongholdSprite);
							break;
					}
				}
			}
			else
			{
				SetMarkerSprites(obj, data.StrongholdSprite);
			}
		}

		/// <summary>
		/// Child 0 of the marker holds the overlay image; it is hidden when no second sprite is
		/// given.
		/// </summary>
		private void SetMarkerSprites(GameObject marker, Sprite sprite1, Sprite sprite2 = null)
		{
			marker.GetComponent<RectTransform>().sizeDelta = new Vector2(sprite1.rect.width, sprite1.rect.height);
			marker.GetComponent<Image>().sprite = sprite1;
			if (sprite2 == null)
			{
				marker.transform.GetChild(0).gameObject.SetActive(false);
			}
			else
			{
				marker.transform.GetChild(0).gameObject.SetActive(true);
				marker.transform.GetChild(0).GetComponent<RectTransform>().sizeDelta = new Vector2(sprite2.rect.width, sprite2.rect.height);
				marker.transform.GetChild(0).GetComponent<Image>().sprite = sprite2;
			}
		}

		private void UpdateMarkerPosition(GameObject marker, Vector3 position)
		{
			marker.transform.localPosition = WorldToMap(position);
		}

		/// <summary>
		/// Only seats 0 and 1 get markers.
		/// </summary>
		private void AddMarkers()
		{
			AddMarkersForGod(0);
			AddMarkersForGod(1);
		}

		private void AddMarkersForGod(int godIndex)
		{
			if (GameManager.Instance.GetSeat(godIndex) != null)
			{
				God god = GameManager.Instance.GetGodInSeat(godIndex);
				if (god != null)
				{
					foreach (Entity entity in EntityManager.Instance.GetAllEntitiesOfGod(god))
					{
						// Entities that already have markers are skipped, so calling this every
						// frame only adds markers for new entities.
						if (!markers.ContainsKey(entity))
						{
							CreateMarker(entity, god.TeamColor);
						}
					}
				}
			}
		}

		private void AddRegions()
		{
			AddRegionsForGod(0);
			AddRegionsForGod(1);
		}

		private void AddRegionsForGod(int godIndex)
		{
			// Unlike AddMarkersForGod, this reads the seat without a null check.
			foreach (Region region in GameManager.Instance.GetSeat(godIndex).Regions)
			{
				CreateRegion(region);
			}
		}

		private GameObject CreateRegion(Region region)
		{
			bool newAlloc;

			GameObject regionObject = regionPool.Alloc(Vector3.zero, Quaternion.identity, out newAlloc);

			regionObject.transform.localPosition = Vector3.zero;
			regionObject.transform.SetParent(mapParent, false);

			Sprite sprite = null;
			// region.ID indexes the sprite arrays; the large set also covers the Off state.
			if (LocalSettings.HUDData.minimapState == HUDSettingsData.MinimapState.Small)
			{
				sprite = regionSpritesSmall[region.ID];
			}
			else
			{
				sprite = regionSpritesLarge[region.ID];
			}

			regionObject.GetComponent<RectTransform>().sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
			regionObject.GetComponent<Image>().sprite = sprite;

			// Dictionary.Add throws if the same region is listed twice.
			regions.Add(region, regionObject);

			return regionObject;
		}

		private void AddSpells()
		{
			// CreateSpell returns null without storing anything for non-DarkShroud spells, so
			// those are retried every frame and never drawn.
			foreach (var spell in GameManager.Instance.GetMinimapSpells())
			{
				if (!spells.ContainsKey(spell))
				{
					CreateSpell(spell);
				}
			}
		}

		private GameObject CreateSpell(GameManager.MinimapSpell spell)
		{
			if (spell.type != CardName.DarkShroud)
				return null;

			bool newAlloc;

			GameObject spellObject = spellPool.Alloc(Vector3.zero, Quaternion.identity, out newAlloc);
			if (newAlloc == true)
			{
				spellObject.transform.localScale = Vector3.one;
			}

			spellObject.transform.SetParent(spellParent, false);

			// Position and size are set only at creation; Update never moves an existing spell
			// object.
			spellObject.transform.localPosition = WorldToMap(spell.position);

			// The same scale as WorldToMap applies here. A radius of 10 with WorldRadius 100 and
			// MapRadius 50 gives 5, so the image is 10 by 10.
			float radius = spell.radius / sharedData.WorldRadius * data.MapRadius;
			spellObject.GetComponent<RectTransform>().sizeDelta = new Vector2(radius * 2f, radius * 2f);

			Sprite overlaySprite = null;
			switch (spell.type)
			{
				case CardName.DarkShroud:
					overlaySprite = data.DarkShroudSprite;
					spellObject.GetComponent<Image>().color = sharedData.DarkShroudAOEColor;
					break;
				default:
					break;
			}

			spellObject.transform.GetChild(0).GetComponent<Image>().sprite = overlaySprite;
			spellObject.transform.GetChild(0).GetComponent<RectTransform>().sizeDelta = new Vector2(overlaySprite.rect.width, overlaySprite.rect.height);
			spells.Add(spell, spellObject);

			return spellObject;
		}

		/// <summary>
		/// A static buffer shared by every Minimap instance; it holds the marker keys to free each
		/// frame.
		/// </summary>
		private const int MAX_REUSABLE_MARKER_KEYS = 512;
		static Entity[] s_reusableMarkerKeys = new Entity[MAX_REUSABLE_MARKER_KEYS];
		static int s_reusableMarkerKeysCount = 0;
	}
}
