// The card hand, 2D hand layout, card elements and placement cursor: the local player's desktop hand
// (the start's Arena.HandWidget, with the Player as its data provider, god 0 of MatchFlowTests' MatchArena as its god),
// the card prefabs a deck names, the DeckRepository of the room systems, the start's card face prefab
// (Arena.CardVisuals, CommonData.ChooserWidget2DVisuals) and the cursor.
using System;
using System.Collections.Generic;
using RALRENOR;
using RALRENOR.AI;
using RALRENOR.Entities;
using RALRENOR.Net;
using RALRENOR.OptNet;
using RALRENOR.Rules;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// A match whose god 0 is marked local and is the local Player's god, with the card prefabs, costs
/// and deck repository that a hand reads.
/// </summary>
internal class CardTable
{
    public readonly MatchArena Match;
    public CardCosts Costs { get { return Match.Costs; } }
    public readonly GameObject Prefabs;
    public DeckRepository Decks;
    public God God { get { return Match.Gods[0]; } }
    public Player Player { get { return Player.LocalPlayer; } }

    public CardTable()
    {
        Match = new MatchArena();
        // Posted sound events are cleared so tests can count their own.
        AkSoundEngine.PostedEvents.Clear();
        // DeckRepository.Instance has a non-public setter. Setting it to null drops an earlier
        // test's repository, so the one made by Repository becomes the instance.
        typeof(DeckRepository).GetProperty("Instance").GetSetMethod(true).Invoke(null, new object[] { null });
        Prefabs = Match.PrefabRoot;
        // The god is marked local and the Player is given this god, so the hand's provider reads
        // god 0's mana and card instances.
        TestArena.SetPrivate(God, "m_isLocalPlayer", true);
        TestArena.SetPrivate(Player, "m_god", God);
        // Hand cards are built with the card face prefab.
        GameplayDataManager.Instance.Data.ChooserWidget2DVisuals = Arena.CardVisuals(Prefabs.transform);
    }

    public static T Add<T>(string name, Transform parent) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }

    // A card prefab as a deck names it: its data (name, type, cost and cap through the match's card info).
    public ChooserWidgetElement Card(CardName name, CardType type, EntityType entity, float cost = 0f, int cap = 100)
    {
        var element = Add<ChooserWidgetElement>("card_" + name, Prefabs.transform);
        element.CursorModel = Add<Transform>("CursorModel", element.transform).gameObject;
        element.Data = ScriptableObject.CreateInstance<ChooserWidgetElementData>();
        element.Data.name = name.ToString();
        element.Data.GoogleSheetsName = name.ToString().ToLower();
        element.Data.CardType = type;
        element.Data.EntityType = entity;
        element.Data.NumUnits = 1;
        element.Data.EntityPrefabs = new NetEntity[0];
        // Costs and caps are keyed by card name, so a second card with the same name overwrites
        // the first's values. By default a card is free with a cap of 100.
        Costs.Cost[name] = cost;
        Costs.Cap[name] = cap;
        return element;
    }

    public ChooserWidgetElement Unit(CardName name, float cost = 0f, int cap = 100)
    {
        return Card(name, CardType.Unit, EntityType.Unit | EntityType.Warrior, cost, cap);
    }

    public static CardList Deck(params ChooserWidgetElement[] cards)
    {
        var list = ScriptableObject.CreateInstance<CardList>();
        foreach (ChooserWidgetElement card in cards)
        {
            // Each card goes into the list for its own type, which is where the hand later looks
            // for it.
            list.GetCardListForType(card.Data.CardType).Add(card);
        }
        return list;
    }

    // The room systems' deck repository: each faction's deck and the reserves.
    public void Repository(CardList human, CardList undead = null, CardList reserves = null)
    {
        var go = new GameObject("DeckRepository");
        // The object is inactive while the fields are set, so DeckRepository's Awake sees them on
        // activation. Undead falls back to the human deck, demon is always the human deck, and
        // reserves default to an empty list.
        go.SetActive(false);
        Decks = go.AddComponent<DeckRepository>();
        Decks.HumanCardList = human;
        Decks.UndeadCardList = undead ?? human;
        Decks.DemonCardList = human;
        Decks.ReservesCardList = reserves ?? ScriptableObject.CreateInstance<CardList>();
        go.SetActive(true);
    }

    // The Player prefab's 2D hand, instantiated and given the player as its data provider (Player._setupChooserWidget).
    public ChooserWidget2D Widget()
    {
        var instance = UnityEngine.Object.Instantiate(Arena.HandWidget(Prefabs.transform).gameObject).GetComponent<ChooserWidget2D>();
        instance.SetDataProvider(Player);
        instance.OnItemSelected += (card, skipAudio) => { };   // the Player's selection handler
        return instance;
    }

    public CardInstance Instance(ChooserWidgetElement card)
    {
        // The instance comes from god 0's per-player card list.
        return God.GetCardInstanceList().GetCardInstance(card);
    }

    public void War()
    {
        // The match is put straight into war without a phase change.
        TestArena.SetPrivate(GameManager.Instance, "m_currState", GameManager.State.War);
    }
}

