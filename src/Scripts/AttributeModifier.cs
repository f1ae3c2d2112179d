/*
 * Describes one stat change that a status effect puts on an entity, and how that change is
 * switched on, ticked and switched off. AddToEntity and RemoveFromEntity are paired by modifier
 * type, so whatever one sets the other undoes. ApplyToEntity only does work for damage over time.
 * Equality is by reference, while ordering puts the larger Amount first, so a sorted list of
 * modifiers keeps the strongest one of a type at index 0. Blossom and mana catalyst modifiers hook
 * death callbacks only on the Photon master client, and a blossom death runs a SpellExplosion,
 * which schedules a visual and a delayed damage pass over units in range.
 */
using Photon;
using System;
using UnityEngine;

using Object = UnityEngine.Object;

[Serializable]
public class AttributeModifier : IComparable
{
    public enum ModifierType
    {
        Slow,
        DamageOverTime,
        DamageReduction,
        AttackSpeedReduction,
        RangedUntargetable,
        RangedCantShoot,
        Freeze,
        BlossomFriendly,
        BlossomEnemy,
        ManaCatalyst,
        MoveSpeedIncrease,
        AttackSpeedIncrease,
        DamageIncrease,
        Invalid = -1,
    };

    /// <summary>
    /// Length in seconds of one damage-over-time tick. The full Amount is dealt once per tick and
    /// is not scaled by frame time.
    /// </summary>
    public const float DAMAGE_OVER_TIME_TICK = 1.0f;

    /// <summary>
    /// Time gathered toward the next damage-over-time tick. Only ApplyToEntity changes it.
    /// </summary>
    public float CurrentTime { get; private set; }

    [HideInInspector]
    public RALRENOR.EntityType EntityType; //The entity type that created this attribute modifier
    [HideInInspector]
    public string StatusEffectName; //Save the name of the status effect that added this so we can make blossom callbacks unique for each status effect type

    public ModifierType TypeOfModifier;
    [Tooltip("Only applicable to debuffs that this applies to, ex : Damage over time")]
    public float Amount;
    /// <summary>
    /// Run on the dying entity for blossom modifiers. Its radius and force are also copied into the
    /// unit's gib explosion data.
    /// </summary>
    public SpellExplosion SpellExplosion;

    public GameObject LootToShoot = null;
    public LootShooterData LootShootData;

    /// <summary>
    /// The death callback built by the last _addManaCatalyst call on this instance. It is kept so
    /// that _removeManaCatalyst can unregister the same object.
    /// </summary>
    private RALRENOR.Entities.EntityCallback m_manaCatalystCallback;

    // A "delegate" callback must be serialized uniquely for each modifier.
    // As such we must maintain a unique callback for each unique blossom modifier (identified by status effect name)
    private static System.Collections.Generic.Dictionary<string, RALRENOR.Entities.EntityCallback> s_blossomCallbacks = new System.Collections.Generic.Dictionary<string, RALRENOR.Entities.EntityCallback>();

