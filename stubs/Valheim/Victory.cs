// Plain stand-in of the game's parts the victory feasts go through (bosses and their global keys, the mistlands creatures, eating from a placed feast, damage types and resistances, speed, stamina, regen, fall damage and carry weight under status effects), written for this project.
using System.Collections.Generic;
using UnityEngine;

public partial class Character
{
    public string m_defeatSetGlobalKey = "";
    public float m_runSpeed = 7f;

    public float GetRunSpeed()
    {
        float speed = m_runSpeed;
        m_seman.ApplyStatusEffectSpeedMods(ref speed);
        return speed;
    }

    // A landing after a fall hurts 8 per metre beyond 4 m, as far as the effects allow.
    public void Land(float fallHeight)
    {
        // Damage here is 8 per metre past 4 m with no upper limit, so a 10 m fall gives 48. The
        // game scales fall damage to at most 100, which it reaches at 20 m.
        float damage = Mathf.Max(0f, fallHeight - 4f) * 8f;
        m_seman.ModifyFallDamage(damage, ref damage);
        if (damage <= 0f) { return; }
        HitData hit = new HitData();
        hit.m_damage.m_damage = damage;
        Damage(hit);
    }

    // A fallen boss sets its global key in the world; a fallen creature is gone.
    private void OnDeath()
    {
        if (!string.IsNullOrEmpty(m_defeatSetGlobalKey) && ZoneSystem.instance != null) { ZoneSystem.instance.SetGlobalKey(m_defeatSetGlobalKey); }
        // A fallen creature is destroyed at once here, with no death effects, ragdoll or drops,
        // unlike the game.
        if (!IsPlayer()) { Destroy(gameObject); }
    }
}

public partial class Player
{
    public float m_maxCarryWeight = 300f;
    public float m_baseStamina = 50f;
    public float m_staminaRegen = 6f;
    private float m_stamina = 50f;

    public float GetMaxCarryWeight()
    {
        float limit = m_maxCarryWeight;
        m_seman.ModifyMaxCarryWeight(m_maxCarryWeight, ref limit);
        return limit;
    }

    public float GetMaxStamina()
    {
        float max = m_baseStamina;
        foreach (Food f in m_foods) { max += f.m_stamina; }
        return max;
    }

    public float GetStamina() { return Mathf.Min(m_stamina, GetMaxStamina()); }
    public void UseStamina(float v) { m_stamina = Mathf.Max(0f, GetStamina() - v); }

    // Every second the foods heal a tenth of their regen and stamina and eitr refill, all as fast as the effects allow.
    private void UpdateStats(float dt)
    {
        float regen = 0f;
        foreach (Food f in m_foods) { regen += f.m_item.m_shared.m_foodRegen; }
        float healthMul = 1f, staminaMul = 1f, eitrMul = 1f;
        m_seman.ModifyHealthRegen(ref healthMul);
        m_seman.ModifyStaminaRegen(ref staminaMul);
        m_seman.ModifyEitrRegen(ref eitrMul);
        Heal(regen / 10f * healthMul * dt, false);
        // Stamina refills on every call here, even right after it was spent. The game holds
        // stamina regen back for a short delay after use.
        m_stamina = Mathf.Min(GetMaxStamina(), GetStamina() + m_staminaRegen * staminaMul * dt);
        m_eitr = Mathf.Min(GetMaxEitr(), GetEitr() + m_eitrRegen * eitrMul * dt);
    }
}

public partial class Attack
{
    public float m_attackStamina = 20f;

    // The stamina an attack of the weapon costs its user.
    public float GetAttackStamina(Character character, ItemDrop.ItemData weapon)
    {
        float use = m_attackStamina;
        if (character != null && character.GetSEMan() != null) { character.GetSEMan().ModifyAttackStaminaUsage(m_attackStamina, ref use); }
        return use;
    }
}

// Eating from a placed feast: the eater gets a serving of its food and the food's effect.
public partial class Feast
{
    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        Player player = user as Player;
        if (hold || player == null || m_foodItem == null) { return false; }
        ItemDrop.ItemData item = m_foodItem.m_itemData.Clone();
        item.m_dropPrefab = m_foodItem.gameObject;
        if ((item.m_shared.m_food > 0f || item.m_shared.m_foodStamina > 0f || item.m_shared.m_foodEitr > 0f) && !player.EatFood(item)) { return false; }
        if (item.m_shared.m_consumeStatusEffect != null) { player.GetSEMan().AddStatusEffect(item.m_shared.m_consumeStatusEffect, true); }
        m_eatEffect.Create(transform.position, transform.rotation);
        return true;
    }
}

