/*
 * Codex entry data that adds stat page text, an image and an optional layout.
 */
using RALRENOR;
using UnityEngine;

public class CodexDataStats : CodexData
{
    public string StatPageText;
    public Sprite StatsImage;
    public MenuLayout OptionalLayout;
}
