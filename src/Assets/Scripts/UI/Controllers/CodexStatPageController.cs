/*
 * Modal codex page that shows an image and a grid of stat tiles for a unit or a spell.
 * SetupFromData fills the localized header texts, then branches on the runtime type of the data.
 * Unit data goes through _setupStatPrefabsForUnits, spell data through _setupStatPrefabsForSpells,
 * and any other CodexDataStats gets no tiles. Both paths pick a MenuLayout, look up the card by
 * name in GameplayDataManager, and create one CodexStatController per entry in StatsToShow,
 * reading each number through CodexState.GetStatValue. Back presses become a BackButtonPressed
 * event, and the info button hands the stored data to the handler set by SetInfoPressedHandler.
 */
using System;
using System.Collections.Generic;
using TMPro;
using RALRENOR.GameStates;
using UnityEngine;
using UnityEngine.UI;

namespace RALRENOR.UI.Controllers
{
    public class CodexStatPageController : Controller
    {
        public enum Event
        {
            BackButtonPressed
        }

        /// <summary>
        /// Layouts chosen by slot count when the data has no OptionalLayout. The first entry is the
        /// fallback.
        /// </summary>
        public List<MenuLayout> StatLayouts;
        public Image UnitImage;
        public GameObject StatControllerPrefab;
        public Transform StatParent;
        public Button BackButton;
        public Button InfoButton;
        public TMP_Text TitleText;
        public TMP_Text StatPageText;

        /// <summary>
        /// Protected, like the layout and setup helpers, so a derived page can use them.
        /// </summary>
        protected CodexData m_codexData;
        protected Action<CodexData> m_infoPressHandler;

        public void SetupFromData(CodexDataStats codexData)
        {
            m_codexData = codexData;
            TitleText.SetLocTerm(codexData.PageTitle);
            InfoButton.gameObject.SetActive(codexData.HasInfoPage);
            StatPageText.SetLocTerm(codexData.StatPageText);
            // Fills the STAR_SPRITE parameter of the localized text with a TextMeshPro inline
            // sprite tag, so the term can show the star icon used for levels.
            StatPageText.SetLocParam("STAR_SPRITE", "<sprite name=\"StarColour\">");

            UnitImage.sprite = codexData.StatsImage;

            // Unit data is checked before spell data; data of neither type leaves the stat area
            // empty.
            if (codexData is CodexDataUnit)
            {
                _setupStatPrefabsForUnits((CodexDataUnit)codexData);
            }
            else if (codexData is CodexDataSpell)
            {
                _setupStatPrefabsForSpells((CodexDataSpell)codexData);
            }
        }

        public override void Awake()
        {
            base.Awake();
            if (BackButton != null)
            {
                BackButton.onClick.AddListener(OnBackPressed);
            }

            if (InfoButton != null)
            {
                InfoButton.onClick.AddListener(_infoButtonPressed);
            }
        }

        public void AddEventHandler(Event evt, Action<Controller> handler)
        {
            _addEventHandler((int)evt, handler);
        }

        public void SetInfoPressedHandler(Action<CodexData> handler)
        {
            m_infoPressHandler = handler;
        }

        public override void OnBackPressed()
        {
            _close();
        }

        private void _close()
        {
            _triggerHandlerIfPresent((int)Event.BackButtonPressed);
        }

        protected void _infoButtonPressed()
        {
            if (m_infoPressHandler != null)
            {
                m_infoPressHandler(m_codexData);
            }
        }

        public override bool IsModal()
        {
            return true;
        }

        /// <summary>
        /// Returns the first layout with exactly amount slots. Otherwise it logs a warning and
        /// falls back to the first entry, which throws if the list is empty.
        /// </summary>
        protected MenuLayout _findLayout(List<MenuLayout> listToIterate, int amount)
        {
            for (int kCnt = 0; kCnt < listToIterate.Count; kCnt++)
            {
                MenuLayout layout = listToIterate[kCnt];
                if (layout.PrimarySlots.Length == amount)
                {
                    return layout;
                }
            }

            Debug.LogWarning("No proper codex layout set for the amount of buttons / stats trying to be displayed");
            return listToIterate[0];
        }

        /// <summary>
        /// Instantiates the tile prefab under StatParent, keeping its local values, moves it onto
        /// the slot at index when the layout has one, and activates it. Tiles beyond the slot count
        /// keep the prefab's own anchored position.
        /// </summary>
        protected GameObject _createStatControllerInLayout(int index, MenuLayout layoutToUse)
        {
            GameObject t_button = Instantiate(StatControllerPrefab);
            t_button.transform.SetParent(StatParent, false);

            if (index < layoutToUse.PrimarySlots.Length)
            {
                RectTransform buttonRect = t_button.GetComponent<RectTransform>();
                RectTransform layoutRect = layoutToUse.PrimarySlots[index].GetComponent<RectTransform>();

                buttonRect.anchoredPosition3D = layoutRect.anchoredPosition3D;
            }

            t_button.SetActive(true);

            return t_button;
        }

