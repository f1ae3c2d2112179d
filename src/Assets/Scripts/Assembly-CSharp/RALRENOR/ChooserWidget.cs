/*
 * Keeps a player's hand of card elements and shows it as a widget that moves through four states
 * (Opening, Open, Closing, Closed), with the per-state hooks dispatched each frame from Update.
 * UpdateHand clones prefabs from PlayerDeck according to the game phase: in Prepare, towers are
 * primary and traps secondary; in War, units are primary and major plus minor spells are
 * secondary. Selection moves by cycling, by slot number or by direct picks routed through
 * replaceable delegates, and each change is reported through OnItemSelected. In swap mode, a
 * second ChooserWidget held by a MercenaryWidget lists reserve cards; each swap exchanges entries
 * between PlayerDeck and that widget's deck and is recorded as a CardSwap with an undo button. On
 * non-master clients, unit level data arrives through NetworkManager and is cached per masked
 * entity type for the unit cards.
 */
#define RALRENOR_TRACE

using System;
using System.Collections.Generic;
using RALRENOR.AI;
using RALRENOR.GameModes.Trials;
using RALRENOR.GameStates;
using RALRENOR.Net;
using RALRENOR.Rules;
using UnityEngine;
using UnityEngine.Serialization;

namespace RALRENOR
{
    /// <summary>
    /// Abstract base: subclasses must supply the layout (UpdateActiveLayout,
    /// _setLayoutUnitsAndSpells), entering and leaving swap mode, opening the mercenary widget for
    /// a card, and undo button setup, and may override the state hooks and positioning hooks.
    /// </summary>
    public abstract class ChooserWidget : MonoBehaviour {
        // Identify the state the widget is in
        protected enum State {
            Opening,
            Open,
            Closing,
            Closed,
        }

        /// <summary>
        /// Decides which cards UpdateHand deals and which selections GetSpawnableSelection allows;
        /// while Waiting, Open does nothing and the hand stays empty.
        /// </summary>
        public enum GameState {
            Waiting,
            Prepare,
            War,
        }

        /// <summary>
        /// Reserves is the deck given to the mercenary widget when the match is not a Trials match;
        /// SwitchDeck(Faction) never picks it.
        /// </summary>
        public enum Deck {
            Human,
            Undead,
            Demon,
            Reserves
        }

        /// <summary>
        /// Records which list m_selectedCardIndex points into after a selection is resolved.
        /// </summary>
        protected enum CardOrder {
            Primary,
            Secondary,
            NumCardTypes
        }

        /// <summary>
        /// UpdateHand passes skipAudio true when it picks the opening card, so the automatic first
        /// selection can be told apart from one the player made.
        /// </summary>
        public delegate void ItemSelectedhandler( ChooserWidgetElement itemChosen, bool skipAudio = false );
        public event ItemSelectedhandler OnItemSelected;

        /// <summary>
        /// Raised by UpdateHand once the new lists are built and the first card is selected.
        /// </summary>
        public delegate void CardsUpdatedHandler(List<ChooserWidgetElement> primaryCards, List<ChooserWidgetElement> secondaryCards);
        public event CardsUpdatedHandler OnCardsUpdated;

        /// <summary>
        /// Usually the same list object as one of the m_current lists; in War, SecondaryCards is a
        /// separate combined list of major then minor spells. Both are null until the first hand is
        /// dealt.
        /// </summary>
        public List<ChooserWidgetElement> PrimaryCards { get; set; }
        public List<ChooserWidgetElement> SecondaryCards { get; set; }

        /// <summary>
        /// Set by subclasses through SwitchSwapMode. While true, ClearHandNormal also destroys
        /// major spells, the selection marker stays hidden, and entering Closed rebuilds the hand
        /// and clears the flag.
        /// </summary>
        public bool InSwapMode { get; protected set; }
        /// <summary>
        /// When set through SwitchDeck(Deck), this is an Instantiate clone of the repository's
        /// list, so swaps and filters change the clone and not the repository object.
        /// </summary>
        public CardList PlayerDeck { get; private set; }

        public Light LightSource;
#pragma warning disable 0649
        /// <summary>
        /// Cloned once in Awake into a single shared highlight marker, which is moved under
        /// whichever card is highlighted.
        /// </summary>
        [FormerlySerializedAs("PFB_CardHighlight")]
        public GameObject CardHighlightPrefab;
        /// <summary>
        /// Cloned once in Awake into the shared selection marker that _showCardSelected parents
        /// under the selected card.
        /// </summary>
        [FormerlySerializedAs("PFB_CardSelected")]
        public GameObject CardSelectedPrefab;

        /// <summary>
        /// Parent of every instantiated card; cards keep their prefab local transform because
        /// worldPositionStays is false.
        /// </summary>
        public Transform WidgetCardContainer;
        public bool IsMercenaryWidget;
        /// <summary>
        /// Prefab that CreateMercenaryWidget instantiates; it must carry a MercenaryWidget
        /// component.
        /// </summary>
        public GameObject SwapWidget;
        public GameObject UnitSwapButton;
        public TMPro.TMP_Text UnitSwapButtonText;
        public GameObject UndoSwapButtonPrefab;
        /// <summary>
        /// Applied to every new card through SetVisualScale in _instantiateCards.
        /// </summary>
        public Vector3 VisualScale;
        /// <summary>
        /// Copied into m_background in Awake and toggled by _setVisibility without a null check, so
        /// it must be assigned.
        /// </summary>
        public GameObject Background;

        /// <summary>
        /// Title and arrow objects are null-checked before they are shown or hidden, but
        /// SetWidgetTitle writes to WidgetTitleText unguarded.
        /// </summary>
        [Header("For Merc Widget")]
        public GameObject WidgetTitle;
        public TMPro.TMP_Text WidgetTitleText;
        public Vector3 WidgetTitleExtraOffset;
        public GameObject SwapArrow;
        public TMPro.TMP_Text SwapArrowText;
#pragma warning restore 0649

        /// <summary>
        /// Open clears this and Close sets it again.
        /// </summary>
        protected bool m_repositionWidget = true;
        protected List<ChooserWidgetElement> m_currentTowers = new List<ChooserWidgetElement>();
        protected List<ChooserWidgetElement> m_currentTraps = new List<ChooserWidgetElement>();
        protected List<ChooserWidgetElement> m_currentUnits = new List<ChooserWidgetElement>();
        /// <summary>
        /// Major spells outlive an UpdateHand in War while this list is non-empty. It is emptied
        /// only by SwitchDeck, ClearSpells, or ClearHandNormal in swap mode.
        /// </summary>
        protected List<ChooserWidgetElement> m_currentSpellsMajor = new List<ChooserWidgetElement>();
        protected List<ChooserWidgetElement> m_currentSpellsMinor = new List<ChooserWidgetElement>();
        /// <summary>
        /// Cards polled every frame by _updateStateShared until population is free; each phase
        /// signal clears the list.
        /// </summary>
        protected List<ChooserWidgetElement> m_cardsWaitingForPopCap = new List<ChooserWidgetElement>();

        protected State m_currentState;
        protected GameState m_currentGameState;
        protected CardOrder m_currentCardOrder;
        /// <summary>
        /// Chooses the list CycleForward and CycleBackward walk: true for PrimaryCards, false for
        /// SecondaryCards.
        /// </summary>
        protected bool m_cyclingPrimary;

        /// <summary>
        /// Must be set before any hand is dealt, because _instantiateCards hands it to every card
        /// and UpdateHand uses it to register card instances.
        /// </summary>
        protected IChooserWidgetProvider m_dataProvider;

        /// <summary>
        /// These three hooks get their defaults in Awake and are invoked without null checks, so a
        /// replacement must never be null.
        /// </summary>
        public Action<ChooserWidgetElement> OnSelectCard;
        public Action OnEnterStateClosing;
        public Action OnClearHand;

        protected ChooserWidgetElement m_selectedCard;
        protected ChooserWidgetElement m_highlightedCard;

        protected GameObject m_background;
        /// <summary>
        /// Index into the list named by m_cyclingPrimary. It is -1 after a clear, so the next
        /// CycleForward lands on index 0.
        /// </summary>
        protected int m_selectedCardIndex;

