// Plain stand-in of the game's creature and player classes (Character, Humanoid, Player, BaseAI, MonsterAI, Tameable, Procreation, Attack, Fish, FishingFloat, Pickable, Ship), written for this project.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class Character : MonoBehaviour
{
    public enum Faction { Players, AnimalsVeg, ForestMonsters, Undead, Demon, MountainMonsters, SeaMonsters, PlainsMonsters, Boss, MistlandsMonsters }

    public string m_name = "";
    public Faction m_faction = Faction.AnimalsVeg;
    public float m_health = 10f;
    internal static readonly List<Character> s_characters = new List<Character>();
    protected ZNetView m_nview;
    protected SEMan m_seman;

    protected virtual void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_seman = new SEMan(this);
        s_characters.Add(this);
    }

    protected virtual void OnDestroy() { s_characters.Remove(this); }

    protected virtual void Update() { m_seman.Update(Time.deltaTime); }

    public SEMan GetSEMan() { return m_seman; }
    public virtual bool IsPlayer() { return false; }
    public virtual float GetMaxHealth() { return m_health; }
    public bool IsDead() { return GetHealth() <= 0f; }

    // Level 1 is a creature without stars.
    public int GetLevel() { return m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().GetInt("level", 1) : 1; }
    public void SetLevel(int level) { if (m_nview != null && m_nview.IsValid()) { m_nview.GetZDO().Set("level", level); } }

    // The current health lives in the ZDO, as on the other clients.
    public float GetHealth()
    {
        return m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().GetFloat("health", GetMaxHealth()) : GetMaxHealth();
    }

    public void SetHealth(float health)
    {
        if (m_nview != null && m_nview.IsValid()) { m_nview.GetZDO().Set("health", Mathf.Clamp(health, 0f, GetMaxHealth())); }
    }

    /// <summary>
    /// showText is ignored in this stub, while the game's Heal shows floating heal text when it is
    /// true.
    /// </summary>
    public void Heal(float hp, bool showText = true)
    {
        if (hp > 0f && !IsDead()) { SetHealth(GetHealth() + hp); }
    }

    // A hit: the victim's effects see it first, then the whole damage is taken from the health.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit)
    {
        if (hit == null || IsDead()) { return; }
        Character attacker = hit.GetAttacker();
        m_seman.OnDamaged(hit, attacker);
        // The total is taken from the health as it stands, while the game first lowers the damage
        // by the victim's resistances, armour and blocking.
        float total = hit.GetTotalDamage();
        SetHealth(GetHealth() - total);
        BaseAI ai = GetComponent<BaseAI>();
        if (ai != null) { ai.OnDamaged(total, attacker); }
        if (IsDead()) { OnDeath(); }
    }

    public void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null, bool important = false)
    {
        if (this == Player.m_localPlayer && MessageHud.instance != null) { MessageHud.instance.ShowMessage(type, msg, amount, icon); }
    }
}

public partial class Humanoid : Character
{
    public EffectList m_consumeItemEffects = new EffectList();
    // Seconds the drawn weapon has been held and the draw time of a full draw.
    public float m_attackDrawTime;
    public float m_attackDrawDuration = 1f;
    protected Inventory m_inventory;

    protected override void Awake()
    {
        base.Awake();
        m_inventory = new Inventory("Inventory", null, 8, 4);
    }

