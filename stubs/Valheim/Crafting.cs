// Plain stand-in of the game's building, crafting, cooking and season actions (Player, CraftingStation, InventoryGui, CookingStation, SeasonalItemGroup), written for this project.
using UnityEngine;

public partial class Player
{
    // Building: the piece (from a piece table) is placed into the world, its resources taken; the copy comes alive with its ZDO.
    public GameObject PlacePiece(Piece piece, Vector3 pos, Quaternion rot)
    {
        if (piece == null || !HaveRequirements(piece.m_resources)) { return null; }
        ConsumeResources(piece.m_resources, 1);
        return Instantiate(piece.gameObject, pos, rot);
    }

    public bool HaveRequirements(Recipe recipe, bool discover, int qualityLevel) { return recipe != null && HaveRequirements(recipe.m_resources); }

    private bool HaveRequirements(Piece.Requirement[] resources)
    {
        foreach (Piece.Requirement r in resources)
        {
            if (r.m_resItem != null && m_inventory.CountItems(r.m_resItem.m_itemData.m_shared.m_name) < r.m_amount) { return false; }
        }
        return true;
    }

    public void ConsumeResources(Piece.Requirement[] requirements, int qualityLevel)
    {
        foreach (Piece.Requirement r in requirements)
        {
            if (r.m_resItem != null) { m_inventory.RemoveItem(r.m_resItem.m_itemData.m_shared.m_name, r.m_amount); }
        }
    }

    // The recipes of the seasonal groups are enabled while their group is in season, else disabled.
    private void UpdateSeasonalRecipes()
    {
        foreach (SeasonalItemGroup g in m_seasonalItemGroups)
        {
            if (g == null) { continue; }
            foreach (Recipe r in g.Recipes) { if (r != null) { r.m_enabled = g.IsInSeason(); } }
        }
    }
}

public partial class SeasonalItemGroup
{
    // The season the world is in ("Midsummer", "Halloween", "Yule"; "" = none): a setting of the stand-in.
    public static string ActiveSeason = "";

    static SeasonalItemGroup() { EngineLoop.OnReset += () => ActiveSeason = ""; }

    public bool IsInSeason() { return ActiveSeason != "" && name.EndsWith("_" + ActiveSeason); }
}

public partial class CraftingStation
{
    // Using the station: the player stands at it and the crafting panel opens.
    public bool Interact(Humanoid user, bool repeat, bool alt)
    {
        Player player = user as Player;
        if (repeat || player == null) { return false; }
        player.SetCraftingStation(this);
        if (InventoryGui.instance != null) { InventoryGui.instance.Show(); }
        return true;
    }
}

public partial class InventoryGui
{
    // The craft button: the selected recipe starts the craft timer (0 .. m_craftDuration) if the player has its requirements.
    public void OnCraftPressed()
    {
        Player player = Player.m_localPlayer;
        if (player != null && m_craftTimer < 0f && player.HaveRequirements(m_selectedRecipe.Recipe, false, 1)) { m_craftTimer = 0f; }
    }

    // The finished craft: the requirements are taken and the recipe's item is made.
    private void DoCrafting(Player player)
    {
        Recipe r = m_selectedRecipe.Recipe;
        if (!player.HaveRequirements(r, false, 1)) { return; }
        player.ConsumeResources(r.m_resources, 1);
        player.GetInventory().AddItem(r.m_item.gameObject, r.m_amount);
    }
}

// Cooking: an item with a conversion goes on the station; after its cook time (world time) the cooked item can be taken.
public partial class CookingStation
{
    private ZNetView m_nview;

    private void Awake() { m_nview = GetComponent<ZNetView>(); }

    private ItemConversion GetConversion(string fromName)
    {
        foreach (ItemConversion c in m_conversion) { if (c.m_from != null && c.m_from.name == fromName) { return c; } }
        return null;
    }

    public bool UseItem(Humanoid user, ItemDrop.ItemData item)
    {
        ItemConversion c = item != null && item.m_dropPrefab != null ? GetConversion(item.m_dropPrefab.name) : null;
        ZDO zdo = m_nview != null ? m_nview.GetZDO() : null;
        if (c == null || zdo == null || zdo.GetString("slot0") != "" || !user.GetInventory().RemoveOneItem(item)) { return false; }
        zdo.Set("slot0", c.m_from.name);
        zdo.Set("slot0_start", ZNet.instance.GetTime().Ticks);
        return true;
    }

    // Taking the cooked item off the station into the inventory.
    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        ZDO zdo = m_nview != null ? m_nview.GetZDO() : null;
        ItemConversion c = zdo != null ? GetConversion(zdo.GetString("slot0")) : null;
        if (hold || c == null || (ZNet.instance.GetTime().Ticks - zdo.GetLong("slot0_start")) / (double)System.TimeSpan.TicksPerSecond < c.m_cookTime) { return false; }
        zdo.Set("slot0", "");
        return user.GetInventory().AddItem(c.m_to.gameObject, 1) != null;
    }
}
