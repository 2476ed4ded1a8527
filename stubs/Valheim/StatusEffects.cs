// Plain stand-in of the game's status effect, hit and effect classes (StatusEffect, SE_Stats, SEMan, HitData, Skills, EffectList, ZSFX, EffectArea, TimedDestruction), written for this project.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class StatusEffect : ScriptableObject
{
    public string m_name = "";
    public string m_category = "";
    public string m_tooltip = "";
    public Sprite m_icon;
    public float m_ttl;
    public EffectList m_startEffects = new EffectList();
    protected Character m_character;
    protected float m_time;

    public int NameHash() { return name.GetStableHashCode(); }

    // The running copy keeps the name (and so the hash) of the registered effect.
    public StatusEffect Clone()
    {
        StatusEffect copy = Instantiate(this);
        copy.name = name;
        return copy;
    }

    public virtual void Setup(Character character)
    {
        m_character = character;
        if (m_startEffects != null && character != null)
        {
            m_startEffects.Create(character.transform.position, character.transform.rotation, character.transform);
        }
    }

    public virtual void UpdateStatusEffect(float dt) { m_time += dt; }
    public virtual bool IsDone() { return m_ttl > 0f && m_time > m_ttl; }
    public void ResetTime() { m_time = 0f; }
    public virtual void OnDamaged(HitData hit, Character attacker) { }
    public virtual void ModifyAttack(Skills.SkillType skill, ref HitData hitData) { }
}

public partial class SE_Stats : StatusEffect
{
    public Skills.SkillType m_raiseSkill;
    public float m_raiseSkillModifier;
    public float m_staminaRegenMultiplier = 1f;
    public float m_healthRegenMultiplier = 1f;
    public float m_eitrRegenMultiplier = 1f;
    public List<HitData.DamageModPair> m_mods = new List<HitData.DamageModPair>();
    public float m_sneakStaminaUseModifier;
    public float m_fallDamageModifier;
    public float m_blockStaminaUseModifier;
    public float m_runStaminaDrainModifier;
    public float m_dodgeStaminaUseModifier;
    public float m_attackStaminaUseModifier;
    public float m_staggerModifier;
    public float m_speedModifier;
    public float m_addMaxCarryWeight;
}

public partial class SEMan
{
    public static readonly int s_statusEffectWet = "Wet".GetStableHashCode();
    public static readonly int s_statusEffectResting = "Resting".GetStableHashCode();
    private readonly Character m_character;
    private readonly List<StatusEffect> m_statusEffects = new List<StatusEffect>();

    public SEMan(Character character) { m_character = character; }
    public List<StatusEffect> GetStatusEffects() { return m_statusEffects; }

    public StatusEffect GetStatusEffect(int nameHash)
    {
        foreach (StatusEffect se in m_statusEffects) { if (se.NameHash() == nameHash) { return se; } }
        return null;
    }

    public bool HaveStatusEffect(int nameHash) { return GetStatusEffect(nameHash) != null; }

    // The game's effects by name hash (e.g. wet from the weather) come from the ObjectDB.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public StatusEffect AddStatusEffect(int nameHash, bool resetTime = false, int itemLevel = 0, float skillLevel = 0f)
    {
        StatusEffect se = ObjectDB.instance != null ? ObjectDB.instance.GetStatusEffect(nameHash) : null;
        return se != null ? AddStatusEffect(se, resetTime, itemLevel, skillLevel) : null;
    }

    public StatusEffect AddStatusEffect(StatusEffect statusEffect, bool resetTime = false, int itemLevel = 0, float skillLevel = 0f)
    {
        StatusEffect have = GetStatusEffect(statusEffect.NameHash());
        if (have != null)
        {
            if (resetTime) { have.ResetTime(); }
            return have;
        }
        StatusEffect se = statusEffect.Clone();
        m_statusEffects.Add(se);
        se.Setup(m_character);
        return se;
    }

    public bool RemoveStatusEffect(int nameHash)
    {
        return m_statusEffects.RemoveAll(se => se.NameHash() == nameHash) > 0;
    }

    public void Update(float dt)
    {
        foreach (StatusEffect se in m_statusEffects.ToArray()) { se.UpdateStatusEffect(dt); }
        m_statusEffects.RemoveAll(se => se.IsDone());
    }

    public void OnDamaged(HitData hit, Character attacker)
    {
        foreach (StatusEffect se in m_statusEffects.ToArray()) { se.OnDamaged(hit, attacker); }
    }

    public void ModifyAttack(Skills.SkillType skill, ref HitData hitData)
    {
        foreach (StatusEffect se in m_statusEffects.ToArray()) { se.ModifyAttack(skill, ref hitData); }
    }
}

