/*
 * Fills a card tooltip with a localized title and description plus up to five stat pills, each
 * with an icon, a localized stat name and a formatted value. SetupFromCardData sets the two text
 * terms and passes the card to _setupStatPrefabs. That method walks the card's TooltipStatsToShow
 * list, looks up each stat's name key and icon in StatPillInfo, and gets the number from
 * _getValueForStat. Values come from CodexState: spell cards read their first entity prefab as a
 * Spell, and other cards read the first prefab's battle stats at the local player's unit level.
 * Pills with no stat are hidden.
 */
using System.Collections.Generic;
using RALRENOR;
using RALRENOR.GameStates;
using RALRENOR.Rules;
using RALRENOR.Units.Data;
using UnityEngine.UI;
using UnityEngine;
using Sirenix.OdinInspector;
using TMPro;

/// <summary>
/// Pairs a stat with its localization key and icon; StatPillInfo stores one of these for each stat
/// a card can list.
/// </summary>
[System.Serializable]
public class StatNameAndSprite
{
    public string StatNameKey;
    public Sprite StatIcon;
}

public class WidgetTooltipStat : MonoBehaviour
{
    public Image StatIcon;
    public TMP_Text Value;
    public TMP_Text Title;
}

public class WidgetTooltipInfo : SerializedMonoBehaviour
{
    public GameObject Title;
    public GameObject Info;

    /// <summary>
    /// Setup indexes every slot from 0 up to MAX_TOOLTIPS - 1, so each slot must be assigned.
    /// </summary>
    public WidgetTooltipStat[] StatPills = new WidgetTooltipStat[MAX_TOOLTIPS];

    public enum TooltipStats
    {
        Health,
        NumDeployed,
        RechargeTime,
        Duration,
        Armor,
        HealPerSec,
        EffectDoT,
        TowerDamage,
        TroopDamage,
        TroopDPS,
        TowerDPS,
        Range,
        NumTargets,
        MinionHealth,
        MinionTroopDPS,
        MinionTowerDPS,
        SpellUses,
        TrapUses,
        RespawnTime,
        CocoonHealth,
        UndyingHorrorHealth,
        BeamRange,
    }

    /// <summary>
    /// Every stat a card lists needs an entry here; a missing key makes the name or icon lookup
    /// throw KeyNotFoundException.
    /// </summary>
    public Dictionary<TooltipStats,StatNameAndSprite> StatPillInfo;
    public const int MAX_TOOLTIPS = 5;

    public void SetupFromCardData(ChooserWidgetElementData data)
    {
        Title.SetLocTerm( data.LocalizationKey );
        Info.SetLocTerm( data.TooltipTextKey );

        _setupStatPrefabs(data);
    }

