/*
 * Runs the mask shop screen. It filters MaskData.MaskList into m_currentTabItems for one of three
 * tabs, then shows one page of those items at a time in the BoSelecta slots of
 * PageLayout.LocatorList. Switching tabs refills the list and requests page 0. Switching pages
 * scales out the current slots and queues _createMasks after MaskReappearTime, and
 * m_switchingPages blocks input until that rebuild runs. While no item is isolated, each frame
 * casts the player's pointer ray to hover slots. Pressing select isolates one slot: it animates to
 * PageLayout.HighlightedItem and shows a tab-specific panel, and leaving animates it back and
 * rebuilds the other slots.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using RALRENOR.Shop;
using RALRENOR.Util;
using UnityEngine.Events;
using TMPro;
using System;

namespace RALRENOR
{
	public class MaskSelecta : MonoBehaviour
	{
		/// <summary>
		/// Starts as the VR-mode flag in Start. Update only polls hover and select input while it
		/// is true, and being static it is shared by every instance.
		/// </summary>
		public static bool Enabled;

		public MaskData MaskData;
		public GameObject SelectedMaskPrefab;

		public TMP_Text PageTitle;
		public TMP_Text PageSubTitle;
		public Image PageIcon;
		public MaskPageLayout PageLayout;

		public StoreTabButton YourItemsTab;
		public StoreTabButton UnlockablesTab;
		public StoreTabButton CompetitionsTab;

		public Button PrevPageButton;
		public Button NextPageButton;

		public TMP_Text PagingText;

		public GameObject NoUnlockablesRemainingPanel;
		public GameObject NoCompetitionsRunningPanel;
		public TMP_Text NoCompetitionsRunningText;

		public GameObject UnlockablesIsolationPanel;
		public GameObject YourItemsIsolationPanel;
		public GameObject CompetitionIsolationPanel;

		public TMP_Text UnlockablesIsolationText;
		public Button UnlockablesIsolationCancel;

		public TMP_Text YourItemsIsolationText;
		public Button YourItemsIsolationSelect;
		public Button YourItemsIsolationCancel;

		public TMP_Text CompetitionIsolationText;
		public Button CompetitionIsolationCancel;

		public float Test = 1f;

		/// <summary>
		/// Seconds between scaling out the old page's slots and rebuilding them for the new page.
		/// </summary>
		public float MaskReappearTime = 1f;

		/// <summary>
		/// Slot index of the hovered BoSelecta, or -1 for none. It is checked against
		/// m_activeMasks.Count before use because a rebuilt page can have fewer slots.
		/// </summary>
		private int m_lastHoveredIndex = -1;

		/// <summary>
		/// Slots in use on the current page, in locator order, so entry i is LocatorList[i] and has
		/// Index i. Isolation keeps every entry, even those whose visuals were destroyed, so stored
		/// indexes stay valid.
		/// </summary>
		private List<BoSelecta> m_activeMasks = new List<BoSelecta>();
		/// <summary>
		/// All items for the current tab; a page is a run of LocatorList.Count consecutive entries.
		/// </summary>
		private List<MaskData.MaskAndLevel> m_currentTabItems = new List<MaskData.MaskAndLevel>();

		/// <summary>
		/// Holds the pending page rebuild, which is ticked from Update.
		/// </summary>
		private DelayedActionHandler m_delayedActions = new DelayedActionHandler();

		public enum Tab
		{
			YourItems,
			Unlockables,
			Competition,
			/// <summary>
			/// Initial value of m_currentTab, so the first _switchTab call in Start is not dropped
			/// by its same-tab early return.
			/// </summary>
			Invalid
		};

		private Tab m_currentTab = Tab.Invalid;
		[HideInInspector]
		public bool MasksCreated;


		private Vector3 m_rayStart;
		private Vector3 m_rayDirection;
		private bool m_isVR;

		private const string MASK_SELECT_AUDIO = "Play_UI_Mask_Selected";

		private int m_currentPage = 0;

		private bool m_itemIsolated = false;
		/// <summary>
		/// Duration in seconds of both isolation animations: progress grows by deltaTime / 0.3. At
		/// 60 fps that is about 0.056 per frame, so 0 to 1 takes about 18 frames.
		/// </summary>
		private const float ISOLATION_ANIM_SPEED = 0.3f;
		/// <summary>
		/// Local-space center of the mask's mesh bounds. The visuals are shifted by its negative so
		/// the spin turns around the mesh center rather than the prefab pivot.
		/// </summary>
		private Vector3 m_isolationAnimCenter;
		/// <summary>
		/// Shared 0..1 progress of the entering and leaving animations, reset to 0 at the start of
		/// each.
		/// </summary>
		private float m_isolationAnimProgress = 1f;
		/// <summary>
		/// X scale of the item's visuals when isolated, used as the start scale going in and the
		/// target scale coming back. Only x is read, so the scale is treated as uniform.
		/// </summary>
		private float m_isolatedItemOriginalScale;
		private int m_isolatedItemIndex = -1;

		/// <summary>
		/// Snapshot of the spinning item's transform, taken when leaving starts, so the return
		/// animation begins exactly where the item was.
		/// </summary>
		private bool m_leavingIsolationMode = false;
		private Vector3 m_positionWhenLeavingIsolationMode;
		private Vector3 m_centerOfsWhenLeavingIsolationMode;
		private float m_scaleWhenLeavingIsolationMode;
		private Quaternion m_rotWhenLeavingIsolationMode;
		/// <summary>
		/// Set by _switchPage and cleared by _createMasks. Update skips isolation and input
		/// handling while it is set.
		/// </summary>
		private bool m_switchingPages;

		public void Start()
		{        
			// The VR flag is read once. It selects gaze-cursor handling in _updateInput and sets
			// the initial Enabled.
			Enabled = m_isVR = BootstrapMainUI.Instance.isVRMode;
			if (YourItemsTab != null)
			{
				YourItemsTab.GetComponent<Button>().onClick.AddListener(() => { _switchTab(Tab.YourItems);});
			}

			if (UnlockablesTab != null)
			{
				UnlockablesTab.GetComponent<Button>().onClick.AddListener(() => { _switchTab(Tab.Unlockables); });
			}

			if (CompetitionsTab != null)
			{
				CompetitionsTab.GetComponent<Button>().onClick.AddListener(() => { _switchTab(Tab.Competition); });
			}

			if (PrevPageButton != null)
			{
				// The lambda reads m_currentPage when clicked, not when registered. _switchPage
				// rejects pages out of range.
				PrevPageButton.onClick.AddListener(() => { _switchPage(m_currentPage - 1);});
			}
			
			if (NextPageButton != null)
			{
				NextPageButton.onClick.AddListener(() => { _switchPage(m_currentPage + 1);});
			}

			if (UnlockablesIsolationCancel != null)
			{
				UnlockablesIsolationCancel.onClick.AddListener(_exitIsolationMode);
			}

			if (YourItemsIsolationCancel != null)
			{
				YourItemsIsolationCancel.onClick.AddListener(_exitIsolationMode);
			}

			if (YourItemsIsolationSelect != null)
			{
				YourItemsIsolationSelect.onClick.AddListener(_maskSelected);
			}

			if (CompetitionIsolationCancel != null)
			{
				CompetitionIsolationCancel.onClick.AddListener(_exitIsolationMode);
			}

            // Every isolation and empty-tab panel starts hidden. Isolation panels are turned on
            // only once the entering animation completes.
            UnlockablesIsolationPanel.SetActive(false);
            YourItemsIsolationPanel.SetActive(false);
            CompetitionIsolationPanel.SetActive(false);
            NoCompetitionsRunningPanel.SetActive(false);
            NoUnlockablesRemainingPanel.SetActive(false);

            _switchTab(Tab.YourItems);
		}

		public void Update()
		{
            if (BootstrapMainUI.Instance.NoInput)
                return;
            
			Player localPlayer = Player.LocalPlayer;
			if (localPlayer == null)
				return;

			// Delayed actions must tick before the m_switchingPages return, or the queued
			// _createMasks that clears that flag would never run.
			m_delayedActions.UpdateDelayedActions(Time.deltaTime);

			if (m_switchingPages)
				return;

			// Isolation takes priority over pointer input; while isolated, only the panel buttons
			// act.
			if (m_itemIsolated)
			{
				if (m_leavingIsolationMode)
					_updateLeavingIsolationAnim();
				else
					_updateIsolationAnim();
			}
			else if (Enabled)
			{
				_updateInput();
			}
		}

		/// <summary>
		/// Bound to the Your Items Select button. It equips the isolated mask if it is not already
		/// worn, then starts the return animation.
		/// </summary>
		private void _maskSelected()
		{
			Player player = Player.LocalPlayer;
			int currentMask = player.CurrentPersonalMaskIndex();
            int mask = m_activeMasks[m_isolatedItemIndex].ItemID;

			if (mask != currentMask)
			{
				if (player)
				{
					player.SetNewMask(mask);
				}
			}
			
			_exitIsolationMode();
		}

		/// <summary>
		/// Called when select is pressed on a hovered slot. Setting m_itemIsolated with progress 0
		/// makes Update run _updateIsolationAnim from the next frame. Tabs and paging stay hidden
		/// until _onIsolationModeExited.
		/// </summary>
		private void _enterIsolationMode(int isolatedItemIndex)
		{
			BoSelecta selectedItem = m_activeMasks[isolatedItemIndex];
			m_activeMasks[isolatedItemIndex].HideUI();

			_hidePaging();

			m_itemIsolated = true;
			m_leavingIsolationMode = false;
			m_isolatedItemIndex = isolatedItemIndex;
			m_isolatedItemOriginalScale = selectedItem.ItemVisuals.transform.localScale.x;
			m_isolationAnimProgress = 0f;

			// Destroy all other masks (this is an animated, isolated item, let's keep it simple)
			_destroyAllActiveItems(isolatedItemIndex);

			// This will work with skinned mesh.
			SkinnedMeshRenderer smr = selectedItem.ItemVisuals.GetComponent<SkinnedMeshRenderer>();
			if (smr)
			{
				// Skinned meshes report bounds through sharedMesh and static ones through their
				// MeshFilter. Without either, the offset is zero and the item spins around its
				// pivot.
				m_isolationAnimCenter = smr.sharedMesh.bounds.center;
			}
			else
			{
				MeshFilter mf = selectedItem.ItemVisuals.GetComponent<MeshFilter>();
				if (mf)
				{
					m_isolationAnimCenter = mf.mesh.bounds.center;
				}
				else
				{
					m_isolationAnimCenter = Vector3.zero;
				}
			}

			AkSoundEngine.PostEvent(MASK_SELECT_AUDIO, selectedItem.gameObject);

			YourItemsTab.Hide();
			UnlockablesTab.Hide();
			CompetitionsTab.Hide();
		}

		/// <summary>
		/// Bound to every Cancel button and called after Select. m_itemIsolated stays true and the
		/// leaving flag routes Update to _updateLeavingIsolationAnim.
		/// </summary>
		private void _exitIsolationMode()
		{
			m_isolationAnimProgress = 0f;

			m_leavingIsolationMode = true;

			_disableIsolationUIForCurrentTab();

			m_positionWhenLeavingIsolationMode = m_activeMasks[m_isolatedItemIndex].ItemVisualsRoot.transform.position;
			m_scaleWhenLeavingIsolationMode = m_activeMasks[m_isolatedItemIndex].ItemVisualsRoot.transform.localScale.x;
			m_rotWhenLeavingIsolationMode = m_activeMasks[m_isolatedItemIndex].ItemVisualsRoot.transform.localRotation;
			m_centerOfsWhenLeavingIsolationMode = m_activeMasks[m_isolatedItemIndex].ItemVisuals.transform.localPosition;
		}

		/// <summary>
		/// Runs once the leaving animation passes 1. _createMasks rebuilds every other slot for the
		/// current page and re-adds the isolated slot unchanged at its index. m_isolatedItemIndex
		/// is still needed for the highlight check, so it is reset only afterwards.
		/// </summary>
		private void _onIsolationModeExited()
		{
		    YourItemsTab.Show();
		    UnlockablesTab.Show();
		    CompetitionsTab.Show();
            m_activeMasks[m_isolatedItemIndex].ShowUI();

            m_itemIsolated = false;

			// Recreate masks, except this one -- since the hiding animation was too abrupt, and we want to go back in-place.
			_createMasks(m_isolatedItemIndex);

			if (m_currentTab == Tab.YourItems && Player.LocalPlayer && m_activeMasks[m_isolatedItemIndex].ItemID == Player.LocalPlayer.CurrentPersonalMaskIndex())
			{
				m_activeMasks[m_isolatedItemIndex].Highlight();
			}

			m_isolatedItemIndex = -1;
			
			_showPaging();
		}

		public void OnDrawGizmos()
		{
			Gizmos.DrawLine(m_rayStart, m_rayDirection * 10000f);
		}

		private void _updateIsolationAnim()
		{
			// The item moves linearly from its slot toward PageLayout.HighlightedItem. At progress
			// 0.5 it is halfway, and its scale is midway between the original and the highlight's
			// x scale.
			m_isolationAnimProgress += Time.deltaTime / ISOLATION_ANIM_SPEED;

			BoSelecta maskItem = m_activeMasks[m_isolatedItemIndex];
			// Progress is clamped to 1 but grows again next frame. This branch therefore runs on
			// every frame after arrival and re-applies the panel state each time.
			if (m_isolationAnimProgress > 1f)
			{
				m_isolationAnimProgress = 1f;
				m_leavingIsolationMode = false;

				_enableIsolationUIForCurrentTab();
			}


			Vector3 diff = PageLayout.HighlightedItem.position - maskItem.transform.position;
			Vector3 newIsolatedItemPos = maskItem.transform.position + diff * m_isolationAnimProgress;
			float newIsolatedItemScale = m_isolatedItemOriginalScale + (PageLayout.HighlightedItem.transform.localScale.x - m_isolatedItemOriginalScale) * m_isolationAnimProgress;

			maskItem.ItemVisualsRoot.transform.position = newIsolatedItemPos;
			maskItem.ItemVisualsRoot.transform.localScale = new Vector3(newIsolatedItemScale, newIsolatedItemScale, newIsolatedItemScale);
			// Rotates by 120 degrees per second for as long as the item stays isolated, not only
			// during the move.
			maskItem.ItemVisualsRoot.transform.Rotate(Vector3.up, (120f) * Time.deltaTime);

			maskItem.ItemVisuals.transform.localPosition = Vector3.Lerp(Vector3.zero, -m_isolationAnimCenter, m_isolationAnimProgress);
		}

		private void _enableIsolationUIForCurrentTab()
		{
			switch (m_currentTab)
			{
				case Tab.Unlockables:
					{
						UnlockablesIsolationPanel.SetActive(true);
						// Unlockables and Competition both pass the entry's UnlockLevel as X. For
						// competition items that field holds the TopX value written by
						// _fillItemsForCompetitionTab.
						MaskData.MaskAndLevel mal = _getMask(m_activeMasks[m_isolatedItemIndex].ItemID);
						if(mal != null)
							UnlockablesIsolationText.SetLocTerm("MNU_Unlockable_Details", "X", mal.UnlockLevel);
                        break;
					}
				case Tab.YourItems:
				{	
					YourItemsIsolationPanel.SetActive(true);
					
					// Depending on if this is your already-equipped item, show different message.
					if (m_activeMasks[m_isolatedItemIndex].ItemID == Player.LocalPlayer.CurrentPersonalMaskIndex())
					{
                        YourItemsIsolationText.SetLocTerm("MNU_YourItems_Detail_YouAreWearingThisMask");
                        YourItemsIsolationSelect.gameObject.SetActive(false);
					}
					else
					{
                        YourItemsIsolationText.SetLocTerm("MNU_YourItems_Detail_ClickSelectToWear");
                        YourItemsIsolationSelect.gameObject.SetActive(true);
					}
					break;
				}
				case Tab.Competition:
				{
					CompetitionIsolationPanel.SetActive(true);
					MaskData.MaskAndLevel prize = _getMask(m_activeMasks[m_isolatedItemIndex].ItemID);
					if (prize != null)
						CompetitionIsolationText.SetLocTerm("MNU_Competition_Details", "X", prize.UnlockLevel);
					break;
				}
			}
		}

		/// <summary>
		/// Linear search by ID that returns the first match in MaskList, or null when none matches.
		/// </summary>
		private MaskData.MaskAndLevel _getMask(int id)
		{
			for (int maskIndex = 0; maskIndex < MaskData.MaskList.Count; maskIndex++)
			{
				MaskData.MaskAndLevel ml = MaskData.MaskList[maskIndex];
				if (ml.ID == id)
					return ml;
			}
			return null;
		}

		private void _disableIsolationUIForCurrentTab()
		{
			switch (m_currentTab)
			{
				case Tab.YourItems:
					YourItemsIsolationPanel.SetActive(false);
					break;
				case Tab.Unlockables:
					UnlockablesIsolationPanel.SetActive(false);
					break;
				case Tab.Competition:
					CompetitionIsolationPanel.SetActive(false);
					break;
			}
		}

		private void _updateLeavingIsolationAnim()
		{
			// _onIsolationModeExited runs before the transform writes in the same frame. The last
			// frame therefore still lands exactly at progress 1: slot position, original scale,
			// identity rotation, zero offset. Example: leaving scale 2, original 1, progress 0.25
			// gives 2 - 1 × 0.25 = 1.75.
			m_isolationAnimProgress += Time.deltaTime / ISOLATION_ANIM_SPEED;

			BoSelecta maskItem = m_activeMasks[m_isolatedItemIndex];
			if (m_isolationAnimProgress > 1f)
			{
				_onIsolationModeExited();
				m_isolationAnimProgress = 1f;
			}

			Vector3 diff = maskItem.transform.position - m_positionWhenLeavingIsolationMode;
			Vector3 newIsolatedItemPos = m_positionWhenLeavingIsolationMode + diff * m_isolationAnimProgress;
			float newIsolatedItemScale = m_scaleWhenLeavingIsolationMode - (m_scaleWhenLeavingIsolationMode - m_isolatedItemOriginalScale) * m_isolationAnimProgress;
			Quaternion newRot = Quaternion.Lerp(m_rotWhenLeavingIsolationMode, Quaternion.identity, m_isolationAnimProgress);

			maskItem.ItemVisualsRoot.transform.position = newIsolatedItemPos;
			maskItem.ItemVisualsRoot.transform.localScale = new Vector3(newIsolatedItemScale, newIsolatedItemScale, newIsolatedItemScale);
			maskItem.ItemVisualsRoot.transform.localRotation = newRot;

			maskItem.ItemVisuals.transform.localPosition = Vector3.Lerp(m_centerOfsWhenLeavingIsolationMode, Vector3.zero, m_isolationAnimProgress);
		}

		private void _updateInput()
		{
			Player localPlayer = Player.LocalPlayer;
			bool selectPressed = localPlayer.IsSelectPressed();
			int currentMask = localPlayer.CurrentPersonalMaskIndex();

			Ray ray = localPlayer.GetInputPointerRay(false);
			m_rayStart = ray.origin;
			m_rayDirection = ray.direction;

			// Casts up to 10000 units, and only objects on the layers in mask 512 can be hit.
			bool rayCastSuccess = Physics.Raycast(ray, out RaycastHit rh, 10000f, 512);
			if (!rayCastSuccess)
			{
				// A miss clears any hover, so moving off all slots unhovers the last one.
				if (m_lastHoveredIndex != -1 && m_lastHoveredIndex < m_activeMasks.Count)
				{
					m_activeMasks[m_lastHoveredIndex].UnHover();
				}
				m_lastHoveredIndex = -1;
				return;
			}


			BoSelecta maskHit = rh.collider.gameObject.GetComponent<BoSelecta>();

			if (m_isVR)
			{
				// In VR the gaze cursor is drawn from the ray origin to the hit point, and moved
				// to layer 0 if it is elsewhere.
				OVRGazePointer.instance.SetCursorStartDest(ray.origin, rh.point, rh.normal);
				OVRGazePointer.instance.RequestShow();
				if (OVRGazePointer.instance.gameObject.layer != 0)
				{
					OVRGazePointer.instance.gameObject.UpdateLayerRecursively(0);
				}

			}

			// Slots whose visuals were destroyed fail this check, so only slots showing a mask
			// react.
			if (maskHit && maskHit.ItemVisuals)
			{
				_handleMaskInput(maskHit, selectPressed);
			}
		}

		/// <summary>
		/// Runs as the delayed rebuild after a page switch, and on isolation exit with the isolated
		/// slot as exceptIndex. Slots are reused from LocatorList; only the mask prefab instance
		/// under ItemVisualsRoot is replaced.
		/// </summary>
		private void _createMasks(int exceptIndex = -1)
		{
			PlayerProfile profile = PlayerProfile.CurrentPlayer;
			if (profile == null)
			{
				Debug.Log("#PROFILE# " + __FUNCTION_._ + " profile is null, it shoudl never be null by this point!");
				return;
			}

			// Clearing this first lets Update resume input on the next frame.
			m_switchingPages = false;

			_destroyAllActiveItems(exceptIndex);

			m_activeMasks.Clear();
			int currentSpawnLocatorIndex = 0;

			// First item index on the page. With 6 locators, page 2 covers items 12 to 17, and the
			// loop stops early at the end of the list.
			int currentMaskIndex = m_currentPage * PageLayout.LocatorList.Count;
			int i = 0;

			for (int maskIterator = currentMaskIndex; maskIterator < currentMaskIndex + PageLayout.LocatorList.Count; maskIterator++)
			{
				if (maskIterator >= m_currentTabItems.Count)
					break;

				MaskData.MaskAndLevel mask = m_currentTabItems[maskIterator];

				Transform spawnLoc = PageLayout.LocatorList[currentSpawnLocatorIndex].transform;

				// We are keeping the saved masks mounted on their display, but setting them invisible when they are being isolated (it's just cleaner)
				if (currentSpawnLocatorIndex == exceptIndex)
				{
					m_activeMasks.Add(PageLayout.LocatorList[currentSpawnLocatorIndex]);
				}
				else
				{
					
					PageLayout.LocatorList[currentSpawnLocatorIndex].gameObject.SetActive(true);
					BoSelecta selectedCosmeticObject = PageLayout.LocatorList[currentSpawnLocatorIndex];
					selectedCosmeticObject.ResetAnimator();

					selectedCosmeticObject.Index = currentSpawnLocatorIndex;

					if (selectedCosmeticObject.ItemVisuals != null)
					{
						GameObject.Destroy(selectedCosmeticObject.ItemVisuals);
					}

					selectedCosmeticObject.ItemVisuals = GameObject.Instantiate(mask.MaskPrefab, selectedCosmeticObject.ItemVisualsRoot.transform);
				    selectedCosmeticObject.SetType(ItemType.Mask);

				    selectedCosmeticObject.ItemID = mask.ID;
					m_activeMasks.Add(selectedCosmeticObject);

					// Lock and prize markers appear only outside Your Items, and a lock only when
					// UnlockLevel is above 0.
					if (m_currentTab != Tab.YourItems)
					{
						if (mask.UnlockLevel > 0 && profile.IsLevelLocked(mask.UnlockLevel))
							selectedCosmeticObject.SetLock(mask.UnlockLevel);

						if (mask.PrizeItem)
						{
							CompetitionIsolationText.SetLocTerm("MNU_Competition_Details", "X", mask.UnlockLevel);
							selectedCosmeticObject.SetPrizeItem(mask.UnlockLevel);
						}
					}

					// On Your Items, the worn mask is highlighted and every other slot is
					// explicitly unhighlighted.
					if (m_currentTab == Tab.YourItems && Player.LocalPlayer && mask.ID == Player.LocalPlayer.CurrentPersonalMaskIndex())
					{
						selectedCosmeticObject.Highlight();
					}
					else
					{
						selectedCosmeticObject.Unhighlight();
					}

					i++;
				}

				++currentSpawnLocatorIndex;
			}

			// Locators past the last filled one are deactivated so a short final page shows no
			// empty slots.
			for (int unusedSpawnPoints = currentSpawnLocatorIndex; unusedSpawnPoints < PageLayout.LocatorList.Count; unusedSpawnPoints++)
			{
				PageLayout.LocatorList[unusedSpawnPoints].gameObject.SetActive(false);
			}

			MasksCreated = true;
		}

		private void _handleMaskInput(BoSelecta maskSelecta, bool selectedPressed)
		{
            int index = maskSelecta.Index;
            
			// Hover changes only when a different slot is hit, so Hover and UnHover run once per
			// transition rather than every frame.
			if (m_lastHoveredIndex != index)
			{
				if (m_lastHoveredIndex != -1 
					&& m_lastHoveredIndex < m_activeMasks.Count)
				{
					m_activeMasks[m_lastHoveredIndex].UnHover();
				}

				m_lastHoveredIndex = index;
				maskSelecta.Hover();
			}

			if (selectedPressed)
			{
				// The slot's Index equals its position in m_activeMasks because _createMasks
				// assigns it.
				_enterIsolationMode(index);
			}
		}

		/// <summary>
		/// m_currentTab is set before filling and paging because both read it. _switchPage(0) then
		/// either shows the empty-tab panel or schedules the first page.
		/// </summary>
		private void _switchTab(Tab newTab)
		{
			if (newTab == m_currentTab)
				return;

			StoreTabButton newTabButton = null;
			switch (newTab)
			{
				case Tab.YourItems:
					newTabButton = YourItemsTab;
					break;
				case Tab.Unlockables:
					newTabButton = UnlockablesTab;
					break;
				case Tab.Competition:
					newTabButton = CompetitionsTab;
					break;
			}

			NoUnlockablesRemainingPanel.SetActive(false);
	        NoCompetitionsRunningPanel.SetActive(false);
			
	        CompetitionsTab.Deselect();
	        YourItemsTab.Deselect();
	        UnlockablesTab.Deselect();
	        
			if (newTabButton != null)
	            newTabButton.Select();

			PageTitle.SetLocTerm(newTabButton.TitleText);
			PageSubTitle.SetLocTerm(newTabButton.DescriptionText);
			PageIcon.sprite = newTabButton.TitleIcon;

            m_currentTab = newTab;

			_fillItemsForTab(newTab);
			_switchPage(0);
		}

		private void _fillItemsForYourItemsTab()
		{
			// Keeps owned masks in MaskList order. The MaskList position is passed on because
			// prize ownership is looked up by it.
			for (int maskIndex = 0; maskIndex < MaskData.MaskList.Count; maskIndex++)
			{
				MaskData.MaskAndLevel mal = MaskData.MaskList[maskIndex];

				if (_ownsMask(maskIndex, mal))
					m_currentTabItems.Add(mal);
			}
		}

		private void _fillItemsForUnlockablesTab()
		{
			for (int maskIndex = 0; maskIndex < MaskData.MaskList.Count; maskIndex++)
			{
				MaskData.MaskAndLevel mal = MaskData.MaskList[maskIndex];

				// Prize items never appear as unlockables, and owned items are excluded.
				if (mal.PrizeItem)
					continue;

				if (!_ownsMask(maskIndex, mal))
					m_currentTabItems.Add(mal);
			}
		}

		private void _fillItemsForCompetitionTab()
		{
			// A missing competition list or a past end date leaves the tab empty, so _switchPage
			// shows the no-competition panel.
			if (PlayfabConfig.Config.Competitions == null)
				return;

			// If the date is past the competition end date, the competition is over.
			DateTime nextCompEndDate = PlayfabConfig.Config.GetCompEndDate();
			if (DateTime.UtcNow > nextCompEndDate)
				return;

			for (int maskIndex = 0; maskIndex < PlayfabConfig.Config.Competitions.Length; maskIndex++)
			{
				CompetitionData compData = PlayfabConfig.Config.Competitions[maskIndex];
				
				// MaskAndLevel is a reference type, so setting UnlockLevel to TopX changes the
				// entry in MaskData.MaskList itself. Competition IDs with no matching mask are
				// skipped.
				MaskData.MaskAndLevel mal = _getMask(compData.MaskID);
				if(mal != null)
				{
					mal.UnlockLevel = compData.TopX;
					m_currentTabItems.Add(mal);
				}
			}
		}

		private void _fillItemsForTab(Tab tab)
		{
			// Clearing first means a tab without a case here stays empty.
			m_currentTabItems.Clear();
			switch (tab)
			{
				case Tab.YourItems:
					_fillItemsForYourItemsTab();
					break;
				case Tab.Unlockables:
					_fillItemsForUnlockablesTab();
					break;
				case Tab.Competition:
					_fillItemsForCompetitionTab();
					break;
			}
		}

		private int _getNumPagesForCurrentTab()
		{
			// Ceiling division that needs at least one locator. For example, 13 items on 6 slots
			// gives 2 plus 1 for the remainder, so 3 pages; 0 items gives 0 pages.
			int numPages = m_currentTabItems.Count / PageLayout.LocatorList.Count;
			if (m_currentTabItems.Count % PageLayout.LocatorList.Count != 0)
				numPages++;

			return numPages;
		}

		private void _hidePaging()
		{
			NextPageButton.gameObject.SetActive(false);
			PrevPageButton.gameObject.SetActive(false);
			PagingText.gameObject.SetActive(false);
		}

		private void _showPaging()
		{
			NextPageButton.gameObject.SetActive(true);
			PrevPageButton.gameObject.SetActive(true);
			PagingText.gameObject.SetActive(true);
			
			// Prev is hidden on the first page and Next on the last, so a single page shows
			// neither.
			if (m_currentPage == 0)
			{
				PrevPageButton.gameObject.SetActive(false);
			}
			else
			{
				PrevPageButton.gameObject.SetActive(true);
			}

			int numPages = _getNumPagesForCurrentTab();
			
			if (m_currentPage == numPages - 1)
			{
				NextPageButton.gameObject.SetActive(false);
			}
			else
			{
				NextPageButton.gameObject.SetActive(true);
			}
		}

		private void _destroyAllActiveItems(int exceptThisIndex = -1)
		{
			for (int i = 0; i < m_activeMasks.Count; ++i)
			{
				// Only the mask instances and adornments are removed; the BoSelecta entries stay
				// in m_activeMasks.
				if (m_activeMasks[i].ItemVisuals && i != exceptThisIndex)
				{
					GameObject.Destroy(m_activeMasks[i].ItemVisuals);
					m_activeMasks[i].HideAdornments();
				}
			}
		}

		private void _switchPage(int pageNum)
		{
			// Ignored while isolated, which also blocks tab switches then.
			if (m_itemIsolated)
				return;

			m_switchingPages = true;
			int numPages = _getNumPagesForCurrentTab();

			// An empty tab clears the slots, hides paging and shows the empty message for
			// Competition or Unlockables. The range check below then returns, since no page is
			// valid.
			if (numPages == 0)
			{
				_destroyAllActiveItems(-1);
				_hidePaging();

				// Need to handle display of various messages.
				if (m_currentTab == Tab.Competition)
				{
					NoCompetitionsRunningPanel.SetActive(true);
					// When a start value exists it fills X in the planned-competition message;
					// otherwise the none-planned message is shown.
					if (PlayfabConfig.Config != null && PlayfabConfig.Config.CompStart != null)
						NoCompetitionsRunningText.SetLocTerm("MNU_NoCompetition_OnePlanned", "X", PlayfabConfig.Config.CompStart);
					else
						NoCompetitionsRunningText.SetLocTerm("MNU_NoCompetition_NonePlanned");
				}
				else if (m_currentTab == Tab.Unlockables)
				{
					NoUnlockablesRemainingPanel.SetActive(true);
				}
			}

			if (pageNum < 0 || pageNum >= numPages)
				return;

			_showPaging();

			m_currentPage = pageNum;

			for(int i = 0; i < m_activeMasks.Count; i++)
			{
				m_activeMasks[i].ScaleOut();
			}

			// Clearing first leaves only the latest rebuild pending when pages are switched
			// rapidly.
			m_delayedActions.Clear();
			m_delayedActions.Add(() => { _createMasks(); }, MaskReappearTime);

			// Shows the page one-based, so index 1 of 3 pages reads "2/3".
			PagingText.text = (pageNum + 1) + "/" + numPages;

			// Show/hide paging buttons.
			if (pageNum == 0)
			{
				PrevPageButton.gameObject.SetActive(false);
			}
			else
			{
				PrevPageButton.gameObject.SetActive(true);
			}

			if (pageNum == numPages - 1)
			{
				NextPageButton.gameObject.SetActive(false);
			}
			else
			{
				NextPageButton.gameObject.SetActive(true);
			}
		}

		/// <summary>
		/// Prize masks count as owned only when the profile's prize record marks the mask at this
		/// MaskList position, and not at all without prize data. A non-prize mask with a negative
		/// UnlockLevel is always owned; otherwise it is owned once its level is unlocked.
		/// </summary>
		private bool _ownsMask(int maskIndex, MaskData.MaskAndLevel maskInfo)
		{
			PlayerProfile pp = PlayerProfile.CurrentPlayer;

			if (maskInfo.PrizeItem)
			{
				if (pp.Prizes == null || pp.Prizes.MaskPrizes == null)
					return false;

				if (maskInfo.PrizeItem && !pp.Prizes.MaskPrizes.IsMaskOwned(maskIndex))
					return false;
			}
			else 
			{
				if (maskInfo.UnlockLevel >= 0)
				{
					if (!pp.IsLevelUnlocked(maskInfo.UnlockLevel))
						return false;
				}
			}

			return true;
		}
	}
}
