/*
 * Inspector-button harness for exercising a ChooserWidget and a nested MercenaryWidget by hand.
 * Awake gives the main widget a TestProvider, and SetupWidget switches it to the Human deck and
 * signals war. After that the buttons open, close and cycle it. CreateUnitSwapWidget spawns the
 * unit-swap prefab under the main widget with its own TestProvider on the Reserves deck, and the
 * remaining buttons drive that instance.
 */
using Sirenix.OdinInspector;
using RALRENOR;
using RALRENOR.AI;
using UnityEngine;

public class ChooserWidgetTester : MonoBehaviour
{
    public ChooserWidget Widget;
    public GameObject UnitSwapWidget;

    public Vector3 Offset;
    
    private MercenaryWidget m_unitSwapWidget;

    public void Awake()
    {
        TestProvider dataProvider = new TestProvider();
        Widget.SetDataProvider(dataProvider);
    }

    [Button]
    private void SetupWidget()
    {

        Widget.SwitchDeck(ChooserWidget.Deck.Human, null, null);
        Widget.SignalWar();
    }

    [Button]
    public void OpenWidget()
    {
        Widget.Open(Vector3.zero);
    }

    [Button]
    public void CloseWidget()
    {
        Widget.Close();
    }

    [Button]
    public void CycleForward()
    {
        Widget.CycleForward();
    }

    [Button]
    public void CycleBackward()
    {
        Widget.CycleBackward();
    }

    [Button]
    public void CreateUnitSwapWidget()
    {
        // Spawned as a child of the main widget, so Offset is a position in that widget's local
        // space.
        var unitSwap = Instantiate(UnitSwapWidget, Widget.transform);
        m_unitSwapWidget = unitSwap.GetComponent<MercenaryWidget>();
        m_unitSwapWidget.transform.localPosition = Offset;

        TestProvider dataProvider = new TestProvider();
        m_unitSwapWidget.Widget.SetDataProvider(dataProvider);
        m_unitSwapWidget.Widget.SwitchDeck(ChooserWidget.Deck.Reserves, null, null);
        m_unitSwapWidget.Widget.SignalWar();

        m_unitSwapWidget.SetChooserWidgetParent(Widget);
    }

    [Button]
    public void OpenUnitSwapWidget()
    {
        m_unitSwapWidget.Widget.Open(Offset);
    }

    [Button]
    public void CloseUnitSwapWidget()
    {
        m_unitSwapWidget.Widget.Close();
    }

    [Button]
    public void CycleForwardUnitSwap()
    {
        m_unitSwapWidget.Widget.CycleForward();
    }

    [Button]
    public void CycleBackwardUnitSwap()
    {
        m_unitSwapWidget.Widget.CycleBackward();
    }

    [Button]
    public void ResetPosition()
    {
        // Returns the swap widget to its spawn offset after it has been moved.
        m_unitSwapWidget.transform.localPosition = Offset;
    }

    [Button]
    public void ClearSelection()
    {
        m_unitSwapWidget.Widget.ClearSelectedCard();
    }
}
