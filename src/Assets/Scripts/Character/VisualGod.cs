using RALRENOR;
using UnityEngine;

namespace RALRENOR
{
    ///VisualGod is responsible for creating the visiual parts of a character that ane tied to the player. Things like
    ///player names, and player items reside here.
    class VisualGod
    {
        private PlayerName m_playerNamePrefab;
        private PlayerName m_playerName;

        public VisualGod(PlayerName playerNamePrefab)
        {
            m_playerNamePrefab = playerNamePrefab;
        }

        public GameObject AvatarMask
        {
            get;
            set;
        }

        /// <summary>
        /// Returns the child named "PlayerNameLocator" directly under AvatarMask, or the mask's own
        /// transform when there is none. AvatarMask must be set before this is called.
        /// </summary>
        public virtual Transform GetLocator()
        {
            Transform locator = AvatarMask.transform.Find("PlayerNameLocator");

            if (locator == null)
            {
                //just use the masks transform
                locator = AvatarMask.transform;
            }

            return locator;
        }

        /// <summary>
        /// Does nothing when no prefab was given. Each call creates a new label and overwrites the
        /// stored reference, so DestroyPlayerName can only remove the latest one.
        /// </summary>
        public void SetPlayerName(God god, bool disableRank = false)
        {
            if (m_playerNamePrefab != null)
            {
                Transform locator = GetLocator();

                // The label is parented under the locator so that it moves with the avatar.
                m_playerName = UnityEngine.Object.Instantiate(m_playerNamePrefab, locator);

                m_playerName.SetName(god.Name);
                // The label shows either no rank or god.Level, never both.
                if (disableRank)
                {
                    m_playerName.DisableRank();
                }
                else
                {
                    m_playerName.SetLevel(god.Level);
                }
            }
        }

        /// <summary>
        /// Once the label is gone, further calls do nothing. Clearing the field lets SetPlayerName
        /// track a fresh label.
        /// </summary>
        public void DestroyPlayerName()
        {
            if (m_playerName != null)
            {
                GameObject.Destroy(m_playerName.gameObject);
                m_playerName = null;
            }
        }
    }
}
