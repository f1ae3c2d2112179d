/*
 * Represents one card in the chooser widget and drives its on-screen state from the card's data
 * and a data provider. Awake builds the visuals when none are assigned (a faction-specific 3D
 * prefab or the shared 2D one) and saves the highlight colours. SetDataProvider then links the
 * card to the provider, whose card instance list answers the affordability, population, recharge
 * and limit queries. Each frame, Update recomputes availability, text colours, pop count, recharge
 * fill and unit level. The Signal methods react to hover, selection and failed plays with flashes
 * and narrator audio, throttled by two cooldowns that those methods share.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System;
using RALRENOR.Rules;
using RALRENOR.Net;
using RALRENOR.UI;
using RALRENOR.GameStates;
using RALRENOR.GameModes.Trials;

namespace RALRENOR
{


	public partial class ChooserWidgetElement : MonoBehaviour
	{
		/// <summary>
		/// Created in Awake when nothing has assigned it beforehand. SignalHighlighted,
		/// SignalSelected and SignalClosing use it without checking, so they expect Awake to have
		/// produced it.
		/// </summary>
		[HideInInspector] public ChooserWidgetElementVisualsBase Visuals { get; set; }

		public ChooserWidgetElementData Data;
		public Animator ModelAnimator;
		[Space(5)] public GameObject Model;
		[FormerlySerializedAs("Scale")] public Vector3 ModelScaleVR;
		public Vector3 ModelRotationVR;
		public AnimatorOverrideController OverrideController;

		[Space(5)] public MeshRenderer[] HighlightElements;
		public MeshRenderer[] CardElements;

        /// <summary>
        /// When true, the per-frame availability recompute and SignalAvailability leave the visuals
        /// as they are. LockCardVisually sets it.
        /// </summary>
        public bool IgnoreAvailabilityUpdate { get; set; }
		public bool DisableSwap { get; set; }

		public ChooserWidgetAudio AudioClips;

		private AudioSource m_audioSource;
		private IChooserWidgetProvider m_dataProvider;

		private bool m_initialized;
		private bool m_isHighlighted;
		private bool m_isSelected;
		private bool m_isAvailable;
        /// <summary>
        /// Set in Awake for cards whose pop cap is shown as infinite, so _updatePopCapCount does
        /// not overwrite that display.
        /// </summary>
        private bool m_skipPopCountUpdate;

		[Space(5)] public GameObject CursorModel;
		public Vector3 WidgetOffset;

        private float m_noManaCooldown; // cooldown since we don't want to flash and play the audio every single time.
		/// <summary>
		/// Counts down like the mana cooldown. It is restarted when a failed play is blocked by
		/// population, and it also gates the spell limit and spell recharging sounds.
		/// </summary>
		private float m_noPopCooldown;
		private ChooserWidgetElementVisualsBase m_visuals;
		private const float AUDIO_COOLDOWN = 3f; // if you have no mana, cooldown this many seconds before allowing your next "no mana" sound/flash.

		public bool HasSpawnOption(ChooserWidgetElementData.SpawnOptions option)
		{
			// Flag test that is true only when every bit of option is set in SpawningOptions. A
			// combined option therefore needs all of its bits, and an option of zero always
			// passes.
			return (Data.SpawningOptions & option) == option;
		}

		public void SetDataProvider(IChooserWidgetProvider provider)
		{
			m_dataProvider = provider;
			// Only a Player provider triggers level initialisation, and the team tint is applied
			// only when that player's god is the local player.
			if (provider is Player)
			{
				_initializeLevel();
				var localPlayerGod = ((Player) provider).GetGod();
				if (localPlayerGod && localPlayerGod.IsLocalPlayer() && Visuals != null)
				{
					Visuals.SetTeam(localPlayerGod);
				}
			}
		}

		public IChooserWidgetProvider GetDataProvider()
		{
			return m_dataProvider;
		}

		public static CardInstance GetCardInstance(IChooserWidgetProvider dataProvider, ChooserWidgetElement element)
		{
			// Asks the provider's card instance list for the instance that belongs to this
			// element. Every affordability, population and recharge query goes through here.
			return dataProvider.GetCardInstanceList().GetCardInstance(element);
		}

		public CardInstance GetCardInstance()
		{
			return GetCardInstance(m_dataProvider, this);
		}

		public void SetVisualScale(Vector3 scaleVec)
		{
			Visuals.transform.localScale = scaleVec;
		}

		/// <summary>
		/// Advances only the two audio cooldowns by delta and skips all of the visual refresh that
		/// Update performs.
		/// </summary>
		public void InactiveUpdateVR(float delta)
		{
			if (m_noManaCooldown > 0)
			{
				m_noManaCooldown -= delta;
			}

			if (m_noPopCooldown > 0)
			{
				m_noPopCooldown -= delta;
			}
		}

		private void Update()
		{
			// Availability is recomputed before SignalAvailability pushes m_isAvailable, so the
			// visuals show this frame's result rather than last frame's.
			_updateCanSpawnHighlights();
			SignalAvailability(m_isAvailable);
			_updatePopCapCount();
			_updateRechargeTimer();

		    if (m_dataProvider != null)
		    {
			    if (m_dataProvider.WarBegun())
			    {
				    if (!GetCardInstance(m_dataProvider, this).IsSwappedOut)
				    {
					    if (Visuals != null && Visuals.GetRechargeTimer() != null)
					    {
						    // Shows the fraction of the recharge already done. For example, with a
						    // RechargeTime of 10 and 4 seconds remaining, the fill is 1 - 0.4 =
						    // 0.6.
						    float fillAmt = 1.0f - (GetCardInstance().RechargeTimeRemaining / Data.RechargeTime);
						    Visuals.GetRechargeTimer().SetFill(fillAmt);
					    }

					    // Only _initializeLevel sets m_initialized, and only for unit cards, so
					    // level updates run only for units once a Player provider is attached.
					    if (m_initialized)
					    {
						    _updateLevelUp(Time.deltaTime);
					    }
				    }
			    }
		    }

		    // Cooldowns may go slightly below zero. Every check uses <= 0, so an overshoot still
		    // counts as expired.
		    float delta = Time.deltaTime;
            if (m_noManaCooldown > 0)
            {
                m_noManaCooldown -= delta;
            }

			if (m_noPopCooldown > 0)
			{
				m_noPopCooldown -= delta;
			}
		}

		public bool CanBePlayed(GameObject hitObject = null)
		{
			// Delegates to the card instance with false; hitObject plays no part in the result.
			return GetCardInstance().CanBePlayed(false);
		}

		public void OnUse()
		{
			AkSoundEngine.PostEvent("Play_UI_Unit_Deploy", gameObject);
		}

		public void SignalAvailability(bool availability)
		{
			if (Visuals == null || IgnoreAvailabilityUpdate)
				return;

			Visuals.SignalAvailability(availability);
		}

		public void SignalHighlighted(bool isHighlighted)
		{
			// Repeated calls with the same state are ignored. While the card is selected, the new
			// hover state is recorded but the visuals, hover sound and animator trigger are left
			// alone.
			if (isHighlighted == m_isHighlighted)
				return;

			m_isHighlighted = isHighlighted;

			if (!m_isSelected)
			{
				Visuals.SignalHighlighted(m_isHighlighted);

				if (m_isHighlighted)
				{
					AkSoundEngine.PostEvent("Play_UI_Widget_Hover", gameObject);
					// Trigger anim override.
					if(ModelAnimator != null)
						ModelAnimator.SetTrigger(s_HighlightHash);
				}
			}
		}

		public void SignalSelected(bool isSelected)
		{
		    SignalSelected(isSelected, false, false);
		}

        /// <summary>
        /// force re-applies the state even when it is unchanged, and skipAudio suppresses the
        /// selection sound. The AudioClips test relies on Unity's object-to-bool conversion.
        /// </summary>
        public void SignalSelected(bool isSelected, bool force, bool skipAudio)
        {
            if (isSelected == m_isSelected && !force)
                return;

            m_isSelected = isSelected;
            Visuals.SignalSelected(m_isSelected);

            if (m_isSelected && !skipAudio && AudioClips)
            {
                _forcePlayAudio(AudioClips.SelectedAudio);
            }
        }

		public void SignalClosing()
		{
			Visuals.SignalClosing();
			Visuals.DestroyToolTip();
		}

		/// <summary>
		/// The type-specific handler runs first and reads the cooldowns before they are restarted
		/// below. The sound therefore plays on the call that restarts a cooldown and is muted for
		/// the next three seconds, while the flash still happens on every call.
		/// </summary>
		public void SignalCannotBePlayed()
		{
		    if (IsUnit())
		    {
		        _signalCannotSpawnUnit();
		    }
		    else if (IsTower())
		    {
		        _signalCannotSpawnTower();
		    }
		    else if (IsTrap())
		    {
		        _signalCannotSpawnTrap();
		    }
		    else
		    {
		        _signalCannotSpawnSpell();
		    }

			// A population failure takes precedence. When it restarts the pop cooldown, the method
			// returns before the mana cooldown is checked.
			if (!HasAvailablePopulation() && m_noPopCooldown <= 0)
			{
				m_noPopCooldown = AUDIO_COOLDOWN;
				return;
			}

			if (!CanPlayerAfford() && m_noManaCooldown <= 0)
			{
				m_noManaCooldown = AUDIO_COOLDOWN;
			}
		}

		public void SignalHasPopulation()
		{
			if (AudioClips)
			{
				_playAudio(AudioClips.PopulationAvailableAudio);
			}
		}

		public void SignalInvalidLocation()
		{
			_signalInvalidLocation();
		}

		private void _signalInvalidLocation()
		{
			AkSoundEngine.PostEvent("Play_UI_Unit_Cannot_Deploy", gameObject);
		}

		/// <summary>
		/// Spells are limited by a spell limit rather than by population. The recharging sound
		/// shares the pop cooldown, and the cost flash is reached only when the card is not
		/// recharging or that cooldown is still running.
		/// </summary>
		private void _signalCannotSpawnSpell()
		{
			if (_isSpellLimitReached())
			{
				Visuals.FlashPopCapText();
				if (AudioClips && m_noPopCooldown <= 0)
				{
					_playAudio(AudioClips.SpellLimitReachedAudio);
				}
			}
			else
			{
                if (m_noPopCooldown <= 0 && !IsRechargeTimerComplete())
                {
                    if (AudioClips)
                    {
                        _playAudio(AudioClips.SpellRechargnigAudio);
                    }
                }
                else if (!CanPlayerAfford())
                {
                    Visuals.FlashSpawnCostText();
                    if (m_noManaCooldown <= 0)
                    {
                        _playManaCostAudio(Data.CardName.ToString(), Data.SpawnCost.ToString());
                    }
                }
			}
		}

		/// <summary>
		/// Same rule as towers and units: population is checked first, then mana. The flash always
		/// shows, but the audio waits for the matching cooldown.
		/// </summary>
		private void _signalCannotSpawnTrap()
		{
			if (!HasAvailablePopulation())
			{
				Visuals.FlashPopCapText();
				if (AudioClips && m_noPopCooldown <= 0)
				{
					_playAudio(AudioClips.PopCapReachedAudio);
				}
			}
			else if (!CanPlayerAfford())
			{
				Visuals.FlashSpawnCostText();
				if (m_noManaCooldown <= 0)
				{
					_playManaCostAudio(Data.CardName.ToString(), Data.SpawnCost.ToString());
				}
			}
		}

        private void _signalCannotSpawnTower()
        {
            if (!HasAvailablePopulation())
            {
                Visuals.FlashPopCapText();
				if (AudioClips && m_noPopCooldown <= 0)
				{
					_playAudio(AudioClips.PopCapReachedAudio);
				}
            }
            else if (!CanPlayerAfford())
            {
                Visuals.FlashSpawnCostText();
                if (m_noManaCooldown <= 0)
                {
                    _playManaCostAudio(Data.CardName.ToString(), Data.SpawnCost.ToString());
                }
            }
        }

		private void _signalCannotSpawnUnit()
		{
			if (!HasAvailablePopulation())
			{
				Visuals.FlashPopCapText();
				if (AudioClips && m_noPopCooldown <= 0)
				{
					_playAudio(AudioClips.PopCapReachedAudio);
				}
			}
			else if (!CanPlayerAfford())
			{
				Visuals.FlashSpawnCostText();
				if (m_noManaCooldown <= 0)
				{
					_playManaCostAudio(Data.CardName.ToString(), Data.SpawnCost.ToString());
				}
			}
		}

		/// <summary>
		/// Plays through the narrator with no cooldown check of its own; callers gate it.
		/// </summary>
		private void _playAudio(AK.Wwise.Event clip)
		{
		    Narrator.Instance.Play(clip);
		}

        private void _playManaCostAudio(string card, string cost)
        {
            Narrator.Instance.PlayManaCost(card, cost);
        }

        /// <summary>
        /// Used for the selection sound, which no cooldown throttles.
        /// </summary>
        private void _forcePlayAudio(AK.Wwise.Event clip)
        {
            Narrator.Instance.Play(clip);
        }

        /// <summary>
        /// A card that matches none of the four types leaves m_isAvailable at its previous value.
        /// </summary>
        private void _updateCanSpawnHighlights()
        {
            if (IsSpell())
            {
                _updateSpellCanSpawnHighlights();
            }
            else if (IsUnit())
            {
                _updateNonSpellCanSpawnHighlights();
            }
            else if (IsTower())
            {
                _updateNonSpellCanSpawnHighlights();
            }
            else if (IsTrap())
            {
                _updateNonSpellCanSpawnHighlights();
            }
        }

        private void _updateSpellCanSpawnHighlights()
        {
            // In the unit viewer, every card counts as available and the text colours are not
            // touched.
            if (UnitViewerState.InUnitViewer)
            {
                m_isAvailable = true;
                return;
            }

            if (Visuals == null || IgnoreAvailabilityUpdate)
                return;

            // Availability for spells needs the limit not reached and the cost affordable.
            bool isSpellLimitReached_ = _isSpellLimitReached();
            bool canPlayerAfford_ = CanPlayerAfford();

            // don't change the pop cap text color if it's currently flashing. You have no pop cap.
            if (!Visuals.IsPopCapFlashing())
            {
                Visuals.SetPopCapTextColor(isSpellLimitReached_ ? Visuals.GetInvalidTextColor() : Visuals.GetValidTextColor());
            }

            // don't change the spawn cost text color if it's currently flashing. You have no mana.
            if (!Visuals.IsSpawnCostFlashing())
            {
                Visuals.SetSpawnCostTextColor(canPlayerAfford_ ? Visuals.GetValidTextColor() : Visuals.GetInvalidTextColor());
            }

            m_isAvailable = !isSpellLimitReached_ && canPlayerAfford_;
        }

        private void _updateNonSpellCanSpawnHighlights()
        {
            if (UnitViewerState.InUnitViewer)
            {
                m_isAvailable = true;
                return;
            }

            if (Visuals == null || IgnoreAvailabilityUpdate)
                return;

            // Availability for units, towers and traps needs room for one more and the cost
            // affordable.
            bool hasAvailablePop_ = HasAvailablePopulation();
            bool canPlayerAfford_ = CanPlayerAfford();

            // don't change the pop cap text color if it's currently flashing. You have no pop cap.
            if (!Visuals.IsPopCapFlashing())
            {
                Visuals.SetPopCapTextColor(hasAvailablePop_ ? Visuals.GetValidTextColor() : Visuals.GetInvalidTextColor());
            }

            // don't change the spawn cost text color if it's currently flashing. You have no mana.
            if (!Visuals.IsSpawnCostFlashing())
            {
                Visuals.SetSpawnCostTextColor(canPlayerAfford_ ? Visuals.GetValidTextColor() : Visuals.GetInvalidTextColor());
            }

            m_isAvailable = hasAvailablePop_ && canPlayerAfford_;
        }

		private bool _isSpellLimitReached()
		{
			return GetCardInstance().IsSpellLimitReached();
		}

        public bool HasAvailablePopulation()
        {
			// Checks for room for exactly one more of this card.
			return GetCardInstance().HasAvailablePopulation(1);
        }

        public bool CanPlayerAfford()
        {
	        return GetCardInstance().CanPlayerAfford();
	    }

		private void _updatePopCapCount()
		{
			if (m_dataProvider == null || Visuals == null || m_skipPopCountUpdate)
			{
				return;
			}

		    int popCapCount;
			// If the unit has limited uses, show the number left instead of the pop cap.
		    if (Data.HasLimitedUses)
		    {
				// With limited uses, the count is the uses left. For example, a LimitedUsesNum of
				// 3 with 1 use gives 2.
				popCapCount = (Data.LimitedUsesNum - GetCardInstance().NumUses);
		    }
		    else
		    {
				int unitSheetPopTally = m_dataProvider.GetUnitCount(Data.GoogleSheetsName);
				// Otherwise, the match's maximum population for this side (AI or not) minus the
				// units of this sheet name already counted by the provider.
				popCapCount = Data.MatchMaxPopulation(m_dataProvider.IsAI) - unitSheetPopTally;
		    }

            // Integer division turns population into whole plays. For example, 7 left with
            // NumUnits 3 shows 2.
            Visuals.SetPopCap(popCapCount / Data.NumUnits); //show how many you can play based on your pop cap
        }

		private void _updateRechargeTimer()
		{
			if (!IsSpell())
			{
				return;
			}

			// Once the spell limit is reached, the timer and status text are hidden. The other
			// branch only updates the text and does not reactivate them.
			if (_isSpellLimitReached())
			{
				Visuals.GetRechargeTimer().gameObject.SetActive(false);
				Visuals.GetRechargeStatusText().gameObject.SetActive(false);
				return;
			}
			else
			{
				Visuals.GetRechargeStatusText().text = Visuals.GetRechargeTimer().IsFilled() ? Visuals.GetChargedText() : Visuals.GetChargingText();
			}
		}

		public bool IsRechargeTimerComplete()
		{
			return GetCardInstance().RechargeTimerComplete();
		}

		public bool IsUnit()
		{
			return Data.IsUnit();
		}

		public bool IsTower()
		{
			return Data.IsTower();
		}

		public bool IsTrap()
		{
		    return Data.IsTrap();
		}

		public bool IsSpell()
		{
		    return Data.IsSpell();
		}

		public bool IsSpellMajor()
		{
		    return Data.IsSpellMajor();
		}

		public bool IsSpellMinor()
		{
		    return Data.IsSpellMinor();
		}

		public bool IsSelected()
		{
			return m_isSelected;
		}

		public Transform GetHighlightTransform
		{
			get { return Visuals.GetHighlightTransform(); }
		}

		/// <summary>
		/// Shared by all instances and computed once by _calculateHashes on the first Awake.
		/// </summary>
		static int s_HighlightHash;
		static bool s_hasCalculatedHashes;
		private void Awake()
		{
			_calculateHashes();
			if (Visuals == null)
			{
				var commonData = GameplayDataManager.Instance.Data;
				// The platform setting picks the visuals. The 3D variant comes from the local
				// player's faction entry, the 2D one from the common data, and both are
				// instantiated under this transform.
				if (BootstrapMainUI.Instance.PlatformSettings.ChooserWidget3D)
				{
					Faction faction = Player.LocalPlayer.God.Faction;
					ChooserWidgetElementVisualsVR instantiateElementVisualsVR = commonData.FactionInfoList.FactionInfos[faction].ChooserWidgetVRVisuals;
					Visuals = Instantiate(instantiateElementVisualsVR, transform);
				}
				else
				{
					ChooserWidgetElementVisuals2D instantiateElementVisuals2D = commonData.ChooserWidget2DVisuals;
					Visuals = Instantiate(instantiateElementVisuals2D, transform);
				}

				Visuals.Init();
				Visuals.Card = this;

				Visuals.SetModel(Model, WidgetOffset);
				// Minor spells, and major spells without limited uses, show an infinite pop cap
				// and skip the per-frame count.
				if (Data.CardType == CardType.MinorSpell || (Data.CardType == CardType.MajorSpell && !Data.HasLimitedUses))
				{
					Visuals.SetPopCapInfinite();
					m_skipPopCountUpdate = true;
				}
			}

			// Assume these are initialized to their 'steady' state.
			m_initialized = false;
			// m_initialized stays false until SetDataProvider attaches a Player, so Update skips
			// level work until then.
			m_isHighlighted = false;

			UpdateSpawnCostText();

			//Save off the original colors so we can restore them after being dimmed.
			m_originalColors = new Color[HighlightElements.Length];
			for (int i = 0; i < HighlightElements.Length; ++i)
			{
				// Reading Renderer.material gives each renderer its own material instance. The
				// colours saved here are indexed in parallel with HighlightElements, which is what
				// Unhighlight relies on.
				m_originalColors[i] = HighlightElements[i].material.color;
			}

			m_noManaCooldown = 0;
			m_noPopCooldown = 0;
		}

		private void UpdateSpawnCostText()
		{
			if (Visuals != null)
			{
				// The spawn cost is cast to int, so any fractional part is dropped from the
				// displayed number.
				Visuals.SetSpawnCost((int)Data.MatchSpawnCost(false));
			}

		}

		public void Highlight(Color highlightColor)
		{
			// Sets both the base colour and _EmissionColor, so the tint also shows in the emissive
			// glow.
			for (int i = 0; i < HighlightElements.Length; ++i)
			{
				HighlightElements[i].material.color = highlightColor;
				HighlightElements[i].material.SetColor("_EmissionColor", highlightColor);
			}
		}

		public void Unhighlight()
		{
			for (int i = 0; i < HighlightElements.Length; ++i)
			{
				// Restores the colours saved in Awake, so it assumes HighlightElements has not
				// changed length since then.
				HighlightElements[i].material.color = m_originalColors[i];
				HighlightElements[i].material.SetColor("_EmissionColor", m_originalColors[i]);
			}
		}

		public void DimCard()
		{
			// Tints the highlight red and greys the card elements at 0.4. UndimCard only whitens
			// the card elements, so the red highlight stays until Unhighlight runs.
			Highlight(Color.red);
			for (int i = 0; i < CardElements.Length; ++i)
			{
				CardElements[i].material.color = new Color(0.4f, 0.4f, 0.4f, 1.0f);
			}
		}

		public void UndimCard()
		{
			for (int i = 0; i < CardElements.Length; ++i)
			{
				CardElements[i].material.color = Color.white;
			}
		}

		public void SetLevelUpData(int level, float progress)
		{
			Visuals.GetInfoBar().SetLevelData(level, progress);
		}

		public void SetAudioSource(AudioSource source)
		{
			m_audioSource = source;
		}

		/// <summary>
		/// Runs only for unit cards, and only when a god exists or this client is not the master.
		/// The master reads authoritative level data only once the type has been spawned. Other
		/// clients read local progress and fall back to level 0 with no progress.
		/// </summary>
		private void _initializeLevel()
		{
			if ((Data.EntityType & EntityType.Unit) != EntityType.Unit)
				return;

			var god = _getGod();
			if (god != null || !PhotonNetwork.isMasterClient)
			{
				m_initialized = true;

				// The mask keeps only the type bits, so the lookups below use the same key as the
				// leveling manager.
				EntityType widgetFilteredEntityType = Data.EntityType & EntityType.TypeMask;
				if (PhotonNetwork.isMasterClient)
				{
					if (UnitLevelingManager.Instance.TypeAlreadySpawned(widgetFilteredEntityType, god))
					{
						float unitProgress = UnitLevelingManager.Instance.GetUnitLevelProgress(widgetFilteredEntityType, god);
						int unitLevel = UnitLevelingManager.Instance.GetUnitLevel(widgetFilteredEntityType, god);
						Visuals.GetInfoBar().SetLevelData(unitLevel, unitProgress);
					}
				}
				else
				{
					var levelProg = UnitLevelingManager.Instance.GetLocalLevelProgress(widgetFilteredEntityType, god);
					if(levelProg != null)
                        Visuals.GetInfoBar().SetLevelData(levelProg.Level, levelProg.Progress);
                    else
                        Visuals.GetInfoBar().SetLevelData(0, 0);
				}

				Visuals.GetInfoBar().UpdateLevelStars();
			}
		}

		/// <summary>
		/// Per frame, only the master client with a god and an already-spawned type refreshes the
		/// level data. The stars are redrawn every frame either way.
		/// </summary>
		private void _updateLevelUp(float deltaTime)
		{
			if ((Data.EntityType & EntityType.Unit) != EntityType.Unit)
				return;

			EntityType widgetEntityType = Data.EntityType & EntityType.TypeMask;
			var god = _getGod();
			if (god != null && PhotonNetwork.isMasterClient && UnitLevelingManager.Instance.TypeAlreadySpawned(widgetEntityType, god))
			{
				float unitProgress = UnitLevelingManager.Instance.GetUnitLevelProgress(widgetEntityType, god);
				int unitLevel = UnitLevelingManager.Instance.GetUnitLevel(widgetEntityType, god);
				Visuals.GetInfoBar().SetLevelData(unitLevel, unitProgress);
			}

			Visuals.GetInfoBar().UpdateLevelStars();
		}

		private God _getGod()
		{
			return m_dataProvider.GetGod();
		}

		private static void _calculateHashes()
		{
			// The static flag makes the hash lookup happen once for all instances.
			if (s_hasCalculatedHashes) return;
			s_HighlightHash = Animator.StringToHash("Highlighted");
			s_hasCalculatedHashes = true;
		}

		/// <summary>
		/// You don't want the players to see (knowningly) that a card cannot be played/hoverd/selected/etc.
		/// This is so you can lock their visuals to always show they are available.
		/// </summary>
		public void LockCardVisually()
		{
			// Availability updates stop from here on, so the card keeps showing as available
			// whatever its real state.
			m_lockedVisuals = true;
			IgnoreAvailabilityUpdate = true;
            Visuals.LockCardVisually();
		}

        public bool IsCardLocked()
        {
            // In a trials match, the trials settings alone decide whether the card is locked.
            // Otherwise a card is locked when its unlock level is above the player's level, unless
            // UnlockAll is set. For example, an UnlockLevel of 5 with a player at level 3 is
            // locked.
            var match = ActiveRoomState.Instance.MatchSettings;
            TheTrialsMatchSettings trialsMatchSettings = match as TheTrialsMatchSettings;
            if (trialsMatchSettings != null)
                return trialsMatchSettings.IsLocked(Data.CardName);
            var level = PlayerProfile.CurrentPlayer.Level;
            return Data.UnlockLevel > level && !UserInfo.Current.UnlockAll;
        }

        protected bool m_lockedVisuals;
	}
}
