// Plain stand-in of the game's actions at the table beside those of Crafting.cs and Victory.cs (eitr, skills, attacks with weapons, picking up), written for this project.
using System.Collections.Generic;
using UnityEngine;

public partial class Humanoid
{
    private bool m_drawing;

    protected override void Update()
    {
        base.Update();
        if (m_drawing) { m_attackDrawTime += Time.deltaTime; }
    }

    // Holding the attack of a drawn weapon draws it; letting go starts over.
    public void SetAttackDraw(bool hold)
    {
        m_drawing = hold;
        if (!hold) { m_attackDrawTime = 0f; }
    }

    // Picking up a lying item into the inventory; the game knows it by its prefab name.
    public bool Pickup(GameObject go)
    {
        ItemDrop drop = go != null ? go.GetComponent<ItemDrop>() : null;
        if (drop == null) { return false; }
        ItemDrop.ItemData item = drop.m_itemData.Clone();
        item.m_dropPrefab = ObjectDB.instance.GetItemPrefab(Utils.GetPrefabName(go));
        if (!m_inventory.AddItem(item)) { return false; }
        Destroy(go);
        return true;
    }
}

public partial class Player
{
    public float m_eitrRegen = 2f;
    private float m_eitr;
    private ItemDrop.ItemData m_rightItem;

    public float GetEitr() { return Mathf.Min(m_eitr, GetMaxEitr()); }
    public float GetMaxEitr() { float v = 0f; foreach (Food f in m_foods) { v += f.m_eitr; } return v; }
    public void UseEitr(float v) { m_eitr = Mathf.Max(0f, GetEitr() - v); }

    public void RaiseSkill(Skills.SkillType skill, float value = 1f)
    {
        float mul = 1f;
        m_seman.ModifyRaiseSkill(skill, ref mul);
        Skills skills = GetComponent<Skills>();
        if (skills != null) { skills.RaiseSkill(skill, value * mul); }
    }

    public void EquipItem(ItemDrop.ItemData item) { if (m_inventory.ContainsItem(item)) { m_rightItem = item; } }

    // An attack with the weapon in hand: its stamina and eitr are paid, then the target in reach is hit and the skill rises.
    public bool StartAttack(Character target, bool secondaryAttack)
    {
        // This stub ignores secondaryAttack and puts the weapon's damage at once on the given
        // target if it is within m_attackRange. In the game, an attack starts an animation and its
        // hits come later from it.
        ItemDrop.ItemData weapon = m_rightItem;
        if (weapon == null) { return false; }
        Attack attack = weapon.m_shared.m_attack;
        float stamina = attack.GetAttackStamina(this, weapon), eitr = attack.GetAttackEitr(this, weapon);
        if (GetStamina() < stamina || GetEitr() < eitr) { return false; }
        UseStamina(stamina);
        UseEitr(eitr);
        if (target != null && Vector3.Distance(target.transform.position, transform.position) <= attack.m_attackRange)
        {
            HitData hit = new HitData();
            hit.m_damage = weapon.m_shared.m_damages;
            hit.m_skill = weapon.m_shared.m_skillType;
            hit.SetAttacker(this);
            m_seman.ModifyAttack(hit.m_skill, ref hit);
            target.Damage(hit);
            RaiseSkill(hit.m_skill, 1f);
        }
        return true;
    }
}

public partial class Skills
{
    public partial class Skill
    {
        public float m_level, m_accumulator;
        /// <summary>
        /// The requirement grows linearly here: 10 at level 0 and 20 at level 1. In the game it
        /// rises with the level to the power 1.5.
        /// </summary>
        public float GetNextLevelRequirement() { return (m_level + 1f) * 10f; }
    }

    private readonly Dictionary<SkillType, Skill> m_skillData = new Dictionary<SkillType, Skill>();

    public Skill GetSkill(SkillType type)
    {
        Skill s;
        if (!m_skillData.TryGetValue(type, out s)) { m_skillData[type] = s = new Skill(); }
        return s;
    }

    public void RaiseSkill(SkillType type, float factor = 1f)
    {
        Skill s = GetSkill(type);
        s.m_accumulator += factor;
        while (s.m_accumulator >= s.GetNextLevelRequirement()) { s.m_accumulator -= s.GetNextLevelRequirement(); s.m_level += 1f; }
    }
}

public partial class Attack
{
    public float m_attackRange = 2.5f;
}

public partial class ItemDrop
{
    public partial class ItemData
    {
        public partial class SharedData
        {
            public Attack m_attack = new Attack();
            public HitData.DamageTypes m_damages;
            public Skills.SkillType m_skillType;
        }
    }
}

public partial class StatusEffect
{
    public virtual void ModifyEitrRegen(ref float eitrRegen) { }
    public virtual void ModifyRaiseSkill(Skills.SkillType skill, ref float value) { }
}

public partial class SE_Stats
{
    public override void ModifyEitrRegen(ref float eitrRegen) { eitrRegen *= m_eitrRegenMultiplier; }
    public override void ModifyRaiseSkill(Skills.SkillType skill, ref float value)
    {
        if (m_raiseSkill == skill || m_raiseSkill == Skills.SkillType.All) { value += m_raiseSkillModifier; }
    }
}

public partial class SEMan
{
    public static readonly int s_statusEffectRested = "Rested".GetStableHashCode();

    public void ModifyEitrRegen(ref float eitrRegen) { foreach (StatusEffect se in m_statusEffects) { se.ModifyEitrRegen(ref eitrRegen); } }
    public void ModifyRaiseSkill(Skills.SkillType skill, ref float value) { foreach (StatusEffect se in m_statusEffects) { se.ModifyRaiseSkill(skill, ref value); } }
}
