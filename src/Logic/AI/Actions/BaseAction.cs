/*
 * Common base for AI actions: it keeps the card, debug text and flags for type, diminish
 * exemption, war preparation and delay as settable state, while subclasses supply Weight and
 * GetPosition, and Calculate and OnDone do nothing by default.
 */
using System;
using RALRENOR.Entities;
using RALRENOR.Util;
using UnityEngine;

namespace RALRENOR.AI
{
    public abstract class BaseAction : IAIAction
    {
        CardName m_card;
        string m_debugInfo;

        protected BaseAction()
        {
            // Type stays None until a subclass or caller assigns it.
            Type = ActionType.None;
        }

        public virtual CardName Card
        {
            get { return m_card; }
            set { m_card = value; }
        }

        public abstract Vector3? GetPosition();

        public virtual string DebugInfo
        {
            get { return m_debugInfo; }
            set { m_debugInfo = value; }
        }

        public ActionType Type { get; set; }

        public bool DoNotDiminish { get; set; }

        public bool PrepareForWar { get; set; }

        public bool DelayAction { get; set; }

        public abstract float Weight { get; }

        public virtual void Calculate()
        {
        }

        public virtual void OnDone()
        {
        }
    }
}