public partial class HitData
{
    // Each damage type the pair names is scaled by its modifier.
    public void ApplyResistance(List<DamageModPair> mods)
    {
        foreach (DamageModPair m in mods)
        {
            float f = m.m_modifier == DamageModifier.Resistant ? 0.5f : m.m_modifier == DamageModifier.VeryResistant ? 0.25f
                : m.m_modifier == DamageModifier.SlightlyResistant ? 0.75f : m.m_modifier == DamageModifier.Weak ? 1.5f
                : m.m_modifier == DamageModifier.VeryWeak ? 2f : m.m_modifier == DamageModifier.SlightlyWeak ? 1.25f
                : m.m_modifier == DamageModifier.Immune ? 0f : 1f;
            DamageType t = m.m_type;
            if ((t & DamageType.Damage) != 0) { m_damage.m_damage *= f; }
            if ((t & DamageType.Blunt) != 0) { m_damage.m_blunt *= f; }
            if ((t & DamageType.Slash) != 0) { m_damage.m_slash *= f; }
            if ((t & DamageType.Pierce) != 0) { m_damage.m_pierce *= f; }
            if ((t & DamageType.Fire) != 0) { m_damage.m_fire *= f; }
            if ((t & DamageType.Frost) != 0) { m_damage.m_frost *= f; }
            if ((t & DamageType.Lightning) != 0) { m_damage.m_lightning *= f; }
            if ((t & DamageType.Poison) != 0) { m_damage.m_poison *= f; }
            if ((t & DamageType.Spirit) != 0) { m_damage.m_spirit *= f; }
        }
    }
}

public partial class StatusEffect
{
    public virtual void ModifySpeed(float baseSpeed, ref float speed) { }
    public virtual void ModifyAttackStaminaUsage(float baseStaminaUse, ref float staminaUse) { }
    public virtual void ModifyHealthRegen(ref float regenMultiplier) { }
    public virtual void ModifyStaminaRegen(ref float staminaRegen) { }
    public virtual void ModifyFallDamage(float baseDamage, ref float damage) { }
    public virtual void ModifyMaxCarryWeight(float baseLimit, ref float limit) { }
}

public partial class SE_Stats
{
    public override void ModifySpeed(float baseSpeed, ref float speed) { speed += baseSpeed * m_speedModifier; }
    public override void ModifyAttackStaminaUsage(float baseStaminaUse, ref float staminaUse) { staminaUse += baseStaminaUse * m_attackStaminaUseModifier; }
    public override void ModifyHealthRegen(ref float regenMultiplier) { regenMultiplier *= m_healthRegenMultiplier; }
    public override void ModifyStaminaRegen(ref float staminaRegen) { staminaRegen *= m_staminaRegenMultiplier; }
    public override void ModifyFallDamage(float baseDamage, ref float damage) { damage = Mathf.Max(0f, damage + baseDamage * m_fallDamageModifier); }
    public override void ModifyMaxCarryWeight(float baseLimit, ref float limit) { limit += m_addMaxCarryWeight; }

    // The effect's resistances take part in every hit its character takes.
    public override void OnDamaged(HitData hit, Character attacker)
    {
        base.OnDamaged(hit, attacker);
        if (hit != null && m_mods != null) { hit.ApplyResistance(m_mods); }
    }
}

public partial class SEMan
{
    public void ApplyStatusEffectSpeedMods(ref float speed)
    {
        float baseSpeed = speed;
        foreach (StatusEffect se in m_statusEffects) { se.ModifySpeed(baseSpeed, ref speed); }
    }

    public void ModifyAttackStaminaUsage(float baseStaminaUse, ref float staminaUse) { foreach (StatusEffect se in m_statusEffects) { se.ModifyAttackStaminaUsage(baseStaminaUse, ref staminaUse); } }
    public void ModifyHealthRegen(ref float regenMultiplier) { foreach (StatusEffect se in m_statusEffects) { se.ModifyHealthRegen(ref regenMultiplier); } }
    public void ModifyStaminaRegen(ref float staminaRegen) { foreach (StatusEffect se in m_statusEffects) { se.ModifyStaminaRegen(ref staminaRegen); } }
    public void ModifyFallDamage(float baseDamage, ref float damage) { foreach (StatusEffect se in m_statusEffects) { se.ModifyFallDamage(baseDamage, ref damage); } }
    public void ModifyMaxCarryWeight(float baseLimit, ref float limit) { foreach (StatusEffect se in m_statusEffects) { se.ModifyMaxCarryWeight(baseLimit, ref limit); } }
}

internal static partial class VanillaPrefabs
{
    // name:health:global key set when it falls (the bosses)
    private const string VictoryCreatures = "Eikthyr:500:defeated_eikthyr gd_king:2500:defeated_gdking Bonemass:5000:defeated_bonemass "
        + "Dragon:7500:defeated_dragon GoblinKing:10000:defeated_goblinking SeekerQueen:12500:defeated_queen Fader:20000:defeated_fader "
        + "Seeker:200: SeekerSoldier:600: Gjall:1500: Tick:60:";

    private static void BuildVictoryCreatures()
    {
        int layer = LayerMask.NameToLayer("character");
        foreach (string c in VictoryCreatures.Split(' '))
        {
            string[] v = c.Split(':');
            GameObject go = New(v[0]);
            go.layer = layer < 0 ? 0 : layer;
            go.AddComponent<ZNetView>();
            Character ch = go.AddComponent<Character>();
            ch.m_name = "$enemy_" + v[0].ToLowerInvariant();
            Name(ch.m_name, v[0]);
            ch.m_health = int.Parse(v[1]);
            ch.m_faction = v[2].Length > 0 ? Character.Faction.Boss : Character.Faction.MistlandsMonsters;
            ch.m_defeatSetGlobalKey = v[2];
            Collider(go, Vector3.one);
            Model(go, "Visual", Vector3.one, s_itemMat);
        }
    }
}
