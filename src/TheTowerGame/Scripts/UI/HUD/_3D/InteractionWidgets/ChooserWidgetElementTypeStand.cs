/*
 * Builds a card stand from a base object plus optional level stars and an info bar, then passes
 * team and state signals on to that base. Awake reuses a child tagged ChooserWidgetBase when it
 * has a ChooserWidgetElementBaseStand, and otherwise instantiates the Base prefab. The stars and
 * the info bar are then reparented under the base's BaseBone so they follow it. The other methods
 * rely on the m_base set in Awake, though only UpdateTeam and SignalAvailability check it for
 * null.
 */
using System;
using RALRENOR.Entities;
using RALRENOR.Units.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RALRENOR
{
    [Obsolete]
    public class ChooserWidgetElementTypeStand : MonoBehaviour
    {
        public GameObject   Base;
        public GameObject[] LevelStars;

        public GameObject InfoBar;
        public ChooserWidgetText SpawnCostText;
        public ChooserWidgetText PopCapText;
        public ChooserWidgetIcon PopCapIcon;

        public ContextCursor    RechargeTimer;

        public Text             RechargeStatusText;
        public string           ChargingText;
        public string           ChargedText;

        private ChooserWidgetElement    m_card;
        public ChooserWidgetElement     Card
        {
            get { return m_card; }
            set { m_card = value; }
        }

        private ChooserWidgetElementBaseStand m_base;

        private Material[] m_levelStarMaterials;

        private void Awake()
        {
            // Stops at the first tagged child; if that child lacks the component, m_base stays
            // null and the fallback below spawns a fresh base.
            for (int i = 0, c = transform.childCount; i < c; i++)
            {
                var child = transform.GetChild(i);
                if (child.CompareTag("ChooserWidgetBase"))
                {
                    m_base = child.gameObject.GetComponent<ChooserWidgetElementBaseStand>();
                    break;
                }
            }

            if (m_base == null)
            {
                // With instantiateInWorldSpace false, the prefab keeps its local placement
                // relative to this stand.
                GameObject baseObj = Instantiate(Base, transform, false);
                m_base = baseObj.GetComponent<ChooserWidgetElementBaseStand>();
            }

            if (LevelStars != null)
            {
                var levelStarCount = LevelStars.Length;
                // Has at least three slots; slots past LevelStars.Length stay null.
                m_levelStarMaterials = new Material[Mathf.Max(levelStarCount, 3)];
                for (int i = 0; i < levelStarCount; ++i)
                {
                    // Renderer.materials returns copies owned by that renderer, so each star's
                    // _UnitLevel is set independently.
                    m_levelStarMaterials[i] = LevelStars[i].GetComponent<MeshRenderer>().materials[0];
                    // The one-argument SetParent keeps world position, so stars stay where they
                    // were placed and follow BaseBone from then on.
                    LevelStars[i].transform.SetParent(m_base.BaseBone.transform);
                }
            }

            if (InfoBar != null)
            {
                InfoBar.transform.SetParent(m_base.BaseBone.transform);
            }
        }

        public void UpdateTeam(int teamNumber)
        {
            if (m_base != null)
            {
                m_base.SetTeam(teamNumber);
            }
        }

        public void UpdateLevelInfo(int level, float progress)
        {
            // level indexes the material array directly and must refer to a filled slot.
            m_levelStarMaterials[level].SetFloat("_UnitLevel", progress);
        }

        public void SignalAvailability( bool availability )
        {
            if( m_base != null )
            {
                m_base.SignalAvailability( availability );
            }
        }

        public void SignalHighlighted( bool isHighlighted ) {
            m_base.SignalHighlighted( isHighlighted );
        }

        public void SignalSelected(bool isSelected) {
            m_base.SignalSelected( isSelected );
        }

        public void SignalClosing() {
            m_base.SignalClosing();
        }

        public Transform GetBase
        {
            get { return m_base.transform; }
        }
        public Transform GetFlagBone
        {
            get { return m_base.FlagBone.transform; }
        }
    }
}
