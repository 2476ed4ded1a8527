// Plain stand-in of the game's building and station classes (Piece, PieceTable, CraftingStation, StationExtension, CookingStation, Fermenter, Fireplace, Switch, Feast, Container, Trader), written for this project.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class Piece : MonoBehaviour
{
    public enum PieceCategory { Crafting = 1, Feasts = 5 }

    [Serializable]
    public partial class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
    }

    public string m_name = "";
    public string m_description = "";
    public Sprite m_icon;
    public PieceCategory m_category;
    public Requirement[] m_resources = new Requirement[0];
}

public partial class PieceTable : MonoBehaviour
{
    /// <summary>
    /// PieceTable here only holds its list of piece prefabs, without the game's build-menu handling
    /// of categories and selection.
    /// </summary>
    public List<GameObject> m_pieces = new List<GameObject>();
}

public partial class CraftingStation : MonoBehaviour
{
    public string m_name = "";
    public Transform[] m_fireCheckPoints = new Transform[0];

    // Level 1 plus one for each kind of extension standing in reach of this station.
    public int GetLevel(bool checkExtensions = true)
    {
        HashSet<string> kinds = new HashSet<string>();
        if (checkExtensions)
        {
            foreach (StationExtension ext in StationExtension.s_all)
            {
                if (ext != null && ext.m_craftingStation != null && ext.m_craftingStation.m_name == m_name
                    && Vector3.Distance(ext.transform.position, transform.position) <= ext.m_maxStationDistance)
                {
                    kinds.Add(Utils.GetPrefabName(ext.gameObject));
                }
            }
        }
        return 1 + kinds.Count;
    }
}

public partial class StationExtension : MonoBehaviour
{
    internal static readonly List<StationExtension> s_all = new List<StationExtension>();
    public CraftingStation m_craftingStation;
    public float m_maxStationDistance = 5f;

    private void OnEnable() { s_all.Add(this); }
    private void OnDisable() { s_all.Remove(this); }
}

public partial class CookingStation : MonoBehaviour
{
    [Serializable]
    public partial class ItemConversion
    {
        public ItemDrop m_from;
        public ItemDrop m_to;
        public float m_cookTime = 10f;
    }

    /// <summary>
    /// CookingStation here only stores its conversions and never takes, cooks or drops items,
    /// unlike the game's station, which cooks what is placed on it over time.
    /// </summary>
    public List<ItemConversion> m_conversion = new List<ItemConversion>();
}

// Fermenting: one base item goes in, after the fermentation time (world time) the produced items can be tapped.
public partial class Fermenter : MonoBehaviour
{
    public enum Status { Empty, Fermenting, Exposed, Ready }

    [Serializable]
    public partial class ItemConversion
    {
        public ItemDrop m_from;
        public ItemDrop m_to;
        public int m_producedItems = 4;
    }

    public string m_name = "";
    public float m_fermentationDuration = 2400f;
    public GameObject m_topObject;
    public GameObject m_fermentingObject;
    public GameObject m_readyObject;
    public Transform m_outputPoint;
    public List<ItemConversion> m_conversion = new List<ItemConversion>();
    private ZNetView m_nview;
    private bool m_exposed;
    private bool m_hasRoof;

    private void Awake() { m_nview = GetComponent<ZNetView>(); }

    private void Update()
    {
        if (m_nview == null || !m_nview.IsValid()) { return; }
        UpdateCover(Time.deltaTime);
        // Exposed to the sky the brew starts over.
        if (GetStatus() == Status.Exposed) { m_nview.GetZDO().Set("StartTime", ZNet.instance.GetTime().Ticks); }
        Status status = GetStatus();
        if (m_topObject != null) { m_topObject.SetActive(status != Status.Empty); }
        if (m_fermentingObject != null) { m_fermentingObject.SetActive(status == Status.Fermenting || status == Status.Exposed); }
        if (m_readyObject != null) { m_readyObject.SetActive(status == Status.Ready); }
    }

    // A roof is any collider of another object up to four metres above the fermenter.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateCover(float dt)
    {
        m_hasRoof = false;
        foreach (Collider c in Physics.OverlapSphere(transform.position + Vector3.up * 3f, 1f))
        {
            if (c != null && !c.transform.IsChildOf(transform)) { m_hasRoof = true; break; }
        }
        m_exposed = !m_hasRoof;
    }

    private string GetContent() { return m_nview.GetZDO().GetString("Content", ""); }

    private double GetFermentationTime()
    {
        long start = m_nview.GetZDO().GetLong("StartTime", 0L);
        return start == 0L ? -1.0 : (ZNet.instance.GetTime() - new DateTime(start)).TotalSeconds;
    }

    private Status GetStatus()
    {
        if (GetContent() == "") { return Status.Empty; }
        if (GetFermentationTime() > m_fermentationDuration) { return Status.Ready; }
        return m_exposed ? Status.Exposed : Status.Fermenting;
    }

