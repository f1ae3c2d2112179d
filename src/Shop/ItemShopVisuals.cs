/*
 * Base class for shop item visuals that stores a root object and an animator for subclasses; its
 * Lock, Unlock and ScaleOut hooks do nothing unless overridden.
 */
using RALRENOR.UI.Controllers;
using UnityEngine;

namespace RALRENOR.Shop
{
    public class ItemShopVisuals
    {
        protected GameObject m_visualsRoot;
        protected Animator m_animator;

        public ItemShopVisuals(GameObject root, Animator animator)
        {
            m_visualsRoot = root;
            m_animator = animator;
        }

        public virtual void Lock()
        {
            //do nothing
        }

        public virtual void Unlock()
        {
            //do nothing
        }

        public virtual void ScaleOut()
        {
            //do nothing
        }
    }
}
