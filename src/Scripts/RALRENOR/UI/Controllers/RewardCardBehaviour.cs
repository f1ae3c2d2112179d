/*
 * Builds the 3D reward shown on a reward card, either a statue or a mask, looked up by level. The
 * object built last is kept in m_base, and each spawn call passes that object to DestroyIf before
 * building, so one reward replaces another rather than stacking. The new root comes from
 * RewardSplosionPrefab and is placed under this card's parent. The reward model is added as its
 * child, and the layer is then updated across the whole tree. Kill removes the reward root and any
 * unlock text object.
 */
using UnityEngine;
namespace RALRENOR.UI.Controllers
{
    public class RewardCardBehaviour : MonoBehaviour
    {
        public CommonData CommonData;
        public ChooserWidgetElementVisualsVR HumanBasePrefab;
        public ChooserWidgetElementVisualsVR UndeadBasePrefab;
        public ChooserWidgetElementVisualsVR DemonBasePrefab;
        public GameObject RewardTextPrefab;
        public GameObject RewardTextLocator;
        public GameObject RewardSplosionPrefab;

        public StatueData StatueData;
        public MaskData MaskList;
        public float RewardLocalScale = 10.0f;

        private GameObject m_base;
        private GameObject m_textBase;
        private StatueData.StatueAndLevel m_currentStatueAndLevel;
        private MaskData.MaskAndLevel m_currentMaskAndLevel;

        /// <summary>
        /// If StatueData has no entry for the level, nothing is built. The color argument is not
        /// read by this method.
        /// </summary>
        public void SpawnRewardModel(int level, Color color)
        {
            RALRENOR_GameObjectExtensions.DestroyIf(ref m_base, -1f);

            m_currentStatueAndLevel = StatueData.GetStatueForLevel(level);
            if (m_currentStatueAndLevel != null)
            {
                // The root is parented to the card's parent, not to the card, then reset to
                // identity and scaled uniformly. For example, RewardLocalScale 10 gives a local
                // scale of (10, 10, 10).
                m_base = GameObject.Instantiate<GameObject>(RewardSplosionPrefab, transform.parent);
                m_base.transform.SetIdentityLocal();
                m_base.transform.localScale = Vector3.one * RewardLocalScale;
                GameObject go = GameObject.Instantiate<GameObject>(m_currentStatueAndLevel.StatuePrefab, m_base.transform);
                // Runs after the child is instantiated, so the reward model is included in the
                // layer update.
                m_base.UpdateLayerRecursively();
            }
        }

        public void SpawnRewardMask(int level)
        {
            RALRENOR_GameObjectExtensions.DestroyIf(ref m_base, -1f);

            m_currentMaskAndLevel = MaskList.GetMaskForLevel(level);
            if (m_currentMaskAndLevel != null)
            {
                m_base = GameObject.Instantiate<GameObject>(RewardSplosionPrefab, transform.parent);
                m_base.transform.SetIdentityLocal();
                m_base.transform.localScale = Vector3.one * RewardLocalScale;
                // The mask's rewardScale stacks on the root's scale. With RewardLocalScale 10 and
                // rewardScale 0.5, the mask appears at an effective scale of 5.
                GameObject newMask = GameObject.Instantiate<GameObject>(m_currentMaskAndLevel.MaskPrefab, m_base.transform);
                newMask.transform.localScale = Vector3.one * (float)m_currentMaskAndLevel.rewardScale;
                m_base.UpdateLayerRecursively();
            }
        }

        public void Kill()
        {
            if (m_base)
            {
                Destroy(m_base.gameObject);
            }

            if(m_textBase)
            {
                Destroy(m_textBase.gameObject);
            }
        }

        void _spawnUnlockText()
        {
            // The text object is built under RewardTextLocator, separate from the reward root.
            m_textBase = GameObject.Instantiate(RewardTextPrefab, RewardTextLocator.transform);
            var textMesh = m_textBase.GetComponentInChildren<TMPro.TextMeshProUGUI>();

            // The statue title is checked first, and the mask unlock text is used only when no
            // statue entry is held.
            if(m_currentStatueAndLevel != null)
            {
                textMesh.SetLocTerm(m_currentStatueAndLevel.TitleStringID);

            }
            else if (m_currentMaskAndLevel != null)
            {
                textMesh.SetLocTerm(m_currentMaskAndLevel.MaskUnlockText);
            }
        }
    }
}