public class CardHandTests
{
    /// <summary>
    /// Each test gets its own match and table.
    /// </summary>
    private readonly CardTable m_table = new CardTable();

    // ---- card hand ----

    // The Player switches the deck to its god's faction on entering the game; the hand follows the phase.
    [Fact]
    public void HandHoldsTowersAndTrapsWhilePreparingAndUnitsAndSpellsAtWar()
    {
        var cannon = m_table.Card(CardName.Cannon, CardType.Tower, EntityType.Tower | EntityType.Cannon);
        var spikes = m_table.Card(CardName.Spikes, CardType.Trap, EntityType.Trap | EntityType.SpikesTrap);
        var warrior = m_table.Unit(CardName.Warrior);
        var fire = m_table.Card(CardName.FireFromSky, CardType.MajorSpell, EntityType.None);
        var fortify = m_table.Card(CardName.Fortify, CardType.MinorSpell, EntityType.None);
        m_table.Repository(CardTable.Deck(cannon, spikes, warrior, fire, fortify));
        ChooserWidget2D widget = m_table.Widget();

        widget.SwitchDeck(Faction.Human);
        widget.SetGameState(ChooserWidget.GameState.Prepare);
        widget.UpdateHand();
        var prepare = new[] { widget.PrimaryCards[0].Data, widget.SecondaryCards[0].Data, widget.GetCurrentCard().Data };
        // Primary count × 10 + secondary count: one tower and one trap give 11.
        int prepareCounts = widget.PrimaryCards.Count * 10 + widget.SecondaryCards.Count;
        widget.SetGameState(ChooserWidget.GameState.War);
        widget.UpdateHand();

        Assert.Equal(new[] { cannon.Data, spikes.Data, spikes.Data }, prepare);   // a trap selected first
        Assert.Equal(11, prepareCounts);
        Assert.Equal(new[] { warrior.Data }, widget.PrimaryCards.ConvertAll(c => c.Data));
        Assert.Equal(new[] { fire.Data, fortify.Data }, widget.SecondaryCards.ConvertAll(c => c.Data));
        Assert.Same(warrior.Data, widget.GetCurrentCard().Data);
        // Instances remain for cards that are no longer in the hand.
        Assert.NotNull(m_table.Instance(fortify));
        Assert.NotNull(m_table.Instance(cannon));
    }