public partial class HitData
{
    /// <summary>
    /// Unlike the game's enum, this one has no values 16 and 32, which the game uses for chop and
    /// pickaxe damage.
    /// </summary>
    [Flags]
    public enum DamageType { Damage = 1, Blunt = 2, Slash = 4, Pierce = 8, Fire = 64, Frost = 128, Lightning = 256, Poison = 512, Spirit = 1024 }

    public enum DamageModifier { Normal, Resistant, Weak, Immune, Ignore, VeryResistant, VeryWeak, SlightlyResistant, SlightlyWeak }

    [Serializable]
    public partial struct DamageModPair
    {
        public DamageType m_type;
        public DamageModifier m_modifier;
    }

    [Serializable]
    public partial struct DamageTypes
    {
        /// <summary>
        /// Unlike the game's struct, this one has no chop or pickaxe fields, so its total and
        /// Modify cover only these nine kinds.
        /// </summary>
        public float m_damage, m_blunt, m_slash, m_pierce, m_fire, m_frost, m_lightning, m_poison, m_spirit;

        public float GetTotalDamage() { return m_damage + m_blunt + m_slash + m_pierce + m_fire + m_frost + m_lightning + m_poison + m_spirit; }

        public void Modify(float multiplier)
        {
            m_damage *= multiplier; m_blunt *= multiplier; m_slash *= multiplier; m_pierce *= multiplier;
            m_fire *= multiplier; m_frost *= multiplier;
            m_lightning *= multiplier; m_poison *= multiplier; m_spirit *= multiplier;
        }
    }

    public DamageTypes m_damage;
    public Skills.SkillType m_skill;
    private Character m_attacker;

    public Character GetAttacker() { return m_attacker; }
    public void SetAttacker(Character attacker) { m_attacker = attacker; }
    public float GetTotalDamage() { return m_damage.GetTotalDamage(); }
    public void ApplyModifier(float multiplier) { m_damage.Modify(multiplier); }
}

public partial class Skills : MonoBehaviour
{
    /// <summary>
    /// Skills here is only this enum, and the enum lists fewer skills than the game's, which also
    /// has skills such as unarmed, pickaxes and wood cutting.
    /// </summary>
    public enum SkillType
    {
        None, Swords, Knives, Clubs, Polearms, Spears, Blocking, Axes, Bows, ElementalMagic,
        Jump = 100, Sneak, Run, Swim, Fishing, Cooking, Farming, Crafting, All = 999
    }
}

[Serializable]
public partial class EffectList
{
    [Serializable]
    public partial class EffectData
    {
        public GameObject m_prefab;
        public bool m_enabled = true;
        public int m_variant = -1;
        public bool m_attach;
    }

    public EffectData[] m_effectPrefabs = new EffectData[0];

    // Spawns every enabled effect (of the variant) at the place; attached ones follow the parent.
    public GameObject[] Create(Vector3 basePos, Quaternion baseRot, Transform baseParent = null, float scale = 1f, int variant = -1, ZDOID spawnId = default)
    {
        List<GameObject> made = new List<GameObject>();
        foreach (EffectData e in m_effectPrefabs)
        {
            if (e == null || !e.m_enabled || e.m_prefab == null || (variant >= 0 && e.m_variant >= 0 && e.m_variant != variant)) { continue; }
            GameObject go = UnityEngine.Object.Instantiate(e.m_prefab, basePos, baseRot);
            if (e.m_attach && baseParent != null) { go.transform.SetParent(baseParent, true); }
            made.Add(go);
        }
        return made.ToArray();
    }
}

public partial class ZSFX : MonoBehaviour
{
    /// <summary>
    /// ZSFX here only stores clips and a pitch range and plays nothing, unlike the game's
    /// component, which plays one of its clips at a random pitch.
    /// </summary>
    public AudioClip[] m_audioClips = new AudioClip[0];
    public float m_minPitch = 1f;
    public float m_maxPitch = 1f;
}

public partial class EffectArea : MonoBehaviour
{
    [Flags]
    public enum Type { None = 0, Heat = 1, Fire = 2, Burning = 8 }

    /// <summary>
    /// EffectArea here only stores its type, without the game's lookups of which areas cover a
    /// point.
    /// </summary>
    public Type m_type = Type.None;
}

public partial class TimedDestruction : MonoBehaviour
{
    public float m_timeout = 1f;
    public bool m_triggerOnAwake;
    private float m_left = -1f;

    private void Awake() { if (m_triggerOnAwake) { Trigger(); } }
    public void Trigger() { m_left = m_timeout; }

    private void Update()
    {
        if (m_left < 0f) { return; }
        m_left -= Time.deltaTime;
        if (m_left <= 0f) { Destroy(gameObject); }
    }
}
