/*
 * Builds the fermentation barrel, mead keg items and secret recipes, and fills the German and
 * English text tables they use. The barrel is an existing fermenter prefab: it gets a
 * station-extension component copied by reflection from the workbench extension, and its state
 * objects are regrouped from named children of its custom model. Secret recipes need a fixed call
 * order. BindSecretConfig fills the per-secret config dictionaries, RegisterSecrets reads them to
 * create items, recipes, status effects and optional scrolls, and the scrolls are listed in
 * LootTable and TradeTable. Harmony patches for recipe groups and secrets share one lazily created
 * Harmony instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;

namespace VikingFoodPlus
{
    public partial class VikingFoodPlus : BaseUnityPlugin
    {
        /// <summary>
        /// Loads an embedded WAV and turns it into a Unity AudioClip, or returns null if the
        /// resource or its data chunk is missing.
        /// </summary>
        private UnityEngine.AudioClip LoadWav(string id)
        {
            // The resource name is the assembly namespace, the Sounds folder and the id, so id "X"
            // looks up "VikingFoodPlus.Sounds.X.wav".
            using (Stream st = typeof(VikingFoodPlus).Assembly
                .GetManifestResourceStream("VikingFoodPlus.Sounds." + id + ".wav"))
            {
                if (st == null) { Logger.LogWarning("Sound fehlt: " + id); return null; }
                // The loop reads until the buffer is full, because one Read call may return fewer
                // bytes than asked; it stops early if the stream ends.
                byte[] d = new byte[st.Length];
                int off = 0;
                while (off < d.Length)
                {
                    int n = st.Read(d, off, d.Length - off);
                    if (n <= 0) break;
                    off += n;
                }
                // In the standard WAV header, offset 22 holds the channel count as a 16-bit value
                // and offset 24 holds the sample rate as a 32-bit value.
                int ch = BitConverter.ToInt16(d, 22), rate = BitConverter.ToInt32(d, 24);
                // Chunk scanning starts at 12, past the 12-byte RIFF/WAVE header, and each chunk
                // is an 8-byte tag-and-size header followed by its body.
                int pos = 12, dataOff = -1, dataLen = 0;
                while (pos + 8 <= d.Length)
                {
                    string tag = System.Text.Encoding.ASCII.GetString(d, pos, 4);
                    int sz = BitConverter.ToInt32(d, pos + 4);
                    // The data length is clamped to the bytes actually present, so a size field
                    // larger than the file cannot read past the buffer.
                    if (tag == "data") { dataOff = pos + 8; dataLen = Math.Min(sz, d.Length - dataOff); break; }
                    // Skips to the next chunk: a 16-byte "fmt " chunk at 12 moves pos to 36.
                    pos += 8 + sz;
                }
                if (dataOff < 0) return null;
                // Samples are read as 16-bit little-endian values, two bytes each, and divided by
                // 32768, so 16384 becomes 0.5 and -32768 becomes -1.0.
                int samples = dataLen / 2;
                float[] s = new float[samples];
                for (int i = 0; i < samples; i++)
                    s[i] = BitConverter.ToInt16(d, dataOff + i * 2) / 32768f;
                // The clip length is in frames, not samples: 44100 interleaved stereo samples give
                // 22050 frames.
                UnityEngine.AudioClip clip = UnityEngine.AudioClip.Create("VFP_" + id,
                    samples / ch, ch, rate, false);
                clip.SetData(s, 0);
                return clip;
            }
        }

        /// <summary>
        /// Puts the keg sprite on two opposite sides of the model, and does nothing if the sprite
        /// or the geometry is missing.
        /// </summary>
        private void AddKegSymbol(UnityEngine.GameObject geo, string id)
        {
            UnityEngine.Sprite sym = LoadSprite("KegSym_" + id);
            if (sym == null || geo == null) return;
            UnityEngine.Shader sh = UnityEngine.Shader.Find("Sprites/Diffuse");
            // Side +1 sits at positive z and is turned 180 degrees about y, side -1 sits at
            // negative z with no turn, so each sprite faces away from the keg.
            foreach (float side in new float[] { 1f, -1f })
            {
                var go = new GameObject("VFP_KegSymbol");
                go.transform.SetParent(geo.transform, false);
                go.transform.localPosition = new Vector3(0, 0.37f, 0.262f * side);
                go.transform.localRotation = UnityEngine.Quaternion.Euler(0, side > 0 ? 180f : 0f, 0);
                // The scale makes the sprite 0.22 units wide whatever its size: a 256-pixel sprite
                // at 100 pixels per unit is 2.56 units wide, so s is about 0.086.
                float s = 0.22f / (sym.rect.width / sym.pixelsPerUnit);
                go.transform.localScale = new Vector3(s, s, s);
                var sr = go.AddComponent<SpriteRenderer>();
                sr.sprite = sym;
                // Each side gets its own material instance; if the shader is not found, the
                // renderer keeps its default sprite material.
                if (sh != null) sr.material = new Material(sh);
            }
        }

        /// <summary>
        /// Turns a cloned item into a keg item: the name and description become localization
        /// tokens, and all food values are set to zero.
        /// </summary>
        private void SetupKegItem(ItemDrop drop, string key, UnityEngine.Sprite icon,
            StatusEffect se)
        {
            if (drop == null) throw new Exception("ItemDrop fehlt");
            ItemDrop.ItemData.SharedData sd = drop.m_itemData.m_shared;
            sd.m_name = "$" + key;
            sd.m_description = "$" + key + "_desc";
            sd.m_food = 0f; sd.m_foodStamina = 0f; sd.m_foodEitr = 0f; sd.m_foodRegen = 0f;
            // The status effect and icon are only replaced when given, so a null argument leaves
            // the template's values in place.
            if (se != null) sd.m_consumeStatusEffect = se;
            if (icon != null) sd.m_icons = new Sprite[] { icon };
        }

        // Gärfass: erweitert den vorhandenen Fermenter, keine zweite Sonderlösung.

        private void PrepareBarrelFermenter(UnityEngine.GameObject go)
        {
            // The extension is only added once, so calling this again on the same prefab changes
            // nothing.
            if (go.GetComponent<StationExtension>() == null)
            {
                // piece_workbench_ext1 serves as a template; without it the barrel cannot be set
                // up, so this throws instead of leaving a half-built extension.
                var workbenchExtensionPrefab = Jotunn.Managers.PrefabManager.Instance.GetPrefab("piece_workbench_ext1");
                StationExtension workbenchExtension = workbenchExtensionPrefab != null ? workbenchExtensionPrefab.GetComponent<StationExtension>() : null;
                if (workbenchExtension == null) throw new Exception(
                    "piece_workbench_ext1 / StationExtension fehlt");
                StationExtension ext = go.AddComponent<StationExtension>();
                // Copies every instance field, public or not, from the template's
                // StationExtension, including whatever station and distance settings it holds.
                foreach (FieldInfo f in typeof(StationExtension).GetFields(
                    BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
                {
                    // Static and readonly fields are skipped, and any field that still fails to
                    // copy is silently left at its default.
                    if (f.IsStatic || f.IsInitOnly) continue;
                    try { f.SetValue(ext, f.GetValue(workbenchExtension)); }
                    catch (Exception) { }
                }
            }
        }

        /// <summary>
        /// Puts the fermenter's three state objects onto named parts of the custom model and sets
        /// its name, output point and duration.
        /// </summary>
        private void SetupBarrelStates(UnityEngine.GameObject go)
        {
            Fermenter f = go.GetComponent<Fermenter>();
            if (f == null) return;
            f.m_name = "$vfp_fermentbarrel";

            // The original state objects are hidden first, so they stay invisible even when the
            // custom model is missing and the method returns early.
            foreach (GameObject o in new GameObject[] {
                f.m_topObject, f.m_fermentingObject, f.m_readyObject })
                if (o != null) o.SetActive(false);
            var geo = go.transform.Find("VFP_CustomGeometry");
            if (geo == null)
            {
                Logger.LogWarning("Gaerfass: Modell fehlt, Gaerzustaende nicht sichtbar");
                return;
            }
            // Each state becomes a new group holding the model's children named F_Top,
            // F_Fermenting or F_Ready, or starting with that name and an underscore.
            f.m_topObject       = GroupChildren(geo, "F_Top");
            f.m_fermentingObject = GroupChildren(geo, "F_Fermenting");
            f.m_readyObject     = GroupChildren(geo, "F_Ready");
            // The tap object becomes the spawn point for finished items, placed at a fixed offset
            // in front of the barrel.
            var tap = new GameObject("VFP_TapOutput");
            tap.transform.SetParent(go.transform, false);
            tap.transform.localPosition = new Vector3(0, 0.25f, 0.83f);
            f.m_outputPoint = tap.transform;
            // The duration is only overridden for positive config values; 0 or less keeps the
            // prefab's own duration.
            if (drinkFermentTime.Value > 0) f.m_fermentationDuration = drinkFermentTime.Value;
            // Harmony-Patches auf dem fertigen Piece

            if (go.GetComponent<VFPBarrelMarker>() == null)
                go.AddComponent<VFPBarrelMarker>();
        }

        /// <summary>
        /// Creates a child called name under geo and moves matching siblings into it; the group
        /// comes back empty if nothing matches.
        /// </summary>
        private static UnityEngine.GameObject GroupChildren(UnityEngine.Transform geo, string name)
        {
            UnityEngine.GameObject g = new UnityEngine.GameObject(name);
            g.transform.SetParent(geo, false);
            // Matches are collected first and moved afterwards, because reparenting while
            // iterating geo would change the collection being iterated.
            var moved = new System.Collections.Generic.List<UnityEngine.Transform>();
            foreach (UnityEngine.Transform c in geo)
            {
                // The new group is skipped because its own name would match the pattern.
                if (c == g.transform) continue;
                // "F_Top" and "F_Top_Lid" match, but "F_TopLid" does not, since only an exact name
                // or the name followed by an underscore counts.
                if (c.name == name || c.name.StartsWith(name + "_")) moved.Add(c);
            }
            foreach (UnityEngine.Transform c in moved) c.SetParent(g.transform, false);
            return g;
        }

        // Rezept-Gruppen / Sortierung

        private void ApplyRecipeGroups()
        {
            // If the main recipe-group patch fails, the outer catch logs it, and the
            // locked-details patch is not tried.
            try
            {
                if (harmony == null) harmony = new Harmony(Guid);
                harmony.CreateClassProcessor(typeof(RecipeGroups.Patch)).Patch();
                // The locked-details patch is optional: its failure is logged, but the recipe
                // groups stay active.
                try { harmony.CreateClassProcessor(typeof(RecipeGroups.LockedDetails)).Patch(); }
                catch (Exception e) { Logger.LogWarning("Geheimrezept-Hinweis: " + e.Message); }
            }
            catch (Exception e)
            {
                Logger.LogWarning("Rezept-Gruppen / Sortierung nicht aktiv: " + e.Message);
            }
        }

        /// <summary>
        /// Writes the barrel, group and per-drink texts into both tables; the indexer overwrites
        /// any key that is already there.
        /// </summary>
        private void AddDrinkTranslations(
            System.Collections.Generic.Dictionary<string, string> de,
            System.Collections.Generic.Dictionary<string, string> en)
        {
            de["vfp_group_food"] = "Essen";    en["vfp_group_food"] = "Food";
            de["vfp_ferment_left"] = "Fertig in"; en["vfp_ferment_left"] = "Ready in";
            de["vfp_group_mead"] = "Met";      en["vfp_group_mead"] = "Mead";
            de["vfp_fermentbarrel_desc"] =
                "Erweiterung für den Runenkessel (Kochstufe 2). Lässt Met gären, "
                + "auch ohne Dach. Metfässchen gibt es nur hier.";
            en["vfp_fermentbarrel_desc"] =
                "Runic Cauldron upgrade (station level 2). Ferments mead, even "
                + "without a roof. Mead kegs can only be brewed here.";
            foreach (DrinkSpec d in Drinks)
            {
                string id = d.Id.ToLowerInvariant();
                // Single drinks get mead and mead-base keys, while group drinks get keg and
                // keg-base keys, each with the drink id in lower case, so id "X" gives
                // "vfp_mead_x" or "vfp_keg_x".
                if (!d.Group)
                {
                    de["vfp_mead_" + id] = d.German; en["vfp_mead_" + id] = d.English;
                    de["vfp_mead_" + id + "_desc"] = d.DescDe;
                    en["vfp_mead_" + id + "_desc"] = d.DescEn;
                    de["vfp_meadbase_" + id] = "Met-Basis: " + d.German;
                    en["vfp_meadbase_" + id] = "Mead base: " + d.English;
                    de["vfp_meadbase_" + id + "_desc"] =
                        "Im Fermenter oder Gärfass zu " + d.German + " gären.";
                    en["vfp_meadbase_" + id + "_desc"] =
                        "Ferment in a fermenter or fermentation barrel to make " + d.English + ".";
                }
                else
                {
                    de["vfp_keg_" + id] = d.German; en["vfp_keg_" + id] = d.English;
                    de["vfp_keg_" + id + "_desc"] = d.DescDe
                        + " Mit dem Servierbrett aufstellen, 10 Portionen für alle.";
                    en["vfp_keg_" + id + "_desc"] = d.DescEn
                        + " Place with the serving tray, 10 servings for everyone.";
                    de["vfp_kegbase_" + id] = "Fässchen-Basis: " + d.German;
                    en["vfp_kegbase_" + id] = "Keg base: " + d.English;
                    de["vfp_kegbase_" + id + "_desc"] =
                        "Im Gärfass zu einem Metfässchen gären.";
                    en["vfp_kegbase_" + id + "_desc"] =
                        "Ferment in the fermentation barrel to make a mead keg.";
                }
                // Every drink gets an effect name and tooltip, and group drinks get an extra
                // sentence about the feast and rest bonuses.
                de["vfp_drinkfx_" + id] = d.FxDe; en["vfp_drinkfx_" + id] = d.FxEn;
                de["vfp_drinkfx_" + id + "_tip"] = d.TipDe
                    + (d.Group
                        ? " Gelage: stärker ab 3 Spielern. Rast: schneller ausgeruht." : "");
                en["vfp_drinkfx_" + id + "_tip"] = d.TipEn
                    + (d.Group
                        ? " Feast: stronger with 3+ players. Rest: rested faster." : "");
            }
        }

        /// <summary>
        /// Binds the general and per-secret config entries and must run before RegisterSecrets,
        /// which reads the dictionaries filled here.
        /// </summary>
        private void BindSecretConfig()
        {
            // Self is set here, so it is only available once the config has been bound.
            Self = this;
            secretsEnabled = Config.Bind(SecSecret, "Enabled", true,
                "Geheimrezepte (Grabpilz, Blutwurst, Roulade, Spiegelei, Pilzlaib, "
                + "Schwefelspieß, Pfannkuchenturm). Neustart noetig.");
            secretsNeedScroll = Config.Bind(SecSecret, "NeedScroll", true,
                "true = Geheimrezepte muessen per Rezeptrolle gelernt werden. false = "
                + "sie werden wie normale Rezepte freigeschaltet. Neustart noetig.");
            scrollChance = Config.Bind(SecSecret, "ScrollChance", 0.12f,
                new BepInEx.Configuration.ConfigDescription(
                "Chance, dass eine passende Truhe beim ersten Oeffnen eine Rezeptrolle "
                + "enthaelt (0.12 = 12 %). Jede Truhe wuerfelt einmal, wenn sie zum ersten "
                + "Mal geoeffnet wird. Kennt man das Rezept schon, kommt die Rolle nicht "
                + "mehr. Sofort wirksam.",
                new BepInEx.Configuration.AcceptableValueRange<float>(0f, 1f)));
            scrollPrice = Config.Bind(SecSecret, "ScrollPrice", 250,
                new BepInEx.Configuration.ConfigDescription(
                "Preis einer Rezeptrolle bei Haldor in Muenzen (verfuegbar nach dem Sieg "
                + "ueber den Biom-Boss). Neustart noetig.",
                new BepInEx.Configuration.AcceptableValueRange<int>(1, 5000)));
            secretsLogChests = Config.Bind(SecSecret, "LogChests", false,
                "true = schreibt beim ersten Oeffnen jeder Truhe ihren Namen und den "
                + "Rollen-Wurf ins Log (passt, Wurf, Rezept schon bekannt). Hilft bei der "
                + "Fehlersuche und beim Anpassen der Fundorte.");
            // NeedScroll is read once, so changing it needs a restart; ScrollChance and LogChests
            // are copied again on every SettingChanged and take effect at once.
            NeedScroll = secretsNeedScroll.Value;
            ScrollChanceValue = scrollChance.Value;
            scrollChance.SettingChanged += (s, e) => ScrollChanceValue = scrollChance.Value;
            LogChests = secretsLogChests.Value;
            secretsLogChests.SettingChanged += (s, e) => LogChests = secretsLogChests.Value;
            // Each secret gets its own section named "Secret - " plus its id, and all its entries
            // are stored under that id in the dictionaries.
            foreach (SecretSpec sp in Secrets)
            {
                string s = "Secret - " + sp.Id;
                secEnabled[sp.Id] = Config.Bind(s, "Enabled", true,
                    "Dieses Geheimrezept aktivieren; Neustart noetig.");
                secHp[sp.Id] = Config.Bind(s, "Health", sp.Hp,
                    "Gesundheit; Neustart noetig.");
                secSt[sp.Id] = Config.Bind(s, "Stamina", sp.Stamina,
                    "Ausdauer; Neustart noetig.");
                secEitr[sp.Id] = Config.Bind(s, "Eitr", sp.Eitr, "Eitr; Neustart noetig.");
                // The default duration depends on the recipe's station level: 1500 seconds for
                // level 1, otherwise 1800.
                secDur[sp.Id] = Config.Bind(s, "Duration", sp.Level == 1 ? 1500f : 1800f,
                    "Dauer in Sekunden; Neustart noetig.");
                secRegen[sp.Id] = Config.Bind(s, "Regen", sp.Regen,
                    "Heilung pro Tick; Neustart noetig.");
                secIng[sp.Id] = Config.Bind(s, "Ingredients", sp.Ingredients,
                    "Prefab:Anzahl, kommagetrennt. Unbekannte Prefabs werden uebersprungen "
                    + "(Warnung im Log); Neustart noetig.");
                secPortions[sp.Id] = Config.Bind(s, "Portions", 2,
                    new BepInEx.Configuration.ConfigDescription(
                    "Portionen pro Herstellung; Neustart noetig.",
                    new BepInEx.Configuration.AcceptableValueRange<int>(1, 10)));
                secLoot[sp.Id] = Config.Bind(s, "LootChests", sp.Loot,
                    "Teile von Truhen-Namen (kommagetrennt), in denen die Rolle liegen "
                    + "kann. Leer = in keiner Truhe. Namen per LogChests pruefen.");
                secTrader[sp.Id] = Config.Bind(s, "SoldBy", sp.Trader,
                    "Haendler, der die Rolle verkauft (Teil des Namens, z. B. haldor, "
                    + "bogwitch, hildir). Leer = keiner; Neustart noetig.");
                secBoss[sp.Id] = Config.Bind(s, "SoldAfterBoss", sp.BossKey,
                    "Globaler Schluessel, ab dem der Haendler die Rolle anbietet (Sieg "
                    + "ueber den Biom-Boss, z. B. defeated_gdking). Leer = sofort; "
                    + "Neustart noetig.");
            }
        }

        private void RegisterSecrets()
        {
            // The global switch comes first; if it is off, no secret items, recipes or scrolls are
            // created.
            if (!secretsEnabled.Value) return;
            // RecipeGroups receives the scroll setting before any item is registered.
            RecipeGroups.SecretsNeedScroll = NeedScroll;
            foreach (SecretSpec sp in Secrets)
            {
                if (!secEnabled[sp.Id].Value) continue;
                // Each secret is registered on its own, so an exception skips only that secret,
                // after a warning.
                try { RegisterSecret(sp); }
                catch (Exception e)
                {
                    Logger.LogWarning("Geheimrezept " + sp.Id + " übersprungen: " + e.Message);
                }
            }
            // The count comes from SecretItems, which is filled before the scroll part, so a
            // secret whose scroll setup throws is still counted.
            Logger.LogInfo("Geheimrezepte: " + RecipeGroups.SecretItems.Count
                + " registriert, Rollen " + (NeedScroll ? "noetig" : "nicht noetig"));
        }

        /// <summary>
        /// Clones the model prefab into a food item with food values from config, a status effect,
        /// a recipe per cooking station and, if scrolls are needed, a scroll item with loot and
        /// trade entries.
        /// </summary>
        private void RegisterSecret(SecretSpec sp)
        {
            string itemName = "VFP_Secret_" + sp.Id;
            string key = "vfp_secret_" + sp.Id.ToLowerInvariant();
            var go = Jotunn.Managers.PrefabManager.Instance.CreateClonedPrefab(itemName, sp.Model);
            if (go == null) throw new Exception("Modell fehlt: " + sp.Model);
            var drop = go.GetComponent<ItemDrop>();
            // The drop prefab points at the clone itself, so a dropped or spawned item becomes the
            // secret item, not the template.
            drop.m_itemData.m_dropPrefab = go;
            ItemDrop.ItemData.SharedData sd = drop.m_itemData.m_shared;
            sd.m_name = "$" + key;
            sd.m_description = "$" + key + "_desc";
            sd.m_food = secHp[sp.Id].Value;
            sd.m_foodStamina = secSt[sp.Id].Value;
            sd.m_foodEitr = secEitr[sp.Id].Value;
            sd.m_foodBurnTime = secDur[sp.Id].Value;
            sd.m_foodRegen = secRegen[sp.Id].Value;
            // The consume effect and tooltip addition are cleared so nothing from the template
            // item remains; the effect is set again below.
            sd.m_consumeStatusEffect = null;
            sd.m_appendToolTip = null;
            try { ApplyEmbeddedIcon(drop, "Secret_" + sp.Id); }
            catch (Exception e) { Logger.LogWarning("Icon " + sp.Id + ": " + e.Message); }
            // The first icon present after the embedded-icon attempt is reused for the status
            // effect, or null if there is none.
            Sprite icon = (sd.m_icons != null && sd.m_icons.Length > 0) ? sd.m_icons[0] : null;
            StatusEffect se = CreateSecretEffect(sp, key, icon);
            if (se != null) sd.m_consumeStatusEffect = se;
            try { ApplyDishModel(go, "VFP_Secret_" + sp.Id); }
            catch (Exception e) { Logger.LogWarning("Modell " + sp.Id + ": " + e.Message); }
            Jotunn.Managers.ItemManager.Instance.AddItem(new Jotunn.Entities.CustomItem(go, true));
            var reqs = new System.Collections.Generic.List<Jotunn.Configs.RequirementConfig>();
            // Ingredients use "Prefab:Count" entries separated by commas, so "A:4, B:2" gives two
            // requirements once each part is trimmed.
            foreach (string part in secIng[sp.Id].Value.Split(','))
            {
                string[] kv = part.Trim().Split(':');
                int n;
                // An entry without exactly one colon or with a count that is not a number, such as
                // "A" or "A:x", is logged and skipped.
                if (kv.Length != 2 || !int.TryParse(kv[1], out n))
                { Logger.LogWarning("Geheimrezept " + sp.Id + ": Zutat ungueltig: " + part); continue; }
                if (Jotunn.Managers.PrefabManager.Instance.GetPrefab(kv[0]) == null)
                { Logger.LogWarning("Geheimrezept " + sp.Id + ": Zutat nicht gefunden, uebersprungen: " + kv[0]); continue; }
                // Each requirement uses the parsed amount, 0 extra per level, and the recover flag
                // set to true.
                reqs.Add(new Jotunn.Configs.RequirementConfig(kv[0], n, 0, true));
            }
            // With no valid ingredient, registration stops here, after the item has already been
            // added.
            if (reqs.Count == 0) throw new Exception("keine gueltigen Zutaten");
            // One recipe is made per cooking station; the main Station keeps the plain name, and
            // every other station gets the "_Cauldron" suffix.
            foreach (string station in CookingStations())
                Jotunn.Managers.ItemManager.Instance.AddRecipe(new Jotunn.Entities.CustomRecipe(
                    new Jotunn.Configs.RecipeConfig {
                        Name = "Recipe_" + itemName + (station == Station ? "" : "_Cauldron"),
                        Item = itemName,
                        CraftingStation = station,
                        MinStationLevel = sp.Level,
                        Amount = secPortions[sp.Id].Value,
                        Requirements = reqs.ToArray()
                    }));
            // The entry holds the item prefab name, its name token, its hint token and the scroll
            // prefab name, in that order.
            RecipeGroups.SecretItems.Add(new[] { itemName, "$" + key, "$" + key + "_hint", "VFP_Scroll_" + sp.Id });
            // Without the scroll requirement, no scroll item, loot entry or trade entry is
            // created.
            if (!NeedScroll) return;
            // Rezeptrolle: Truhenfund + Haendler

            var scrollPrefab = Jotunn.Managers.PrefabManager.Instance.CreateClonedPrefab("VFP_Scroll_" + sp.Id, "LeatherScraps");
            // The scroll is cloned from LeatherScraps and given its own name, stack size of 10,
            // weight 0.1 and value 0.
            if (scrollPrefab == null) throw new Exception("Vorlage fuer die Rolle fehlt");
            var scrollDrop = scrollPrefab.GetComponent<ItemDrop>();
            ItemDrop.ItemData.SharedData scrollShared = scrollDrop.m_itemData.m_shared;
            scrollShared.m_name = "$vfp_scroll_" + sp.Id.ToLowerInvariant();
            scrollShared.m_description = "$vfp_scroll_" + sp.Id.ToLowerInvariant() + "_desc";
            scrollShared.m_maxStackSize = 10;
            scrollShared.m_weight = 0.1f;
            scrollShared.m_teleportable = true;
            scrollShared.m_value = 0;
            scrollDrop.m_itemData.m_dropPrefab = scrollPrefab;
            try { ApplyEmbeddedIcon(scrollDrop, "Scroll_" + sp.Id); }
            catch (Exception) { }
            try { ApplyScrollModel(scrollPrefab, sp.Seal); }
            catch (Exception e) { Logger.LogWarning("Rollen-Modell " + sp.Id + ": " + e.Message); }
            Jotunn.Managers.ItemManager.Instance.AddItem(new Jotunn.Entities.CustomItem(scrollPrefab, true));
            // ScrollToSecret maps the scroll's name token to the secret item's prefab name.
            ScrollToSecret[scrollShared.m_name] = itemName;
            var pats = new System.Collections.Generic.List<string>();
            // Loot patterns are trimmed and lower-cased, empty parts are dropped, and no loot
            // entry is added when none remain.
            foreach (string part in secLoot[sp.Id].Value.Split(','))
            { string p = part.Trim().ToLowerInvariant(); if (p.Length > 0) pats.Add(p); }
            if (pats.Count > 0)
                LootTable.Add(new SecretLoot { Patterns = pats.ToArray(), Scroll = scrollPrefab, SecretName = "$" + key });
            // An empty trader setting means no trade entry; the boss key is passed on trimmed,
            // even when it is empty.
            string traderKey = secTrader[sp.Id].Value.Trim().ToLowerInvariant();
            if (traderKey.Length > 0)
                TradeTable.Add(new SecretTrade { Trader = traderKey, Scroll = scrollDrop,
                    Price = scrollPrice.Value, SecretName = "$" + key, Key = secBoss[sp.Id].Value.Trim() });
        }

        /// <summary>
        /// Builds and registers an SE_Stats effect whose lifetime is BuffDuration, not the food
        /// duration from config.
        /// </summary>
        private StatusEffect CreateSecretEffect(SecretSpec sp, string key, Sprite icon)
        {
            var se = ScriptableObject.CreateInstance<SE_Stats>();
            se.name = "SE_VFP_Secret_" + sp.Id;
            se.m_name = "$" + key + "_eff";
            se.m_tooltip = "$" + key + "_tip";
            se.m_ttl = BuffDuration;
            if (icon != null) se.m_icon = icon;
            // The effect id picks which single stamina, fall-damage or stagger modifier gets
            // EffectValue; an unknown id leaves every modifier at its default.
            switch (sp.Effect)
            {
                case "sneak": se.m_sneakStaminaUseModifier = sp.EffectValue; break;
                case "fall": se.m_fallDamageModifier = sp.EffectValue; break;
                case "block": se.m_blockStaminaUseModifier = sp.EffectValue; break;
                case "run": se.m_runStaminaDrainModifier = sp.EffectValue; break;
                case "dodge": se.m_dodgeStaminaUseModifier = sp.EffectValue; break;
                case "stagger": se.m_staggerModifier = sp.EffectValue; break;
                // The undead bonus is not stored on the effect but in UndeadBonus, and the
                // effect's name hash is kept so other code can detect it.
                case "undead": UndeadBonus = sp.EffectValue; break;
            }
            Jotunn.Managers.ItemManager.Instance.AddStatusEffect(new Jotunn.Entities.CustomStatusEffect(se, false));
            if (sp.Effect == "undead") UndeadEffectHash = se.NameHash();
            return se;
        }

        /// <summary>
        /// Hides the cloned item's renderers and builds the scroll model with a material, colouring
        /// its seal parts.
        /// </summary>
        private void ApplyScrollModel(GameObject item, Color seal)
        {
            Material mat = null;
            // The first non-null material of the template is a fallback, used only if the
            // workbench extension's base material is not found.
            foreach (MeshRenderer r in item.GetComponentsInChildren<MeshRenderer>(true))
                if (mat == null && r.sharedMaterial != null) mat = r.sharedMaterial;
            Material wood = PieceBaseMaterial("piece_workbench_ext1");
            if (wood != null) mat = wood;
            if (mat == null) throw new Exception("kein Material");
            // All existing renderers, including those on inactive children, are disabled so only
            // the built model is visible.
            foreach (Renderer r in item.GetComponentsInChildren<Renderer>(true)) r.enabled = false;
            GameObject g = ModelLoader.Build(item, "VFP_Scroll", mat);
            g.transform.localScale = Vector3.one * 1.2f;
            foreach (MeshRenderer mr in g.GetComponentsInChildren<MeshRenderer>(true))
            {
                Material m = mr.sharedMaterial;
                if (m == null) continue;
                // The colour is set on the shared material, so it applies to every renderer using
                // that same material instance.
                if (mr.gameObject.name == "Seal" && m.HasProperty("_Color")) m.SetColor("_Color", seal);
                // The seal mark is 35% of the way from the seal colour to white, so a seal of
                // (0.6, 0.1, 0.1) gives (0.74, 0.415, 0.415).
                if (mr.gameObject.name == "SealMark" && m.HasProperty("_Color")) m.SetColor("_Color", Color.Lerp(seal, Color.white, 0.35f));
            }
        }

        private void AddSecretTranslations(
            System.Collections.Generic.Dictionary<string, string> de,
            System.Collections.Generic.Dictionary<string, string> en)
        {
            de["vfp_group_secret"] = "Geheimrezepte"; en["vfp_group_secret"] = "Secret recipes";
            de["vfp_scroll_learned"] = "Geheimrezept gelernt:"; en["vfp_scroll_learned"] = "Secret recipe learned:";
            de["vfp_secret_locked"] = "??? – Geheimrezept"; en["vfp_secret_locked"] = "??? – Secret recipe";
            de["vfp_secret_locked_desc"] = "Finde die passende Rezeptrolle, um dieses Geheimrezept zu lernen.";
            en["vfp_secret_locked_desc"] = "Find the matching recipe scroll to learn this secret recipe.";
            de["vfp_scroll_known"] = "Dieses Rezept kennst du schon."; en["vfp_scroll_known"] = "You already know this recipe.";
            // The keys and suffixes built here must match the tokens set in RegisterSecret and
            // CreateSecretEffect, or those texts will not resolve.
            foreach (SecretSpec sp in Secrets)
            {
                string key = "vfp_secret_" + sp.Id.ToLowerInvariant();
                string sk = "vfp_scroll_" + sp.Id.ToLowerInvariant();
                de[key] = sp.De;
                en[key] = sp.En;
                de[key + "_desc"] = sp.DescDe;
                en[key + "_desc"] = sp.DescEn;
                de[key + "_eff"] = sp.EffDe;
                en[key + "_eff"] = sp.EffEn;
                de[key + "_tip"] = sp.TipDe;
                en[key + "_tip"] = sp.TipEn;
                de[key + "_hint"] = sp.HintDe;
                en[key + "_hint"] = sp.HintEn;
                // The scroll keys match the scroll's m_name and m_description, which are built
                // from the same lower-cased id.
                de[sk] = "Rezeptrolle: " + sp.De;
                en[sk] = "Recipe scroll: " + sp.En;
                de[sk + "_desc"] = "Geheimrezept aus dem Gebiet " + sp.BiomeDe
                    + ". Rechtsklick, um es zu lernen. Gekocht wird am Runenkessel (Stufe "
                    + sp.Level + ").";
                en[sk + "_desc"] = "Secret recipe from the " + sp.BiomeEn
                    + ". Right-click to learn it. Cooked at the Runic Cauldron (level "
                    + sp.Level + ").";
            }
        }

        internal void LogInfo(string text) { Logger.LogInfo(text); }

        internal void LogChest(string n)
        {
            // Add reports whether the name was new, so each chest name is logged only once per
            // session.
            if (loggedChests.Add(n)) Logger.LogInfo("Truhe (LogChests): " + n);
        }

        private void ApplySecretPatches()
        {
            try
            {
                if (harmony == null) harmony = new Harmony(Guid);
                // Each nested type, public or not, is patched on its own, so one failing patch
                // class only disables itself and logs a warning.
                foreach (Type t in typeof(SecretPatches).GetNestedTypes(
                    BindingFlags.Public | BindingFlags.NonPublic))
                {
                    try { harmony.CreateClassProcessor(t).Patch(); }
                    catch (Exception e) { Logger.LogWarning("Geheimrezept-Patch " + t.Name + " nicht aktiv: " + e.Message); }
                }
            }
            catch (Exception e) { Logger.LogError("Geheimrezept-Patches: " + e); }
        }

        /// <summary>Normalisierter Prefab-Name eines (ggf. instanziierten) GameObjects.</summary>
        internal static string PrefabName(UnityEngine.GameObject go)
        {
            // Null gives an empty string, so callers can compare the result without a null check.
            if (go == null) return "";
            string n = go.name;
            // Everything from "(Clone)" onward is cut: "Chest_a(Clone)" becomes "Chest_a".
            int i = n.IndexOf("(Clone)", System.StringComparison.Ordinal);
            if (i >= 0) n = n.Substring(0, i);
            // A following " (" suffix is cut too, so "piece_chest (2)" becomes "piece_chest".
            i = n.IndexOf(" (", System.StringComparison.Ordinal);
            if (i >= 0) n = n.Substring(0, i);
            return n.Trim();
        }
    }
}