    private void _setupStatPrefabs(ChooserWidgetElementData data)
    {
        // Stats past the fifth are dropped. For example, a card listing 7 stats shows the first 5,
        // and a card listing 2 fills pills 0 and 1 and hides pills 2 to 4.
        int statsToShow = Mathf.Min(data.TooltipStatsToShow.Count, MAX_TOOLTIPS);
        for (int i = 0; i < statsToShow; i++)
        {
            StatPills[i].gameObject.SetActive(true);
            WidgetTooltipStat stat = StatPills[i];
            
            stat.StatIcon.sprite = _getIconForStat(data.TooltipStatsToShow[i]);
            
            stat.Title.SetLocTerm( StatPillInfo[data.TooltipStatsToShow[i]].StatNameKey );
            // This pill shows two values joined by a slash: Health (read as MaxHealth) and
            // CocoonHealth. For example, 1200 and 300 appear as the two formatted numbers with "/"
            // between them.
            if (data.TooltipStatsToShow[i] == TooltipStats.UndyingHorrorHealth)
            {
                // dirty hack but what can you do :(
                float undyingHorrorHealth = _getValueForStat(TooltipStats.Health, data);
                float undyingHorrorCocoonHealth = _getValueForStat(TooltipStats.CocoonHealth, data);
                stat.Value.text = StringUtil.GetCodexFormattedNumber(undyingHorrorHealth) + "/" + StringUtil.GetCodexFormattedNumber(undyingHorrorCocoonHealth);
            }
            else
            {
                stat.Value.text = StringUtil.GetCodexFormattedNumber(_getValueForStat( data.TooltipStatsToShow[ i ], data ));
            }
        }

        for (int i = statsToShow; i < MAX_TOOLTIPS; i++)
        {
            StatPills[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Needs Player.LocalPlayer to be set. Returns 0 when that player has no god, and 0 for any
    /// stat the card's type does not map.
    /// </summary>
    private float _getValueForStat(TooltipStats stat, ChooserWidgetElementData data)
    {
        God god = Player.LocalPlayer.God;
        if (god == null)
        {
            return 0;
        }

        // Both spell card types read the first entity prefab as a Spell, and only eight stats map
        // to spell values.
        if (data.CardType == CardType.MajorSpell || data.CardType == CardType.MinorSpell)
        {
            Spell spell = (Spell)data.EntityPrefabs[ 0 ];
            switch (stat)
            {
                case TooltipStats.RechargeTime:
                    return CodexState.GetStatValue(CodexDataSpell.Stats.RechargeTime, spell, data);
                case TooltipStats.Duration:
                    return CodexState.GetStatValue(CodexDataSpell.Stats.Duration, spell, data);
                case TooltipStats.Armor:
                    return CodexState.GetStatValue(CodexDataSpell.Stats.EffectArmor, spell, data);
                case TooltipStats.TroopDPS:
                    return CodexState.GetStatValue(CodexDataSpell.Stats.UnitDPS, spell, data);
                case TooltipStats.TroopDamage:
                    return CodexState.GetStatValue(CodexDataSpell.Stats.UnitDamageAmount, spell, data);
                case TooltipStats.TowerDamage:
                    return CodexState.GetStatValue(CodexDataSpell.Stats.TowerDamageAmount, spell, data);
                case TooltipStats.EffectDoT:
                    return CodexState.GetStatValue(CodexDataSpell.Stats.EffectDoT, spell, data);
                case TooltipStats.SpellUses:
                    return CodexState.GetStatValue(CodexDataSpell.Stats.Uses, spell, data);
            }
            return 0;
        }

        RALRENOR.Entities.Entity entity = (RALRENOR.Entities.Entity)data.EntityPrefabs[0];

        // Non-unit entities use battle stats at index 0. Units use the level UnitLevelingManager
        // reports for the entity type masked with TypeMask, so that level must be a valid index
        // into BattleStats.
        int level = 0;
        if (entity is RALRENOR.Units.Unit)
        {
            level = UnitLevelingManager.Instance.GetUnitLevel(data.EntityType & EntityType.TypeMask, god);
        }
        var battleStats = entity.AllBattleStats.BattleStats[level];
        switch (stat)
        {
            case TooltipStats.Health:
                return CodexState.GetStatValue(CodexDataUnit.Stats.MaxHealth, battleStats, data);
            case TooltipStats.NumDeployed:
                return data.NumUnits;
            // HealPerSec reads the same UnitDPS stat as TroopDPS.
            case TooltipStats.HealPerSec:
                return CodexState.GetStatValue(CodexDataUnit.Stats.UnitDPS, battleStats, data);
            case TooltipStats.EffectDoT:
                return CodexState.GetStatValue(CodexDataUnit.Stats.EffectDoT, battleStats, data);
            case TooltipStats.TowerDamage:
                return CodexState.GetStatValue(CodexDataUnit.Stats.TowerAttackStrengthMax, battleStats, data);
            case TooltipStats.TroopDamage:
                return CodexState.GetStatValue(CodexDataUnit.Stats.UnitAttackStrengthMax, battleStats, data);
            case TooltipStats.TroopDPS:
                return CodexState.GetStatValue(CodexDataUnit.Stats.UnitDPS, battleStats, data);
            case TooltipStats.TowerDPS:
                return CodexState.GetStatValue(CodexDataUnit.Stats.TowerDPS, battleStats, data);
            case TooltipStats.Range:
                return CodexState.GetStatValue(CodexDataUnit.Stats.UnitAttackMaxRange, battleStats, data);
            case TooltipStats.NumTargets:
                return CodexState.GetStatValue(CodexDataUnit.Stats.MaxTargets, battleStats, data);
            case TooltipStats.TrapUses:
                return CodexState.GetStatValue(CodexDataUnit.Stats.NumUses, battleStats, data);
            case TooltipStats.RespawnTime:
                return CodexState.GetStatValue(CodexDataUnit.Stats.RespawnTime, battleStats, data);
            // The minion stats and status-effect duration also pass the level on to CodexState.
            case TooltipStats.MinionHealth:
                return CodexState.GetStatValue(CodexDataUnit.Stats.MinionHealth, battleStats, data, level);
            case TooltipStats.MinionTroopDPS:
                return CodexState.GetStatValue(CodexDataUnit.Stats.MinionUnitDPS, battleStats, data, level);
            case TooltipStats.MinionTowerDPS:
                return CodexState.GetStatValue(CodexDataUnit.Stats.MinionTowerDPS, battleStats, data, level);
            case TooltipStats.Duration:
                return CodexState.GetStatValue(CodexDataUnit.Stats.StatusEffectDuration, battleStats, data, level);
            // For unit cards, RechargeTime reads the ResetTime stat.
            case TooltipStats.RechargeTime:
                return CodexState.GetStatValue(CodexDataUnit.Stats.ResetTime, battleStats, data);
            case TooltipStats.CocoonHealth:
                return CodexState.GetStatValue(CodexDataUnit.Stats.CocoonHealth, battleStats, data);
            case TooltipStats.BeamRange:
                return CodexState.GetStatValue(CodexDataUnit.Stats.SecondaryAttackRadius, battleStats, data);
        }
        return 0;
    }

    private Sprite _getIconForStat(TooltipStats stat)
    {
        return StatPillInfo[stat].StatIcon;
    }
}