    // Cycling runs off the end of one row into the other, both ways; a card swapped out of reach is passed over.
    [Fact]
    public void CyclingWrapsBetweenTheRowsAndPassesOverSwappedOutCards()
    {
        var warrior = m_table.Unit(CardName.Warrior);
        var wizard = m_table.Unit(CardName.Wizard);
        var fire = m_table.Card(CardName.FireFromSky, CardType.MajorSpell, EntityType.None);
        var fortify = m_table.Card(CardName.Fortify, CardType.MinorSpell, EntityType.None);
        m_table.Repository(CardTable.Deck(warrior, wizard, fire, fortify));
        ChooserWidget2D widget = m_table.Widget();
        widget.SwitchDeck(ChooserWidget.Deck.Human);
        widget.SetGameState(ChooserWidget.GameState.War);
        widget.UpdateHand();
        var seen = new List<ChooserWidgetElementData>();

        // Starting on warrior, forward steps give wizard, fire, fortify, then warrior again; one
        // step back returns to fortify.
        for (int i = 0; i < 4; ++i)
        {
            widget.CycleForward();
            seen.Add(widget.GetCurrentCard().Data);
        }
        widget.CycleBackward();
        seen.Add(widget.GetCurrentCard().Data);
        // SecondaryCards[0] is fire.
        widget.SecondaryCards[0].DisableSwap = true;
        widget.CycleForward();                                  // fortify → warrior
        widget.CycleForward();                                  // wizard
        widget.CycleForward();                                  // fire is out of reach: fortify
        seen.Add(widget.GetCurrentCard().Data);

        Assert.Equal(new[] { wizard.Data, fire.Data, fortify.Data, warrior.Data, fortify.Data, fortify.Data }, seen);
        Assert.True(widget.GetCurrentCard().IsSelected());
    }

    // A faction's deck is a copy of the repository's: filtering it leaves the repository's deck whole.
    [Fact]
    public void SwitchDeckFiltersACopyOfTheFactionsDeckAndRefusesOtherFactions()
    {
        var warrior = m_table.Unit(CardName.Warrior);
        var skeleton = m_table.Unit(CardName.Skeleton);
        var hulk = m_table.Unit(CardName.Hulk);
        m_table.Repository(CardTable.Deck(warrior), CardTable.Deck(skeleton, hulk));
        ChooserWidget2D widget = m_table.Widget();
        widget.SetGameState(ChooserWidget.GameState.War);

        // The skeleton is filtered out of the copied undead deck, leaving the hulk.
        widget.SwitchDeck(ChooserWidget.Deck.Undead, excludeFilter: new List<ChooserWidgetElementData> { skeleton.Data });

        Assert.Equal(new[] { hulk.Data }, widget.PrimaryCards.ConvertAll(c => c.Data));
        Assert.Equal(2, m_table.Decks.UndeadCardList.UnitCards.Count);
        Assert.NotSame(m_table.Decks.UndeadCardList, widget.PlayerDeck);
        // Neutral has no deck in the repository.
        Assert.Throws<ArgumentOutOfRangeException>(() => widget.SwitchDeck(Faction.Neutral));
    }

