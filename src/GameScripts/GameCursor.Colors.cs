using UnityEngine;

namespace RALRENOR
{
  public partial class GameCursor
  {
    // the owning god's team colour (SetGodColor); also the key of the cursor's cached materials
    private Color m_godColor = Color.white;
  }
}
