using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One seat's colour set, an entry of PlayerDataList: its primary and scroll colours, the light and dark shades
/// the HUD uses, the localization terms naming the team and the player colour, and the side (TeamColor) the seat
/// plays on. The static helpers tint renderers with a team colour or blend a status colour over them.
/// </summary>
[Serializable]
public class TeamColors
{
    public enum ColorType
    {
        Primary,
        Scroll
    }

    public enum PlayerColor
    {
        Light,
        Dark
    }

    /// <summary>
    /// These must match the property names in the shaders of the tinted materials.
    /// </summary>
    public const string TeamColorProperty = "_TeamColour";
    public const string StatusColorProperty = "_StatusColour";
    public const string StatusAmountProperty = "_StatusAmount";

    public Color PrimaryColor = Color.white;
    public Color ScrollColor = Color.white;
    /// <summary>Shades indexed by PlayerColor.</summary>
    public Color[] Colors = new Color[] { Color.white, Color.grey };
    public string TeamColorLoc;
    public string PlayerColorLoc;
    public TeamColor TeamColor;

    /// <summary>
    /// Any type other than Scroll gives the primary colour.
    /// </summary>
    public Color GetColorByType(ColorType type)
    {
        switch (type)
        {
            case ColorType.Scroll:
                return ScrollColor;
            default:
                return PrimaryColor;
        }
    }

    /// <summary>
    /// Sets the team colour on every material of the renderer. Callers share the materials per colour first
    /// (MaterialCacheManager.CacheMaterialOnRenderers), so this tints only the copies of that colour.
    /// </summary>
    public static void SetTeamColorOnRenderer(Renderer renderer, Color color)
    {
        if (renderer == null)
        {
            return;
        }

        // sharedMaterials creates no instances, so every renderer using the same material asset is
        // tinted too.
        Material[] materials = renderer.sharedMaterials;
        for (int i = 0; i < materials.Length; i++)
        {
            // Empty material slots are skipped.
            if (materials[i] != null)
            {
                materials[i].SetColor(TeamColorProperty, color);
            }
        }
    }

    public static void SetTeamColorOnRenderers(IList<Renderer> renderers, Color color)
    {
        if (renderers == null)
        {
            return;
        }

        for (int i = 0; i < renderers.Count; i++)
        {
            // Null renderers in the list are skipped by SetTeamColorOnRenderer.
            SetTeamColorOnRenderer(renderers[i], color);
        }
    }

    /// <summary>
    /// Blends a status colour (a hit flash, a frozen tint) over the renderers' materials; an amount of 0 removes it.
    /// </summary>
    public static void SetStatusColorOnRenderers(IList<Renderer> renderers, Color color, float amount)
    {
        if (renderers == null)
        {
            return;
        }

        for (int i = 0; i < renderers.Count; i++)
        {
            Renderer renderer = renderers[i];
            if (renderer == null)
            {
                continue;
            }

            // Shared materials again: the status blend reaches every renderer using the same
            // material.
            Material[] materials = renderer.sharedMaterials;
            for (int j = 0; j < materials.Length; j++)
            {
                if (materials[j] != null)
                {
                    materials[j].SetColor(StatusColorProperty, color);
                    // The amount is written as given, without clamping.
                    materials[j].SetFloat(StatusAmountProperty, amount);
                }
            }
        }
    }
}
