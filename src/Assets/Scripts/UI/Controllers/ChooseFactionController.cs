/*
 * Lets the user pick a faction for the active room's match and raises OnFactionChosen with the
 * result. On Awake it disables the buttons of factions that the MatchSettings of ActiveRoomState
 * do not allow, then wires each assigned button to a handler. The random button rebuilds the list
 * of allowed factions on every press and picks one of them uniformly, so it follows the same
 * settings as the locked buttons. InitAutoPress hooks that random choice to an
 * AutoPressController.
 */
using RALRENOR.GameStates;
using UnityEngine.UI;
using UnityEngine;

namespace RALRENOR.UI.Controllers
{
    public class ChooseFactionController : Controller
    {
        public delegate void FactionChosenHandler(Faction faction);

        public Button HumanButton;
        public Button UndeadButton;
        public Button DemonButton;
        public Button RandomButton;
        public FactionInfoList FactionInfoList;
        public UIData UIData;

        /// <summary>
        /// Scratch buffer filled by _fillValidChoices. Only the first m_numValidChoices entries are
        /// current; any entries beyond that count are left over from an earlier fill.
        /// </summary>
        private Faction[] m_validChoices = new Faction[8];
        private int m_numValidChoices;

        public event FactionChosenHandler OnFactionChosen;

        public override void Awake()
        {
            base.Awake();

            // Runs before the listeners are attached and reads ActiveRoomState.Instance, so that
            // state must already exist when this controller awakes.
            _lockFactions();

            if (HumanButton != null)
            {
                HumanButton.onClick.AddListener(_humanChosen);
            }

            if (UndeadButton != null)
            {
                UndeadButton.onClick.AddListener(_undeadChosen);
            }

            if (DemonButton != null)
            {
                DemonButton.onClick.AddListener(_demonChosen);
            }

            if (RandomButton != null)
            {
                RandomButton.onClick.AddListener(_randomPressed);
            }
        }

        /// <summary>
        /// Requires an AutoPressController on the same GameObject. An automatic press then takes
        /// the same filtered random path as the random button.
        /// </summary>
        public AutoPressController InitAutoPress()
        {
            AutoPressController autoPress = GetComponent<AutoPressController>();
            autoPress.RegisterActionToRun(_randomPressed);

            return autoPress;
        }

        /// <summary>
        /// Factions and buttons are paired by index in the order Human, Undead, Demon. The button
        /// of a disabled faction is made non-selectable, and nothing here re-enables a button. The
        /// whole pass is skipped when FactionInfoList is unassigned, even though the loop does not
        /// read it.
        /// </summary>
        private void _lockFactions()
        {
            if (FactionInfoList != null)
            {
                Faction[] factions = new Faction[] { Faction.Human, Faction.Undead, Faction.Demon };
                Button[] factionButtons = new Button[] { HumanButton, UndeadButton, DemonButton };

                for (int i = 0; i < factions.Length; ++i)
                {
                    Button button = factionButtons[i];
                    bool enable = ActiveRoomState.Instance.MatchSettings.IsUserFactionEnabled(factions[i]);

                    if (!enable)
                    {
                        UIUtil.DisableSelectable(button);
                    }
                }
            }
        }

        /// <summary>
        /// The count is reset first, so repeated calls overwrite the buffer instead of appending to
        /// it. Example: if only Human and Demon are enabled, slots 0 and 1 hold Human and Demon and
        /// m_numValidChoices is 2.
        /// </summary>
        private void _fillValidChoices()
        {
            m_numValidChoices = 0;

            if (FactionInfoList != null)
            {
                Faction[] factions = new Faction[] { Faction.Human, Faction.Undead, Faction.Demon };
                for (int i = 0; i < factions.Length; ++i)
                {
                    bool enable = ActiveRoomState.Instance.MatchSettings.IsUserFactionEnabled(factions[i]);

                    if (enable)
                    {
                        m_validChoices[m_numValidChoices] = factions[i];
                        ++m_numValidChoices;
                    }
                }
            }
        }

        protected override void _onShown()
        {
            // Do nothing so far...
        }

        protected override void _onHidden()
        {
            // Do nothing so far...
        }

        private void _humanChosen()
        {
            if (OnFactionChosen != null)
            {
                OnFactionChosen(Faction.Human);
            }
        }

        private void _undeadChosen()
        {
            if (OnFactionChosen != null)
            {
                OnFactionChosen(Faction.Undead);
            }
        }

        private void _demonChosen()
        {
            if (OnFactionChosen != null)
            {
                OnFactionChosen(Faction.Demon);
            }
        }

        private void _randomPressed()
        {
            // Choose a random valid faction.
            _fillValidChoices();
            // Random.Range with int arguments excludes the upper bound, so the index runs from 0
            // to m_numValidChoices - 1. With 2 valid choices it returns 0 or 1.
            Faction randomFaction = m_validChoices[Random.Range(0, m_numValidChoices)];

            // Trigger our highest level OnFactionChose event.
            if (OnFactionChosen != null)
            {
                OnFactionChosen(randomFaction);
            }
        }
    }
}
