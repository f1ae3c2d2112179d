/*
 * Builds and owns a list of key-mapping rows. AddKeyMapping appends the mapping and creates a row
 * from the prefab, so row i and mapping i always line up, and every index-based method depends on
 * that. A row's change click comes out as OnBeginMappingChange with that index and mapping, and
 * the owning screen then drives the edit by index. Refresh ends any edit and redraws every row
 * from its mapping's current key.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using TMPro;

namespace RALRENOR.UI.Controllers
{
    public class KeyMappingListController : Controller
    {
        // Types:
        public delegate void BeginMappingChangeHandler(int idx, KeyMappingsData.KeyMapping mapping);

        /// <summary>
        /// Raised with the row's index and the mapping stored at that index when the row's change
        /// button is clicked.
        /// </summary>
        public event BeginMappingChangeHandler OnBeginMappingChange;

        public GameObject			keymappingInfoPrefab;
        public RectTransform		ContentContainer;
        public ScrollbarIncrementer ScrollbarIncrementer;

        /// <summary>
        /// Parallel to m_keymappings: entry i of each list describes the same mapping.
        /// </summary>
        List<KeyMappingInfoController> m_keymappingControllers = new List<KeyMappingInfoController>();
        List<KeyMappingsData.KeyMapping> m_keymappings = new List<KeyMappingsData.KeyMapping>();
        bool			m_hasSetElementHeight = false;

        /// <summary>
        /// Counts the rows, which matches the mapping count while the two lists stay aligned.
        /// </summary>
        public int NumMappings { get { return m_keymappingControllers.Count; } }
        public override void Awake()
        {
            base.Awake();
        }

        // Unity Methods:
        public override void Update()
        {
            base.Update();
        }

        /// <summary>
        /// idx must be from 0 to NumMappings - 1, or the List indexer throws; the same holds for
        /// every index-based method here.
        /// </summary>
        public void BeginKeyMappingChange(int idx)
        {
            m_keymappingControllers[idx].BeginEdit();
        }

        public void CancelKeyMappingChange(int idx)
        {
            m_keymappingControllers[idx].CancelEdit();
        }

        public void CompleteKeyMappingChange(int idx, string newKeyText)
        {
            m_keymappingControllers[idx].CompleteEdit(newKeyText);
        }

        /// <summary>
        /// The null check skips rows that were already destroyed, because Unity objects compare
        /// equal to null once destroyed. Destroy takes effect at the end of the frame.
        /// </summary>
        public void Clear()
        {
            m_keymappings.Clear();
            foreach (KeyMappingInfoController controller in m_keymappingControllers)
            {
                if (controller != null)
                {
                    Destroy(controller.gameObject);
                }
            }
            m_keymappingControllers.Clear();
        }

        /// <summary>
        /// Sets the scroll element count on its own, apart from the rows actually added.
        /// </summary>
        public void SetKeyCount(int count)
        {
            ScrollbarIncrementer.CurrentNumElements = count;
        }

        public void AddKeyMapping(KeyMappingsData.KeyMapping mapping)
        {
            m_keymappings.Add(mapping);

            GameObject kmiGO = Instantiate(keymappingInfoPrefab, ContentContainer);
            KeyMappingInfoController kmiController = kmiGO.GetComponent<KeyMappingInfoController>();

            // Resolves the mapping's localization term into text in the current language.
            string semanticString = new I2.Loc.LocalizedString(mapping.MappingNameTerm).ToString();
            kmiController.MappingNameTextField.text = semanticString;

            kmiController.Show();
            kmiController.SetKey(StringUtil.StringifyKeyCode(mapping.Key));

            if( !m_hasSetElementHeight )
            {
                // Uses the height of the newly created row as the scroll step.
                ScrollbarIncrementer.ElementHeight = kmiGO.GetComponent<RectTransform>().rect.height;
                ScrollbarIncrementer.SetupStep();
            }

            // A new local is made for each call, so each lambda keeps its own index; for example,
            // the third row added captures 2. The mapping is looked up at click time.
            int idx = m_keymappings.Count - 1;
            kmiController.AddEventHandler(KeyMappingInfoController.Event.ChangeButtonPressed, (controller) => 
                                                                                              {
                                                                                                  // An event with no subscribers is null, so the check
                                                                                                  // avoids a NullReferenceException.
                                                                                                  if (OnBeginMappingChange != null)
                                                                                                  {
                                                                                                      OnBeginMappingChange(idx, m_keymappings[idx]); 
                                                                                                  }
                                                                                              }
                                                                                              );

            // Added last, so the row's index equals idx and the two lists stay aligned.
            m_keymappingControllers.Add(kmiController);
        }

        public void ShowConflict(int idx)
        {
            m_keymappingControllers[idx].Invalidate();
        }

        public bool IsConflicted(int idx)
        {
            return m_keymappingControllers[idx].IsInvalid();
        }

        public KeyCode GetKeyMapping(int idx)
        {
            return m_keymappings[idx].Key;
        }

        /// <summary>
        /// The assignment compiles only because KeyMapping is a reference type, so this changes the
        /// same object the caller passed to AddKeyMapping.
        /// </summary>
        public void SetKeyMapping(int idx, KeyCode key)
        {
            m_keymappings[idx].Key = key;
        }

        /// <summary>
        /// CancelEdit restores each row's button color, then SetKey replaces the text with the
        /// stored key and clears any conflict marker.
        /// </summary>
        public void Refresh()
        {
            for(int i = 0; i < m_keymappingControllers.Count; i++)
            {
                m_keymappingControllers[i].CancelEdit();
                m_keymappingControllers[i].SetKey(StringUtil.StringifyKeyCode(m_keymappings[i].Key));
            }
        }
    }
}
