// Replacement of the Jotunn library's managers (prefabs, items, pieces, texts), written for this project.
using System;
using System.Collections.Generic;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Utils;
using UnityEngine;

namespace Jotunn.Managers
{
    public class PrefabManager
    {
        private static PrefabManager s_instance;
        public static PrefabManager Instance { get { return s_instance ?? (s_instance = new PrefabManager()); } }
        public static event Action OnVanillaPrefabsAvailable;

        internal readonly Dictionary<string, GameObject> Prefabs = new Dictionary<string, GameObject>();
        private GameObject m_container;
        private ZNetScene m_scene;

        static PrefabManager() { GameHooks.Install(); }

        // Custom prefabs first, then the game's scene and item database.
        public GameObject GetPrefab(string name)
        {
            GameObject go;
            if (name != null && Prefabs.TryGetValue(name, out go) && go != null) { return go; }
            go = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(name) : null;
            if (go == null && ObjectDB.instance != null) { go = ObjectDB.instance.GetItemPrefab(name); }
            return go;
        }

        // An inert copy under Jotunn's inactive container, with the new name.
        public GameObject CreateClonedPrefab(string name, string baseName) { return CreateClonedPrefab(name, GetPrefab(baseName)); }

        public GameObject CreateClonedPrefab(string name, GameObject prefab)
        {
            if (prefab == null) { return null; }
            GameObject clone = UnityEngine.Object.Instantiate(prefab, Container(), false);
            clone.name = name;
            return clone;
        }

        public GameObject CreateEmptyPrefab(string name, bool addZNetView = true)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(Container(), false);
            if (addZNetView) { go.AddComponent<ZNetView>(); }
            return go;
        }

        public void AddPrefab(GameObject prefab) { AddPrefab(new CustomPrefab(prefab, false)); }

        public void AddPrefab(CustomPrefab prefab)
        {
            if (prefab == null || prefab.Prefab == null) { return; }
            // In this stub, a second prefab with the same name replaces the first in Prefabs.
            // Jotunn instead keeps the first prefab and logs a warning.
            Prefabs[prefab.Prefab.name] = prefab.Prefab;
            if (m_scene != null && m_scene == ZNetScene.instance) { Register(m_scene, prefab.Prefab); }
        }

        private Transform Container()
        {
            if (m_container == null)
            {
                m_container = new GameObject("_JotunnPrefabContainer");
                m_container.SetActive(false);
            }
            return m_container.transform;
        }

        private static void Register(ZNetScene scene, GameObject go)
        {
            if (scene.GetPrefab(go.name) == null) { (go.GetComponent<ZNetView>() != null ? scene.m_prefabs : scene.m_nonNetViewPrefabs).Add(go); }
        }

        // After the game's ZNetScene.Awake: the plugins add their content, then it goes into the scene.
        internal void OnSceneAwake(ZNetScene scene)
        {
            OnVanillaPrefabsAvailable.SafeInvoke("OnVanillaPrefabsAvailable");
            m_scene = scene;
            foreach (GameObject go in Prefabs.Values) { if (go != null) { Register(scene, go); } }
        }

