/*
 * Mask shop visuals: Lock and Unlock stay empty, and ScaleOut fires an animator trigger.
 */
using RALRENOR.UI.Controllers;
using UnityEngine;

namespace RALRENOR.Shop
{
    public class MaskShopVisuals : ItemShopVisuals
    {
        public MaskShopVisuals(GameObject visualsRoot, Animator animator) : base(visualsRoot, animator)
        {
        }

        public override void Lock()
        {
        }

        public override void Unlock()
        {
        }

        public override void ScaleOut()
        {
            // The animator given to the constructor needs a trigger parameter with exactly this
            // name.
            m_animator.SetTrigger("ScaleOut");
        }
    }
}