        protected GameObject m_cardHighlightVisual;
        protected GameObject m_cardSelectVisual;

        protected AudioSource m_audioSource;

        /// <summary>
        /// Latest (level, progress) per masked EntityType from the network callback, kept so that
        /// units instantiated later can be updated when the widget opens in War.
        /// </summary>
        protected Dictionary<EntityType, KeyValuePair<int, float>> m_cachedLevelStats = new Dictionary<EntityType, KeyValuePair<int, float>>();

        /// <summary>
        /// Created lazily by CreateMercenaryWidget; its Widget is a second ChooserWidget showing
        /// reserve cards, and the swap-mode paths use it without checking for null.
        /// </summary>
        protected MercenaryWidget m_mercenaryWidget;

        /// <summary>
        /// At most one record per (card type, player deck index) pair, as SwapSelectedCards updates
        /// or removes an existing record instead of adding a second one. SignalWar empties it but
        /// leaves the decks as swapped.
        /// </summary>
        protected List<CardSwap> m_cardSwaps;

        /// <summary>
        /// The widget starts in Closed without running _enterStateClosed, so nothing is hidden or
        /// rebuilt at startup.
        /// </summary>
        protected virtual void Awake() {
            m_currentState = State.Closed;
            m_currentGameState = GameState.Waiting;
            m_currentCardOrder = CardOrder.Primary;
            m_cyclingPrimary = true;

            _positionLightSource();

            m_background = Background;

            // Both markers are DontDestroyOnLoad roots that survive scene loads while detached,
            // which is why OnDestroy destroys them explicitly.
            m_cardHighlightVisual = Instantiate(CardHighlightPrefab);
            DontDestroyOnLoad(m_cardHighlightVisual);
            m_cardHighlightVisual.SetActive(false);
            m_cardHighlightVisual.transform.position = Vector3.zero;
            m_cardHighlightVisual.transform.localScale = Vector3.one;

            m_cardSelectVisual = Instantiate(CardSelectedPrefab);
            DontDestroyOnLoad(m_cardSelectVisual);
            m_cardSelectVisual.SetActive(false);

            m_cardSwaps = new List<CardSwap>();

            m_audioSource = GetComponent<AudioSource>();

            // Default behaviours; subclasses or owners can swap these delegates to change
            // clearing, closing and selection without overriding.
            OnClearHand = ClearHandNormal;
            OnEnterStateClosing = _enterStateClosing;
            OnSelectCard = SelectCardNormal;
        }

        protected void Start()
        {
            // Level data is only listened for on non-master clients outside the unit viewer,
            // matching _updateCardLevelVisuals(card), which also does nothing on the master
            // client.
            if (!PhotonNetwork.isMasterClient && !UnitViewerState.InUnitViewer && NetworkManager.Instance)
            {
                NetworkManager.Instance.RegisterLevelDataUpdate(_updateCardLevelVisuals);
            }
        }

        protected void OnDestroy()
        {
            // The markers are DontDestroyOnLoad objects, so they have to be destroyed here or they
            // would outlive the widget.
            Destroy(m_cardHighlightVisual.gameObject);
            Destroy(m_cardSelectVisual.gameObject);

            NetworkManager.Instance.RemoveLevelDataUpdate(_updateCardLevelVisuals);
        }

        protected virtual void Update() {
            // Population polling runs in every state before the state-specific hook, so waiting
            // cards are released even while the widget is closed.
            _updateStateShared();

            switch ( m_currentState ) {
                case State.Closed:
                    _updateStateClosed();
                    break;

                case State.Closing:
                    _updateStateClosing();
                    break;

                case State.Open:
                    _updateStateOpen();
                    break;

                case State.Opening:
                    _updateStateOpening();
                    break;

                default:
                    Debug.LogError( "Attempting to update unknown state" );
                    break;
            }
        }

        public virtual void SetDataProvider( IChooserWidgetProvider dataProvider ) {
            m_dataProvider = dataProvider;
        }

        /// <summary>
        /// In Waiting this returns without changing state. _goToState does not compare states, so
        /// calling it while already Opening reruns the Opening exit and enter hooks.
        /// </summary>
        public void Open(Vector3 position) {
            if(m_currentGameState == GameState.Waiting)
                return;

            _goToState(State.Opening);
            m_repositionWidget = false;
        }

        public void Close() {
            // A widget that is already Closed or Closing is left alone, so the closing hooks and
            // the mercenary widget close run only once per close.
            if( !IsClosedOrClosing() ) {
                _goToState( State.Closing );
                if(m_mercenaryWidget != null){
                    m_mercenaryWidget.Widget.Close();
                }

                _hideUndoSwapButtons();

                m_repositionWidget = true;
            }
        }

        public bool IsClosed() {
            return m_currentState == State.Closed;
        }

        public bool IsClosedOrClosing() {
            return m_currentState == State.Closed || m_currentState == State.Closing;
        }

        /// <summary>
        /// The phase signals only change m_currentGameState and clear the population wait list; the
        /// hand is not rebuilt until UpdateHand is called.
        /// </summary>
        public virtual void SignalRoundOver() {
            m_cardsWaitingForPopCap.Clear();

            m_currentGameState = GameState.Waiting;
        }

        public virtual void SignalPrepareForWar() {
            m_cardsWaitingForPopCap.Clear();

            m_currentGameState = GameState.Prepare;
        }

        public virtual void SignalWar() {
            m_cardsWaitingForPopCap.Clear();

            m_currentGameState = GameState.War;

            // Only the undo buttons and records are dropped here; the swapped cards stay in both
            // decks for the war.
            _clearSwappedCards();
        }

        /// <summary>
        /// Destroys each record's undo button before clearing the list, so no button is left
        /// without a record to undo.
        /// </summary>
        private void _clearSwappedCards(){
            for(int i = 0; i < m_cardSwaps.Count; i++){
                m_cardSwaps[i].DestroyUndoButton();
            }

            m_cardSwaps.Clear();
        }

        public void SwitchDeck(Deck newDeck, List<ChooserWidgetElementData> includeFilter = null, List<ChooserWidgetElementData> excludeFilter = null, bool updateHand = true){
            var deckRepository = DeckRepository.Instance;

            // The CardList overload assigns PlayerDeck again with the same clone, then filters and
            // deals from it.
            PlayerDeck = _createPlayerDeck(deckRepository, newDeck);

            SwitchDeck(PlayerDeck, includeFilter, excludeFilter, updateHand);
        }

        /// <summary>
        /// Major spells are destroyed first because UpdateHand in War reuses a non-empty major
        /// spell list; emptying it makes the next deal take major spells from the new deck.
        /// </summary>
        public void SwitchDeck(CardList cardList, List<ChooserWidgetElementData> includeFilter = null, List<ChooserWidgetElementData> excludeFilter = null, bool updateHand = true)
        {
            int count; 
            
            count = m_currentSpellsMajor.Count;
            for (int i = 0; i < count; ++i)
            {
                Destroy( m_currentSpellsMajor[ i ].gameObject );
            }

            m_currentSpellsMajor.Clear();

            PlayerDeck = cardList;

            PlayerDeck.Filter(includeFilter, excludeFilter);

            // The widget is closed before the new hand is dealt, so a hand built for a different
            // deck is never left on screen.
            Close();

            if(updateHand){
                UpdateHand();
            }
        }

        /// <summary>
        /// An unrecognised value logs a warning and falls back to a Human deck clone instead of
        /// throwing.
        /// </summary>
        private static CardList _createPlayerDeck(DeckRepository deckRepository, Deck deckFaction)
        {
            switch (deckFaction)
            {
                case Deck.Human:
                    return Instantiate(deckRepository.HumanCardList);
                case Deck.Undead:
                    return Instantiate(deckRepository.UndeadCardList);
                case Deck.Demon:
                    return Instantiate(deckRepository.DemonCardList);
                case Deck.Reserves:
                    return Instantiate(deckRepository.ReservesCardList);
                default:
                    Debug.LogWarning("Unknown deck type. Using human tower cards");
                    return Instantiate(deckRepository.HumanCardList);
            }
        }

