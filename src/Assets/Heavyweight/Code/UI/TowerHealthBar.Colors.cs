using UnityEngine;

public partial class TowerHealthBar
{
    // the colour the bar and its backing show now, so SetColor only touches the materials on a change
    private Color m_currColor;
}