    // A reserve card swapped into the deck takes the hand card's place; picking another reserve card keeps one swap
    // with the new card; taking back the hand card (at the swap's reserve index) undoes the swap.
    [Fact]
    public void SwappingWithTheReserveDeckAndBackRestoresTheDeck()
    {
        var warrior = m_table.Unit(CardName.Warrior);
        var wizard = m_table.Unit(CardName.Wizard);
        var giant = m_table.Unit(CardName.Giant);
        var bomber = m_table.Unit(CardName.Bomber);
        CardList reserves = CardTable.Deck(giant, bomber);
        m_table.Repository(CardTable.Deck(warrior, wizard), reserves: reserves);
        ChooserWidget2D widget = m_table.Widget();
        widget.SwitchDeck(ChooserWidget.Deck.Human);
        widget.SetHandToUnitsAndSpells();                                                   // as swap mode opens
        m_table.God.GetCardInstanceList().AddCards(reserves.UnitCards, m_table.Player);   // as the reserve panel does

        // This swaps deck slot 1 (wizard) with reserve index 0 (giant).
        widget.SwapSelectedCards(CardType.Unit, 1, 0, reserves);
        bool wizardOut = m_table.Instance(wizard).IsSwappedOut;
        bool giantOut = m_table.Instance(giant).IsSwappedOut;
        widget.SwapSelectedCards(CardType.Unit, 1, 1, reserves);          // bomber instead of giant
        var afterSecondPick = widget.PlayerDeck.UnitCards.ConvertAll(c => c.Data);
        bool stillOneSwap = widget.HasSwappedCardType(CardType.Unit) && widget.HasSwappedCard(bomber);
        widget.SwapSelectedCards(CardType.Unit, 1, 0, reserves);          // the wizard, back at its reserve index

        Assert.True(wizardOut);
        // Picking bomber in place of giant clears giant's swapped-out flag.
        Assert.False(giantOut);
        Assert.Equal(new[] { warrior.Data, bomber.Data }, afterSecondPick);
        Assert.True(stillOneSwap);
        Assert.Equal(new[] { warrior.Data, wizard.Data }, widget.PlayerDeck.UnitCards.ConvertAll(c => c.Data));
        Assert.False(widget.HasSwappedCard());
        Assert.False(m_table.Instance(wizard).IsSwappedOut);
        Assert.True(m_table.Instance(bomber).IsSwappedOut);
    }

    // ---- 2D hand layout ----

    // Prepare opens the prepare layout (cards in its slots, caps in the empty ones); war closes the hand, locks
    // spawning, and once the close animation ends reopens it with the war hand in the war layout.
    [Fact]
    public void PrepareOpensThePrepareLayoutAndWarReopensWithTheWarHandAfterTheCloseAnimation()
    {
        var cannon = m_table.Card(CardName.Cannon, CardType.Tower, EntityType.Tower | EntityType.Cannon);
        var warrior = m_table.Unit(CardName.Warrior);
        var wizard = m_table.Unit(CardName.Wizard);
        m_table.Repository(CardTable.Deck(cannon, warrior, wizard));
        ChooserWidget2D widget = m_table.Widget();
        widget.SwitchDeck(Faction.Human);

        widget.SignalPrepareForWar();
        // The step lets the prepare layout place its cards.
        Engine.Step();
        bool preparing = widget.GetActiveLayout() == widget.PrepareForWarLayout && widget.PrimaryCards[0].gameObject.activeSelf;
        Vector3 towerAt = ((RectTransform)widget.PrimaryCards[0].transform).anchoredPosition3D;
        int caps = CountChildren(widget.transform, "EmptySlotCap(Clone)");
        widget.SignalWar();
        bool closing = widget.IsClosedOrClosing() && widget.IsSpawnLocked();
        // This is the close animation's end event; the war hand reopens only after it.
        widget.OnAnimEvent(ChooserWidget2DAnimBehaviour.AnimEvent.WidgetClosed, true);
        Engine.Step();

        Assert.True(preparing);
        Assert.Equal(widget.PrepareForWarLayout.PrimarySlots[0].localPosition, towerAt);
        Assert.Equal(7, caps);                                   // 8 slots, one tower
        Assert.True(closing);
        Assert.False(widget.IsClosedOrClosing());
        Assert.False(widget.IsSpawnLocked());
        Assert.Same(widget.WarLayout, widget.GetActiveLayout());
        Assert.Equal(new[] { warrior.Data, wizard.Data }, widget.PrimaryCards.ConvertAll(c => c.Data));
        Assert.Equal(widget.WarLayout.PrimarySlots[1].localPosition, ((RectTransform)widget.PrimaryCards[1].transform).anchoredPosition3D);
        Assert.True(widget.PrimaryCards[1].gameObject.activeSelf);
        // The two unit cards leave 6 caps.
        Assert.Equal(6, CountChildren(widget.transform, "EmptySlotCap(Clone)"));
    }

