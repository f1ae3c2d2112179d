/*
 * Drives codex browsing by pushing new page controllers onto a shared PaperScroll and popping them
 * on back. The constructor hooks the root nav page's button handler and gives it the scroll. A
 * pressed CodexDataNavigation entry spawns another nav page wired to these same handlers, so pages
 * can nest to any depth. Any other entry spawns a stat page, and info buttons spawn an info page;
 * each spawned page's back button pops the top page.
 */
using System;
using RALRENOR.UI;
using RALRENOR.UI.Controllers;
namespace RALRENOR
{
    public class CodexHandlers
    {
        private CodexNavPageController m_navController;
        private CodexStatPageController m_statController;
        private PaperScroll m_scroll;

        public CodexHandlers(CodexNavPageController controller, PaperScroll scroll)
        {
            m_navController = controller;
            m_navController.SetNavButtonPressedHandler(_onNavButtonPressed);
            m_scroll = scroll;
            m_navController.MyScroll = scroll;
        }

        private void _onNavButtonPressed(CodexData data)
        {
            if (data is CodexDataNavigation)
            {
                CodexDataNavigation navData = (CodexDataNavigation)data;
                // A fresh instance is made per press, so every pushed page is its own object that
                // reuses this object's handlers.
                CodexNavPageController navController = UnityEngine.Object.Instantiate(ControllerManager.Instance.Controllers.CodexNavController);
                navController.AddEventHandler(CodexNavPageController.Event.BackButtonPressed, _onSubBackPressed);
                navController.SetNavButtonPressedHandler(_onNavButtonPressed);
                navController.SetInfoPressedHandler(_onInfoButtonPressed);
                navController.MyScroll = m_scroll;
                navController.SetupFromData(navData);
                m_scroll.PushPage(navController);
            }
            else
            {
                CodexStatPageController statController;
                if (data is CodexDataUnit)
                {
                    // Units use the unit stat layout unless flagged for the tower layout.
                    if (!((CodexDataUnit)data).UseTowerLayout)
                    {
                        statController = UnityEngine.Object.Instantiate(ControllerManager.Instance.Controllers.UnitStatController);
                    }
                    else
                    {
                        statController = UnityEngine.Object.Instantiate(ControllerManager.Instance.Controllers.SpellTowerStatController);
                    }
                }
                else
                {
                    // Every entry that is neither navigation nor unit gets the spell/tower stat
                    // page.
                    statController = UnityEngine.Object.Instantiate(ControllerManager.Instance.Controllers.SpellTowerStatController);           
                }

                statController.AddEventHandler(CodexStatPageController.Event.BackButtonPressed, _onSubBackPressed);
                statController.SetInfoPressedHandler(_onInfoButtonPressed);
                // Requires every non-navigation entry to be CodexDataStats, since the cast throws
                // otherwise.
                statController.SetupFromData((CodexDataStats)data);

                m_scroll.PushPage(statController);
            }
        }
        
        private void _onInfoButtonPressed(CodexData codexData)
        {
            CodexInfoPageController infoController = UnityEngine.Object.Instantiate(ControllerManager.Instance.Controllers.CodexInfoPageController);
            infoController.AddEventHandler(CodexInfoPageController.Event.BackButtonPressed, _onSubBackPressed);
            infoController.SetupFromData(codexData);
            m_scroll.PushPage(infoController);
        }

        private void _onSubBackPressed(Controller source)
        {
            // Shared by nav, stat and info pages, so back always removes whichever page is on top.
            m_scroll.PopPage(true, null);
        }
    }
}
