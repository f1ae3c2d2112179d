/*
 * Drives one shop item slot: it holds the item's visuals and switches four overlay roots
 * (unlockable, purchasable, prize, highlight) on and off for each state. Awake hides every
 * overlay. SetType must run with ItemType.Mask before SetLock or ScaleOut, because that is the
 * only case that creates the visuals controller they call. HideUI and ShowUI form a pair that
 * snapshots overlay visibility and later restores it. Hover and UnHover drive the animator's
 * HoverOver flag unless the slot is marked selected.
 */
using System;
using TMPro;
using RALRENOR.Achievement;
using UnityEngine;
using UnityEngine.UI;

namespace RALRENOR.Shop
{
    /// <summary>
    /// @CTK Exclude Class
    /// </summary>
    public class BoSelecta : MonoBehaviour
    {
        [HideInInspector]
        public int Index = -1;

        [HideInInspector]
        public int ItemID;

        [HideInInspector]
        public GameObject ItemVisuals;

        public GameObject ItemVisualsRoot;

        public GameObject UnlockableUIRoot;

        public GameObject PurchasableUIRoot;

        public GameObject PrizeUIRoot;

        public GameObject HighlightUIRoot;

        public GameObject LockIcon;

        public TextMeshProUGUI LockLevelText;

        public TextMeshProUGUI CriteriaText;

        public TextMeshProUGUI PriceText;

        protected Animator m_anim;

        /// <summary>
        /// While true, Hover and UnHover leave the animator untouched; ResetAnimator clears it.
        /// </summary>
        private bool m_selectedCache;

        private ItemType m_itemType;

        private ItemShopVisuals m_visualsController;

        /// <summary>
        /// Overlay visibility captured by HideUI and applied back by ShowUI.
        /// </summary>
        private bool m_unlockablesUIWasActive;
        private bool m_purchasableUIWasActive;
        private bool m_prizeUIWasActive;
        private bool m_highlightUIWasActive;

        public bool IsLocked { get; set; }

        public void Awake()
        {
            m_anim = GetComponent<Animator>();
            UnlockableUIRoot.SetActive(false);
            PurchasableUIRoot.SetActive(false);
            PrizeUIRoot.SetActive(false);
            HighlightUIRoot.SetActive(false);
            IsLocked = false;
        }

        public void ResetAnimator()
        {
            // Rebind returns the animator to its default state, and the unit scale and cleared
            // flag let the slot start fresh and hoverable.
            m_anim.Rebind();
            m_selectedCache = false;
            transform.localScale = Vector3.one;
        }

        public void SetType(ItemType type)
        {
            m_itemType = type;

            switch (m_itemType)
            {
                case ItemType.Mask:
                    // The controller receives the slot's visuals and animator and starts unlocked;
                    // other item types don't assign it.
                    m_visualsController = new MaskShopVisuals(ItemVisuals, m_anim);
                    m_visualsController.Unlock();
                    break;
            }
        }

        public void HideAdornments()
        {
            UnlockableUIRoot.SetActive(false);
            PurchasableUIRoot.SetActive(false);
            PrizeUIRoot.SetActive(false);
            HighlightUIRoot.SetActive(false);
        }

        public void Hover()
        {
            if (m_anim && !m_selectedCache)
            {
                m_anim.SetBool("HoverOver", true);
            }
        }

        public void UnHover()
        {
            if (m_anim && !m_selectedCache)
            {
                m_anim.SetBool("HoverOver", false);
            }
        }

        public void Highlight()
        {
            HighlightUIRoot.SetActive(true);
        }

        public void Unhighlight()
        {
            HighlightUIRoot.SetActive(false);
        }

        public void HideUI()
        {
            // The snapshot is taken before hiding so that ShowUI restores exactly the overlays
            // that were visible.
            m_unlockablesUIWasActive = UnlockableUIRoot.activeSelf;
            m_purchasableUIWasActive = PurchasableUIRoot.activeSelf;
            m_prizeUIWasActive = PrizeUIRoot.activeSelf;
            m_highlightUIWasActive = HighlightUIRoot.activeSelf;

            HideAdornments();
        }

        public void ShowUI()
        {
            UnlockableUIRoot.SetActive(m_unlockablesUIWasActive);
            PurchasableUIRoot.SetActive(m_purchasableUIWasActive);
            PrizeUIRoot.SetActive(m_prizeUIWasActive);
            HighlightUIRoot.SetActive(m_highlightUIWasActive);

            // Only the three non-highlight flags are cleared, so calling ShowUI again without a
            // new HideUI leaves those three overlays hidden.
            m_unlockablesUIWasActive = false;
            m_purchasableUIWasActive = false;
            m_prizeUIWasActive = false;
        }

        public void SetLock(int level)
        {
            // Of the three state roots, only the unlock overlay is shown; the highlight root keeps
            // its state. The visuals are then locked through the controller created by SetType,
            // and the slot is marked IsLocked.
            UnlockableUIRoot.gameObject.SetActive(true);
            PurchasableUIRoot.gameObject.SetActive(false);
            PrizeUIRoot.gameObject.SetActive(false);
            LockLevelText.SetLocTerm("MNU_LevelAndRank", "Level", level);
            LockLevelText.text = "Level " + level;
            m_visualsController.Lock();
            IsLocked = true;
        }

        public void SetPrizeItem(int topX)
        {
            // Switches the slot to the prize overlay and passes topX as the X parameter, so topX
            // 10 fills X with 10; unlike SetLock, it leaves IsLocked and the visuals unchanged.
            UnlockableUIRoot.gameObject.SetActive(false);
            PurchasableUIRoot.gameObject.SetActive(false);
            PrizeUIRoot.gameObject.SetActive(true);
            CriteriaText.SetLocTerm("MNU_Mask_Select_LBComp_Masks_Top", "X", topX);
        }

        public void ScaleOut()
        {
            m_visualsController.ScaleOut();
        }
    }
}