    // The mana tracker shows whole mana points and the dial the fraction; a whole amount fills the dial.
    [Fact]
    public void ManaTrackerShowsWholePointsAndTheDialTheFraction()
    {
        m_table.Repository(CardTable.Deck(m_table.Unit(CardName.Warrior)));
        ChooserWidget2D widget = m_table.Widget();
        var text = widget.MPTracker.GetComponentInChildren<TextMeshProUGUI>();
        var dial = widget.MPTracker.GetComponentInChildren<Image>();

        // 3.25 mana shows "3" with the dial at 0.25, and 4 shows "4" with the dial full rather
        // than at 0.
        m_table.God.SetMagic(3.25f);
        Engine.Step();
        string partText = text.text;
        float partDial = dial.fillAmount;
        m_table.God.SetMagic(4f);
        Engine.Step();

        Assert.Equal("3", partText);
        Assert.Equal(0.25f, partDial, 3);
        Assert.Equal("4", text.text);
        Assert.Equal(1f, dial.fillAmount);
    }

    // Swap mode is refused at war: the swap button hides and no reserve panel is made.
    [Fact]
    public void SwapButtonAtWarHidesItselfAndOpensNoReservePanel()
    {
        m_table.Repository(CardTable.Deck(m_table.Unit(CardName.Warrior)));
        ChooserWidget2D widget = m_table.Widget();
        widget.SwitchDeck(Faction.Human);
        // The match is already at war, so the click is refused.
        m_table.War();

        widget.UnitSwapButton.GetComponent<Button>().onClick.Invoke();

        Assert.False(widget.InSwapMode);
        Assert.False(widget.IsUnitSwapWidgetSetup());
        Assert.False(widget.UnitSwapButton.transform.parent.gameObject.activeSelf);
    }

    // ---- card elements ----

    // Per-player card state: recharge ticks down (not while swapped out), round start charges a StartCharged card,
    // a limited spell runs out of uses, affordability and population come from the provider.
    [Fact]
    public void CardInstancesTrackRechargeUsesAffordabilityAndPopulation()
    {
        var fire = m_table.Card(CardName.FireFromSky, CardType.MajorSpell, EntityType.None, cost: 5f);
        fire.Data.RechargeTime = 10f;
        fire.Data.HasLimitedUses = true;
        fire.Data.LimitedUsesNum = 1;
        var fortify = m_table.Card(CardName.Fortify, CardType.MinorSpell, EntityType.None);
        fortify.Data.RechargeTime = 4f;
        fortify.Data.StartCharged = true;
        var warrior = m_table.Unit(CardName.Warrior, cost: 2f, cap: 1);
        var list = new CardInstanceList();
        list.AddCards(new List<ChooserWidgetElementData> { fire.Data, fortify.Data, warrior.Data }, m_table.Player);
        // The warrior is looked up by card name instead of by element.
        CardInstance f = list.GetCardInstance(fire), m = list.GetCardInstance(fortify), w = list.GetCardInstance(CardName.Warrior);
        m_table.God.SetMagic(4f);

        // The swapped-out fortify does not tick, while fire goes from 10 to 7 remaining after 3 s.
        list.GetCardInstance(fortify).IsSwappedOut = true;
        list.Update(3f);
        float fireLeft = f.RechargeTimeRemaining;
        // 4 mana is below fire's cost of 5.
        bool fireAffordable = f.CanPlayerAfford();
        m_table.God.SetMagic(8f);
        list.Update(7f);
        // After a further 7 s the recharge reaches 0, and 8 mana now covers the cost.
        bool fireReady = f.CanBePlayed();
        f.OnUse();
        m.OnUse();
        float fortifyAfterUse = m.RechargeTimeRemaining;
        list.OnRoundStart();

        Assert.Equal(7f, fireLeft);
        Assert.False(fireAffordable);
        Assert.True(fireReady);
        Assert.True(f.IsSpellLimitReached());
        Assert.False(f.CanBePlayed());
        Assert.Equal(4f, fortifyAfterUse);
        Assert.Equal(0f, m.RechargeTimeRemaining);              // StartCharged: charged again at round start
        Assert.True(w.CanBePlayed());                             // 0 of 1 on the field
        // With a cap of 1, a request for 2 exceeds the population limit.
        Assert.False(w.HasAvailablePopulation(2));
    }