    /// <summary>
    /// Switches the modifier's effect on for the entity. DamageReduction adds to the current value
    /// instead of overwriting it, so each add must be matched by exactly one RemoveFromEntity.
    /// DamageOverTime and Invalid do nothing here, because damage over time is dealt in
    /// ApplyToEntity.
    /// </summary>
    public void AddToEntity(RALRENOR.Entities.Entity entity)
    {
        switch (TypeOfModifier)
        {
            case ModifierType.Slow:
                entity.SetSpeedSlowdown(Amount);
                break;
            case ModifierType.MoveSpeedIncrease:
                entity.SetSpeedBuff(Amount);
                break;
            case ModifierType.DamageReduction:
                entity.CurrentKeywordStats.DamageReduction += Amount;
                break;
            case ModifierType.AttackSpeedReduction:
                entity.SetAttackSlowFactor(Amount);
                break;
            case ModifierType.AttackSpeedIncrease:
                entity.SetAttackSpeedFactor(Amount);
                break;
            case ModifierType.RangedUntargetable:
                entity.CurrentKeywordStats.UntargetableByProjectiles = true;
                break;
            case ModifierType.RangedCantShoot:
                entity.CurrentKeywordStats.UnableToAttackWithProjectiles = true;
                break;
            case ModifierType.Freeze:
                _freezeEntity(entity, true);
                break;
            case ModifierType.BlossomFriendly:
                _addBlossom(entity);
                break;
            case ModifierType.BlossomEnemy:
                _addBlossom(entity);
                break;
            case ModifierType.ManaCatalyst:
                _addManaCatalyst(entity);
                break;
            case ModifierType.DamageIncrease:
                _addEntityDamageIncrease(entity);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Called each frame for the active head modifier, and only damage over time acts. With
    /// 1-second ticks and 0.4-second frames, CurrentTime goes 0.4, 0.8, 1.2. Damage lands on the
    /// third frame and 0.2 carries over. At most one tick is dealt per call, and any surplus stays
    /// in CurrentTime for later calls.
    /// </summary>
    public void ApplyToEntity(RALRENOR.Entities.Entity entity, float deltaTime)
    {
        switch (TypeOfModifier)
        {
            case ModifierType.DamageOverTime:
                CurrentTime += deltaTime;
                if (CurrentTime >= DAMAGE_OVER_TIME_TICK)
                {
                    // The damage is credited to the opponent of the entity's owner. The creator's
                    // type, masked with TypeMask, says what kind of entity caused it.
                    entity.TakeDamageOverTime(entity.OwnerGod.GetOpponent(), entity.GetPos(), Amount, (EntityType & RALRENOR.EntityType.TypeMask));
                    CurrentTime -= DAMAGE_OVER_TIME_TICK;
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Undoes what AddToEntity set for the same type. Slows, speed buffs and attack factors are
    /// cleared outright. DamageReduction subtracts exactly Amount, so Amount has to be the same as
    /// when the modifier was added.
    /// </summary>
    public void RemoveFromEntity(RALRENOR.Entities.Entity entity)
    {
        switch (TypeOfModifier)
        {
            case ModifierType.Slow:
                entity.RemoveSpeedSlowdown();
                break;
            case ModifierType.MoveSpeedIncrease:
                entity.RemoveSpeedBuff();
                break;
            case ModifierType.AttackSpeedReduction:
                entity.RemoveAttackSlowFactor();
                break;
            case ModifierType.AttackSpeedIncrease:
                entity.RemoveAttackSpeedFactor();
                break;
            case ModifierType.DamageReduction:
                entity.CurrentKeywordStats.DamageReduction -= Amount;
                break;
            case ModifierType.RangedUntargetable:
                entity.CurrentKeywordStats.UntargetableByProjectiles = false;
                break;
            case ModifierType.RangedCantShoot:
                entity.CurrentKeywordStats.UnableToAttackWithProjectiles = false;
                break;
            case ModifierType.Freeze:
                _freezeEntity(entity, false);
                break;
            case ModifierType.BlossomFriendly:
                _removeBlossom(entity);
                break;
            case ModifierType.BlossomEnemy:
                _removeBlossom(entity);
                break;
            case ModifierType.ManaCatalyst:
                _removeManaCatalyst(entity);
                break;
            case ModifierType.DamageIncrease:
                _removeEntityDamageIncrease(entity);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Two modifiers are equal only when they are the same object. Matching field values do not
    /// count.
    /// </summary>
    public static bool operator ==(AttributeModifier firstDebuff, AttributeModifier secondDebuff)
    {
        return ReferenceEquals(firstDebuff, secondDebuff);
    }

    public static bool operator !=(AttributeModifier firstDebuff, AttributeModifier secondDebuff)
    {
        return !(firstDebuff == secondDebuff);
    }

    public override bool Equals(object obj)
    {
        // The exact runtime type must be AttributeModifier, and the object must be this very
        // instance.
        return (obj != null && obj.GetType() == typeof(AttributeModifier) && obj as AttributeModifier == this);
    }

    /// <summary>
    /// Sorts the larger Amount first by returning 1 when this one is smaller. For example, 0.5 and
    /// 0.3 sort as 0.5, 0.3, so a SortedList keyed by modifiers holds the strongest at Values[0].
    /// Distinct objects with equal Amount fall back to their hash codes, which are built from field
    /// values. Two modifiers with identical fields therefore compare as 0 and count as the same
    /// key.
    /// </summary>
    public int CompareTo(object obj)
    {
        if (obj != null && obj.GetType() == typeof(AttributeModifier))
        {
            AttributeModifier otherDebuff = obj as AttributeModifier;

            if (this.Amount < otherDebuff.Amount)
            {
                return 1;
            }
            else if (this.Amount > otherDebuff.Amount)
            {
                return -1;
            }
            else if (this.Amount == otherDebuff.Amount && otherDebuff == this)
            {
                return 0;
            }

            return GetHashCode().CompareTo(obj.GetHashCode());
        }


        return -1; //Works for expressions of the kind 'myVar.CompareTo(null)  >  0' and 'myVar.CompareTo("string")  >  0'.
    }

    /// <summary>
    /// Folds the creator type, modifier type, Amount and status effect name into one value by
    /// repeated multiply-by-17-and-add, starting at 23. StatusEffectName must be set first, which
    /// SetOriginType does, since calling GetHashCode on a null string throws.
    /// </summary>
    public override int GetHashCode()
    {
        unchecked // Overflow is fine, just wrap
        {
            int hash = 23;
            hash = (hash * 17) + EntityType.GetHashCode();
            hash = (hash * 17) + TypeOfModifier.GetHashCode();
            hash = (hash * 17) + Amount.GetHashCode();
            hash = (hash * 17) + StatusEffectName.GetHashCode();
            return hash;
        }
    }

    #region Modifier Type Specific Methods

    /// <summary>
    /// Only units are frozen or unfrozen. Other entities are left as they are.
    /// </summary>
    private void _freezeEntity(RALRENOR.Entities.Entity entity, bool frozen)
    {
        if (entity.IsA(RALRENOR.EntityType.Unit))
        {
            RALRENOR.Units.Unit unit = entity as RALRENOR.Units.Unit;
            unit.Freeze(frozen);
        }

    }

    /// <summary>
    /// On the master client, registers a death callback shared per status effect name. It is built
    /// the first time that name is seen and reused after that, so later adds and removes refer to
    /// the same delegate. The callback runs the SpellExplosion of the modifier that first built it.
    /// Every client then gives units gib explosion data copied from the spell's force and radius.
    /// </summary>
    private void _addBlossom(RALRENOR.Entities.Entity entity)
    {
        if (PhotonNetwork.isMasterClient)
        {
            string ownerGodId = entity.OwnerGod.GodID;
            if (!s_blossomCallbacks.ContainsKey(StatusEffectName))
            {
                s_blossomCallbacks[StatusEffectName] = new RALRENOR.Entities.EntityCallback(RALRENOR.Entities.Entity.EntityCallbackType.DEATH, (dyingEntity, f) =>
                {
                    // A bomber flagged NotReallyDead returns early, so this callback does not run
                    // the explosion for it.
                    RALRENOR.Units.Bomber bomber = dyingEntity as RALRENOR.Units.Bomber;
                    if (bomber != null && bomber.NotReallyDead)
                        return;

                    SpellExplosion.Execute(dyingEntity);
                }, RALRENOR.EntityType.Any);
            }

            entity.AddCallback(RALRENOR.Entities.Entity.EntityCallbackType.DEATH, s_blossomCallbacks[StatusEffectName]);

        }

        RALRENOR.Units.Unit ownerUnit = entity as RALRENOR.Units.Unit;
        // This is Unity's object test, so a destroyed unit fails it as well as null.
        if (ownerUnit)
        {
            ownerUnit.GibExplosionData = new ExplosionData
            {
                ExplosionForce = SpellExplosion.ExplosionForce,
                ExplosionRadius = SpellExplosion.ExplosionRadius
            };
        }
    }

    /// <summary>
    /// Looks up the shared callback by status effect name. This assumes _addBlossom ran on the
    /// master client for that name first, since otherwise the dictionary lookup throws.
    /// </summary>
    private void _removeBlossom(RALRENOR.Entities.Entity entity)
    {
        if (PhotonNetwork.isMasterClient)
        { 
            entity.RemoveCallback(RALRENOR.Entities.Entity.EntityCallbackType.DEATH, s_blossomCallbacks[StatusEffectName]);
        }

        RALRENOR.Units.Unit ownerUnit = entity as RALRENOR.Units.Unit;
        if (ownerUnit)
        {
            ownerUnit.GibExplosionData = null;
        }
    }

    /// <summary>
    /// Each call builds a fresh callback and stores it on this instance, replacing any earlier one.
    /// On death, the dying entity's opponent god gets Amount mana cut to an int (2.9 gives 2), and
    /// clients are told of the same award. If that god is the local human player, an achievement
    /// event also fires.
    /// </summary>
    private void _addManaCatalyst(RALRENOR.Entities.Entity owner)
    {
        if (PhotonNetwork.isMasterClient)
        {
            m_manaCatalystCallback = new RALRENOR.Entities.EntityCallback(RALRENOR.Entities.Entity.EntityCallbackType.DEATH, (dyingEntity, f) =>
            {
                RALRENOR.God god = dyingEntity.OwnerGod.GetOpponent();
                god.AwardMP((int)Amount, god.SeatNumber, dyingEntity.Position);
                RALRENOR.Net.NetworkManager.Instance.NotifyClientsOfAwardMP((int)Amount, god.SeatNumber, dyingEntity.Position);

                //Achievements
                if (god.IsLocalPlayer() && !god.IsAI())
                {
                    RALRENOR.Achievement.AchievementManager.Instance.FireManaCatalystGain();
                }
            }, RALRENOR.EntityType.Any);

            owner.AddCallback(RALRENOR.Entities.Entity.EntityCallbackType.DEATH, m_manaCatalystCallback);
        }
    }

    private void _removeManaCatalyst(RALRENOR.Entities.Entity entity)
    {
        if (PhotonNetwork.isMasterClient)
        {
            entity.RemoveCallback(RALRENOR.Entities.Entity.EntityCallbackType.DEATH, m_manaCatalystCallback);
        }
    }

    /// <summary>
    /// Scales every attack strength by (1 + Amount). For example, Amount 0.25 on a minimum strength
    /// of 40 gives 40 + 0.25 * 40 = 50.
    /// </summary>
    private void _addEntityDamageIncrease(RALRENOR.Entities.Entity entity)
    {
        float percentIncrease = Amount;
        var stats = entity.CurrentBattleStats;
        var tmpFloat = stats.UnitAttackStrengthMin;
        var tmpMaxFloat = stats.UnitAttackStrengthMax;
        stats.UnitAttackStrengthMin = tmpFloat + (percentIncrease * tmpFloat);
        stats.UnitAttackStrengthMax = tmpMaxFloat + (percentIncrease * tmpMaxFloat);
        tmpFloat = stats.SecondaryAttackStrength;
        stats.SecondaryAttackStrength = tmpFloat + (percentIncrease * tmpFloat);
        tmpFloat = stats.TowerAttackStrengthMin;
        tmpMaxFloat = stats.TowerAttackStrengthMax;
        stats.TowerAttackStrengthMin = tmpFloat + (percentIncrease * tmpFloat);
        stats.TowerAttackStrengthMax = tmpMaxFloat + (percentIncrease * tmpMaxFloat);
    }

    /// <summary>
    /// Divides by (1 + Amount) to reverse _addEntityDamageIncrease, so 50 / 1.25 gives back 40.
    /// Amount must be the same value that was used when the increase was added.
    /// </summary>
    private void _removeEntityDamageIncrease(RALRENOR.Entities.Entity entity)
    {
        var stats = entity.CurrentBattleStats;
        var tmpFloat = stats.UnitAttackStrengthMin;
        var tmpMaxFloat = stats.UnitAttackStrengthMax;
        stats.UnitAttackStrengthMin = tmpFloat / (1 + Amount);
        stats.UnitAttackStrengthMax = tmpMaxFloat / (1 + Amount);
        tmpFloat = stats.SecondaryAttackStrength;
        stats.SecondaryAttackStrength = tmpFloat / (1 + Amount);
        tmpFloat = stats.TowerAttackStrengthMin;
        tmpMaxFloat = stats.TowerAttackStrengthMax;
        stats.TowerAttackStrengthMin = tmpFloat / (1 + Amount);
        stats.TowerAttackStrengthMax = tmpMaxFloat / (1 + Amount);
    }
    #endregion Modifier Specific Methods

    /// <summary>
    /// Gives the type and amount, for example Slow:0.3. The manager's duplicate-modifier log
    /// message uses this text.
    /// </summary>
    public override string ToString()
    {
        return TypeOfModifier + ":" + Amount.ToString();
    }
}

/// <summary>
/// Radius and force handed to a unit for its gib explosion while a blossom modifier is on it.
/// </summary>
public class ExplosionData
{
    public float ExplosionRadius;
    public float ExplosionForce;
}

[Serializable]
/// <summary>
/// Unlike a normal Weapon, a SpellExplosion directly damages the entities within its radius (no projectiles).<para/>
/// The visual and the damage are each triggered after their own delay.
/// </summary>
public class SpellExplosion
{
    public GameObject Explosion;
    public RALRENOR.Units.Data.SpellBattleStats Stats;
    public float ExplosionRadius;
    public bool DamageOwnUnits;
    public float ExplosionForce = 5.0f;
    /// <summary>
    /// Seconds before the visual plays. DamageDelay is timed separately, so damage can land before
    /// or after the visual.
    /// </summary>
    public float VisualDelay;
    public float DamageDelay = 0.5f;

    /// <summary>
    /// Execute the SpellExplosion utilitizing the owner of the SpellExplosion always as source for the spell.
    /// </summary>
    /// <param name="fromEntity"></param>
    public void Execute(RALRENOR.Entities.Entity fromEntity)
    {
        // The owner god is read now, so the delayed damage uses the owner at call time, while the
        // position is read only when each delay ends.
        RALRENOR.God godOfEntity = fromEntity.OwnerGod;
        RALRENOR.SpellManager.Instance.AddDelayedAction(delegate
        {
            // Both delayed actions use Unity's object test on fromEntity, so if the entity is
            // destroyed during a delay, that action does nothing.
            if (Explosion && fromEntity)
            {
                string effectName = Explosion.name;
                RALRENOR.ExplosionManager.Instance.TriggerExplosion(effectName, fromEntity.Position);
            }
        }, VisualDelay);

        RALRENOR.SpellManager.Instance.AddDelayedAction(delegate
        {
            if (fromEntity)
            {
                Execute(godOfEntity, fromEntity.Position);
            }
        }, DamageDelay);
    }

    /// <summary>
    /// Execute the SpellExplosion specifying the explosionPos and ownerGod to determine the owner of the spell.<para/>
    /// This is currently used for Bombers to specify the last recorded position of their death, since they corpse 
    /// explodes themselves (see Bomber.cs)
    /// </summary>
    /// <param name="ownerGod"></param>
    /// <param name="explosionPos"></param>
    public void Execute(RALRENOR.God ownerGod, Vector3 explosionPos)
    {
        // Does nothing unless the owner god exists and is fighting. Victims are the opponent's
        // units, or the owner's own units when DamageOwnUnits is set. Each victim takes
        // Stats.UnitDamage along with the radius and force.
        if (ownerGod && ownerGod.IsFighting)
        {
            RALRENOR.God god = (DamageOwnUnits) ? ownerGod : ownerGod.GetOpponent();

            RALRENOR.Entities.EntityManager.Instance.MapEntitiesOfGodWithinRange(god, explosionPos, ExplosionRadius, delegate (RALRENOR.Entities.Entity victim)
            {
                victim.TakeDamage(ownerGod, explosionPos, Stats.UnitDamage, true, ExplosionRadius, ExplosionForce);
            }, RALRENOR.EntityType.Unit);
        }
    }
}