        protected void _setupStatPrefabsForUnits(CodexData codexData)
        {
            CodexDataUnit unitCodexData = (CodexDataUnit)codexData;

            // An OptionalLayout set on the data takes priority over the count-based search.
            MenuLayout layoutToUse = unitCodexData.OptionalLayout;
            if (layoutToUse == null)
            {
                layoutToUse = _findLayout(StatLayouts, unitCodexData.StatsToShow.Count);
            }
            // The card lookup uses the sheet name of the level-0 battle stats, so BattleStats must
            // have at least one entry.
            ChooserWidgetElementData data = GameplayDataManager.Instance.Data.GetCardByName(unitCodexData.UnitStats.BattleStats[0].GoogleSheetUnitName).Data;
            for (int kCnt = 0; kCnt < unitCodexData.StatsToShow.Count; kCnt++)
            {
                CodexStatController statController = _createStatControllerInLayout(kCnt, layoutToUse).GetComponent<CodexStatController>();
                // Level 0 supplies the main value shown on the tile.
                Units.Data.UnitBattleStats stats = unitCodexData.UnitStats.BattleStats[0];

                CodexDataUnit.Stats stat = unitCodexData.StatsToShow[kCnt].Stat;
                CodexDataUnit.Stats mixStat = unitCodexData.StatsToShow[kCnt].SecondMixStat;

                statController.SetStatTitle(unitCodexData.StatsToShow[kCnt].Title);
                // A second stat other than NONE turns the value into "first/second" text, so 10
                // and 5 show as "10/5". That text is built with float.ToString, not the codex
                // number format.
                if (mixStat != CodexDataUnit.Stats.NONE)
                {
                    float firstStat = CodexState.GetStatValue(stat, stats, data, 0, null);
                    float secondStat = CodexState.GetStatValue(mixStat, stats, data, 0, null);
                    statController.SetStatValue(firstStat.ToString() + "/" + secondStat.ToString());
                }
                else
                {
                    statController.SetStatValue(CodexState.GetStatValue(stat, stats, data, 0, null), false);
                }
                // Only switches the highlight object on; the star view itself is toggled by
                // CodexStatController.LevelHighlightToggled.
                if (unitCodexData.StatsToShow[kCnt].ShowLevels)
                {
                    statController.LevelHighlight.SetActive(true);
                }

                // Levels after the first fill the star slots: with three BattleStats, level 1 goes
                // to slot 0 and level 2 to slot 1. MaxReserve never gets per-level values.
                if (unitCodexData.UnitStats.BattleStats.Count > 1 && stat != CodexDataUnit.Stats.MaxReserve)
                {
                    for (int cnt = 1; cnt < unitCodexData.UnitStats.BattleStats.Count; cnt++)
                    {
                        Units.Data.UnitBattleStats stats1 = unitCodexData.UnitStats.BattleStats[cnt];
                        // The level index cnt is passed along with that level's stats.
                        float firstStat = CodexState.GetStatValue(stat, stats1, data, cnt, null);
                        if (mixStat != CodexDataUnit.Stats.NONE)
                        {
                            float secondStat = CodexState.GetStatValue(mixStat, stats1, data, cnt, null);
                            statController.SetLevelValue(firstStat.ToString() + "/" + secondStat.ToString(), cnt - 1);
                        }
                        else
                        {
                            statController.SetLevelValue(firstStat, cnt - 1);
                        }
                    }
                }
            }
        }

        protected void _setupStatPrefabsForSpells(CodexData codexData)
        {
            CodexDataSpell spellCodexData = (CodexDataSpell)codexData;

            // Same layout rule as for units: OptionalLayout first, then a match on the StatsToShow
            // count.
            MenuLayout layoutToUse = spellCodexData.OptionalLayout;
            if (layoutToUse == null)
            {
                layoutToUse = _findLayout(StatLayouts, spellCodexData.StatsToShow.Count);
            }

            // The card is found by the sheet name of the spell prefab.
            ChooserWidgetElementData data = GameplayDataManager.Instance.Data.GetCardByName(spellCodexData.SpellPrefab.GoogleSheetSpellName).Data;
            for (int kCnt = 0; kCnt < spellCodexData.StatsToShow.Count; kCnt++)
            {
                CodexStatController statController = _createStatControllerInLayout(kCnt, layoutToUse).GetComponent<CodexStatController>();

                CodexDataSpell.Stats stat = spellCodexData.StatsToShow[kCnt].Stat;

                statController.SetStatTitle(spellCodexData.StatsToShow[kCnt].Title);
                // A spell with InfiniteUses shows a TextMeshPro sprite tag instead of a number for
                // its Uses stat. Every other stat goes through GetStatValue.
                if (spellCodexData.InfiniteUses && stat == CodexDataSpell.Stats.Uses)
                {
                    statController.SetStatValue(@"<sprite=0 tint=1>");
                }
                else
                {
                    // Spells have no levels, so only SetStatValue is called and the star slots are
                    // not written.
                    statController.SetStatValue(CodexState.GetStatValue(stat, spellCodexData.SpellPrefab, data), false);
                }
            }
        }
    }
}
