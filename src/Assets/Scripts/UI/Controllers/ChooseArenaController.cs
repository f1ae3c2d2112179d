/*
 * Turns clicks on three faction buttons and a random button into one OnArenaChosen event that
 * carries a Faction. Awake wires each assigned button to a private handler. The random path asks
 * FactionInfoList for a random faction map and raises that map's faction. InitAutoPress lets an
 * AutoPressController on the same object trigger the random choice without user input.
 */
using UnityEngine.UI;
using UnityEngine;

namespace RALRENOR.UI.Controllers
{
    public class ChooseArenaController : Controller
    {
        /// <summary>
        /// Subscribers receive only the chosen faction, not the map it came from.
        /// </summary>
        public delegate void ArenaChosenHandler(Faction faction);

        public Button HumanButton;
        public Button UndeadButton;
        public Button DemonButton;
        public Button RandomButton;

        public FactionInfoList FactionInfoList;

        public event ArenaChosenHandler OnArenaChosen;

        public override void Awake()
        {
            base.Awake();

            // Buttons left unassigned in the inspector are skipped, so a screen may leave out any
            // of them.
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
        /// Needs an AutoPressController on this GameObject, because GetComponent is used without a
        /// null check. Registering _randomPressed makes an automatic press behave exactly like the
        /// random button. The component is returned so the caller can configure it further.
        /// </summary>
        public AutoPressController InitAutoPress()
        {
            AutoPressController autoPress = GetComponent<AutoPressController>();
            autoPress.RegisterActionToRun(_randomPressed);

            return autoPress;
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
            // The event is raised only when someone has subscribed; with no subscribers the press
            // does nothing.
            if (OnArenaChosen != null)
            {
                OnArenaChosen(Faction.Human);
            }
        }

        private void _undeadChosen()
        {
            if (OnArenaChosen != null)
            {
                OnArenaChosen(Faction.Undead);
            }
        }

        private void _demonChosen()
        {
            if (OnArenaChosen != null)
            {
                OnArenaChosen(Faction.Demon);
            }
        }

        private void _randomPressed()
        {
            // Only the Faction of whatever map FactionInfoList picks is forwarded, so the arena
            // follows the faction of that map.
            FactionInfoList.FactionMap map = FactionInfoList.GetRandomFactionMap(Faction.Invalid, Faction.Invalid, false);

            // Trigger our highest level OnArenaChosen event.
            if (OnArenaChosen != null)
            {
                OnArenaChosen(map.Faction);
            }
        }
    }
}
