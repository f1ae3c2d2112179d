/*
 * Asset form of the controller references, with separate pause controllers for multiplayer, trials
 * and skirmish, plus a voice settings entry. ControllerManager holds two of these, one for VR and
 * one for non-VR, and its Controllers property returns the one matching the platform setting. The
 * asset only stores references and runs no code.
 */
using Sirenix.OdinInspector;
using UnityEngine;

namespace RALRENOR.UI.Controllers
{
    public class ControllerProviderSO: ScriptableObject
    {
        public PauseController MultiplayerPauseController;
        public PauseController TrialsPauseController;
        public PauseController SkirmishPauseController;
        public Controller ViewControlsMenu;
        public ComfortSettingsController ComfortSettingsController;
        public QuitGameController QuitGameController;
        public VRPlayerUpAlarm VRPlayerAlarmController;
        public EndOfMatchController EndOfMatchController;
        public TheTrialsController TheTrialsController;
        public PlayersInArenaController PlayersInArenaController;
        public AudioSettingsController AudioSettingsController;
        public PlayerArenaProfileController PlayerArenaProfileController;
        public FriendInviteMenuController FriendInviteMenuController;
        public SettingsNavigationController SettingsNavigationControllerRealm;
        public SettingsNavigationController SettingsNavigationControllerArena;
        public LanguageSettingsController LanguageSettingsController;
        public CodexNavPageController CodexNavController;
        public CodexStatPageController UnitStatController;
        public CodexStatPageController SpellTowerStatController;
        public CodexInfoPageController CodexInfoPageController;
        public VoiceSettingsController VoiceSettingsController;
    }
}
