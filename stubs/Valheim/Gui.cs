// Plain stand-in of the game's texts and hud (Localization, MessageHud, InventoryGui with its crafting panel), written for this project.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

public partial class Localization
{
    public static Localization instance { get; internal set; }

    private static readonly string[] s_languages =
    {
        "English", "German", "Swedish", "French", "Italian", "Spanish", "Russian", "Polish", "Dutch",
        "Portuguese_Brazilian", "Chinese", "Japanese", "Korean", "Ukrainian"
    };

    // The game's own texts: English, German; other languages show the English text.
    private static readonly Dictionary<string, string[]> s_gameTexts = new Dictionary<string, string[]>
    {
        { "KEY_Use", new[] { "E", "E" } },
        { "msg_cantaddmore", new[] { "Can't add more", "Mehr geht nicht" } },
        { "msg_outof", new[] { "Out of", "Kein" } },
        { "msg_fireadding", new[] { "Adding $1", "$1 nachgelegt" } },
        { "piece_use", new[] { "Use", "Benutzen" } },
        { "hud_tame", new[] { "Tame", "Zahm" } },
        { "hud_tameness", new[] { "Taming", "Zähmung" } },
        { "hud_hungry", new[] { "Hungry", "Hungrig" } },
        { "piece_container_empty", new[] { "Empty", "Leer" } },
        { "piece_fermenter_add", new[] { "Add", "Hinzufügen" } },
        { "piece_fermenter_fermenting", new[] { "Fermenting", "Gärt" } },
        { "piece_fermenter_exposed", new[] { "Exposed", "Ungeschützt" } },
        { "piece_fermenter_ready", new[] { "Ready", "Fertig" } },
        { "piece_fermenter_tap", new[] { "Tap", "Abzapfen" } },
    };

    private static readonly Regex s_token = new Regex(@"\$([A-Za-z_][A-Za-z0-9_]*)");
    private string m_language = "English";
    private readonly Dictionary<string, string> m_translations = new Dictionary<string, string>();

    public List<string> GetLanguages() { return new List<string>(s_languages); }
    public string GetSelectedLanguage() { return m_language; }

    // Loads the texts of a language: the game's table and the names of its own prefabs.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool SetupLanguage(string language)
    {
        m_language = language;
        m_translations.Clear();
        foreach (KeyValuePair<string, string[]> kv in s_gameTexts) { m_translations[kv.Key] = kv.Value[language == "German" ? 1 : 0]; }
        foreach (KeyValuePair<string, string> kv in VanillaPrefabs.Names) { m_translations[kv.Key] = kv.Value; }
        return true;
    }

    public void AddWord(string key, string text) { m_translations[key] = text; }

    // A word without its "$"; an unknown word comes back in brackets.
    public string Translate(string word)
    {
        string text;
        return m_translations.TryGetValue(word, out text) ? text : "[" + word + "]";
    }

    public string Localize(string text)
    {
        return text == null ? null : s_token.Replace(text, m => Translate(m.Groups[1].Value));
    }

    // "$1", "$2"... in the text take the (localized) words.
    public string Localize(string text, params string[] words)
    {
        text = Localize(text);
        for (int i = 0; i < words.Length; i++) { text = text.Replace("$" + (i + 1), Localize(words[i])); }
        return text;
    }
}

public partial class MessageHud : MonoBehaviour
{
    public enum MessageType { Center = 2 }

    public static MessageHud instance { get; internal set; }
    // The texts shown, in order.
    public readonly List<string> m_messages = new List<string>();

    private void Awake() { instance = this; }

    /// <summary>
    /// The message type, amount and icon are ignored here, and nothing appears on screen: the text,
    /// localized when a Localization instance exists, is only appended to m_messages. The game's
    /// hud displays the message instead.
    /// </summary>
    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null)
    {
        m_messages.Add(Localization.instance != null ? Localization.instance.Localize(text) : text);
    }
}

// The crafting panel: the recipes of the current station as rows, the selected one in the recipe panel.
public partial class InventoryGui : MonoBehaviour
{
    public partial struct RecipeDataPair
    {
        public RecipeDataPair(Recipe recipe, GameObject element) { Recipe = recipe; InterfaceElement = element; }
        public Recipe Recipe { get; }
        public GameObject InterfaceElement { get; }
    }

