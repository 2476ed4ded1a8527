// Plain stand-in of the game's start (network, scene, object database, world, texts, local player, hud), written for this project.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static partial class GameStart
{
    static GameStart() { EngineLoop.OnReset += Clear; }

    // Builds the game in its start order; each Awake runs when its object comes alive.
    public static void Run(string language = "English")
    {
        // The game fills ZNetScene and ObjectDB from its serialized assets; here their lists are
        // filled in code from VanillaPrefabs while both objects are still inactive.
        new GameObject("_ZNet").AddComponent<ZNet>();

        List<Recipe> recipes;
        List<StatusEffect> effects;
        List<GameObject> prefabs = VanillaPrefabs.Build(out recipes, out effects);
        GameObject sceneGo = new GameObject("_ZNetScene");
        sceneGo.SetActive(false);
        ZNetScene scene = sceneGo.AddComponent<ZNetScene>();
        GameObject dbGo = new GameObject("_ObjectDB");
        dbGo.SetActive(false);
        ObjectDB db = dbGo.AddComponent<ObjectDB>();
        foreach (GameObject go in prefabs)
        {
            (go.GetComponent<ZNetView>() != null ? scene.m_prefabs : scene.m_nonNetViewPrefabs).Add(go);
            if (go.GetComponent<ItemDrop>() != null) { db.m_items.Add(go); }
        }
        db.m_recipes.AddRange(recipes);
        db.m_StatusEffects.AddRange(effects);
        sceneGo.SetActive(true);
        dbGo.SetActive(true);

        new GameObject("_ZoneSystem").AddComponent<ZoneSystem>();
        new GameObject("_EnvMan").AddComponent<EnvMan>();
        Localization.instance = new Localization();
        Localization.instance.SetupLanguage(language);

        // The local player is spawned at the origin right away, with none of the world loading or
        // spawn point search the game goes through first.
        Player.m_localPlayer = Object.Instantiate(scene.GetPrefab("Player"), Vector3.zero, Quaternion.identity).GetComponent<Player>();
        new GameObject("_MessageHud").AddComponent<MessageHud>();
        BuildInventoryGui();
    }

    // The crafting panel with its recipe list, a (hidden) recipe row to copy and the recipe details.
    private static void BuildInventoryGui()
    {
        // Only the crafting panel parts assigned below are built, while the game's InventoryGui
        // also carries its inventory and container screens.
        GameObject root = new GameObject("InventoryGui", typeof(RectTransform));
        root.SetActive(false);
        InventoryGui gui = root.AddComponent<InventoryGui>();
        gui.m_crafting = Ui("Crafting", root.transform);
        gui.m_tabCraft = Ui("TabCraft", gui.m_crafting).gameObject.AddComponent<Button>();
        gui.m_tabCraft.interactable = false;
        gui.m_tabCraft.onClick.AddListener(gui.OnTabCraftPressed);
        gui.m_tabUpgrade = Ui("TabUpgrade", gui.m_crafting).gameObject.AddComponent<Button>();
        gui.m_tabUpgrade.onClick.AddListener(gui.OnTabUpgradePressed);
        gui.m_recipeListRoot = Ui("RecipeList", gui.m_crafting);
        gui.m_recipeListRoot.sizeDelta = new Vector2(300f, 400f);
        GameObject row = Ui("RecipeElement", gui.m_crafting).gameObject;
        row.AddComponent<Image>();
        row.AddComponent<Button>();
        Ui("icon", row.transform).gameObject.AddComponent<Image>();
        Ui("name", row.transform).gameObject.AddComponent<Text>();
        Ui("Durability", row.transform);
        Ui("QualityLevel", row.transform).gameObject.AddComponent<Text>();
        Ui("selected", row.transform).gameObject.AddComponent<Image>();
        row.SetActive(false);
        gui.m_recipeElementPrefab = row;
        gui.m_recipeIcon = Ui("RecipeIcon", gui.m_crafting).gameObject.AddComponent<Image>();
        gui.m_recipeName = Ui("RecipeName", gui.m_crafting).gameObject.AddComponent<Text>();
        gui.m_recipeDecription = Ui("RecipeDescription", gui.m_crafting).gameObject.AddComponent<Text>();
        root.SetActive(true);
    }

    private static RectTransform Ui(string name, Transform parent)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return (RectTransform)go.transform;
    }

    private static void Clear()
    {
        ZNet.instance = null;
        ZNetScene.instance = null;
        ObjectDB.instance = null;
        ZoneSystem.instance = null;
        Localization.instance = null;
        MessageHud.instance = null;
        InventoryGui.instance = null;
        Player.m_localPlayer = null;
        Player.s_players.Clear();
        Character.s_characters.Clear();
        StationExtension.s_all.Clear();
    }
}