        /// <summary>
        /// Turns the Visuals component of every card in both lists on or off; when turning off,
        /// each card also gets GamePaused.
        /// </summary>
        public void ToggleRaycastEnabled(bool enabled)
        {
            _setVisualsEnabled(PrimaryCards, enabled);
            _setVisualsEnabled(SecondaryCards, enabled);
        }

        private static void _setVisualsEnabled(List<ChooserWidgetElement> cards, bool enabled)
        {
            if (cards != null)
            {
                foreach (var item in cards)
                {
                    // Unity's bool check skips entries whose objects have been destroyed, as well
                    // as cards without Visuals.
                    if (item && item.Visuals)
                    {
                        item.Visuals.enabled = enabled;

                        if (!enabled)
                        {
                            item.Visuals.GamePaused();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Filters the existing PlayerDeck object again, then closes the widget and deals a new
        /// hand.
        /// </summary>
        public void FilterCurrentDeck(List<ChooserWidgetElementData> includeFilter, List<ChooserWidgetElementData> excludeFilter = null)
        {
            SwitchDeck(PlayerDeck, includeFilter, excludeFilter);
        }

        /// <summary>
        /// Only the three playable factions map to decks; anything else throws
        /// ArgumentOutOfRangeException instead of falling back.
        /// </summary>
        public void SwitchDeck(Faction faction)
        {
            RALRENORDebug.Trace("SwitchDeck:" + faction);
            switch (faction)
            {
                case Faction.Human:
                    SwitchDeck(Deck.Human);
                    break;
                case Faction.Undead:
                    SwitchDeck(Deck.Undead);
                    break;
                case Faction.Demon:
                    SwitchDeck(Deck.Demon);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("faction", faction, null);
            }
        }

        public void UpdateHand() {
            // Goes through the OnClearHand delegate, so a replacement clearing routine also runs
            // here.
            ClearHand();

            switch ( m_currentGameState ) {
                // Waiting deals no cards: the selection is reset to null and index -1, listeners
                // get null, and the method returns before layout, caching and events.
                case GameState.Waiting:
                    m_selectedCard = null;
                    m_selectedCardIndex = -1;
                    if( OnItemSelected != null ) {
                        OnItemSelected(m_selectedCard);
                    }
                    return;

                case GameState.Prepare:
                    m_currentTowers = _instantiateCards( _getTowerCards() );
                    m_currentTraps = _instantiateCards( _getTrapCards() );
                    PrimaryCards = m_currentTowers;
                    SecondaryCards = m_currentTraps;
                break;

                case GameState.War:
                    m_currentUnits = _instantiateCards( _getUnitCards() );
                    // An existing major spell list is kept as it is; only an empty one is dealt
                    // again from the deck.
                    m_currentSpellsMajor = m_currentSpellsMajor.Count == 0 ? _instantiateCards( _getSpellCardsMajor() ) : m_currentSpellsMajor;
                    m_currentSpellsMinor = _instantiateCards( _getSpellCardsMinor() );

                    // A new combined list, major spells first, so slot numbers and cycling in the
                    // secondary list reach majors before minors.
                    var allSpells = new List<ChooserWidgetElement>();
                    allSpells.AddRange( m_currentSpellsMajor );
                    allSpells.AddRange( m_currentSpellsMinor );

                    PrimaryCards = m_currentUnits;
                    SecondaryCards = allSpells;
                break;

                default:
                    Debug.LogWarning( "Unknown game state.  Cannot update hand" );
                    return;
            }

            // The subclass lays out the new lists before cards are registered and the first card
            // is selected.
            UpdateActiveLayout();

            //cache cards
            m_dataProvider.GetCardInstanceList().AddCards(PrimaryCards, m_dataProvider);
            m_dataProvider.GetCardInstanceList().AddCards(SecondaryCards, m_dataProvider);

            // OnRoundStart is called only when a Prepare hand is dealt, after both lists have been
            // added to the card instance list.
            if (m_currentGameState == GameState.Prepare)
            {                
                m_dataProvider.GetCardInstanceList().OnRoundStart();
            }

            m_currentCardOrder = CardOrder.Primary;
            m_cyclingPrimary = true;
            // PrimaryCards[0] is read without a bounds check, so every phase that reaches this
            // point needs at least one primary card.
            m_selectedCardIndex = 0;
            m_selectedCard = PrimaryCards[ m_selectedCardIndex ];

            // In Prepare with traps present, the first trap is selected and cycling starts in the
            // secondary list; for example, 4 towers and 2 traps select trap 0. Otherwise the first
            // primary card is selected.
            if( m_currentGameState == GameState.Prepare && SecondaryCards.Count > 0 ) {
                m_selectedCard = SecondaryCards[m_selectedCardIndex];
                m_currentCardOrder = CardOrder.Secondary;
                m_cyclingPrimary = false;
            } else {
                m_selectedCard = PrimaryCards[m_selectedCardIndex];
                m_currentCardOrder = CardOrder.Primary;
                m_cyclingPrimary = true;
            }

            // skipAudio is true because this selection is automatic and not a player action.
            if( OnItemSelected != null ) {
                OnItemSelected( m_selectedCard, skipAudio: true );
            }

            if (OnCardsUpdated != null)
            {
                OnCardsUpdated(PrimaryCards, SecondaryCards);
            }

            FinishHandUpdate();
        }

        /// <summary>
        /// Recharge visuals are set first and lock visuals second; subclasses overriding this can
        /// add steps after the new hand is in place.
        /// </summary>
        public virtual void FinishHandUpdate()
        {
            _setRechargeVisuals(PrimaryCards);
            _setRechargeVisuals(SecondaryCards);

            _disableLockedCards(PrimaryCards);
            _disableLockedCards(SecondaryCards);
        }

        void _setRechargeVisuals(List<ChooserWidgetElement> list)
        {
            if (list != null)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    // Before the war begins, no card shows recharge visuals; after it begins, only
                    // spells do.
                    if(m_dataProvider.WarBegun()){
                        list[i].Visuals.SetRechargeVisuals(list[i].IsSpell());
                    }
                    else{
                        list[i].Visuals.SetRechargeVisuals(false);
                    }
                }
            }
        }

        /// <summary>
        /// Only applies the locked look; unlocked cards are left unchanged.
        /// </summary>
        void _disableLockedCards(List<ChooserWidgetElement> list)
        {
            if (list != null)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    if (list[i].IsCardLocked())
                    {
                        list[i].LockCardVisually();
                    }
                }
            }
        }

        //This is only used in 1v1 and Elimination modes, otherwise we're using UpdateHand()
        public void SetHandToUnitsAndSpells(){
            ClearHand();

            m_currentUnits = _instantiateCards( _getUnitCards() );
            m_currentSpellsMajor = _instantiateCards( _getSpellCardsMajor() );
            m_currentSpellsMinor = _instantiateCards( _getSpellCardsMinor() );

            var allSpells = new List<ChooserWidgetElement>();
            allSpells.AddRange( m_currentSpellsMajor );
            allSpells.AddRange( m_currentSpellsMinor );

            PrimaryCards = m_currentUnits;
            SecondaryCards = allSpells;

            _setLayoutUnitsAndSpells();

            //cache cards
            m_dataProvider.GetCardInstanceList().AddCards(PrimaryCards, m_dataProvider);
            m_dataProvider.GetCardInstanceList().AddCards(SecondaryCards, m_dataProvider);

            _setupUndoSwapButtons();
            _flagUnswappableCards();

            FinishHandUpdate();
        }

        /// <summary>
        /// Each record's slot in PlayerDeck now holds the swapped-in card, which is matched by Data
        /// to its on-screen copy. Only unit swaps with a visible copy get an undo button placed on
        /// that copy.
        /// </summary>
        public void _setupUndoSwapButtons(){
            for(int i = 0; i < m_cardSwaps.Count; i++){
                CardSwap cardSwap = m_cardSwaps[i];
                ChooserWidgetElement card = PlayerDeck.GetCardListForType(cardSwap.CardType)[cardSwap.SwapIndex];
                ChooserWidgetElement visualCard = _getVisualCard(card);

                if(visualCard && cardSwap.CardType == CardType.Unit){
                    _setupUndoSwapButton(cardSwap);
                    cardSwap.PositionUndoButton(visualCard);
                }
            }
        }

        //finds out if card type has been swapped and if so - flags the other options as unswappable and inavailable
        protected void _flagUnswappableCards(){
            bool hasUnitSwap = HasSwappedCardType(CardType.Unit);
            bool hasMinorSwap = HasSwappedCardType(CardType.MinorSpell);
            bool hasMajorSwap = HasSwappedCardType(CardType.MajorSpell);

            if(PrimaryCards != null){
                for(int i = 0; i < PrimaryCards.Count; i++){
                    PrimaryCards[i].IgnoreAvailabilityUpdate = true;

                    //if a unit has been swapped, pause the kami buttons
                    if(hasUnitSwap){
                        PrimaryCards[i].DisableSwap = true;
                        PrimaryCards[i].Visuals.ToggleDisabledAppearance(true);
                    }
                }
            }

            if(SecondaryCards != null){
                for(int i = 0; i < SecondaryCards.Count; i++){
                    SecondaryCards[i].IgnoreAvailabilityUpdate = true;
                    if(SecondaryCards[i].Data.CardType == CardType.MinorSpell && hasMinorSwap){
                        SecondaryCards[i].DisableSwap = true;
                        SecondaryCards[i].Visuals.ToggleDisabledAppearance(true);

                    }else if(SecondaryCards[i].Data.CardType == CardType.MajorSpell && hasMajorSwap){
                        SecondaryCards[i].DisableSwap = true;
                        SecondaryCards[i].Visuals.ToggleDisabledAppearance(true);
                    }
                }
            }

            // Example: with 5 units and slot 2 swapped, four units end up greyed out and the
            // swapped-in unit stays selectable. _getVisualCard must find each record's card here,
            // because its result is used without a null check.
            for(int i = 0; i < m_cardSwaps.Count; i++){
                ChooserWidgetElement visualCard = _getVisualCard(m_cardSwaps[i].Card);
                visualCard.DisableSwap = false;
                visualCard.Visuals.ToggleDisabledAppearance(false);
            }
        }

        //if a swap has occurred in the passed in card type, return true
        public bool HasSwappedCardType(CardType type){
            // Linear scan over the records; true as soon as one record has the requested type.
            for(int i = 0; i < m_cardSwaps.Count; i++){
                if(m_cardSwaps[i].CardType == type){
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Deck entries and hand entries are different objects, so they are matched by their shared
        /// Data reference. PrimaryCards is searched first, and the result is null if neither list
        /// matches.
        /// </summary>
        protected ChooserWidgetElement _getVisualCard(ChooserWidgetElement card){
            for(int j = 0; j < PrimaryCards.Count; j++){
                if(PrimaryCards[j].Data == card.Data){
                    return PrimaryCards[j];
                }
            }

            for(int k = 0; k < SecondaryCards.Count; k++){
                if(SecondaryCards[k].Data == card.Data){
                    return SecondaryCards[k];
                }
            }

            return null;
        }

        public void HighlightCard( ChooserWidgetElement card ) {
            // Highlighting the card that is already highlighted changes nothing. Otherwise the
            // previous card is told it lost the highlight before the new one is told it has it.
            if( card == m_highlightedCard ) {
                return;
            }

            if( m_highlightedCard != null ) {
                m_highlightedCard.SignalHighlighted( false );
            }else{
                card.SignalHighlighted(false);
            }

            m_highlightedCard = card;

            if( m_highlightedCard != null ) {
                m_highlightedCard.SignalHighlighted( true );
            }
        }
        
        public void SignalWaitingForPopCap( ChooserWidgetElement card ) {
            // Duplicates are ignored so a card is released and signalled only once.
            if( !m_cardsWaitingForPopCap.Contains( card ) ) {
                m_cardsWaitingForPopCap.Add( card );
            }
        }

        //Only returns active cards, meaning you can select any card, even if you can't play it, but only once in war.  This is for card info.
        public ChooserWidgetElement GetActiveSelection() {
            return m_selectedCard;
        }

        //Returns the current card selected but only if you can spawn it right now, else will return null, meaning if you select a unit when spells are layed out, you can't spawn it
        public ChooserWidgetElement GetSpawnableSelection() {
            // too hard to actually get these cards, so return nothing and ignore the spawns
            if( m_selectedCard != null && !UnitViewerState.InUnitViewer) {
                // Outside the unit viewer, towers and traps can be spawned only in Prepare and
                // units and spells only in War; for example, a tower selected during War returns
                // null.
                if( m_currentGameState != GameState.Prepare && ( m_selectedCard.IsTower() || m_selectedCard.IsTrap() ) ) {
                    return null;
                }

                if( m_currentGameState != GameState.War && ( m_selectedCard.IsUnit() || m_selectedCard.IsSpell() ) ) {
                    return null;
                }
            }

            return m_selectedCard;
        }

        public AudioSource GetAudioSource() {
            return m_audioSource;
        }

        /// <summary>
        /// Subclasses can return true to block spawning; the base never does.
        /// </summary>
        public virtual bool IsSpawnLocked() {
            return false;
        }

        /// <summary>
        /// Each getter returns a new array of the deck's prefabs. Without a PlayerDeck it reads the
        /// repository's Human list directly, not a clone.
        /// </summary>
        private ChooserWidgetElement[] _getTowerCards() {
            if(PlayerDeck)
            {
                return PlayerDeck.TowerCards.ToArray();
            }

            Debug.LogWarning("Something went wrong and player deck isn't set, using Humans");
            return DeckRepository.Instance.HumanCardList.TowerCards.ToArray();
        }

        private ChooserWidgetElement[] _getTrapCards() {
            if (PlayerDeck)
            {
                return PlayerDeck.TrapCards.ToArray();
            }

            Debug.LogWarning("Something went wrong and player deck isn't set, using Humans");
            return DeckRepository.Instance.HumanCardList.TrapCards.ToArray();
        }

        private ChooserWidgetElement[] _getUnitCards() {
            if (PlayerDeck)
            {
                return PlayerDeck.UnitCards.ToArray();
            }

            Debug.LogWarning("Something went wrong and player deck isn't set, using Humans");
            return DeckRepository.Instance.HumanCardList.UnitCards.ToArray();
        }

        private ChooserWidgetElement[] _getSpellCardsMajor() {
            if(PlayerDeck)
            {
                return PlayerDeck.MajorSpellCards.ToArray();
            }

            Debug.LogWarning("Something went wrong and player deck isn't set, using Humans");
            return DeckRepository.Instance.HumanCardList.MajorSpellCards.ToArray();
        }

        private ChooserWidgetElement[] _getSpellCardsMinor() {
            if (PlayerDeck)
            {
                return PlayerDeck.MinorSpellCards.ToArray();
            }

            Debug.LogWarning("Something went wrong and player deck isn't set, using Humans");
            return DeckRepository.Instance.HumanCardList.MinorSpellCards.ToArray();
        }

        /***
         * Shared State Functions
         **/

        protected void _goToState( State newState ) {
            // The exit hook of the old state always runs before the state changes and the enter
            // hook of the new state runs after, even when both are the same.
            switch( m_currentState ) {
                case State.Closed:
                    _exitStateClosed();
                    break;
                case State.Closing:
                    _exitStateClosing();
                    break;
                case State.Open:
                    _exitStateOpen();
                    break;
                case State.Opening:
                    _exitStateOpening();
                    break;
                default:
                    Debug.LogWarning( "Attempting to exit unknown state" );
                    break;
            }

            m_currentState = newState;

            switch( m_currentState ) {
                case State.Closed:
                    _enterStateClosed();
                    break;
                case State.Closing:
                    // Closing is entered through a wrapper that invokes the OnEnterStateClosing
                    // delegate, so a replaced delegate changes what entering Closing does.
                    _onEnterStateClosing();
                    break;
                case State.Open:
                    _enterStateOpen();
                    break;
                case State.Opening:
                    _enterStateOpening();
                    break;
                default:
                    Debug.LogError( "Attempting to enter unknown state" );
                    break;
            }
        }

        private void _updateStateShared() {
            // Iterates backwards so RemoveAt does not shift entries that have not been checked
            // yet.
            for( int i = m_cardsWaitingForPopCap.Count - 1; i >= 0; i-- ) {
                if( m_cardsWaitingForPopCap[i].HasAvailablePopulation() ) {
                    m_cardsWaitingForPopCap[i].SignalHasPopulation();
                    m_cardsWaitingForPopCap.RemoveAt( i );
                }
            }
        }

        /***
         * Closed State.
         **/

        protected virtual void _enterStateClosed() {
            // The cards are hidden first. If swap mode was on, the hand is rebuilt while
            // InSwapMode is still true, so ClearHandNormal also destroys major spells and they are
            // dealt again before the flag is cleared.
            _setVisibility( false );
            if(InSwapMode){
                UpdateHand();
                InSwapMode = false;
            }
        }

        protected virtual void _updateStateClosed() { }

        protected virtual void _exitStateClosed() { }

        /***
         * Closing State
         **/

        private void _onEnterStateClosing()
        {
            OnEnterStateClosing();
        }

        /// <summary>
        /// Default target of OnEnterStateClosing; it tells every card in both lists that the widget
        /// is closing.
        /// </summary>
        protected virtual void _enterStateClosing() {
            if( PrimaryCards != null ) {
                for( int i = PrimaryCards.Count, j = 0; j < i; ++j ) {
                    PrimaryCards[j].SignalClosing();
                }
            }

            if( SecondaryCards != null ) {
                for( int i = SecondaryCards.Count, j = 0; j < i; ++j ) {
                    SecondaryCards[j].SignalClosing();
                }
            }
        }
        
        protected virtual void _updateStateClosing() { }

        protected virtual void _exitStateClosing() { }

        /***
         * Open State
         **/

        protected virtual void _enterStateOpen() { }

        protected virtual void _updateStateOpen() { }

        protected virtual void _exitStateOpen() { }

        /***
         * Opening State
         **/

        protected virtual void _enterStateOpening() {
            // When opening in War, each unit gets the cached level data for its type, covering
            // units dealt after the network update arrived.
            if( m_currentGameState == GameState.War ) {
                for( int i = m_currentUnits.Count, j = 0; j < i; ++j ) {
                    _updateCardLevelVisuals( m_currentUnits[ j ] );
                }
            }

            if(SwapArrowText)
            {
                // SetLocTerm sets the arrow text from a localisation term instead of a fixed
                // string.
                SwapArrowText.SetLocTerm("MNU_Swap");
            }
        }

        protected virtual void _updateStateOpening() { }

        protected void _exitStateOpening() { }

        /***
         * Shared Functions
         **/

        protected virtual void _setVisibility( bool visibility ) {
            if( PrimaryCards != null ) {
                for( int i = PrimaryCards.Count, j = 0; j < i; ++j ) {
                    PrimaryCards[j].gameObject.SetActive( visibility );
                }
            }

            if( SecondaryCards != null ) {
                for( int i = SecondaryCards.Count, j = 0; j < i; ++j ) {
                    SecondaryCards[j].gameObject.SetActive( visibility );
                }
            }

            if(SwapArrow){
                SwapArrow.SetActive(visibility);
            }

            if(WidgetTitle){
                WidgetTitle.SetActive(visibility);
            }

            m_background.SetActive( visibility );

            if( m_selectedCard && visibility ) {
                _showCardSelected();
                m_selectedCard.SignalSelected( true, true, true );
            }
        }
        
        /// <summary>
        /// Each prefab is cloned, scaled, given the provider and audio source, parented to the
        /// container and linked back to this widget. The returned list is new, and the caller is
        /// responsible for destroying the cards.
        /// </summary>
        protected List<ChooserWidgetElement> _instantiateCards(ChooserWidgetElement[] cards ) {
            int count = cards.Length;
            var newList = new List<ChooserWidgetElement>();

            for( int i = 0; i < count; ++i ) {
                var ele = Instantiate( cards[i] );

                // A null clone throws instead of leaving a gap in the hand.
                if( ele == null ) {
                    throw new Exception( "No chooser widget element on gizmo choice" );
                }

                ele.SetVisualScale( VisualScale );
                ele.SetDataProvider( m_dataProvider );
                ele.transform.SetParent( WidgetCardContainer, worldPositionStays: false );
                ele.SetAudioSource( m_audioSource );
                ele.Visuals.SetWidget(this);

                newList.Add( ele );
            }

            return newList;
        }

         /// <summary>
         /// Replaces only the list of the given type and PrimaryCards, without destroying earlier
         /// cards or touching SecondaryCards. Types not listed leave everything unchanged.
         /// </summary>
         public void SetHandToCardType(CardType type){
            switch(type){
                case CardType.Unit:
                    m_currentUnits = _instantiateCards( _getUnitCards() );
                    PrimaryCards = m_currentUnits;
                    break;
                case CardType.Tower:
                    m_currentTowers = _instantiateCards( _getTowerCards() );
                    PrimaryCards = m_currentTowers;
                    break;
                case CardType.Trap:
                    m_currentTraps = _instantiateCards( _getTrapCards() );
                    PrimaryCards = m_currentTraps;
                    break;
                case CardType.MajorSpell:
                    m_currentSpellsMajor = _instantiateCards( _getSpellCardsMajor() );
                    PrimaryCards = m_currentSpellsMajor;
                    break;
                case CardType.MinorSpell:
                    m_currentSpellsMinor = _instantiateCards( _getSpellCardsMinor() );
                    PrimaryCards = m_currentSpellsMinor;
                    break;
            }
        }

        public void ClearHand() {
            // Goes through the OnClearHand delegate instead of calling ClearHandNormal directly,
            // so a replacement takes effect everywhere.
            OnClearHand();
        }

        /// <summary>
        /// Destroys towers, traps, units and minor spells. Major spells are destroyed only in swap
        /// mode, since UpdateHand otherwise keeps them for the next War hand.
        /// </summary>
        public virtual void ClearHandNormal(){
            int count;

            count = m_currentTowers.Count;
            for( int i = 0; i < count; ++i ) {
                Destroy( m_currentTowers[i].gameObject );
            }

            m_currentTowers.Clear();

            count = m_currentTraps.Count;
            for( int i = 0; i < count; ++i ) {
                Destroy( m_currentTraps[i].gameObject );
            }

            m_currentTraps.Clear();

            count = m_currentUnits.Count;
            for( int i = 0; i < count; ++i ) {
                Destroy( m_currentUnits[i].gameObject );
            }

            m_currentUnits.Clear();

            if(InSwapMode){
                ClearSpells();
            }

            count = m_currentSpellsMinor.Count;
            for(int i = 0; i < count; ++i){
                Destroy(m_currentSpellsMinor[i].gameObject);
            }

            m_currentSpellsMinor.Clear();

            // A selected major spell is only deselected, because it may still belong to a major
            // spell list that survives the clear. Any other selected card is destroyed and the
            // selection is emptied.
            if( m_selectedCard != null )
            {
                if( m_selectedCard.IsSpellMajor() ) {
                    m_selectedCard.SignalSelected( false );
                }
                else {
                    Destroy( m_selectedCard.gameObject );
                }
                m_selectedCard = null;
            }

            m_selectedCardIndex = -1;

            // Destroy is deferred until the end of the frame, so detaching the marker here still
            // keeps it from being destroyed with the card it sits under.
            _hideCardSelected();
        }

        //cleanup special function for clearing spells when swapping with mercenary widget
        public void ClearSpells(){
            int count = m_currentSpellsMajor.Count;
            for( int i = 0; i < count; ++i ){
                // Entries whose objects are already destroyed are skipped.
                if(m_currentSpellsMajor[i] != null){
                    Destroy(m_currentSpellsMajor[i].gameObject);
                }
            }

            m_currentSpellsMajor.Clear();
        }

        /// <summary>
        /// Hides the selection marker only; m_selectedCard and its index are kept.
        /// </summary>
        public void ClearSelectedCard(){
            _hideCardSelected();
        }

        /// <summary>
        /// Does nothing in the base; subclasses map slot numbers with _selectCardGivenLayoutSize.
        /// </summary>
        public virtual void SelectCardInSlot(int slotNumber){
        }

        /// <summary>
        /// Slots are 1-based. The first secondaryLayoutSize slots map to SecondaryCards and the
        /// rest to PrimaryCards; for example, with a size of 3, slot 5 becomes PrimaryCards[1] and
        /// slot 2 becomes SecondaryCards[1]. Out-of-range slots and DisableSwap cards select
        /// nothing.
        /// </summary>
        protected void _selectCardGivenLayoutSize(int slotNumber, int secondaryLayoutSize){
            //Arrays are zero indexed, right.
            int i = slotNumber - 1;

            ChooserWidgetElement card = null;

            if(i >= secondaryLayoutSize){
                i -= secondaryLayoutSize;

                //don't select swapped cards
                if(PrimaryCards.Count > i && !PrimaryCards[i].DisableSwap){
                    card = PrimaryCards[i];
                }
            }else{
                //don't select swapped cards
                if(SecondaryCards.Count > i && !SecondaryCards[i].DisableSwap){
                    card = SecondaryCards[i];
                }
            }

            if(card != null){
                SelectCard(card);
            }
        }

        /// <summary>
        /// Called from Awake before the markers are created; subclasses place LightSource here.
        /// </summary>
        protected virtual void _positionLightSource()
        {
        }

        /// <summary>
        /// The values are cached before any card is touched, so units dealt later can still get
        /// them. Only the first unit whose masked type equals type is updated, and type must
        /// already be in masked form to match.
        /// </summary>
        private void _updateCardLevelVisuals(EntityType type, int level, float progress)
        {
            m_cachedLevelStats[type] = new KeyValuePair<int, float>(level, progress);

            for(int i = m_currentUnits.Count, j = 0; j < i; ++j)
            {
                if ((m_currentUnits[j].Data.EntityType & EntityType.TypeMask) == type)
                {
                    m_currentUnits[j].SetLevelUpData(level, progress);
                    return;
                }
            }
        }

        /// <summary>
        /// Applies the cached (level, progress) for the card's masked type if any has arrived; on
        /// the master client nothing is applied.
        /// </summary>
        private void _updateCardLevelVisuals( ChooserWidgetElement card )
        {
            if( PhotonNetwork.isMasterClient )
            {
                return;
            }

            EntityType entityType = card.Data.EntityType & EntityType.TypeMask;
            KeyValuePair<int, float> kvp;
            if( m_cachedLevelStats.TryGetValue( entityType, out kvp) )
            {
                card.SetLevelUpData( kvp.Key, kvp.Value );
            }
        }

        /// <summary>
        /// Parents the shared marker under the highlighted card's highlight transform with an
        /// identity local transform, so it lines up with the card whatever its scale.
        /// </summary>
        private void _showCardHighlight() {
            if( m_highlightedCard != null ) {
                m_cardHighlightVisual.SetActive( true );
                m_cardHighlightVisual.transform.SetParent( m_highlightedCard.GetHighlightTransform, worldPositionStays: false );
                m_cardHighlightVisual.transform.localPosition = Vector3.zero;
                m_cardHighlightVisual.transform.localScale = Vector3.one;
                m_cardHighlightVisual.transform.localRotation = Quaternion.identity;
            }
        }

        /// <summary>
        /// Detaching the marker keeps it from being destroyed along with the card it was under.
        /// </summary>
        private void _hideCardHighlight() {
            m_cardHighlightVisual.SetActive( false );
            m_cardHighlightVisual.transform.SetParent( null );
        }

        /// <summary>
        /// Same switch as HighlightCard but without the early return, so setting the same card
        /// signals it off and on again.
        /// </summary>
        private void _setNewHighlightedCard( ChooserWidgetElement card ) {
            if( m_highlightedCard != null ) {
                m_highlightedCard.SignalHighlighted( false );
            }

            m_highlightedCard = card;

            if( m_highlightedCard != null ) {
                m_highlightedCard.SignalHighlighted( true );
            }
        }

        protected void _showCardSelected() {
            // The selection marker is not shown in swap mode.
            if( m_selectedCard != null && !InSwapMode) {
                m_cardSelectVisual.SetActive( true );
                m_cardSelectVisual.transform.SetParent( m_selectedCard.GetHighlightTransform, worldPositionStays: false );
                m_cardSelectVisual.transform.localPosition = Vector3.zero;
                m_cardSelectVisual.transform.localScale = Vector3.one;
                m_cardSelectVisual.transform.localRotation = Quaternion.identity;
            }
        }

        private void _hideCardSelected() {
            // Unity's null check lets this run after the marker has been destroyed.
            if( m_cardSelectVisual ) {
                m_cardSelectVisual.SetActive( false );
                m_cardSelectVisual.transform.SetParent( null );
            }
        }
        
        private void _setNewSelectedCard( ChooserWidgetElement card, bool cycleForward = true ) {
            // Re-selecting the current card and selecting a locked card both do nothing, so the
            // skip below in practice runs for DisableSwap cards.
            if( m_selectedCard == card || card.IsCardLocked()) {
                return;
            }

            // The previous type is captured before the selection changes; swap mode uses it to
            // decide whether the mercenary widget stays open.
            CardType previousCardType = CardType.Unknown;
            if(m_selectedCard != null){
                previousCardType = m_selectedCard.Data.CardType;
            }

            //This catches the case where a Kami Button was turned off, but the Unit Card still looks selectable
            //CycleForward/Backward() Reselects if it encounters an unselectable card so this type of card never enters this func
            //and always has DisableSwap false
            if(card.IsCardLocked() || card.DisableSwap){
                if(cycleForward){
                    CycleForward();
                }else{
                    CycleBackward();
                }

                return;
            }

            if(m_selectedCard != null){
                _hideCardSelected();
                m_selectedCard.SignalSelected(false);
            }

            m_selectedCard = card;

            if(m_selectedCard != null){
                _showCardSelected();
                m_selectedCard.SignalSelected(true);
            }

            if(OnItemSelected != null){
                OnItemSelected(m_selectedCard);
            }

            // Listeners are notified before the index and order are updated, so handlers that read
            // GetSelectedCardIndex still see the old index.
            _updateWidgetSelectionState(m_selectedCard, previousCardType);
        }

        /// <summary>
        /// Finds the new card in PrimaryCards first, then in SecondaryCards, and stores its index
        /// and order; if it is in neither list, the index stays unchanged. m_cyclingPrimary is not
        /// changed here.
        /// </summary>
        private void _updateWidgetSelectionState(ChooserWidgetElement card, CardType previousCardType){
            int count = PrimaryCards.Count;

            for(int i = 0; i < count; i++){
                if(PrimaryCards[i] == m_selectedCard){
                    m_selectedCardIndex = i;
                    m_currentCardOrder = CardOrder.Primary;

                    _setWidgetState(card, previousCardType);

                    return;
                }
            }

            count = SecondaryCards.Count;
            for(int i = 0; i < count; i++){
                if(SecondaryCards[i] == m_selectedCard){
                    m_selectedCardIndex = i;
                    m_currentCardOrder = CardOrder.Secondary;

                    _setWidgetState(card, previousCardType);

                    return;
                }
            }
        }

        /// <summary>
        /// Only swap mode has effects. Moving within the same type while the mercenary widget is
        /// open only moves it; otherwise the widget is opened for the card if _shouldOpenMercWidget
        /// allows it, or closed. m_mercenaryWidget must exist in swap mode.
        /// </summary>
        private void _setWidgetState(ChooserWidgetElement card, CardType previousCardType){
            if(InSwapMode){
                bool stayingOpen = _shouldWidgetStayOpen(card, previousCardType);

                if(!stayingOpen && _shouldOpenMercWidget(card)){
                    _openMercWidgetForCard(card);
                }else{
                    if(!stayingOpen){
                        m_mercenaryWidget.Widget.Close();
                        return;
                    }

                    _positionSwapWidget(card);
                }
            }
        }

        /// <summary>
        /// True when no swap of the card's type exists yet, or when the card is the one that was
        /// swapped in. For example, once unit slot 2 is swapped, picking another unit returns false
        /// and picking the swapped unit returns true.
        /// </summary>
        private bool _shouldOpenMercWidget(ChooserWidgetElement newCardSelected){
            bool foundSwap = false;

            for(int i = 0; i < m_cardSwaps.Count; i++){
                if(m_cardSwaps[i].CardType == newCardSelected.Data.CardType){
                    foundSwap = true;

                    if(newCardSelected.Data == m_cardSwaps[i].Card.Data){
                        return true;
                    }
                }
            }

            return !foundSwap;
        }

        /// <summary>
        /// Stays open only when the previous selection had the same card type and the mercenary
        /// widget is neither closed nor closing.
        /// </summary>
        private bool _shouldWidgetStayOpen(ChooserWidgetElement newCardSelected, CardType previousType){
            //if the current widget is open, and we're moving left/right between cards within the same card type, stay open
            if(previousType == newCardSelected.Data.CardType && !m_mercenaryWidget.Widget.IsClosedOrClosing()){
                return true;
            }else{
                return false;
            }
        }

        /**********
         * Externals
         **********/

        public void CycleForward() {
            // In VR mode without the m_qs controls setting, cycling is ignored.
            if(BootstrapMainUI.Instance.isVRMode && !PlayerProfile.CurrentPlayer.ControlsSettings.m_qs){
                return;
            }

            List<ChooserWidgetElement> currCards;
            List<ChooserWidgetElement> nextCards;
            bool switchToPrimary;

            if( m_cyclingPrimary ) {
                currCards = PrimaryCards;
                nextCards = SecondaryCards;
                switchToPrimary = false;
            } else {
                currCards = SecondaryCards;
                nextCards = PrimaryCards;
                switchToPrimary = true;
            }

            if(currCards == null) {
                return;
            }

            // Past the end, the index wraps to 0 of the other list if it has cards, otherwise of
            // the same list. For example, with 3 units and 2 spells at unit index 2, the next step
            // selects spell 0 and cycling switches to secondary.
            ++m_selectedCardIndex;

            if( m_selectedCardIndex >= currCards.Count ) {
                m_selectedCardIndex = 0;
                if( nextCards.Count > 0 ) {
                    m_cyclingPrimary = switchToPrimary;
                    _setNewSelectedCard( nextCards[m_selectedCardIndex] );
                } else {
                    _setNewSelectedCard( currCards[m_selectedCardIndex] );
                }
            } else {
                _setNewSelectedCard( currCards[m_selectedCardIndex] );
            }
        }

        public void CycleBackward() {
            if(BootstrapMainUI.Instance.isVRMode && !PlayerProfile.CurrentPlayer.ControlsSettings.m_qs){
                return;
            }

            List<ChooserWidgetElement> currCards;
            List<ChooserWidgetElement> nextCards;
            bool switchToPrimary;

            if( m_cyclingPrimary ) {
                currCards = PrimaryCards;
                nextCards = SecondaryCards;
                switchToPrimary = false;
            } else {
                currCards = SecondaryCards;
                nextCards = PrimaryCards;
                switchToPrimary = true;
            }

            if(currCards == null) {
                return;
            }

            // Below zero, the index moves to the last card of the other list if it has cards,
            // otherwise of the same list. cycleForward is false so skipped cards keep moving
            // backwards.
            --m_selectedCardIndex;

            if( m_selectedCardIndex < 0 ) {
                if( nextCards.Count > 0 ) {
                    m_selectedCardIndex = nextCards.Count - 1;
                    m_cyclingPrimary = switchToPrimary;
                    _setNewSelectedCard( nextCards[m_selectedCardIndex], cycleForward: false );
                }
                else {
                    m_selectedCardIndex = currCards.Count - 1;
                    _setNewSelectedCard( currCards[m_selectedCardIndex], cycleForward: false );
                }
            }
            else {
                _setNewSelectedCard( currCards[m_selectedCardIndex], cycleForward: false );
            }
        }

        public void SelectCard( ChooserWidgetElement card ) 
        {
            //if the player is swapping in a unit, open up the card vault if the swapped unit is selected
            if(!card.DisableSwap)
            {
                OnSelectCard(card);
            }
        }

        public void SelectCardNormal(ChooserWidgetElement card){
            _setNewSelectedCard(card);
        }

        public ChooserWidgetElement GetCurrentCard()
        {
            return m_selectedCard;
        }

        public virtual void SwapSelectedCards(CardType cardType, int playerIndex, int reserveIndex, CardList otherDeck)
        {
            List<ChooserWidgetElement> playerCards = null;
            List<ChooserWidgetElement> reserveCards = null;

            // Both decks must return a list for the type, and both indices must not be -1;
            // otherwise nothing changes.
            playerCards = PlayerDeck.GetCardListForType(cardType);
            reserveCards = otherDeck.GetCardListForType(cardType);

            if(playerCards != null && reserveCards != null && playerIndex != -1 && reserveIndex != -1){
                //If we're undoing a swap, remove the swap from the list
                for(int i = 0; i < m_cardSwaps.Count;i++){
                    var cardSwap = m_cardSwaps[i];

                    // An existing record for this slot means the slot is already swapped. Choosing
                    // the recorded reserve index swaps the card back and drops the record;
                    // choosing another reserve card swaps again but keeps the record's original
                    // reserve index.
                    if(cardSwap.CardType == cardType && playerIndex == cardSwap.SwapIndex){
                        //we have a 1 for 1 swap with mercenaries, if a mercenary card is currently swapped then the player took back that unit and reverts to starting deck position
                        if( reserveIndex == cardSwap.ReserveDeckIndex ) {
                            _swapCardsInDeck(playerIndex, reserveIndex, playerCards, reserveCards);
                            cardSwap.DestroyUndoButton();
                            m_cardSwaps.RemoveAt(i);
                        } else {
                            // Example: slot 2 was swapped with reserve 0 and now reserve 3 is
                            // chosen. The previously swapped-in card goes to reserve 3, the
                            // original stays at reserve 0, and a later undo at slot 2 with reserve
                            // 0 restores it.
                            _swapCardsInDeck( playerIndex, reserveIndex, playerCards, reserveCards );

                            //This can happen when the user has swapped a unit, then opens the vault and picks a different unit of the same type
                            //We need to update both the card swap and the undo button, so absorb the keep the exact same index and only store the newly selected card in the list of swaps
                            cardSwap.Card = playerCards[ playerIndex ];
                        }

                        return;
                    }
                }

                // The first swap for a slot is recorded with the card now in the player's deck and
                // both indices, so it can be undone.
                _swapCardsInDeck(playerIndex, reserveIndex, playerCards, reserveCards);

                //Stort the first swap of this card type
                CardSwap newSwap = new CardSwap(cardType, playerCards[playerIndex], playerIndex, reserveIndex);
                m_cardSwaps.Add(newSwap);
            }
        }

        /// <summary>
        /// Exchanges the two entries, then marks the card now in the player's deck as not swapped
        /// out and the card now in the reserve deck as swapped out. The card instance list must
        /// return an instance for both cards.
        /// </summary>
        private void _swapCardsInDeck(int playerIndex, int reserveIndex, List<ChooserWidgetElement> playerCards, List<ChooserWidgetElement> reserveCards){
            var playerCard = playerCards[playerIndex];
            playerCards[playerIndex] = reserveCards[reserveIndex];
            reserveCards[reserveIndex] = playerCard;

            var cardInstanceList = m_dataProvider.GetCardInstanceList();
            cardInstanceList.GetCardInstance(playerCards[playerIndex]).IsSwappedOut = false;
            cardInstanceList.GetCardInstance(reserveCards[reserveIndex]).IsSwappedOut = true;
        }

        /// <summary>
        /// Hides the cards without a state change, so IsClosed can still report the widget as open.
        /// </summary>
        public void HideWidget(){
            _setVisibility(false);
        }

        public virtual void CreateMercenaryWidget(){
           // The swap widget is created as a child of this widget, keeping its local transform.
           var swap = Instantiate(SwapWidget);
           swap.transform.SetParent(transform, false);

           // The inner widget gets the same provider and game state. Its deck comes from the
           // Trials settings for the provider's god faction, or is the Reserves deck otherwise;
           // updateHand false deals no cards until SetHandToCardType fills one type.
           if(m_mercenaryWidget == null)
           {
                m_mercenaryWidget = swap.GetComponent<MercenaryWidget>();
                m_mercenaryWidget.Widget.SetDataProvider( m_dataProvider );
                m_mercenaryWidget.Widget.SetGameState( m_currentGameState );

                TheTrialsMatchSettings theTrialsMatchSettings = ActiveRoomState.Instance.MatchSettings as TheTrialsMatchSettings;
                if( theTrialsMatchSettings != null )
                {
                    CardList cardList = theTrialsMatchSettings.CreateSwapCardList( m_dataProvider.GetGod().Faction );
                    m_mercenaryWidget.Widget.SwitchDeck( cardList, updateHand: false );
                }
                else 
                {
                    m_mercenaryWidget.Widget.SwitchDeck( Deck.Reserves, updateHand: false ); 
                }

                m_mercenaryWidget.SetChooserWidgetParent(this);
            }
        }

        public bool IsUnitSwapWidgetSetup(){
            return m_mercenaryWidget != null;
        }

        public ChooserWidget GetMercenaryWidget(){
            if(m_mercenaryWidget != null){
                return m_mercenaryWidget.Widget;
            }

            return null;
        }

        //opens a chooserwidget that a player can select from in order to swap a card from their deck with a reserve card
        public void OpenMercWidget(ChooserWidgetElement card){
            // Only works in Prepare. If no mercenary widget exists yet, it is created but not
            // opened on this call.
            if(m_currentGameState != GameState.Prepare){
                return;
            }

            if(m_mercenaryWidget){
                if(card.IsUnit()){
                    m_mercenaryWidget.SetHandToCardType(CardType.Unit);
                }else if(card.IsSpellMajor()){
                    m_mercenaryWidget.SetHandToCardType(CardType.MajorSpell);
                }else if(card.IsSpellMinor()){
                    m_mercenaryWidget.SetHandToCardType(CardType.MinorSpell);
                }else{
                    return;
                }

                //Only open up Mercenary Widget if there is something in the menu deck to swap for
                var cards = m_mercenaryWidget.Widget.GetCurrentCardsOfType(card.Data.CardType);
                if(cards != null && cards.Count > 0){
                    _positionSwapWidget(card);

                    m_mercenaryWidget.Widget.Open(Vector3.zero);

                    // Outside VR mode, the card's tooltip is destroyed so it does not overlap the
                    // opened widget.
                    if(!BootstrapMainUI.Instance.isVRMode){
                        card.Visuals.DestroyToolTip();
                    }
                }
            }else{
                CreateMercenaryWidget();
            }
        }

        protected virtual void _positionSwapWidget(ChooserWidgetElement card)
        {
            //Different layouts have different positions
        }

        /// <summary>
        /// Sets the title from a localisation term for minor spells, major spells or units; other
        /// types leave the title as it was.
        /// </summary>
        public void SetWidgetTitle(CardType cardType){
            if(cardType == CardType.MinorSpell){
                WidgetTitleText.SetLocTerm("MNU_MinorSpells");
            }else if(cardType == CardType.MajorSpell){
                WidgetTitleText.SetLocTerm("MNU_MajorSpells");
            }else if(cardType == CardType.Unit){
                WidgetTitleText.SetLocTerm("MNU_Troops");
            }
        }

        /// <summary>
        /// Compares against each record's undo button object so input code can tell an undo press
        /// from a card hit.
        /// </summary>
        public bool IsHitObjectUndoButton(GameObject hitObject){
            for(int i = 0; i < m_cardSwaps.Count; i++){
                if(hitObject == m_cardSwaps[i].UndoSwapButton){
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Unlike the Signal methods, this does not clear the population wait list or the swap
        /// records.
        /// </summary>
        public void SetGameState(GameState gameState){
            m_currentGameState = gameState;
        }

        public bool HasSwappedCard(){
            return m_cardSwaps.Count > 0;
        }

        /// <summary>
        /// Uses the record's own indices, so SwapSelectedCards takes its swap-back branch and
        /// removes the record. The mercenary widget is then closed, the unit and spell hand rebuilt
        /// and the widget reopened; returning straight away avoids continuing the loop over the
        /// changed list.
        /// </summary>
        public void UndoCardSwap(GameObject undoPressed)
        {
            for (var i = 0; i < m_cardSwaps.Count; i++)
            {
                if (m_cardSwaps[i].UndoSwapButton == undoPressed)
                {
                    CardSwap cardSwap = m_cardSwaps[i];
                    SwapSelectedCards(cardSwap.CardType, cardSwap.SwapIndex, cardSwap.ReserveDeckIndex, m_mercenaryWidget.Widget.PlayerDeck);

                    if (!m_mercenaryWidget.Widget.IsClosed())
                    {
                        m_mercenaryWidget.Widget.Close();
                    }

                    SetHandToUnitsAndSpells();
                    Open(Vector3.zero);
                    return;
                }
            }
        }

        public List<ChooserWidgetElement> GetPrimaryCards(){
            return PrimaryCards;
        }

        public List<ChooserWidgetElement> GetSecondaryCards(){
            return SecondaryCards;
        }

        //Returns the player's current list of cards of a certain type
        public List<ChooserWidgetElement> GetCurrentCardsOfType(CardType type){
            switch(type){
                case CardType.Unit:
                    return m_currentUnits;
                case CardType.Tower:
                    return m_currentTowers;
                case CardType.Trap:
                    return m_currentTraps;
                case CardType.MajorSpell:
                    return m_currentSpellsMajor;
                case CardType.MinorSpell:
                    return m_currentSpellsMinor;
            }

            return null;
        }

        public IChooserWidgetProvider GetDataProvider(){
            return m_dataProvider;
        }

        public int GetSelectedCardIndex(){
            return m_selectedCardIndex;
        }
        
        /// <summary>
        /// Hides the buttons but keeps the records, so they can be shown again.
        /// </summary>
        protected void _hideUndoSwapButtons(){
            for(int i = 0; i < m_cardSwaps.Count; i++){
                m_cardSwaps[i].HideUndoButton();
            }
        }

        public void SwapModeButtonPressed(){
            // A subclass guard can block swap mode. The first press creates the mercenary widget
            // and enters swap mode, and later presses toggle it.
            if(_guardAgainstSwapInWar()){
                return;
            }

            if(IsUnitSwapWidgetSetup()){
                if(!InSwapMode){
                    SwitchSwapMode(true);
                }else{
                    SwitchSwapMode(false);
                }

            }else{
                CreateMercenaryWidget();
                SwitchSwapMode(true);
            }
        }

        public abstract void UpdateActiveLayout();

        public abstract void SwitchSwapMode(bool toSwapMode);

        /// <summary>
        /// Returning true makes SwapModeButtonPressed do nothing; the base allows swapping in every
        /// phase.
        /// </summary>
        protected virtual bool _guardAgainstSwapInWar(){
            return false;
        }

        protected abstract void _setLayoutUnitsAndSpells();

        protected abstract void _openMercWidgetForCard(ChooserWidgetElement card);

        protected abstract void _setupUndoSwapButton(CardSwap swap);

        /// <summary>
        /// Matches by shared Data, so both a deck prefab and its on-screen copy count as swapped.
        /// </summary>
        public bool HasSwappedCard(ChooserWidgetElement card){
            for(int i = 0; i < m_cardSwaps.Count; i++){
                if(m_cardSwaps[i].Card.Data == card.Data){
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A mercenary widget that is Opening or Open counts as open; a missing one counts as
        /// closed.
        /// </summary>
        public bool IsMercWidgetOpen(){
            if(m_mercenaryWidget != null && !m_mercenaryWidget.Widget.IsClosedOrClosing()){
                return true;
            }

            return false;
        }

    }
}
