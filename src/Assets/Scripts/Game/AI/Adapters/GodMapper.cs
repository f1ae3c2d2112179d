/*
 * Process-wide singleton that creates one GameGod per God on first request and returns that same
 * instance afterwards; a null god maps to null.
 */
using System.Collections.Generic;
using JetBrains.Annotations;

namespace RALRENOR.AI
{
    public class GodMapper
    {
        public static GodMapper Instance { get { return s_godMapper; } }

        public IGod GetIGod( God god )
        {
            if ( god != null )
            {
                IGod aii;
                if ( m_godIgodMap.TryGetValue( god, out aii ) ) return aii;
                return m_godIgodMap[god] = new GameGod( god );
            }
            return null;
        }

        private static GodMapper s_godMapper = new GodMapper();
        private Dictionary<God, IGod> m_godIgodMap = new Dictionary<God, IGod>();
    }

}
