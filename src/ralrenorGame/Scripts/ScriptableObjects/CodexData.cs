/*
 * Base asset type for codex pages: button sprites plus an optional titled info page.
 */
using UnityEngine;

namespace RALRENOR
{
    public abstract class CodexData : ScriptableObject
    {
        //page data
        public Sprite ButtonSprite;
        public Sprite HighlightSprite;

        public bool HasInfoPage;
        public string PageTitle;
        public string InfoPageText;
    }
}
