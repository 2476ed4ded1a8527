// Replacement of the Jotunn library's entities (custom items, recipes, pieces, status effects, prefabs, texts), written for this project.
using System.Collections.Generic;
using Jotunn.Configs;
using Jotunn.Extensions;
using Jotunn.Managers;
using UnityEngine;

namespace Jotunn.Entities
{
    public class CustomItem
    {
        public GameObject ItemPrefab { get; }
        public ItemDrop ItemDrop { get; }

        /// <summary>
        /// fixReference is ignored here and in the other entity constructors; in Jotunn it asks for
        /// the prefab's mock references to be swapped for the game's real objects.
        /// </summary>
        public CustomItem(GameObject itemPrefab, bool fixReference)
        {
            ItemPrefab = itemPrefab;
            ItemDrop = itemPrefab != null ? itemPrefab.GetComponent<ItemDrop>() : null;
        }
    }

    public class CustomPrefab
    {
        public GameObject Prefab { get; }

        public CustomPrefab(GameObject prefab, bool fixReference) { Prefab = prefab; }
    }

    public class CustomStatusEffect
    {
        public StatusEffect StatusEffect { get; }

        public CustomStatusEffect(StatusEffect statusEffect, bool fixReference) { StatusEffect = statusEffect; }
    }

    public class CustomPiece
    {
        public GameObject PiecePrefab { get; }
        public Piece Piece { get; }
        public string PieceTable { get; }
        internal PieceConfig Config { get; }

        public CustomPiece(GameObject piecePrefab, bool fixReference, PieceConfig pieceConfig)
        {
            PiecePrefab = piecePrefab;
            Piece = piecePrefab != null ? piecePrefab.GetComponent<Piece>() : null;
            PieceTable = pieceConfig != null ? pieceConfig.PieceTable : null;
            Config = pieceConfig;
        }
    }

    // The game's recipe is made from the config once the game holds the items and stations it names.
    public class CustomRecipe
    {
        public Recipe Recipe { get; private set; }
        private readonly RecipeConfig m_config;

        public CustomRecipe(RecipeConfig config) { m_config = config; }

        internal Recipe Resolve()
        {
            if (Recipe != null || m_config == null) { return Recipe; }
            GameObject item = PrefabManager.Instance.GetPrefab(m_config.Item);
            ItemDrop drop = item != null ? item.GetComponent<ItemDrop>() : null;
            if (drop == null)
            {
                Debug.LogWarning("[Jotunn] Recipe " + m_config.Name + ": item " + m_config.Item + " not found");
                return null;
            }
            Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
            recipe.name = string.IsNullOrEmpty(m_config.Name) ? "Recipe_" + m_config.Item : m_config.Name;
            recipe.m_item = drop;
            recipe.m_amount = m_config.Amount;
            recipe.m_enabled = m_config.Enabled;
            recipe.m_minStationLevel = m_config.MinStationLevel;
            if (!string.IsNullOrEmpty(m_config.CraftingStation))
            {
                GameObject station = PrefabManager.Instance.GetPrefab(m_config.CraftingStation);
                recipe.m_craftingStation = station != null ? station.GetComponent<CraftingStation>() : null;
                if (recipe.m_craftingStation == null) { Debug.LogWarning("[Jotunn] Recipe " + recipe.name + ": station " + m_config.CraftingStation + " not found"); }
            }
            recipe.m_resources = m_config.Requirements.ToRequirements(recipe.name);
            Recipe = recipe;
            return recipe;
        }
    }

    // Texts per language; the game shows those of its current language.
    public class CustomLocalization
    {
        private readonly Dictionary<string, Dictionary<string, string>> m_translations = new Dictionary<string, Dictionary<string, string>>();

        public CustomLocalization(object sourceMod = null) { }

        public void AddTranslation(ref string language, Dictionary<string, string> translations)
        {
            Dictionary<string, string> have;
            if (!m_translations.TryGetValue(language, out have)) { m_translations[language] = have = new Dictionary<string, string>(); }
            foreach (KeyValuePair<string, string> kv in translations) { have[kv.Key] = kv.Value; }
        }

        public Dictionary<string, string> GetTranslations(string language)
        {
            Dictionary<string, string> have;
            return m_translations.TryGetValue(language, out have) ? have : null;
        }
    }
}