    public static InventoryGui instance { get; internal set; }
    public RectTransform m_crafting;
    public Button m_tabCraft;
    public Button m_tabUpgrade;
    public GameObject m_recipeElementPrefab;
    public RectTransform m_recipeListRoot;
    public float m_recipeListSpace = 32f;
    public Image m_recipeIcon;
    public Text m_recipeName;
    public Text m_recipeDecription;
    private float m_recipeListBaseSize;
    private float m_craftDuration = 2f;
    private float m_craftTimer = -1f;
    private bool m_visible;
    private List<RecipeDataPair> m_availableRecipes;
    private RecipeDataPair m_selectedRecipe;

    private void Awake()
    {
        instance = this;
        m_availableRecipes = new List<RecipeDataPair>();
        m_recipeListBaseSize = m_recipeListRoot.rect.height;
    }

    private void Update()
    {
        if (m_visible && Player.m_localPlayer != null) { UpdateRecipe(Player.m_localPlayer, Time.deltaTime); }
    }

    // The open tab's button is not interactable; a click on the other one switches.
    public bool InCraftTab() { return !m_tabCraft.interactable; }

    public void OnTabCraftPressed() { SetTab(true); }
    public void OnTabUpgradePressed() { SetTab(false); }

    private void SetTab(bool craft)
    {
        m_tabCraft.interactable = !craft;
        m_tabUpgrade.interactable = craft;
        UpdateCraftingPanel();
    }

    public void Show()
    {
        m_visible = true;
        UpdateCraftingPanel(true);
    }

    // The known enabled recipes made at the player's current station (of a high enough level); the upgrade tab
    // lists items to upgrade, and the stand-in's items have one quality level only, so it stays empty.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateCraftingPanel(bool focusView = false)
    {
        Player player = Player.m_localPlayer;
        if (player == null || ObjectDB.instance == null) { return; }
        CraftingStation station = player.GetCurrentCraftingStation();
        player.UpdateKnownRecipesList();
        List<Recipe> recipes = new List<Recipe>();
        foreach (Recipe r in ObjectDB.instance.m_recipes)
        {
            if (InCraftTab() && r != null && r.m_enabled && r.m_item != null && player.IsRecipeKnown(r.m_item.m_itemData.m_shared.m_name) && station != null && r.m_craftingStation != null
                && r.m_craftingStation.m_name == station.m_name && station.GetLevel() >= r.m_minStationLevel)
            {
                recipes.Add(r);
            }
        }
        UpdateRecipeList(recipes);
        UpdateRecipe(player, 0f);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateRecipeList(List<Recipe> recipes)
    {
        foreach (RecipeDataPair old in m_availableRecipes) { Destroy(old.InterfaceElement); }
        m_availableRecipes.Clear();
        foreach (Recipe r in recipes)
        {
            GameObject element = Instantiate(m_recipeElementPrefab, m_recipeListRoot);
            element.SetActive(true);
            ((RectTransform)element.transform).anchoredPosition = new Vector2(0f, -m_availableRecipes.Count * m_recipeListSpace);
            element.transform.Find("name").GetComponent<Text>().text = Localization.instance.Localize(r.m_item.m_itemData.m_shared.m_name);
            element.transform.Find("icon").GetComponent<Image>().sprite = r.m_item.m_itemData.GetIcon();
            RecipeDataPair pair = new RecipeDataPair(r, element);
            element.GetComponent<Button>().onClick.AddListener(() => { m_selectedRecipe = pair; UpdateRecipe(Player.m_localPlayer, 0f); });
            m_availableRecipes.Add(pair);
        }
        m_recipeListRoot.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Max(m_recipeListBaseSize, m_availableRecipes.Count * m_recipeListSpace));
    }

    // Shows the selected recipe's name, description and icon; an empty panel without a selection.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateRecipe(Player player, float dt)
    {
        Recipe r = m_selectedRecipe.Recipe;
        // A running craft counts up to the craft duration, then the item is made.
        if (m_craftTimer >= 0f) { m_craftTimer += dt; if (m_craftTimer > m_craftDuration) { m_craftTimer = -1f; DoCrafting(player); } }
        foreach (RecipeDataPair p in m_availableRecipes)
        {
            Transform sel = p.InterfaceElement != null ? p.InterfaceElement.transform.Find("selected") : null;
            if (sel != null) { sel.gameObject.SetActive(r != null && p.Recipe == r); }
        }
        ItemDrop.ItemData.SharedData s = r != null ? r.m_item.m_itemData.m_shared : null;
        m_recipeName.text = s != null ? Localization.instance.Localize(s.m_name) : "";
        m_recipeDecription.text = s != null ? Localization.instance.Localize(s.m_description) : "";
        m_recipeIcon.sprite = r != null ? r.m_item.m_itemData.GetIcon() : null;
        m_recipeIcon.enabled = r != null;
    }
}