    public Inventory GetInventory() { return m_inventory; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetAttackDrawPercentage()
    {
        return m_attackDrawTime > 0f && m_attackDrawDuration > 0f ? Mathf.Clamp01(m_attackDrawTime / m_attackDrawDuration) : 0f;
    }

    // Using an item from the inventory: consumables are eaten or drunk.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UseItem(Inventory inventory, ItemDrop.ItemData item, bool fromInventoryGui)
    {
        if (inventory == null) { inventory = m_inventory; }
        if (item == null || !inventory.ContainsItem(item)) { return; }
        // Only consumables are handled in this stub, while the game's UseItem also equips or
        // unequips other items such as weapons and armour.
        if (item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Consumable && ConsumeItem(inventory, item))
        {
            m_consumeItemEffects.Create(transform.position, Quaternion.identity);
        }
    }

    protected virtual bool ConsumeItem(Inventory inventory, ItemDrop.ItemData item)
    {
        ItemDrop.ItemData.SharedData s = item.m_shared;
        Player player = this as Player;
        if ((s.m_food > 0f || s.m_foodStamina > 0f || s.m_foodEitr > 0f) && (player == null || !player.EatFood(item))) { return false; }
        if (s.m_consumeStatusEffect != null) { m_seman.AddStatusEffect(s.m_consumeStatusEffect, true); }
        inventory.RemoveOneItem(item);
        return true;
    }
}

public partial class Player : Humanoid
{
    public partial class Food
    {
        public string m_name;
        public ItemDrop.ItemData m_item;
        public float m_time, m_health, m_stamina, m_eitr;
    }

    public static Player m_localPlayer;
    internal static readonly List<Player> s_players = new List<Player>();
    [SerializeField] internal List<SeasonalItemGroup> m_seasonalItemGroups = new List<SeasonalItemGroup>();
    private List<Food> m_foods;
    private HashSet<string> m_knownRecipes;
    // The item names the player has had in its inventory and the stations it has stood at.
    private HashSet<string> m_knownMaterials, m_knownStations;
    private CraftingStation m_currentStation;
    private Ship m_controlledShip;

    protected override void Awake()
    {
        base.Awake();
        m_foods = new List<Food>();
        m_knownRecipes = new HashSet<string>();
        m_knownMaterials = new HashSet<string>();
        m_knownStations = new HashSet<string>();
        m_inventory.m_onAdded = item => m_knownMaterials.Add(item.m_shared.m_name);
        s_players.Add(this);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        s_players.Remove(this);
    }

    protected override void Update()
    {
        base.Update();
        UpdateEnvStatusEffects(Time.deltaTime);
        UpdateFood(Time.deltaTime, false);
        UpdateStats(Time.deltaTime);
    }

    public override bool IsPlayer() { return true; }

    public override float GetMaxHealth()
    {
        float hp = m_health;
        if (m_foods != null) { foreach (Food f in m_foods) { hp += f.m_health; } }
        return hp;
    }

    public static void GetPlayersInRange(Vector3 point, float range, List<Player> players)
    {
        foreach (Player p in s_players) { if (p != null && Vector3.Distance(p.transform.position, point) <= range) { players.Add(p); } }
    }

    public List<Food> GetFoods() { return m_foods; }

    // Eaten foods run down with the time; an empty one is gone.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateFood(float dt, bool forceUpdate)
    {
        foreach (Food f in m_foods) { f.m_time -= dt; }
        m_foods.RemoveAll(f => f.m_time <= 0f);
    }

