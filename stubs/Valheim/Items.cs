// Plain stand-in of the game's item classes (ItemDrop, Inventory, Recipe, ObjectDB, SeasonalItemGroup), written for this project.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class ItemDrop : MonoBehaviour
{
    [Serializable]
    public partial class ItemData
    {
        public enum ItemType { None, Material, Consumable, Trophy, Tool, Misc, Fish, Ammo }

        [Serializable]
        public partial class SharedData
        {
            public string m_name = "";
            public string m_description = "";
            public ItemType m_itemType = ItemType.Material;
            public Sprite[] m_icons = new Sprite[0];
            public int m_maxStackSize = 1;
            public float m_weight = 1f;
            public int m_value;
            public bool m_teleportable = true;
            public float m_food;
            public float m_foodStamina;
            public float m_foodEitr;
            public float m_foodBurnTime;
            public float m_foodRegen;
            public StatusEffect m_consumeStatusEffect;
            public StatusEffect m_attackStatusEffect;
            public StatusEffect m_equipStatusEffect;
            public PieceTable m_buildPieces;
            public ItemDrop m_appendToolTip;
        }

        public int m_stack = 1;
        public int m_quality = 1;
        public int m_variant;
        public SharedData m_shared = new SharedData();
        public GameObject m_dropPrefab;

        public ItemData Clone() { return (ItemData)MemberwiseClone(); }
        public Sprite GetIcon() { return m_shared.m_icons != null && m_shared.m_icons.Length > m_variant ? m_shared.m_icons[m_variant] : null; }
    }

    public ItemData m_itemData = new ItemData();

    private void Awake()
    {
        // A spawned item remembers the prefab it came from, as the game does by name.
        if (m_itemData.m_dropPrefab == null && ObjectDB.instance != null)
        {
            m_itemData.m_dropPrefab = ObjectDB.instance.GetItemPrefab(Utils.GetPrefabName(gameObject));
        }
    }

    // Takes one piece from a lying stack; the last piece removes the object.
    public bool RemoveOne()
    {
        if (m_itemData.m_stack > 1) { m_itemData.m_stack--; return true; }
        Destroy(gameObject);
        return true;
    }
}

public partial class Inventory
{
    public int m_width, m_height;
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
    // Told of every item that enters the inventory.
    public Action<ItemDrop.ItemData> m_onAdded;

    /// <summary>
    /// The name and background arguments are dropped in this stub, unlike the game's Inventory,
    /// which keeps them.
    /// </summary>
    public Inventory(string name, Sprite bkg, int w, int h) { m_width = w; m_height = h; }
    public List<ItemDrop.ItemData> GetAllItems() { return m_inventory; }
    public bool ContainsItem(ItemDrop.ItemData item) { return m_inventory.Contains(item); }

    /// <summary>
    /// Items sit in a flat list capped at width times height, with no grid positions as the game's
    /// inventory has, and a stack is merged only when the whole incoming amount fits on one
    /// existing stack.
    /// </summary>
    public bool AddItem(ItemDrop.ItemData item)
    {
        foreach (ItemDrop.ItemData have in m_inventory)
        {
            if (have.m_shared.m_name == item.m_shared.m_name && have.m_quality == item.m_quality
                && have.m_stack + item.m_stack <= have.m_shared.m_maxStackSize)
            {
                have.m_stack += item.m_stack;
                if (m_onAdded != null) { m_onAdded(item); }
                return true;
            }
        }
        if (m_inventory.Count >= m_width * m_height) { return false; }
        m_inventory.Add(item);
        if (m_onAdded != null) { m_onAdded(item); }
        return true;
    }

    public ItemDrop.ItemData AddItem(GameObject prefab, int amount)
    {
        ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
        if (drop == null) { return null; }
        ItemDrop.ItemData item = drop.m_itemData.Clone();
        item.m_dropPrefab = prefab;
        item.m_stack = amount;
        return AddItem(item) ? item : null;
    }

    /// <summary>
    /// matchWorldLevel is ignored in this stub, while the game's version also compares the items'
    /// world levels when it is set.
    /// </summary>
    public int CountItems(string name, int quality = -1, bool matchWorldLevel = true)
    {
        int n = 0;
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            if (item.m_shared.m_name == name && (quality < 0 || item.m_quality == quality)) { n += item.m_stack; }
        }
        return n;
    }

    /// <summary>
    /// worldLevelBased is ignored in this stub, while the game's version also takes world levels
    /// into account when it is set.
    /// </summary>
    public void RemoveItem(string name, int amount, int itemQuality = -1, bool worldLevelBased = true)
    {
        for (int i = m_inventory.Count - 1; i >= 0 && amount > 0; i--)
        {
            ItemDrop.ItemData item = m_inventory[i];
            if (item.m_shared.m_name != name || (itemQuality >= 0 && item.m_quality != itemQuality)) { continue; }
            int take = Math.Min(item.m_stack, amount);
            item.m_stack -= take;
            amount -= take;
            if (item.m_stack <= 0) { m_inventory.RemoveAt(i); }
        }
    }

    public bool RemoveItem(ItemDrop.ItemData item, int amount)
    {
        if (!m_inventory.Contains(item)) { return false; }
        item.m_stack -= Math.Min(item.m_stack, amount);
        if (item.m_stack <= 0) { m_inventory.Remove(item); }
        return true;
    }

    public bool RemoveOneItem(ItemDrop.ItemData item) { return RemoveItem(item, 1); }
}

public partial class Recipe : ScriptableObject
{
    public ItemDrop m_item;
    public int m_amount = 1;
    public bool m_enabled = true;
    public CraftingStation m_craftingStation;
    public int m_minStationLevel = 1;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
}

public partial class SeasonalItemGroup : ScriptableObject
{
    public List<Recipe> Recipes = new List<Recipe>();
    public List<GameObject> Pieces = new List<GameObject>();
}

public partial class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance { get; internal set; }
    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();
    public List<StatusEffect> m_StatusEffects = new List<StatusEffect>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake() { instance = this; }

    public GameObject GetItemPrefab(string name)
    {
        foreach (GameObject go in m_items) { if (go != null && go.name == name) { return go; } }
        return null;
    }

    public StatusEffect GetStatusEffect(int nameHash)
    {
        foreach (StatusEffect se in m_StatusEffects) { if (se != null && se.NameHash() == nameHash) { return se; } }
        return null;
    }
}
