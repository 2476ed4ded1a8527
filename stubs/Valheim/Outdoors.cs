// Plain stand-in of the game's outdoor world (weather and wind, wet and resting, fishing, sailing with players aboard) and the vanilla prefabs these use, written for this project.
using System.Collections.Generic;
using UnityEngine;
using ItemType = ItemDrop.ItemData.ItemType;

// The weather of the world: where the wind blows to and whether it rains.
public partial class EnvMan : MonoBehaviour
{
    public static EnvMan instance { get; internal set; }
    public Vector3 m_windDir = Vector3.forward;
    public bool m_isWet;

    private void Awake() { instance = this; }
    public Vector3 GetWindDir() { return m_windDir; }
    public bool IsWet() { return m_isWet; }
}

public partial class EffectArea
{
    public static EffectArea IsPointInsideArea(Vector3 p, Type type, float radius = 0f)
    {
        foreach (Collider c in Physics.OverlapSphere(p, radius, LayerMask.GetMask("effect_area")))
        {
            EffectArea a = c.GetComponent<EffectArea>();
            if (a != null && (a.m_type & type) != 0) { return a; }
        }
        return null;
    }
}

public partial class Player
{
    private bool m_wasResting;

    // Rain makes wet; by a fire the player rests, and resting that has run its time makes rested.
    private void UpdateEnvStatusEffects(float dt)
    {
        if (EnvMan.instance != null && EnvMan.instance.IsWet()) { m_seman.AddStatusEffect(SEMan.s_statusEffectWet, true); }
        bool warm = EffectArea.IsPointInsideArea(transform.position, EffectArea.Type.Heat, 0.5f) != null;
        bool resting = m_seman.HaveStatusEffect(SEMan.s_statusEffectResting);
        if (!warm) { if (resting) { m_seman.RemoveStatusEffect(SEMan.s_statusEffectResting); } }
        else if (m_wasResting && !resting) { m_seman.AddStatusEffect(SEMan.s_statusEffectRested, true); }
        else if (!resting && !m_seman.HaveStatusEffect(SEMan.s_statusEffectRested)) { m_seman.AddStatusEffect(SEMan.s_statusEffectResting); }
        m_wasResting = warm && m_seman.HaveStatusEffect(SEMan.s_statusEffectResting);
    }
}

public partial class FishingFloat
{
    internal static readonly List<FishingFloat> s_floats = new List<FishingFloat>();
    private Fish m_catch;

    static FishingFloat() { EngineLoop.OnReset += s_floats.Clear; }
    private void OnEnable() { s_floats.Add(this); }
    private void OnDisable() { s_floats.Remove(this); }
    public Fish GetCatch() { return m_catch; }
    internal void Catch(Fish fish) { m_catch = fish; }
}

public partial class Fish
{
    public float m_baitRange = 3f;
    private float m_baitTimer;
    private bool m_hooked;

    // Once a second a free fish near a float without a catch tries the bait; a bite hooks it.
    private void Update()
    {
        m_baitTimer += Time.deltaTime;
        if (m_hooked || m_baitTimer < 1f) { return; }
        m_baitTimer = 0f;
        foreach (FishingFloat ff in FishingFloat.s_floats)
        {
            if (ff.GetCatch() != null || Vector3.Distance(ff.transform.position, transform.position) > m_baitRange) { continue; }
            if (TestBate(ff)) { ff.Catch(this); m_hooked = true; }
            return;
        }
    }
}

// The players standing on the hull are aboard; while steered the sail drives the ship (and them) on.
public partial class Ship
{
    private void Update()
    {
        if (EnvMan.instance != null) { m_windDir = EnvMan.instance.GetWindDir(); }
        m_players.Clear();
        Collider hull = GetComponent<Collider>();
        bool steered = false;
        foreach (Player p in Player.s_players)
        {
            if (p == null) { continue; }
            if (hull != null && hull.bounds.Contains(p.transform.position)) { m_players.Add(p); }
            steered |= p.GetControlledShip() == this;
        }
        if (!steered) { return; }
        Vector3 move = GetSailForce(1f, Time.deltaTime) * Time.deltaTime;
        transform.position += move;
        foreach (Player p in m_players) { p.transform.position += move; }
    }
}

internal static partial class VanillaPrefabs
{
    // Weapons, a fish and its float, a berry bush, a ship; the player has skills.
    private static void BuildOutdoors()
    {
        s_byName["Player"].AddComponent<Skills>();
        Weapon("Club", 20f, 0f, Skills.SkillType.Clubs, 6f, 0f, 2.5f);
        Weapon("StaffFireball", 0f, 40f, Skills.SkillType.ElementalMagic, 0f, 20f, 30f);
        Item("Fish1", ItemType.Fish, 0f, 0f, 0f).gameObject.AddComponent<Fish>().m_baits.Add(new Fish.BaitSetting { m_bait = Drop("FishingBait"), m_chance = 0.1f });
        GameObject ff = New("fishingfloat");
        ff.AddComponent<ZNetView>();
        ff.AddComponent<FishingFloat>();
        GameObject bush = New("RaspberryBush");
        bush.AddComponent<ZNetView>();
        bush.AddComponent<Pickable>().m_itemPrefab = s_byName["Raspberry"];
        Collider(bush, new Vector3(1f, 1f, 1f));
        GameObject ship = New("Karve");
        ship.AddComponent<ZNetView>();
        ship.AddComponent<Ship>();
        Collider(ship, new Vector3(2.5f, 1.5f, 7f));
    }

    private static void Weapon(string name, float blunt, float fire, Skills.SkillType skill, float stamina, float eitr, float range)
    {
        ItemDrop.ItemData.SharedData s = Item(name, ItemType.Tool, 0f, 0f, 0f).m_itemData.m_shared;
        s.m_damages.m_blunt = blunt;
        s.m_damages.m_fire = fire;
        s.m_skillType = skill;
        s.m_attack.m_attackStamina = stamina;
        s.m_attack.m_attackEitr = eitr;
        s.m_attack.m_attackRange = range;
    }
}