    // The card face shows the cost and the casts left under the cap, in the invalid colour when out of reach;
    // a minor spell shows infinity.
    [Fact]
    public void CardFaceShowsCostAndCastsLeftAndColoursWhatCannotBePlayed()
    {
        var warrior = m_table.Unit(CardName.Warrior, cost: 3f, cap: 4);
        var fortify = m_table.Card(CardName.Fortify, CardType.MinorSpell, EntityType.None, cost: 1f);
        m_table.Repository(CardTable.Deck(warrior, fortify));
        ChooserWidget2D widget = m_table.Widget();
        widget.SwitchDeck(Faction.Human);
        widget.SetGameState(ChooserWidget.GameState.War);
        widget.UpdateHand();
        // 2 mana is below the cost of 3, so the cost is drawn in the invalid colour. At 5 mana it
        // turns valid.
        m_table.God.SetMagic(2f);
        Engine.Step();
        ChooserWidgetElementInfoBar2D bar = (ChooserWidgetElementInfoBar2D)widget.PrimaryCards[0].Visuals.GetInfoBar();
        ChooserWidgetElementInfoBar2D spellBar = (ChooserWidgetElementInfoBar2D)widget.SecondaryCards[0].Visuals.GetInfoBar();
        Color poorColour = bar.SpawnCostTextFirst.color;
        m_table.God.SetMagic(5f);
        Engine.Step();

        Assert.Equal("3", bar.SpawnCostTextFirst.text);
        Assert.Equal("4", bar.PopCapTextFirst.text);
        Assert.Equal(widget.PrimaryCards[0].Visuals.GetInvalidTextColor(), poorColour);
        Assert.Equal(widget.PrimaryCards[0].Visuals.GetValidTextColor(), bar.SpawnCostTextFirst.color);
        // A minor spell shows a sprite in place of a cast count.
        Assert.Equal("<sprite=0 tint=1>", spellBar.PopCapTextFirst.text);
    }

    // An unaffordable card flashes its cost and the narrator names the cost, once per cooldown (3 s).
    [Fact]
    public void UnaffordableCardFlashesItsCostAndAnnouncesItOncePerCooldown()
    {
        var warrior = m_table.Unit(CardName.Warrior, cost: 3f);
        m_table.Repository(CardTable.Deck(warrior));
        ChooserWidget2D widget = m_table.Widget();
        widget.SwitchDeck(Faction.Human);
        widget.SetGameState(ChooserWidget.GameState.War);
        widget.UpdateHand();
        ChooserWidgetElement card = widget.PrimaryCards[0];
        m_table.God.SetMagic(0f);

        card.SignalCannotBePlayed();
        // The second signal comes within the cooldown, so no second voice line plays.
        card.SignalCannotBePlayed();
        int soon = AkSoundEngine.PostedEvents.FindAll(e => e.EventName == "Play_VO_Mana_Cost").Count;
        bool flashing = card.Visuals.IsSpawnCostFlashing();
        // 3.1 s is just past the 3 s cooldown; for example, at 0.02 s frames that is 155 frames.
        Engine.RunFrames((int)(3.1f / Engine.FrameTime));
        card.SignalCannotBePlayed();

        Assert.Equal(1, soon);
        Assert.True(flashing);
        Assert.Equal(2, AkSoundEngine.PostedEvents.FindAll(e => e.EventName == "Play_VO_Mana_Cost").Count);
    }

    // ---- placement cursor ----