    private ItemConversion GetConversion(string fromName)
    {
        foreach (ItemConversion c in m_conversion) { if (c.m_from != null && c.m_from.name == fromName) { return c; } }
        return null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverText()
    {
        string text = m_name;
        switch (GetStatus())
        {
            case Status.Empty: text += " ( $piece_container_empty )\n[<color=yellow><b>$KEY_Use</b></color>] $piece_fermenter_add"; break;
            case Status.Fermenting: text += " ( $piece_fermenter_fermenting )"; break;
            case Status.Exposed: text += " ( $piece_fermenter_exposed )"; break;
            case Status.Ready: text += " ( $piece_fermenter_ready )\n[<color=yellow><b>$KEY_Use</b></color>] $piece_fermenter_tap"; break;
        }
        return Localization.instance != null ? Localization.instance.Localize(text) : text;
    }

    public bool AddItem(Humanoid user, ItemDrop.ItemData item)
    {
        ItemConversion c = item != null && item.m_dropPrefab != null ? GetConversion(item.m_dropPrefab.name) : null;
        if (c == null || GetStatus() != Status.Empty || !user.GetInventory().RemoveOneItem(item)) { return false; }
        m_nview.GetZDO().Set("Content", c.m_from.name);
        m_nview.GetZDO().Set("StartTime", ZNet.instance.GetTime().Ticks);
        return true;
    }

    // Tapping a ready fermenter spawns the produced items at its output point.
    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        if (GetStatus() != Status.Ready) { return false; }
        ItemConversion c = GetConversion(GetContent());
        Vector3 pos = m_outputPoint != null ? m_outputPoint.position : transform.position + Vector3.up;
        for (int i = 0; c != null && i < c.m_producedItems; i++) { Instantiate(c.m_to.gameObject, pos, Quaternion.identity); }
        m_nview.GetZDO().Set("Content", "");
        m_nview.GetZDO().Set("StartTime", 0L);
        return true;
    }
}

public partial class Fireplace : MonoBehaviour
{
    /// <summary>
    /// Fireplace here only keeps its settings: nothing burns fuel, adds fuel or switches the
    /// enabled objects, unlike the game's fireplace, which uses up fuel over time and lights or
    /// dims with it.
    /// </summary>
    public float m_maxFuel = 10f;
    public float m_secPerFuel = 5000f;
    public float m_startFuel = 3f;
    public ItemDrop m_fuelItem;
    public EffectList m_fuelAddedEffects = new EffectList();
    public GameObject m_enabledObject;
    public GameObject m_enabledObjectLow;
    public GameObject m_enabledObjectHigh;
}

public partial class Switch : MonoBehaviour
{
    public delegate bool Callback(Switch caller, Humanoid user, ItemDrop.ItemData item);
    public delegate string TooltipCallback();

    public string m_name = "";
    public Callback m_onUse;
    public TooltipCallback m_onHover;

    public bool Interact(Humanoid character, bool hold, bool alt) { return !hold && m_onUse != null && m_onUse(this, character, null); }

    // Using a hotbar item on the switch hands the item to its use callback.
    public bool UseItem(Humanoid user, ItemDrop.ItemData item) { return m_onUse != null && m_onUse(this, user, item); }

    public string GetHoverText()
    {
        if (m_onHover != null) { return m_onHover(); }
        return Localization.instance != null ? Localization.instance.Localize(m_name) : m_name;
    }
}

public partial class Feast : MonoBehaviour
{
    /// <summary>
    /// Feast here holds only its food item and eat effect and offers no eating, unlike the game's
    /// feast, which players can eat from.
    /// </summary>
    public ItemDrop m_foodItem;
    public EffectList m_eatEffect = new EffectList();
}

// Opening asks the owner, who answers with OpenRespons (granted when nobody else has it open).
public partial class Container : MonoBehaviour
{
    public int m_width = 3;
    public int m_height = 2;
    private ZNetView m_nview;
    private Inventory m_inventory;
    private bool m_inUse;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_inventory = new Inventory(name, null, m_width, m_height);
        if (m_nview != null && m_nview.IsValid())
        {
            m_nview.Register<long>("RequestOpen", RPC_RequestOpen);
            m_nview.Register<bool>("OpenRespons", RPC_OpenRespons);
        }
    }

    public Inventory GetInventory() { return m_inventory; }

    public bool Interact(Humanoid character, bool hold, bool alt)
    {
        if (hold || m_nview == null || !m_nview.IsValid()) { return false; }
        m_nview.InvokeRPC("RequestOpen", ZNet.LocalUID());
        return true;
    }

    private void RPC_RequestOpen(long uid, long playerID) { m_nview.InvokeRPC(uid, "OpenRespons", !m_inUse); }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RPC_OpenRespons(long uid, bool granted)
    {
        // A granted answer here only sets the in-use flag, which nothing clears, and no inventory
        // window opens, unlike the game, which shows the container's contents to the player it
        // granted.
        if (granted) { m_inUse = true; }
    }
}

public partial class Trader : MonoBehaviour
{
    [Serializable]
    public partial class TradeItem
    {
        public ItemDrop m_prefab;
        public int m_stack = 1;
        public int m_price = 100;
        public string m_requiredGlobalKey = "";
    }

    public List<TradeItem> m_items = new List<TradeItem>();

    // The wares on offer: those without a key, and those whose global key the world has.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public List<TradeItem> GetAvailableItems()
    {
        List<TradeItem> list = new List<TradeItem>();
        foreach (TradeItem t in m_items)
        {
            if (string.IsNullOrEmpty(t.m_requiredGlobalKey) || (ZoneSystem.instance != null && ZoneSystem.instance.GetGlobalKey(t.m_requiredGlobalKey))) { list.Add(t); }
        }
        return list;
    }
}
