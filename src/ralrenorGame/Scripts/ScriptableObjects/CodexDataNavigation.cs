using System.Collections.Generic;
using UnityEngine;

namespace RALRENOR
{
    //Used for our nav/index codex pages
    [CreateAssetMenu(menuName = "RALRENOR/Codex/CodexDataNavigation")]
    public class CodexDataNavigation : CodexData
    {
        //If there are multiple links on the codex page, put them here
        public List<CodexData> CodexLinks;
    }
}