    // At most three foods, each one once at a time.
    public bool CanEat(ItemDrop.ItemData item)
    {
        if (m_foods.Count >= 3) { return false; }
        // A food already eaten is refused here for as long as it lasts, while the game lets the
        // same food be eaten again once it has mostly run down.
        foreach (Food f in m_foods) { if (f.m_name == item.m_shared.m_name) { return false; } }
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool EatFood(ItemDrop.ItemData item)
    {
        if (!CanEat(item)) { return false; }
        ItemDrop.ItemData.SharedData s = item.m_shared;
        m_foods.Add(new Food { m_name = s.m_name, m_item = item, m_time = s.m_foodBurnTime, m_health = s.m_food, m_stamina = s.m_foodStamina, m_eitr = s.m_foodEitr });
        return true;
    }

    // What the player looks at: the nearest other collider within two metres in front.
    public GameObject GetHoverObject()
    {
        GameObject best = null;
        float bestDist = float.MaxValue;
        // The game finds the hovered object with a ray cast from the camera, while this stub takes
        // the collider nearest the player inside a 2 m sphere centred 2 m ahead and skips the
        // player's own child colliders.
        foreach (Collider c in Physics.OverlapSphere(transform.position + transform.forward * 2f, 2f))
        {
            float d = c != null && !c.transform.IsChildOf(transform) ? Vector3.Distance(c.transform.position, transform.position) : float.MaxValue;
            if (d < bestDist) { bestDist = d; best = c.gameObject; }
        }
        return best;
    }

    public CraftingStation GetCurrentCraftingStation() { return m_currentStation; }
    public void SetCraftingStation(CraftingStation station) { m_currentStation = station; if (station != null) { m_knownStations.Add(station.m_name); } }
    public Ship GetControlledShip() { return m_controlledShip; }
    public void SetControlledShip(Ship ship) { m_controlledShip = ship; }
    public bool IsRecipeKnown(string name) { return m_knownRecipes.Contains(name); }

    // Learns each enabled recipe it does not know yet whose materials it has had and whose station (if any) it has used.
    public void UpdateKnownRecipesList()
    {
        if (ObjectDB.instance == null) { return; }
        UpdateSeasonalRecipes();
        foreach (Recipe r in ObjectDB.instance.m_recipes)
        {
            if (r != null && r.m_enabled && r.m_item != null && !IsRecipeKnown(r.m_item.m_itemData.m_shared.m_name)
                && (r.m_craftingStation == null || m_knownStations.Contains(r.m_craftingStation.m_name))
                && Array.TrueForAll(r.m_resources, q => q.m_resItem == null || m_knownMaterials.Contains(q.m_resItem.m_itemData.m_shared.m_name)))
            {
                AddKnownRecipe(r);
            }
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void AddKnownRecipe(Recipe recipe)
    {
        if (recipe != null && recipe.m_item != null) { m_knownRecipes.Add(recipe.m_item.m_itemData.m_shared.m_name); }
    }
}

public partial class BaseAI : MonoBehaviour
{
    protected Character m_character;
    protected ZNetView m_nview;
    public float m_viewRange = 30f;
    protected float m_timeSinceHurt = 99999f;
    private bool m_alerted;

    protected virtual void Awake()
    {
        m_character = GetComponent<Character>();
        m_nview = GetComponent<ZNetView>();
    }

    protected virtual void Update() { m_timeSinceHurt += Time.deltaTime; }
    public bool IsAlerted() { return m_alerted; }
    protected virtual void SetAlerted(bool alert) { m_alerted = alert; }

    // The nearest living creature of another faction in view; a tame animal leaves the players alone.
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected Character FindEnemy()
    {
        Tameable tameable = GetComponent<Tameable>();
        bool tamed = tameable != null && tameable.IsTamed();
        Character best = null;
        float bestDist = m_viewRange;
        foreach (Character c in Character.s_characters)
        {
            if (c == null || m_character == null || c == m_character || c.IsDead() || c.m_faction == m_character.m_faction || (tamed && c.IsPlayer())) { continue; }
            float d = Vector3.Distance(c.transform.position, transform.position);
            if (d < bestDist) { bestDist = d; best = c; }
        }
        return best;
    }

    public virtual void OnDamaged(float damage, Character attacker)
    {
        m_timeSinceHurt = 0f;
        SetAlerted(true);
    }
}

public partial class MonsterAI : BaseAI
{
    public List<ItemDrop> m_consumeItems = new List<ItemDrop>();
    public float m_consumeRange = 2f;
    public float m_consumeSearchInterval = 10f;
    public Action<ItemDrop> m_onConsumedItem;
    private Character m_targetCreature;
    private float m_consumeTimer;

    // The owner picks a target (and is alerted by it) and, when hungry, eats a lying item it likes.
    protected override void Update()
    {
        base.Update();
        if (m_nview == null || !m_nview.IsValid() || !m_nview.IsOwner()) { return; }
        if (m_targetCreature == null || m_targetCreature.IsDead()) { m_targetCreature = FindEnemy(); }
        if (m_targetCreature != null && !IsAlerted()) { SetAlerted(true); }
        m_consumeTimer += Time.deltaTime;
        if (m_consumeTimer < m_consumeSearchInterval) { return; }
        m_consumeTimer = 0f;
        Tameable tameable = GetComponent<Tameable>();
        if (tameable != null && !tameable.IsHungry()) { return; }
        foreach (Collider c in Physics.OverlapSphere(transform.position, m_consumeRange))
        {
            ItemDrop item = c != null ? c.GetComponentInParent<ItemDrop>() : null;
            if (item != null && m_consumeItems.Exists(i => i != null && i.m_itemData.m_shared.m_name == item.m_itemData.m_shared.m_name) && item.RemoveOne())
            {
                if (m_onConsumedItem != null) { m_onConsumedItem(item); }
                return;
            }
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void SetAlerted(bool alert) { base.SetAlerted(alert); }
}

// Taming: while fed, the remaining taming time runs down; at zero the animal is tame.
public partial class Tameable : MonoBehaviour
{
    public float m_fedDuration = 30f;
    public float m_tamingTime = 1800f;
    public EffectList m_sootheEffect = new EffectList();
    private ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        MonsterAI ai = GetComponent<MonsterAI>();
        if (ai != null) { ai.m_onConsumedItem += OnConsumedItem; }
    }

    private void Update()
    {
        if (m_nview == null || !m_nview.IsValid() || !m_nview.IsOwner() || IsTamed() || IsHungry() || !CanProgressTaming()) { return; }
        DecreaseRemainingTime(Time.deltaTime);
    }

    public bool IsTamed() { return m_nview != null && m_nview.IsValid() && m_nview.GetZDO().GetBool("tamed", false); }
    public void Tame() { if (m_nview != null && m_nview.IsValid()) { m_nview.GetZDO().Set("tamed", true); } }
    public float GetRemainingTime() { return m_nview.GetZDO().GetFloat("TameTimeLeft", m_tamingTime); }

    public bool IsHungry()
    {
        long fed = m_nview.GetZDO().GetLong("TameLastFeeding", 0L);
        return fed == 0L || (ZNet.instance.GetTime() - new DateTime(fed)).TotalSeconds > m_fedDuration;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void DecreaseRemainingTime(float time)
    {
        float left = GetRemainingTime() - time;
        m_nview.GetZDO().Set("TameTimeLeft", Mathf.Max(0f, left));
        if (left <= 0f) { Tame(); }
    }

    private void ResetFeedingTimer()
    {
        if (m_nview != null && m_nview.IsValid()) { m_nview.GetZDO().Set("TameLastFeeding", ZNet.instance.GetTime().Ticks); }
    }

    // Eating fills the animal and soothes it.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnConsumedItem(ItemDrop item)
    {
        ResetFeedingTimer();
        m_sootheEffect.Create(transform.position, transform.rotation);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverText()
    {
        Character c = GetComponent<Character>();
        string text = (c != null ? c.m_name : "") + (IsTamed() ? " ( $hud_tame )"
            : " ( $hud_tameness " + Mathf.RoundToInt((1f - GetRemainingTime() / m_tamingTime) * 100f) + "%" + (IsHungry() ? ", $hud_hungry )" : " )"));
        return Localization.instance != null ? Localization.instance.Localize(text) : text;
    }
}

// A tame animal with a partner of its kind near may become pregnant; after the pregnancy the young is born.
public partial class Procreation : MonoBehaviour
{
    public float m_updateInterval = 10f;
    public float m_partnerCheckRange = 4f;
    public float m_pregnancyChance = 0.5f;
    public float m_pregnancyDuration = 60f;
    public GameObject m_offspring;
    private ZNetView m_nview;
    private Tameable m_tameable;
    private float m_timer;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_tameable = GetComponent<Tameable>();
        // The copy's field points at the copy itself; the young is made from the prefab of that name, as in the game.
        if (m_offspring != null && ZNetScene.instance != null) { m_offspring = ZNetScene.instance.GetPrefab(Utils.GetPrefabName(m_offspring)); }
    }

    private void Update()
    {
        if (m_nview == null || !m_nview.IsValid() || !m_nview.IsOwner() || m_tameable == null || !m_tameable.IsTamed()) { return; }
        m_timer += Time.deltaTime;
        if (m_timer < m_updateInterval) { return; }
        m_timer = 0f;
        ZDO zdo = m_nview.GetZDO();
        long pregnant = zdo.GetLong("pregnant", 0L);
        if (pregnant != 0L)
        {
            if ((ZNet.instance.GetTime() - new DateTime(pregnant)).TotalSeconds > m_pregnancyDuration)
            {
                zdo.Set("pregnant", 0L);
                SpawnOffspring();
            }
            return;
        }
        if (HasPartner() && UnityEngine.Random.value <= m_pregnancyChance) { zdo.Set("pregnant", ZNet.instance.GetTime().Ticks); }
    }

    private bool HasPartner()
    {
        string kind = Utils.GetPrefabName(gameObject);
        foreach (Character c in Character.s_characters)
        {
            if (c != null && c.gameObject != gameObject && Utils.GetPrefabName(c.gameObject) == kind
                && Vector3.Distance(c.transform.position, transform.position) <= m_partnerCheckRange) { return true; }
        }
        return false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private GameObject SpawnOffspring()
    {
        return m_offspring != null ? Instantiate(m_offspring, transform.position + transform.forward, transform.rotation) : null;
    }
}

[Serializable]
public partial class Attack
{
    public float m_attackEitr;

    // The eitr an attack of the weapon costs its user.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetAttackEitr(Character character, ItemDrop.ItemData weapon) { return m_attackEitr; }
}

public partial class FishingFloat : MonoBehaviour
{
    private Character m_owner;
    private string m_bait = "";

    public void Setup(Character owner, string bait) { m_owner = owner; m_bait = bait; }
    private Character GetOwner() { return m_owner; }
    public string GetBait() { return m_bait; }
}

public partial class Fish : MonoBehaviour
{
    [Serializable]
    public partial class BaitSetting
    {
        public ItemDrop m_bait;
        public float m_chance;
    }

    public List<BaitSetting> m_baits = new List<BaitSetting>();

    // A fish bites at the float with the chance of the bait on its hook.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool TestBate(FishingFloat ff)
    {
        string bait = ff.GetBait();
        foreach (BaitSetting b in m_baits) { if (b.m_bait != null && b.m_bait.name == bait) { return UnityEngine.Random.value < b.m_chance; } }
        return false;
    }
}

public partial class Pickable : MonoBehaviour
{
    public GameObject m_itemPrefab;
    public int m_amount = 1;
    private bool m_picked;

    // Picking spawns the yield once; a picked plant gives nothing more.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Interact(Humanoid character, bool repeat, bool alt)
    {
        // The picked state lives only in this field, so it is neither shared over the network nor
        // ever reset, while the game keeps it in the object's ZDO and lets a pickable with a
        // respawn time grow back.
        if (m_picked || m_itemPrefab == null) { return false; }
        m_picked = true;
        for (int i = 0; i < m_amount; i++) { Instantiate(m_itemPrefab, transform.position + Vector3.up * 0.2f, Quaternion.identity); }
        return true;
    }
}

public partial class Ship : MonoBehaviour
{
    public float m_sailForceFactor = 0.1f;
    // The direction the wind blows to.
    public Vector3 m_windDir = Vector3.forward;
    private List<Player> m_players;

    private void Awake() { m_players = new List<Player>(); }

    // Wind from behind drives fully (1), side wind half, head wind not at all.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetWindAngleFactor() { return 1f - Vector3.Angle(m_windDir, transform.forward) / 180f; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private Vector3 GetSailForce(float sailSize, float dt) { return transform.forward * (m_sailForceFactor * sailSize * GetWindAngleFactor()); }
}
