/*
 * Builds the German and English text tables for the mod and registers a translation for every game
 * language through Jotunn's localization manager. RegisterTranslations gets both tables from
 * BuildTranslations and asks Translator.Build for a table per extra language, derived from the
 * English one. It then picks one table for each name from GameLanguages, using the configured
 * language, a near-language fallback, German, or English as a last resort. BuildTranslations
 * merges fixed texts with per-food and per-feast names and adds the drink, secret, feed and
 * victory sections only when their switches allow it. The string-keyed dictionaries of BepInEx
 * config entries are declared alongside.
 */
using System;
using System.Collections;
using System.Collections.Generic;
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
    public partial class VikingFoodPlus : BaseUnityPlugin
    {
        /// <summary>
        /// Each readonly dictionary keeps one reference for the plugin's lifetime; entries can
        /// still be added or replaced, only the dictionary itself cannot be swapped.
        /// </summary>
        private readonly Dictionary<string, ConfigEntry<bool>> feedOn = new Dictionary<string, ConfigEntry<bool>>();
        private readonly Dictionary<string, ConfigEntry<string>> feedIng = new Dictionary<string, ConfigEntry<string>>();
        private readonly Dictionary<string, ConfigEntry<int>> feedPortions = new Dictionary<string, ConfigEntry<int>>();
        /// <summary>
        /// The only dictionary here keyed by an int rather than a string id.
        /// </summary>
        private readonly Dictionary<int, EffectList> drinkSounds = new Dictionary<int, EffectList>();
        /// <summary>
        /// Starts as true before anything else assigns it.
        /// </summary>
        private bool enabledCooking = true;
        private readonly Dictionary<string, ConfigEntry<bool>> drinkEnabled = new Dictionary<string, ConfigEntry<bool>>();
        private readonly Dictionary<string, ConfigEntry<string>> drinkIngredients = new Dictionary<string, ConfigEntry<string>>();
        private readonly Dictionary<string, ConfigEntry<float>> drinkStrength = new Dictionary<string, ConfigEntry<float>>();
        private readonly Dictionary<string, ConfigEntry<float>> drinkDuration = new Dictionary<string, ConfigEntry<float>>();
        private readonly Dictionary<string, ConfigEntry<bool>> secEnabled = new Dictionary<string, ConfigEntry<bool>>();
        private readonly Dictionary<string, ConfigEntry<float>> secHp = new Dictionary<string, ConfigEntry<float>>();
        private readonly Dictionary<string, ConfigEntry<float>> secSt = new Dictionary<string, ConfigEntry<float>>();
        private readonly Dictionary<string, ConfigEntry<float>> secEitr = new Dictionary<string, ConfigEntry<float>>();
        private readonly Dictionary<string, ConfigEntry<float>> secDur = new Dictionary<string, ConfigEntry<float>>();
        private readonly Dictionary<string, ConfigEntry<float>> secRegen = new Dictionary<string, ConfigEntry<float>>();
        private readonly Dictionary<string, ConfigEntry<string>> secIng = new Dictionary<string, ConfigEntry<string>>();
        private readonly Dictionary<string, ConfigEntry<string>> secLoot = new Dictionary<string, ConfigEntry<string>>();
        private readonly Dictionary<string, ConfigEntry<string>> secTrader = new Dictionary<string, ConfigEntry<string>>();
        private readonly Dictionary<string, ConfigEntry<string>> secBoss = new Dictionary<string, ConfigEntry<string>>();
        private readonly Dictionary<string, ConfigEntry<int>> secPortions = new Dictionary<string, ConfigEntry<int>>();
        /// <summary>
        /// As a HashSet, adding a name that is already present leaves the set unchanged, so each
        /// name is kept once.
        /// </summary>
        private readonly HashSet<string> loggedChests = new HashSet<string>();
        private readonly Dictionary<string, ConfigEntry<bool>> vicOn = new Dictionary<string, ConfigEntry<bool>>();
        private readonly Dictionary<string, ConfigEntry<string>> vicIng = new Dictionary<string, ConfigEntry<string>>();
        private readonly Dictionary<string, ConfigEntry<float>> vicYaw = new Dictionary<string, ConfigEntry<float>>();
        private readonly Dictionary<string, ConfigEntry<float>> vicPitch = new Dictionary<string, ConfigEntry<float>>();
        private readonly Dictionary<string, ConfigEntry<float>> vicScale = new Dictionary<string, ConfigEntry<float>>();
        private readonly Dictionary<string, ConfigEntry<float>> vicHeight = new Dictionary<string, ConfigEntry<float>>();
        private readonly Dictionary<string, ConfigEntry<float>> vicBack = new Dictionary<string, ConfigEntry<float>>();
        private readonly Dictionary<string, ConfigEntry<float>> vicSide = new Dictionary<string, ConfigEntry<float>>();
        private readonly Dictionary<string, ConfigEntry<float>> health = new Dictionary<string, ConfigEntry<float>>();
        private readonly Dictionary<string, ConfigEntry<float>> eitr = new Dictionary<string, ConfigEntry<float>>();
        private readonly Dictionary<string, ConfigEntry<float>> stamina = new Dictionary<string, ConfigEntry<float>>();
        private readonly Dictionary<string, ConfigEntry<float>> duration = new Dictionary<string, ConfigEntry<float>>();
        private readonly Dictionary<string, ConfigEntry<float>> regen = new Dictionary<string, ConfigEntry<float>>();
        private readonly Dictionary<string, ConfigEntry<string>> ingredients = new Dictionary<string, ConfigEntry<string>>();
        private readonly Dictionary<string, ConfigEntry<bool>> foodEnabled = new Dictionary<string, ConfigEntry<bool>>();
        private readonly Dictionary<string, ConfigEntry<int>> portions = new Dictionary<string, ConfigEntry<int>>();

        /// <summary>
        /// Must run after the config entries are bound, because the language setting and the
        /// section switches read inside are consulted here; a null entry falls back to Auto or to
        /// enabled.
        /// </summary>
        private void RegisterTranslations()
        {
            // One CustomLocalization collects every language and is handed to the manager once at
            // the end.
            var loc = new CustomLocalization(Info.Metadata);
            BuildTranslations(out Dictionary<string, string> de, out Dictionary<string, string> en);

            var langs = new Dictionary<string, Dictionary<string, string>>();
            foreach (string lang in ExtraLanguages)
            {
                int translated, stale;
                // Translator.Build returns a table for the language plus two counts: texts
                // translated and texts flagged as stale, which the log line reports as English.
                langs[lang] = Translator.Build(lang, en, out translated, out stale);
                // The missing count is what remains of the English table, e.g. 200 English keys
                // with 150 translated and 20 stale gives 30 missing.
                Logger.LogInfo("Sprache/Language " + lang + ": " + translated + " Texte übersetzt, "
                    + stale + " veraltet (Englisch), " + (en.Count - translated - stale) + " fehlen (Englisch)");
            }

            // A null language entry is treated as Auto, so each game language then receives its
            // own table.
            string configLanguage = language != null ? language.Value : "Auto";
            var langsUsed = new Dictionary<string, int>();
            foreach (string gameLang in GameLanguages())
            {
                string lang = gameLang;
                // With Auto each game language asks for itself; with a fixed setting every game
                // language receives that same table, so the game shows the chosen language
                // whatever its own setting.
                string wanted = configLanguage == "Auto" ? gameLang : configLanguage;
                // The near-language mapping is only tried when no generated table exists for the
                // wanted language, so a real translation always wins over a neighbour.
                if (!langs.ContainsKey(wanted) && NearLanguage.TryGetValue(wanted, out string near)) wanted = near;
                Dictionary<string, string> translations;
                // German is checked before the generated tables because its texts come straight
                // from BuildTranslations rather than from Translator.
                if (wanted == "German") translations = de;
                else if (!langs.TryGetValue(wanted, out translations))
                {
                    // Any language without a table falls back to English, and wanted is renamed so
                    // the summary counts it under English.
                    translations = en;
                    wanted = "English";
                }
                // A copy of the loop variable is passed because a foreach iteration variable
                // cannot be passed by ref.
                loc.AddTranslation(ref lang, translations);
                // TryGetValue leaves n at 0 for a language not yet counted, so the first use
                // stores 1.
                langsUsed.TryGetValue(wanted, out int n);
                langsUsed[wanted] = n + 1;
            }
            // Registration happens once, after every game language has been added to the same
            // localization object.
            LocalizationManager.Instance.AddLocalization(loc);

            var summary = new List<string>();
            foreach (KeyValuePair<string, int> kv in langsUsed) summary.Add(kv.Key + " x" + kv.Value);
            // The summary lists each table used with its count, e.g. a configured German over 40
            // game languages logs "German x40".
            Logger.LogInfo("Sprache/Language: " + configLanguage + " (" + string.Join(", ", summary.ToArray()) + " Spielsprachen)");
        }

        // Baut die deutschen und englischen Texttabellen.
        internal void BuildTranslations(out Dictionary<string, string> de, out Dictionary<string, string> en)
        {
            // The collection initializer calls Add, so a repeated key in this literal would throw
            // at runtime; later additions use the indexer instead.
            de = new Dictionary<string, string>
            {
                { "vfp_flatbreaddough", "Herzhafter Fladenbrot-Teig" },
                { "vfp_flatbreaddough_desc", "Im Kochofen zu herzhaftem Fladenbrot backen." },

                // Runenkessel
                { "vfp_station", "Runenkessel" },
                { "vfp_station_desc", "Runenkessel für besondere Gerichte. Mit eingebautem Feuer: Holz nachlegen wie beim Lagerfeuer." },
                { "vfp_fire", "Kesselfeuer" },
                { "vfp_fire_fuel", "Brennstoff" },
                { "vfp_fire_add", "Holz nachlegen" },

                // Speisen-Buffs
                { "vfp_buff_poison", "Moorfest" },
                { "vfp_buff_poison_tip", "Etwas weniger Giftschaden." },
                { "vfp_buff_frost", "Frostschutz" },
                { "vfp_buff_frost_tip", "Etwas weniger Frostschaden." },
                { "vfp_buff_mind", "Klarer Geist" },
                { "vfp_buff_mind_tip", "Eitr erholt sich etwas schneller." },
                { "vfp_buff_fire", "Glutschutz" },
                { "vfp_buff_fire_tip", "Etwas weniger Feuerschaden." },
                { "vfp_buff_north", "Nordlichtkraft" },
                { "vfp_buff_north_tip", "Ausdauer erholt sich etwas schneller." },
                { "vfp_buff_summer", "Mittsommerfreude" },
                { "vfp_buff_summer_tip", "Ausdauer erholt sich etwas schneller." },
                { "vfp_buff_ghost", "Geisterkraft" },
                { "vfp_buff_ghost_tip", "Leben erholt sich etwas schneller." },
                { "vfp_buff_yule", "Julwärme" },
                { "vfp_buff_yule_tip", "Etwas weniger Frostschaden." },

                // Ausbaustufen des Runenkessels
                { "vfp_fermentbarrel", "Gärfass" },
                { "vfp_fermentbarrel_desc", "Erweiterung für den Runenkessel. Erhöht die Kochstufe auf 2. In der Nähe des Runenkessels aufstellen." },
                { "vfp_runedryingrack", "Runen-Trockengestell" },
                { "vfp_runedryingrack_desc", "Erweiterung für den Runenkessel. Erhöht die Kochstufe auf 3. In der Nähe des Runenkessels aufstellen." },
                { "vfp_icedistillery", "Eisdestillerie" },
                { "vfp_icedistillery_desc", "Erweiterung für den Runenkessel. Erhöht die Kochstufe auf 4 und schaltet die Gerichte des Nordens frei. In der Nähe des Runenkessels aufstellen." },
            };

            // Holds the same fixed keys as the German table so both languages resolve the same
            // tokens.
            en = new Dictionary<string, string>
            {
                { "vfp_flatbreaddough", "Hearty flatbread dough" },
                { "vfp_flatbreaddough_desc", "Bake in an oven to make hearty flatbread." },
                { "vfp_station", "Runic Cauldron" },
                { "vfp_station_desc", "A runic cauldron for preparing special dishes. Has a built-in fire: add wood like at a campfire." },
                { "vfp_fire", "Cauldron fire" },
                { "vfp_fire_fuel", "Fuel" },
                { "vfp_fire_add", "Add wood" },
                { "vfp_buff_poison", "Bog-hardened" },
                { "vfp_buff_poison_tip", "Slightly less poison damage." },
                { "vfp_buff_frost", "Frost ward" },
                { "vfp_buff_frost_tip", "Slightly less frost damage." },
                { "vfp_buff_mind", "Clear mind" },
                { "vfp_buff_mind_tip", "Eitr regenerates a little faster." },
                { "vfp_buff_fire", "Ember ward" },
                { "vfp_buff_fire_tip", "Slightly less fire damage." },
                { "vfp_buff_north", "Northern strength" },
                { "vfp_buff_north_tip", "Stamina regenerates a little faster." },
                { "vfp_buff_summer", "Midsummer joy" },
                { "vfp_buff_summer_tip", "Stamina regenerates a little faster." },
                { "vfp_buff_ghost", "Ghostly vigor" },
                { "vfp_buff_ghost_tip", "Health regenerates a little faster." },
                { "vfp_buff_yule", "Yule warmth" },
                { "vfp_buff_yule_tip", "Slightly less frost damage." },
                { "vfp_fermentbarrel", "Fermentation Barrel" },
                { "vfp_fermentbarrel_desc", "Runic Cauldron upgrade. Raises the cooking station level to 2. Place near the Runic Cauldron." },
                { "vfp_runedryingrack", "Runic Drying Rack" },
                { "vfp_runedryingrack_desc", "Runic Cauldron upgrade. Raises the cooking station level to 3. Place near the Runic Cauldron." },
                { "vfp_icedistillery", "Ice Distillery" },
                { "vfp_icedistillery_desc", "Runic Cauldron upgrade. Raises the cooking station level to 4 and unlocks the dishes of the North. Place near the Runic Cauldron." },
            };

            // Keys are "vfp_" plus the lowercased id, e.g. an id of "FishStew" becomes
            // "vfp_fishstew" and "vfp_fishstew_desc"; the indexer overwrites a key that already
            // exists instead of throwing.
            foreach (FoodSpec food in Foods)
            {
                string key = "vfp_" + food.Id.ToLowerInvariant();
                de[key] = food.German;
                en[key] = food.English;
                string[] d;
                // A description entry is read as German at index 0 and English at index 1, so each
                // array needs at least two elements.
                if (Descriptions.TryGetValue(food.Id, out d))
                {
                    de[key + "_desc"] = d[0];
                    en[key + "_desc"] = d[1];
                }
                else
                {
                    // Foods without a description entry get a generic text, so every food key has
                    // a _desc partner.
                    de[key + "_desc"] = "Kräftiges Wikingergericht.";
                    en[key + "_desc"] = "A hearty Viking dish.";
                }
            }

            // Feasts carry their own descriptions, so no fallback text is needed here.
            foreach (FeastSpec feast in Feasts)
            {
                string key = "vfp_" + feast.Id.ToLowerInvariant();
                de[key] = feast.German;
                en[key] = feast.English;
                de[key + "_desc"] = feast.DescDe;
                en[key + "_desc"] = feast.DescEn;
            }

            // A null switch counts as enabled, so these texts are present even if the config has
            // not been bound yet.
            if (drinksEnabled == null || drinksEnabled.Value) AddDrinkTranslations(de, en);
            if (secretsEnabled == null || secretsEnabled.Value) AddSecretTranslations(de, en);
            if (feedEnabled == null || feedEnabled.Value) AddFeedTranslations(de, en);
            if (victoryEnabled == null || victoryEnabled.Value) AddVictoryTranslations(de, en);

            // Sortierschlüssel
            de["vfp_sort_health"] = "Gesundheit";
            // The sort keys are written last, so they replace any earlier entry with the same key
            // from the sections above.
            en["vfp_sort_health"] = "Health";
            de["vfp_sort_stamina"] = "Ausdauer";
            en["vfp_sort_stamina"] = "Stamina";
            de["vfp_sort_eitr"] = "Eitr";
            en["vfp_sort_eitr"] = "Eitr";
        }

        // Die Sprachen des Spiels: feste Liste, ergänzt um die, die das Spiel selbst meldet.
        private static List<string> GameLanguages()
        {
            // Fixed names used even when the game's own list cannot be read.
            var list = new List<string>
            {
                "English", "German", "Swedish", "French", "Italian", "Spanish", "Russian", "Romanian",
                "Bulgarian", "Macedonian", "Finnish", "Danish", "Norwegian", "Icelandic", "Turkish",
                "Lithuanian", "Czech", "Hungarian", "Slovak", "Polish", "Dutch",
                "Portuguese_European", "Portuguese_Brazilian", "Chinese", "Chinese_Trad", "Japanese",
                "Korean", "Hindi", "Thai", "Abenaki", "Croatian", "Georgian", "Greek", "Serbian",
                "Ukrainian", "Latvian", "Estonian", "Arabic", "Indonesian", "Vietnamese"
            };
            // Any reflection failure, including an ambiguous GetLanguages overload, is swallowed
            // and the fixed list is returned unchanged.
            try
            {
                // Scans the loaded assemblies for a type named exactly "Localization" with no
                // namespace.
                foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    // With throwOnError false, an assembly lacking the type yields null and is
                    // skipped.
                    Type type = assembly.GetType("Localization", false);
                    if (type == null) continue;
                    // The singleton is looked up first as a static property named "instance", then
                    // as a static field of that name.
                    object instance = type.GetProperty("instance",
                        System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)
                        ?.GetValue(null, null);
                    if (instance == null)
                        instance = type.GetField("instance",
                            System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)
                            ?.GetValue(null);
                    var method = type.GetMethod("GetLanguages",
                        System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                    // The search stops at the first assembly that has the type, even when its
                    // instance or method is missing, so later assemblies are never tried.
                    if (instance == null || method == null) break;
                    var result = method.Invoke(instance, null) as System.Collections.IEnumerable;
                    if (result == null) break;
                    foreach (object language in result)
                    {
                        var name = language as string;
                        // Only non-empty names not already listed are appended, keeping the fixed
                        // order first and adding each game name once.
                        if (!string.IsNullOrEmpty(name) && !list.Contains(name)) list.Add(name);
                    }
                    break;
                }
            }
            catch (Exception)
            {
            }
            // The list is rebuilt on every call and is never cached.
            return list;
        }
    }
}