    // The selected card's model rides the cursor with its range ring; an invalid spot hides the ring until the
    // spot is valid again; hiding the cursor drops the model.
    [Fact]
    public void CursorCarriesTheSelectionWithItsRingAndHidesTheRingWhileInvalid()
    {
        var spikes = m_table.Card(CardName.Spikes, CardType.Trap, EntityType.Trap | EntityType.SpikesTrap);
        var trap = CardTable.Add<SpikesTrap>("Spikes", m_table.Prefabs.transform);
        // A trap prefab with a maximum range of 3 gives the cursor a ring to show.
        trap.AllBattleStats = TestArena.Stats(10f);
        trap.AllBattleStats.BattleStats[0].UnitAttackMaxRange = 3f;
        spikes.Data.EntityPrefabs = new NetEntity[] { trap };
        spikes.SetDataProvider(m_table.Player);                  // as the hand's instantiated card has it
        // The card needs an instance in god 0's list, as the Player's hand cards have.
        m_table.God.GetCardInstanceList().AddCards(new List<ChooserWidgetElementData> { spikes.Data }, m_table.Player);
        GameCursor cursor = Cursor();
        var ring = (RadiusIndicator)TestArena.GetPrivate(cursor, "m_radiusIndicator");

        cursor.Show();
        cursor.SetActiveSelection(spikes);
        bool ringShown = ring.gameObject.activeSelf;
        int models = cursor.UnitPosition.childCount;
        cursor.SetInvalid();
        bool ringWhileInvalid = ring.gameObject.activeSelf;
        cursor.SetValid();
        bool ringAgain = ring.gameObject.activeSelf;
        cursor.Hide();
        // Removing the model is deferred to the frame's end, hence the Step before the count.
        Engine.Step();

        Assert.True(ringShown);
        Assert.Equal(1, models);
        Assert.False(ringWhileInvalid);
        Assert.True(ringAgain);
        Assert.False(cursor.gameObject.activeSelf);
        Assert.Equal(0, cursor.UnitPosition.childCount);
    }

    // The mana number is clamped to the god's maximum; the dial shows the fraction.
    [Fact]
    public void CursorManaNumberIsClampedAndTheDialShowsTheFraction()
    {
        GameCursor cursor = Cursor();
        var dial = cursor.MPCursor.GetComponentInChildren<Image>();

        // 2.5 shows "2" with the dial at 0.5. A value above the maximum shows the maximum as a
        // whole number, with the dial full.
        cursor.SetMagicText(2.5f);
        string half = cursor.MagicText.text;
        float halfDial = dial.fillAmount;
        cursor.SetMagicText(GameManager.Instance.MaxMagic + 5f);

        Assert.Equal("2", half);
        Assert.Equal(0.5f, halfDial);
        Assert.Equal(((int)GameManager.Instance.MaxMagic).ToString(), cursor.MagicText.text);
        Assert.Equal(1f, dial.fillAmount);
    }

    // ---- helpers ----

    // The start's Player prefab's cursor, instantiated as Player._setupCursor does.
    private GameCursor Cursor()
    {
        Transform prefabs = m_table.Prefabs.transform;
        // The targetting indicator and its arc are made first because the cursor prefab is built
        // around them.
        var targetting = CardTable.Add<RALRENOR.Util.TargettingIndicator>("TargettingIndicator", prefabs);
        targetting.TargettingArc = CardTable.Add<ArcReactor_Arc>("Arc", prefabs);
        GameCursor cursor = Arena.CursorPrefab(prefabs, targetting);
        GameCursor instance = UnityEngine.Object.Instantiate(cursor.gameObject).GetComponent<GameCursor>();
        // The cursor and its mana text start hidden.
        instance.Hide();
        instance.HideMagicText();
        return instance;
    }

    private static int CountChildren(Transform parent, string name)
    {
        int count = 0;
        for (int i = 0; i < parent.childCount; ++i)
        {
            // Only active caps with the given name count, so hidden caps are left out.
            if (parent.GetChild(i).name == name && parent.GetChild(i).gameObject.activeSelf)
            {
                count++;
            }
        }
        return count;
    }
}
