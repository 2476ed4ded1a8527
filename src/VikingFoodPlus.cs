/*
 * Builds the plugin's configuration and sets up its animal feeds and drinks. The feed settings are
 * copied into the static FeedRules and copied again whenever any entry in the config file changes.
 * ApplyFeedPatches and ApplyDrinkStatics share one lazily created Harmony instance and patch each
 * nested class of FeedPatches or DrinkPatches separately, so one failing class only logs a
 * warning. RegisterFeeds makes an item and a cauldron recipe for each enabled feed, then adds an
 * AnimalFeed component and the feed items to each listed animal's consumables. The feed and drink
 * dictionaries filled by the Bind methods must exist before registration and translation look them
 * up by Id.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Text.RegularExpressions;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace VikingFoodPlus
{
    [BepInPlugin(Guid, "Viking Feast", "2.0.0")]
    [BepInDependency(Jotunn.Main.ModGuid)]
    public partial class VikingFoodPlus : BaseUnityPlugin
    {
        /// <summary>
        /// Serves as both the plugin id in BepInPlugin and the Harmony id used by both patch
        /// methods.
        /// </summary>
        public const string Guid = "de.vikingfoodplus.mod";
        /// <summary>
        /// Every feed recipe built in RegisterFeed uses this station as its CraftingStation.
        /// </summary>
        private const string Station = "VFP_RuneCauldron";

        private ConfigEntry<bool> enabledMod;
        private ConfigEntry<string> distilleryCost;
        private ConfigEntry<bool> integratedFire;
        private ConfigEntry<bool> fireInfinite;
        private ConfigEntry<float> fireHeightOffset;
        private const float ExtensionScale = 1f;
        private const float ExtensionDistance = 10f;


        // --- sections -----------------------------------------------------
        internal const string SecGeneral = "1 - General";
        /// <summary>
        /// The numeric prefixes make the section names sort in the intended order.
        /// </summary>
        internal const string SecFood = "2 - Food";
        internal const string SecDrinks = "3 - Drinks";
        internal const string SecSecret = "4 - Secret Recipes";
        internal const string SecSeasonal = "5 - Seasonal";
        internal const string SecFeed = "6 - Animal Feed";

        // --- food ---------------------------------------------------------
        private ConfigEntry<bool> foodBuffs;
        private ConfigEntry<float> cookTime;
        private ConfigEntry<bool> fireSmoke;
        private ConfigEntry<bool> feastsEnabled;
        private ConfigEntry<string> feastStation;
        private ConfigEntry<string> cookingStation;
        private ConfigEntry<bool> seasonalEnabled;
        private ConfigEntry<bool> seasonalAlways;
        private ConfigEntry<string> language;

        private const bool FoodModels = true;
        private const float DishWidth = 0.48f;
        private const float FeastWidth = 0.8f;

        // --- feasts ---------
        private const float BuffDuration = 600f; // 10 minutes

        // --- animal feed --------------------------------------------------
        private ConfigEntry<bool> feedEnabled;
        private ConfigEntry<bool> feedGlow;
        private ConfigEntry<bool> feedTameCalm;
        private ConfigEntry<float> feedDuration;
        private ConfigEntry<float> feedTameSpeed;
        private ConfigEntry<float> feedBreedSpeed;
        private ConfigEntry<float> feedStarChance;
        private ConfigEntry<float> feedDamageBonus;
        private ConfigEntry<float> feedArmor;
        private ConfigEntry<float> feedFireReduction;
        private ConfigEntry<float> feedHeal;
        private ConfigEntry<int> feedMaxStars;

        /// <summary>
        /// Must run before RegisterFeeds and AddFeedTranslations, because both look up feedOn,
        /// feedIng and feedPortions by feed Id, and a missing key would throw. Each global value
        /// has an acceptable range, so BepInEx keeps it inside those bounds, for example Duration
        /// between 60 and 14400 seconds.
        /// </summary>
        private void BindFeedConfig()
        {
            feedEnabled = Config.Bind(SecFeed, "Enabled", true, "Tierfutter am Runenkessel (Gruppe Tierfutter) fuer Eber, Wolf, Lox, Asksvin und Huhn. Neustart noetig.");
            feedGlow = Config.Bind(SecFeed, "Glow", true, "Gefuetterte Tiere leuchten in der Farbe ihres Futters (bei 2 Futtern abwechselnd). false = kein Leuchten. Sofort wirksam.");
            feedDuration = Config.Bind(SecFeed, "Duration", 1800f, new ConfigDescription("Wirkungsdauer eines Futters in Sekunden (Spielzeit). Sofort wirksam fuer neues Futter.", new AcceptableValueRange<float>(60f, 14400f)));
            feedTameSpeed = Config.Bind(SecFeed, "TamingSpeed", 2f, new ConfigDescription("Zähmkraut: so viel schneller werden Wildtiere zahm (2 = doppelt so schnell). Sofort wirksam.", new AcceptableValueRange<float>(1f, 10f)));
            feedTameCalm = Config.Bind(SecFeed, "TamingCalm", true, "Zähmkraut: wilde Tiere werden nicht verängstigt (Zaehmen laeuft weiter) und greifen Spieler nicht an. Wer das Tier schlaegt, hebt das fuer 10 Sekunden auf. Sofort wirksam.");
            feedBreedSpeed = Config.Bind(SecFeed, "BreedingSpeed", 2f, new ConfigDescription("Freyas Lockfutter: Paarungschance mal diesen Wert, Tragzeit geteilt durch diesen Wert. Sofort wirksam.", new AcceptableValueRange<float>(1f, 10f)));
            feedStarChance = Config.Bind(SecFeed, "StarChance", 0.25f, new ConfigDescription("Nornensegen: Chance, dass ein Junges einen Stern mehr hat (0.25 = 25 %). Sofort wirksam.", new AcceptableValueRange<float>(0f, 1f)));
            feedMaxStars = Config.Bind(SecFeed, "MaxStars", 2, new ConfigDescription("Nornensegen: hoechstens so viele Sterne (Valheim: 2). Sofort wirksam.", new AcceptableValueRange<int>(1, 5)));
            feedDamageBonus = Config.Bind(SecFeed, "DamageBonus", 0.25f, new ConfigDescription("Fenrirs Biss: zusaetzlicher Schaden des Tiers (0.25 = +25 %). Sofort wirksam.", new AcceptableValueRange<float>(0f, 2f)));
            feedArmor = Config.Bind(SecFeed, "DamageReduction", 0.25f, new ConfigDescription("Panzerkorn: weniger erlittener Schaden (0.25 = -25 %). Sofort wirksam.", new AcceptableValueRange<float>(0f, 0.9f)));
            feedFireReduction = Config.Bind(SecFeed, "FireReduction", 0.5f, new ConfigDescription("Glutpanzer: weniger Feuerschaden (0.5 = halbiert). Sofort wirksam.", new AcceptableValueRange<float>(0f, 1f)));
            feedHeal = Config.Bind(SecFeed, "HealPercent", 0.02f, new ConfigDescription("Glutpanzer: Heilung alle 5 Sekunden in Anteilen der maximalen Gesundheit (0.02 = 2 %). Sofort wirksam.", new AcceptableValueRange<float>(0f, 0.25f)));

            // Each FeedSpec gets its own "Feed - Id" section with three entries. The dictionaries
            // are keyed by Id, so all later lookups depend on the same Id string.
            foreach (FeedSpec f in Feeds)
            {
                string sec = "Feed - " + f.Id;
                feedOn[f.Id] = Config.Bind(sec, "Enabled", true, "Dieses Futter an/aus. Neustart noetig.");
                feedIng[f.Id] = Config.Bind(sec, "Ingredients", f.Ingredients, "Prefab:Anzahl kommagetrennt. Neustart noetig.");
                feedPortions[f.Id] = Config.Bind(sec, "Portions", 2, new ConfigDescription("Hergestellte Menge. Neustart noetig.", new AcceptableValueRange<int>(1, 10)));
            }
            // This first sync fills FeedRules before any patch or translation reads it. The
            // handler below only fires on later changes.
            SyncFeedRules();
            // ConfigFile.SettingChanged fires for every entry in the file, not only the feed ones.
            // All FeedRules are copied again on any change, which is how the settings marked as
            // taking effect at once become live.
            Config.SettingChanged += delegate { SyncFeedRules(); };
        }

        private void SyncFeedRules()
        {
            FeedRules.Glow = feedGlow.Value;
            FeedRules.Duration = feedDuration.Value;
            FeedRules.TameSpeed = feedTameSpeed.Value;
            FeedRules.TamingCalm = feedTameCalm.Value;
            FeedRules.BreedSpeed = feedBreedSpeed.Value;
            FeedRules.StarChance = feedStarChance.Value;
            // A creature's level is its star count plus one, so MaxStars 2 stores MaxLevel 3.
            FeedRules.MaxLevel = feedMaxStars.Value + 1;
            FeedRules.DamageBonus = feedDamageBonus.Value;
            FeedRules.Armor = feedArmor.Value;
            FeedRules.FireReduction = feedFireReduction.Value;
            FeedRules.HealPercent = feedHeal.Value;
        }

        /// <summary>
        /// The inner try isolates each nested patch class so one failing class does not stop the
        /// others. The outer try catches errors from creating Harmony or from the reflection
        /// itself.
        /// </summary>
        private void ApplyFeedPatches()
        {
            try
            {
                // ApplyDrinkStatics uses the same null check, so whichever of the two runs first
                // creates the shared instance.
                if (harmony == null) { harmony = new Harmony(Guid); }
                foreach (Type t in typeof(FeedPatches).GetNestedTypes(BindingFlags.NonPublic | BindingFlags.Public))
                {
                    try { harmony.CreateClassProcessor(t).Patch(); }
                    catch (Exception e) { Logger.LogWarning("Tierfutter-Patch " + t.Name + " nicht aktiv: " + e.Message); }
                }
            }
            catch (Exception e) { Logger.LogError("Tierfutter-Patches: " + e); }
        }

        /// <summary>
        /// Only enabled feeds are built. If one throws, for example on a bad ingredient string,
        /// only that feed is skipped. The ItemDrops that were built are then added to each animal
        /// prefab named in FeedAnimals.
        /// </summary>
        private void RegisterFeeds()
        {
            List<ItemDrop> added = new List<ItemDrop>();
            foreach (FeedSpec f in Feeds)
            {
                if (!feedOn[f.Id].Value) { continue; }
                try
                {
                    ItemDrop d = RegisterFeed(f);
                    if (d != null) { added.Add(d); }
                }
                catch (Exception e) { Logger.LogWarning("Tierfutter " + f.Id + " übersprungen: " + e.Message); }
            }
            // When every feed is disabled or fails, no animal prefab gets an AnimalFeed component
            // or new consumables.
            if (added.Count == 0) { return; }
            foreach (string animal in FeedAnimals)
            {
                GameObject prefab = PrefabManager.Instance.GetPrefab(animal);
                if (prefab == null) { Logger.LogWarning("Tierfutter: Tier " + animal + " nicht gefunden"); continue; }
                // The check prevents a second AnimalFeed component if registration runs again on
                // the same prefab.
                if (prefab.GetComponent<AnimalFeed>() == null) { prefab.AddComponent<AnimalFeed>(); }
                MonsterAI ai = prefab.GetComponent<MonsterAI>();
                // Animals without a MonsterAI, or with a null consume list, still get the
                // AnimalFeed component but no consumable entries.
                if (ai != null && ai.m_consumeItems != null)
                {
                    foreach (ItemDrop d in added)
                    {
                        // The Contains check keeps the consume list free of duplicates.
                        if (!ai.m_consumeItems.Contains(d)) { ai.m_consumeItems.Add(d); }
                    }
                }
            }
            Logger.LogInfo("Tierfutter: " + added.Count + " Futter für " + string.Join(", ", FeedAnimals) + " registriert.");
        }

        /// <summary>
        /// Parses the configured ingredients, clones a template item, strips its food values, gives
        /// it an icon and a model or tint, and registers it with a recipe. Any exception here makes
        /// RegisterFeeds skip this feed.
        /// </summary>
        private ItemDrop RegisterFeed(FeedSpec f)
        {
            List<RequirementConfig> req = new List<RequirementConfig>();
            // Each comma-separated entry must be Prefab:Count. For example, "A:4, B:1" becomes two
            // requirements, and the Trim removes the space after the comma. An empty value splits
            // into one empty entry, which then throws as invalid.
            foreach (string entry in feedIng[f.Id].Value.Split(','))
            {
                string[] parts = entry.Trim().Split(':');
                int amount;
                if (parts.Length != 2 || !int.TryParse(parts[1], out amount)) { throw new Exception("Ungueltige Zutat " + entry); }
                // An unknown prefab name throws instead of adding a requirement for it.
                if (PrefabManager.Instance.GetPrefab(parts[0]) == null) { throw new Exception("Zutat fehlt: " + parts[0]); }
                req.Add(new RequirementConfig(parts[0], amount, 0, true));
            }

            string prefabName = "VFP_Feed_" + f.Id;
            // Clones QueensJam when that prefab exists, and BarleyFlour otherwise.
            string cookingPrefab = PrefabManager.Instance.GetPrefab("QueensJam") != null ? "QueensJam" : "BarleyFlour";
            GameObject drop = PrefabManager.Instance.CreateClonedPrefab(prefabName, cookingPrefab);
            if (drop == null) { throw new Exception("Vorlage " + cookingPrefab + " fehlt"); }
            ItemDrop item = drop.GetComponent<ItemDrop>();
            ItemDrop.ItemData.SharedData s = item.m_itemData.m_shared;
            // The name and description are localization tokens; AddFeedTranslations supplies the
            // text for Key and Key_desc.
            s.m_name = "$" + f.Key;
            s.m_description = "$" + f.Key + "_desc";
            // Zeroing the food values and removing the consume effect means the item carries no
            // player food stats.
            s.m_food = 0f; s.m_foodStamina = 0f; s.m_foodEitr = 0f; s.m_foodRegen = 0f;
            s.m_consumeStatusEffect = null;
            s.m_maxStackSize = 20;
            s.m_weight = 0.5f;
            Sprite iconSprite = LoadSprite("Feed_" + f.Id);
            if (iconSprite != null) { s.m_icons = new[] { iconSprite }; }
            // Points the drop prefab at the clone, so a dropped feed spawns as the feed and not as
            // the template item.
            item.m_itemData.m_dropPrefab = drop;
            string modelName = "VFP_Feed_" + f.Id;
            bool modeled = false;
            // A model is only tried when a matching embedded .obj resource exists. If it is
            // missing or loading fails, the item is tinted instead, with the Lerp at 0.7 giving a
            // colour 70 % of the way from white to the feed's glow colour.
            if (typeof(VikingFoodPlus).Assembly.GetManifestResourceStream("VikingFoodPlus.Models." + modelName + ".obj") != null)
            {
                try { ApplyDishModel(drop, modelName); modeled = true; }
                catch (Exception e) { Logger.LogWarning("Modell " + modelName + ": " + e.Message); }
            }
            if (!modeled) { TintModel(drop, Color.Lerp(Color.white, f.Glow, 0.7f)); }

            CustomItem customItem = new CustomItem(drop, true);
            ItemManager.Instance.AddItem(customItem);
            // The recipe needs station level f.Level and makes the configured Portions, 1 to 10
            // per craft.
            ItemManager.Instance.AddRecipe(new CustomRecipe(new RecipeConfig
            {
                Name = "Recipe_" + prefabName,
                Item = prefabName,
                CraftingStation = Station,
                MinStationLevel = f.Level,
                Amount = feedPortions[f.Id].Value,
                Requirements = req.ToArray()
            }));
            // Registers the spec under the item's shared name token, so the spec can be found from
            // the item's m_name.
            FeedRules.ByName[s.m_name] = f;
            return item;
        }

        /// <summary>
        /// The effect texts use FeedRules values at the moment this runs, so later setting changes
        /// do not update the descriptions. The effect dictionaries are indexed by f.Id, so a feed
        /// Id outside the six listed keys would throw KeyNotFoundException.
        /// </summary>
        private void AddFeedTranslations(Dictionary<string, string> de, Dictionary<string, string> en)
        {
            de["vfp_group_feed"] = "Tierfutter"; en["vfp_group_feed"] = "Animal feed";
            de["vfp_feed_given"] = "Gefüttert:"; en["vfp_feed_given"] = "Fed:";
            de["vfp_feed_notarget"] = "Schau ein Tier an, um es zu füttern."; en["vfp_feed_notarget"] = "Look at an animal to feed it.";
            de["vfp_feed_wrong"] = "Dieses Tier frisst kein Tierfutter."; en["vfp_feed_wrong"] = "This animal does not eat animal feed.";
            de["vfp_feed_star"] = "Der Nornensegen wirkt: ein Junges mit einem Stern mehr!"; en["vfp_feed_star"] = "The Norns' blessing works: an offspring with one more star!";
            CultureInfo inv = CultureInfo.InvariantCulture;
            // Mathf.RoundToInt rounds halves to even. A Duration of 1800 gives 30 minutes, and 90
            // seconds gives 1.5, which rounds to 2.
            int minutes = Mathf.RoundToInt(FeedRules.Duration / 60f);
            // Fractions become whole percentages, so a DamageBonus of 0.25 shows as "25".
            // InvariantCulture keeps the digits free of locale-specific formatting.
            string dmg = Mathf.RoundToInt(FeedRules.DamageBonus * 100f).ToString(inv), armor = Mathf.RoundToInt(FeedRules.Armor * 100f).ToString(inv), star = Mathf.RoundToInt(FeedRules.StarChance * 100f).ToString(inv);
            string fire = Mathf.RoundToInt(FeedRules.FireReduction * 100f).ToString(inv);
            // The "0.#" format drops a trailing zero, so 2 shows as "2" and 2.5 as "2.5".
            string t = FeedRules.TameSpeed.ToString("0.#", inv), b = FeedRules.BreedSpeed.ToString("0.#", inv);
            Dictionary<string, string> effectDe = new Dictionary<string, string>
            {
                { "TamingHerb", "Wildtiere werden " + t + "-mal so schnell zahm" + (FeedRules.TamingCalm ? ", bleiben ruhig und greifen nicht an." : ".") },
                { "FreyaLure", "Zahme Tiere paaren sich schneller (Chance x" + b + ", Tragzeit /" + b + ")." },
                { "NornBlessing", star + " % Chance, dass ein Junges einen Stern mehr hat." },
                { "FenrirBite", "+" + dmg + " % Schaden." },
                { "ArmorGrain", armor + " % weniger Schaden." },
                { "EmberShell", fire + " % weniger Feuerschaden und langsame Heilung." }
            };
            Dictionary<string, string> effectEn = new Dictionary<string, string>
            {
                { "TamingHerb", "Wild animals tame " + t + " times as fast" + (FeedRules.TamingCalm ? ", stay calm and do not attack." : ".") },
                { "FreyaLure", "Tamed animals breed faster (chance x" + b + ", pregnancy /" + b + ")." },
                { "NornBlessing", star + "% chance that an offspring has one more star." },
                { "FenrirBite", "+" + dmg + "% damage." },
                { "ArmorGrain", armor + "% less damage taken." },
                { "EmberShell", fire + "% less fire damage and slow healing." }
            };
            string usageDe = "\n\nFür Eber, Wolf, Lox, Asksvin und Huhn. Tier ansehen und Hotbar-Taste drücken oder auf den Boden legen. Wirkt " + minutes + " Minuten, höchstens 2 Futter pro Tier.";
            string usageEn = "\n\nFor boar, wolf, lox, asksvin and hen. Look at the animal and press the hotbar key, or drop it on the ground. Lasts " + minutes + " minutes, at most 2 feeds per animal.";
            foreach (FeedSpec f in Feeds)
            {
                de[f.Key] = f.German; en[f.Key] = f.English;
                // Each description is the feed's own text, a blank line, the effect text wrapped
                // in a color tag using TextHex, and then the shared usage text.
                de[f.Key + "_desc"] = f.DescDe + "\n\n<color=" + f.TextHex + ">" + effectDe[f.Id] + "</color>" + usageDe;
                en[f.Key + "_desc"] = f.DescEn + "\n\n<color=" + f.TextHex + ">" + effectEn[f.Id] + "</color>" + usageEn;
            }
        }


        // --- drinks ---------------------------------------------------------
        private EffectList drinkStartEffects;

        private ConfigEntry<bool> drinksEnabled;
        private ConfigEntry<bool> drinksAtMeadKetill;
        private ConfigEntry<bool> drinksAtRuneCauldron;
        private ConfigEntry<bool> drinksInVanillaFermenter;
        private ConfigEntry<float> drinkFermentTime;
        private ConfigEntry<int> drinkMaxActive;
        private ConfigEntry<float> drinkGroupBonus;
        private ConfigEntry<float> drinkRestBonus;
        private ConfigEntry<float> drinkRowerMax;
        private ConfigEntry<bool> recipeGroups;
        private ConfigEntry<string> sortButtons;
        private ConfigEntry<bool> showFermentTime;

        private const int DrinkSoundVariant = 1;
        private const int KegSoundVariant = 2;
        internal static VikingFoodPlus Instance;

        /// <summary>
        /// Binds the drink section and two General entries. Each drink gets its own "Drink - Id"
        /// section with four entries, and those dictionaries are later read by drink Id.
        /// </summary>
        private void BindDrinkConfig()
        {
            drinksEnabled = Config.Bind(SecDrinks, "Enabled", true, "Getraenke (Einzelmets und Metfaesschen). Neustart noetig.");
            drinksAtMeadKetill = Config.Bind(SecDrinks, "SinglesAtMeadKetill", true, "Met-Basis der Einzelmets am Valheim-Metkessel herstellen (Standard). Neustart noetig.");
            drinksAtRuneCauldron = Config.Bind(SecDrinks, "SinglesAtRuneCauldron", false, "Met-Basis der Einzelmets zusaetzlich am Runenkessel herstellen. Neustart noetig.");
            drinksInVanillaFermenter = Config.Bind(SecDrinks, "SinglesInVanillaFermenter", true, "Einzelmets im Valheim-Fermenter gaeren (Standard). Im Gaerfass gehen sie immer. Neustart noetig.");
            drinkFermentTime = Config.Bind(SecDrinks, "FermentTime", 2400f, new ConfigDescription("Gaerzeit im Gaerfass in Sekunden. 2400 = wie der Valheim-Fermenter (40 min, Standard). Neustart noetig.", new AcceptableValueRange<float>(0f, 20000f)));
            drinkMaxActive = Config.Bind(SecDrinks, "MaxActive", 2, new ConfigDescription("Hoechstens so viele Getraenke gleichzeitig. Beim naechsten endet das aelteste. Sofort wirksam.", new AcceptableValueRange<int>(1, 11)));
            drinkGroupBonus = Config.Bind(SecDrinks, "GroupBonus", 0.05f, new ConfigDescription("Gelage-Bonus: zusaetzliche Staerke der Metfaesschen, wenn beim Trinken mind. 3 Spieler in der Naehe sind (0.05 = +5 %). Neustart noetig.", new AcceptableValueRange<float>(0f, 0.5f)));
            drinkRestBonus = Config.Bind(SecDrinks, "RestBonus", 0.5f, new ConfigDescription("Rast-Bonus der Metfaesschen: so viel schneller wird man ausgeruht (0.5 = 50 % schneller). Neustart noetig.", new AcceptableValueRange<float>(0f, 2f)));
            drinkRowerMax = Config.Bind(SecDrinks, "RowerMaxBonus", 0.12f, new ConfigDescription("Ruderer-Fass: hoechstes Tempo-Plus (0.12 = +12 %). Neustart noetig.", new AcceptableValueRange<float>(0f, 1f)));
            showFermentTime = Config.Bind(SecDrinks, "ShowFermentTime", true, "Gaerfass: beim Drueberschauen die Restzeit bis fertig anzeigen. Sofort wirksam.");

            recipeGroups = Config.Bind(SecGeneral, "RecipeGroups", true, "Runenkessel: Rezepte in aufklappbare Gruppen teilen (Essen, Geheimrezepte, Met). Neustart noetig.");
            // AcceptableValueList limits the value to Off, RuneCauldron, Cooking or All.
            sortButtons = Config.Bind(SecGeneral, "SortButtons", "RuneCauldron", new ConfigDescription("Sortier-Knoepfe (Gesundheits-, Ausdauer-, Eitr-Trank) oben rechts im Herstellmenue: Off = aus, RuneCauldron = nur am Runenkessel, Cooking = an allen Koch-Stationen (Runenkessel, Kessel, Zubereitungstisch, Ofen), All = an jeder Werkbank/Station. Sofort wirksam.", new AcceptableValueList<string>("Off", "RuneCauldron", "Cooking", "All")));
            // Sets the value once at startup, because the handler on the next line only runs on
            // later changes.
            RecipeGroups.SortScope = sortButtons.Value;
            sortButtons.SettingChanged += delegate { RecipeGroups.SortScope = sortButtons.Value; };
            foreach (DrinkSpec d in Drinks)
            {
                string sec = "Drink - " + d.Id;
                drinkEnabled[d.Id] = Config.Bind(sec, "Enabled", true, "Getraenk an/aus. Neustart noetig.");
                drinkIngredients[d.Id] = Config.Bind(sec, "Ingredients", d.Ingredients, "Zutaten der Met-Basis als Prefab:Anzahl, kommagetrennt. Neustart noetig.");
                drinkStrength[d.Id] = Config.Bind(sec, "Strength", d.Strength, new ConfigDescription("Staerke des Effekts (0.1 = 10 %). Neustart noetig.", new AcceptableValueRange<float>(0f, 2f)));
                // Group drinks default to 1200 seconds and all others to BuffDuration (600). Both
                // are clamped to 30–7200.
                drinkDuration[d.Id] = Config.Bind(sec, "Duration", d.Group ? 1200f : BuffDuration, new ConfigDescription("Wirkungsdauer in Sekunden. Neustart noetig.", new AcceptableValueRange<float>(30f, 7200f)));
            }
        }

        /// <summary>
        /// Copies drink settings into static fields and sets Instance. Only MaxActive and
        /// ShowFermentTime get change handlers; the other values keep their startup value until
        /// restart. The patches are then applied one nested DrinkPatches class at a time, in the
        /// same way as the feed patches.
        /// </summary>
        private void ApplyDrinkStatics()
        {
            Instance = this;
            MaxActiveDrinks = drinkMaxActive.Value;
            GroupBonus = drinkGroupBonus.Value;
            RestBonus = drinkRestBonus.Value;
            RowerMax = drinkRowerMax.Value;
            ShowFermentTime = showFermentTime.Value;
            showFermentTime.SettingChanged += delegate { ShowFermentTime = showFermentTime.Value; };
            drinkMaxActive.SettingChanged += delegate { MaxActiveDrinks = drinkMaxActive.Value; };

            try
            {
                if (harmony == null) { harmony = new Harmony(Guid); }
                foreach (Type t in typeof(DrinkPatches).GetNestedTypes(BindingFlags.NonPublic | BindingFlags.Public))
                {
                    try { harmony.CreateClassProcessor(t).Patch(); }
                    catch (Exception e) { Logger.LogWarning("Getraenke-Patch " + t.Name + " nicht aktiv: " + e.Message); }
                }
            }
            catch (Exception e) { Logger.LogError("Getraenke-Patches: " + e); }
        }


        private const string BarrelId = "VFP_FermentBarrel";

        // --- secret recipes -------------------------------------------------
        private ConfigEntry<bool> secretsEnabled;
        private ConfigEntry<bool> secretsNeedScroll;
        private ConfigEntry<bool> secretsLogChests;
        private ConfigEntry<float> scrollChance;
        private ConfigEntry<int> scrollPrice;
        internal static int UndeadEffectHash;
        internal static bool AllowSecretLearn;
        internal static bool LogChests;
        internal static VikingFoodPlus Self;

        // --- victory feasts -------------------------------------------------
        internal const string SecVictory = "7 - Victory Feasts";
        private ConfigEntry<bool> victoryEnabled;
        private ConfigEntry<bool> victoryNeedKill;
        private ConfigEntry<bool> victoryMessage;
        private ConfigEntry<bool> victoryTrophy;
        private Harmony harmony;
        private const float VictoryBuffDuration = 1800f;
        internal static int VictoryFireHash;
        internal static int VictoryQueenHash;
    }
}