        internal static void Reset()
        {
            s_instance = null;
            OnVanillaPrefabsAvailable = null;
        }
    }

    public class ItemManager
    {
        private static ItemManager s_instance;
        public static ItemManager Instance { get { return s_instance ?? (s_instance = new ItemManager()); } }
        public static event Action OnItemsRegistered;

        internal readonly List<CustomItem> Items = new List<CustomItem>();
        internal readonly List<CustomRecipe> Recipes = new List<CustomRecipe>();
        internal readonly List<CustomStatusEffect> StatusEffects = new List<CustomStatusEffect>();
        private ObjectDB m_db;

        static ItemManager() { GameHooks.Install(); }

        private bool Ready { get { return m_db != null && m_db == ObjectDB.instance; } }

        public bool AddItem(CustomItem item)
        {
            if (item == null || item.ItemDrop == null) { return false; }
            // This stub adds an item without checking whether that same item was already added.
            // Jotunn refuses such a duplicate, logs a warning and returns false.
            Items.Add(item);
            PrefabManager.Instance.AddPrefab(item.ItemPrefab);
            if (Ready) { Register(m_db, item); }
            return true;
        }

        public bool AddRecipe(CustomRecipe recipe)
        {
            if (recipe == null) { return false; }
            Recipes.Add(recipe);
            if (Ready) { Register(m_db, recipe); }
            return true;
        }

        public bool AddStatusEffect(CustomStatusEffect statusEffect)
        {
            if (statusEffect == null || statusEffect.StatusEffect == null) { return false; }
            StatusEffects.Add(statusEffect);
            if (Ready) { Register(m_db, statusEffect); }
            return true;
        }

        private static void Register(ObjectDB db, CustomItem item)
        {
            if (db.GetItemPrefab(item.ItemPrefab.name) == null) { db.m_items.Add(item.ItemPrefab); }
        }

        private static void Register(ObjectDB db, CustomStatusEffect se)
        {
            if (!db.m_StatusEffects.Contains(se.StatusEffect)) { db.m_StatusEffects.Add(se.StatusEffect); }
        }

        private static void Register(ObjectDB db, CustomRecipe recipe)
        {
            Recipe r = recipe.Resolve();
            if (r != null && !db.m_recipes.Contains(r)) { db.m_recipes.Add(r); }
        }

        // After the game's ObjectDB.Awake: items, status effects, recipes, pieces, then the event.
        internal void OnObjectDBAwake(ObjectDB db)
        {
            m_db = db;
            foreach (CustomItem item in Items) { Register(db, item); }
            foreach (CustomStatusEffect se in StatusEffects) { Register(db, se); }
            foreach (CustomRecipe recipe in Recipes) { Register(db, recipe); }
            PieceManager.Instance.RegisterAll();
            OnItemsRegistered.SafeInvoke("OnItemsRegistered");
        }

        internal static void Reset()
        {
            s_instance = null;
            OnItemsRegistered = null;
        }
    }

    public class PieceManager
    {
        private static PieceManager s_instance;
        public static PieceManager Instance { get { return s_instance ?? (s_instance = new PieceManager()); } }

        internal readonly List<CustomPiece> Pieces = new List<CustomPiece>();
        private bool m_registered;

        static PieceManager() { GameHooks.Install(); }

        public bool AddPiece(CustomPiece piece)
        {
            if (piece == null || piece.Piece == null) { return false; }
            Pieces.Add(piece);
            PrefabManager.Instance.AddPrefab(piece.PiecePrefab);
            if (m_registered) { Register(piece); }
            return true;
        }

        // A build table by name: a prefab of that name, or the table an item builds with.
        public PieceTable GetPieceTable(string name)
        {
            GameObject go = PrefabManager.Instance.GetPrefab(name);
            PieceTable table = go != null ? go.GetComponent<PieceTable>() : null;
            if (table == null && ObjectDB.instance != null)
            {
                foreach (GameObject item in ObjectDB.instance.m_items)
                {
                    ItemDrop drop = item != null ? item.GetComponent<ItemDrop>() : null;
                    PieceTable t = drop != null ? drop.m_itemData.m_shared.m_buildPieces : null;
                    if (t != null && t.gameObject.name == name) { return t; }
                }
            }
            return table;
        }

        private void Register(CustomPiece piece)
        {
            PieceTable table = GetPieceTable(piece.PieceTable);
            if (table == null)
            {
                Debug.LogWarning("[Jotunn] Piece " + piece.PiecePrefab.name + ": piece table " + piece.PieceTable + " not found");
                return;
            }
            if (piece.Config != null)
            {
                piece.Piece.m_resources = piece.Config.Requirements.ToRequirements(piece.PiecePrefab.name);
                Piece.PieceCategory category;
                // A category name that is not a member of Piece.PieceCategory is silently ignored
                // in this stub, so the piece keeps its own category. Jotunn instead adds such a
                // name as a new build category.
                if (!string.IsNullOrEmpty(piece.Config.Category) && Enum.TryParse(piece.Config.Category, out category)) { piece.Piece.m_category = category; }
            }
            if (!table.m_pieces.Contains(piece.PiecePrefab)) { table.m_pieces.Add(piece.PiecePrefab); }
        }

        internal void RegisterAll()
        {
            m_registered = true;
            foreach (CustomPiece piece in Pieces) { Register(piece); }
        }

        internal static void Reset() { s_instance = null; }
    }

    public class LocalizationManager
    {
        private static LocalizationManager s_instance;
        public static LocalizationManager Instance { get { return s_instance ?? (s_instance = new LocalizationManager()); } }

        internal readonly List<CustomLocalization> Localizations = new List<CustomLocalization>();

        static LocalizationManager() { GameHooks.Install(); }

        public void AddLocalization(CustomLocalization localization)
        {
            if (localization == null) { return; }
            Localizations.Add(localization);
            if (Localization.instance != null) { Apply(Localization.instance, localization); }
        }

        // The English texts, overwritten by those of the game's current language.
        private static void Apply(Localization game, CustomLocalization localization)
        {
            foreach (string language in new[] { "English", game.GetSelectedLanguage() })
            {
                Dictionary<string, string> texts = localization.GetTranslations(language);
                if (texts == null) { continue; }
                foreach (KeyValuePair<string, string> kv in texts) { game.AddWord(kv.Key.TrimStart('$'), kv.Value); }
            }
        }

        internal void OnLanguageSetup(Localization game)
        {
            foreach (CustomLocalization localization in Localizations) { Apply(game, localization); }
        }

        internal static void Reset() { s_instance = null; }
    }
}
