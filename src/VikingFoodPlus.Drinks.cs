/*
 * Registers the plugin's own drinks from the vanilla mead items. RegisterDrinks first reads the
 * vanilla mead and mead-base templates, the mead cauldron, the barrel and vanilla fermenters and
 * the Feaster build table. It then handles each enabled DrinkSpec in one of two ways. A single
 * drink becomes a cloned mead and mead base, with recipes and six-per-base fermenter conversions.
 * A group drink becomes a keg base, plus an edible keg item, a keg material and a placeable keg
 * piece built by RegisterKeg. The field drinkStartEffects is set at the start and read later by
 * CreateDrinkEffect as a fallback. GetDrinkSound caches the sound effects it builds in
 * drinkSounds, keyed by variant.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace VikingFoodPlus
{
    public partial class VikingFoodPlus : BaseUnityPlugin
    {
        /// <summary>Getränke, Met-Basen, Rezepte und Gaer-Konversionen registrieren.</summary>
        private void RegisterDrinks()
        {
            // Each lookup tries the exact prefab name first, then the first ObjectDB item whose
            // name starts with the prefix.
            GameObject vanillaBase = FindVanillaItem("MeadBaseTasty", "MeadBase");
            GameObject vanillaMead = FindVanillaItem("MeadTasty", "Mead");
            // Cleared on every run. CreateDrinkEffect falls back to this field when no custom
            // drink sound loads, so it must be filled before the drink loop below.
            drinkStartEffects = null;
            if (vanillaMead != null)
            {
                StatusEffect source = vanillaMead.GetComponent<ItemDrop>()
                    .m_itemData.m_shared.m_consumeStatusEffect;
                if (source != null)
                {
                    drinkStartEffects = source.m_startEffects;
                }
                // This loop only logs the names of the vanilla start-effect prefabs.
                if (drinkStartEffects != null && drinkStartEffects.m_effectPrefabs != null)
                {
                    foreach (EffectList.EffectData e in drinkStartEffects.m_effectPrefabs)
                    {
                        if (e != null && e.m_prefab != null)
                        {
                            Logger.LogInfo("Getraenke: Trinkeffekt " + e.m_prefab.name);
                        }
                    }
                }
            }
            // The check comes after the effect lookup. If either template is missing, no drink at
            // all is registered, because the exception leaves the method.
            if (vanillaBase == null || vanillaMead == null)
            {
                throw new Exception("Valheim-Met (MeadBaseTasty/MeadTasty) nicht gefunden");
            }
            // A null station name means single meads get no cauldron recipe. This happens when the
            // config option is off or when no cauldron prefab is found.
            string cauldron = drinksAtMeadKetill.Value ? ResolveMeadKetill() : null;
            GameObject barrel = PrefabManager.Instance.GetPrefab(BarrelId);
            // Without a Fermenter on the barrel, AddConversion returns at once. Bases can then
            // still be crafted, but the barrel cannot turn them into drinks.
            Fermenter barrelFermenter = barrel != null ? barrel.GetComponent<Fermenter>() : null;
            if (barrelFermenter == null)
            {
                Logger.LogWarning("Getraenke: Gaerfass ohne Gaer-Funktion, Metfaesschen nicht brau-bar");
            }
            // This template is optional and off unless configured. When it is null, the vanilla
            // fermenter conversions below are skipped.
            GameObject vanillaFermenter = drinksInVanillaFermenter.Value
                ? PrefabManager.Instance.GetPrefab("fermenter") : null;
            Fermenter vanillaF = vanillaFermenter != null
                ? vanillaFermenter.GetComponent<Fermenter>() : null;

            // The tray is the build-piece table carried by the Feaster item. Keg pieces are added
            // to it later by its GameObject name.
            PieceTable tray = null;
            string trayTableName = null;
            {
                GameObject feaster = PrefabManager.Instance.GetPrefab("Feaster");
                ItemDrop feasterDrop = feaster != null ? feaster.GetComponent<ItemDrop>() : null;
                if (feasterDrop != null && feasterDrop.m_itemData.m_shared.m_buildPieces != null)
                {
                    tray = feasterDrop.m_itemData.m_shared.m_buildPieces;
                    trayTableName = tray.gameObject.name;
                }
            }

            foreach (DrinkSpec d in Drinks)
            {
                if (!drinkEnabled[d.Id].Value)
                {
                    continue;
                }
                // An exception thrown inside this block skips only the current drink. Items and
                // effects already added for that drink before the failure stay registered.
                try
                {
                    // Ingredients are parsed first, so a bad ingredient string aborts the drink
                    // before any status effect or item is created.
                    RequirementConfig[] reqs = ParseIngredients(drinkIngredients[d.Id].Value);
                    StatusEffect effect = CreateDrinkEffect(d);
                    if (!d.Group)
                    {
                        // For the id "Skald" this makes the prefab VFP_Mead_Skald, the text key
                        // $vfp_mead_skald and the icon Mead_Skald.
                        GameObject item = CloneItem(
                            "VFP_Mead_" + d.Id, vanillaMead,
                            "vfp_mead_" + d.Id.ToLowerInvariant(), "Mead_" + d.Id);
                        // CloneItem has just cleared the inherited consume effect, so the custom
                        // effect is set here.
                        item.GetComponent<ItemDrop>().m_itemData.m_shared.m_consumeStatusEffect =
                            effect;
                        // Wikinger-Flasche mit farbiger Fuellung
                        try
                        {
                            // Ids without an entry in DrinkColors get yellow. A model failure is
                            // only logged and does not skip the drink.
                            ApplyFlaskModel(item, DrinkColors.ContainsKey(d.Id)
                                ? DrinkColors[d.Id] : Color.yellow);
                        }
                        catch (Exception fe)
                        {
                            Logger.LogWarning("Flaschen-Modell " + d.Id + ": " + fe.Message);
                        }
                        // When no Mead_ sprite was loaded for the effect, it borrows the item's
                        // first icon.
                        if (effect.m_icon == null)
                        {
                            effect.m_icon = FirstIcon(item);
                        }
                        ItemManager.Instance.AddItem(new CustomItem(item, true));

                        GameObject baseItem = CloneItem(
                            "VFP_MeadBase_" + d.Id, vanillaBase,
                            "vfp_meadbase_" + d.Id.ToLowerInvariant(), "MeadBase_" + d.Id);
                        // Links the base's tooltip to the finished mead's ItemDrop.
                        baseItem.GetComponent<ItemDrop>().m_itemData.m_shared.m_appendToolTip =
                            item.GetComponent<ItemDrop>();
                        ItemManager.Instance.AddItem(new CustomItem(baseItem, true));

                        // The cauldron recipe keeps an empty suffix. The rune station recipe gets
                        // "_Rune", so both can exist under different recipe names.
                        if (cauldron != null)
                        {
                            AddDrinkRecipe(baseItem.name, cauldron, 1, reqs, "");
                        }
                        // zusaetzlich oder statt des Metkessels am Runenkessel
                        if (drinksAtRuneCauldron.Value || cauldron == null)
                        {
                            // With no cauldron, this recipe is always added, so every single-drink
                            // base stays craftable somewhere.
                            AddDrinkRecipe(baseItem.name, Station, 1, reqs, "_Rune");
                        }
                        // One base yields six meads in each fermenter. Either call does nothing
                        // when its fermenter is null.
                        AddConversion(barrelFermenter, baseItem, item, 6);
                        AddConversion(vanillaF, baseItem, item, 6);
                    }
                    else
                    {
                        // A keg cannot be placed without the Feaster build table, so the drink is
                        // skipped here.
                        if (tray == null)
                        {
                            throw new Exception("Servierbrett (Feaster) nicht gefunden");
                        }
                        GameObject kegBase = CloneItem(
                            "VFP_KegBase_" + d.Id, vanillaBase,
                            "vfp_kegbase_" + d.Id.ToLowerInvariant(), "KegBase_" + d.Id);
                        ItemManager.Instance.AddItem(new CustomItem(kegBase, true));

                        ItemDrop kegDrop;
                        // RegisterKeg returns the keg material, which is the fermenter's output.
                        // Through the out parameter it also returns the edible keg item, which the
                        // base's tooltip points to.
                        GameObject kegMat = RegisterKeg(d, effect, tray, trayTableName,
                            out kegDrop);
                        kegBase.GetComponent<ItemDrop>().m_itemData.m_shared.m_appendToolTip =
                            kegDrop;

                        // Keg bases need station level 2 and are only made at Station, never at
                        // the mead cauldron.
                        AddDrinkRecipe(kegBase.name, Station, 2, reqs, "");
                        // One keg base ferments into exactly one keg material, and only in the
                        // barrel.
                        AddConversion(barrelFermenter, kegBase, kegMat, 1);
                    }
                }
                catch (Exception e)
                {
                    Logger.LogWarning("Getraenk " + d.Id + " übersprungen: " + e.Message);
                }
            }
        }

        /// <summary>Vanilla-Getränk per Prefabname oder Namensprefix finden.</summary>
        private GameObject FindVanillaItem(string exact, string prefix)
        {
            GameObject g = PrefabManager.Instance.GetPrefab(exact);
            if (g != null)
            {
                return g;
            }
            // The fallback needs a loaded ObjectDB. It returns the first match in m_items order.
            if (ObjectDB.instance != null)
            {
                foreach (GameObject item in ObjectDB.instance.m_items)
                {
                    if (item != null && item.name.StartsWith(prefix) &&
                        item.GetComponent<ItemDrop>() != null)
                    {
                        return item;
                    }
                }
            }
            return null;
        }

        /// <summary>Metkessel-Prefab finden.</summary>
        private string ResolveMeadKetill()
        {
            // The fixed prefab name wins. Otherwise the first crafting station whose prefab name
            // or display name contains one of the substrings is used.
            if (PrefabManager.Instance.GetPrefab("piece_MeadCauldron") != null)
            {
                return "piece_MeadCauldron";
            }
            ZNetScene zns = ZNetScene.instance;
            if (zns != null)
            {
                foreach (GameObject prefab in zns.m_prefabs)
                {
                    CraftingStation station = prefab != null
                        ? prefab.GetComponent<CraftingStation>() : null;
                    if (station == null)
                    {
                        continue;
                    }
                    // Prefab name and m_name are joined and lowercased, so the match ignores case.
                    // "ketill" alone already covers "meadketill".
                    string name = (prefab.name + " " + station.m_name).ToLowerInvariant();
                    if (name.Contains("meadcauldron") || name.Contains("meadketill") ||
                        name.Contains("ketill"))
                    {
                        return prefab.name;
                    }
                }
            }
            Logger.LogWarning("Getraenke: Metkessel nicht gefunden, " +
                              "Einzelmets werden am Runenkessel gebraut");
            return null;
        }

        /// <summary>„Prefab:anzahl,…“ in Requirementconfigs; ungueltige oder fehlende Zutaten
        /// loesen eine Ausnahme aus.</summary>
        private RequirementConfig[] ParseIngredients(string spec)
        {
            List<RequirementConfig> list = new List<RequirementConfig>();
            // "Honey:10, Raspberry:5" yields two requirements. Whitespace around each pair is
            // trimmed, but whitespace before the colon stays in the prefab name and makes the
            // lookup fail. An empty spec splits into one empty part and therefore throws.
            foreach (string part in spec.Split(','))
            {
                string[] kv = part.Trim().Split(':');
                int amount;
                // Zero or negative amounts pass this check unchanged.
                if (kv.Length != 2 || !int.TryParse(kv[1], out amount))
                {
                    throw new Exception("Ungueltige Zutat " + part);
                }
                if (PrefabManager.Instance.GetPrefab(kv[0]) == null)
                {
                    throw new Exception("Zutat fehlt: " + kv[0]);
                }
                // The requirement is given no extra amount per level and the recover flag set to
                // true.
                list.Add(new RequirementConfig(kv[0], amount, 0, true));
            }
            return list.ToArray();
        }

        /// <summary>Vanilla-Item klonen und mit VFP-Namen/Icon versehen.</summary>
        private GameObject CloneItem(string id, GameObject template, string key, string iconId)
        {
            // The clone is named by id. The ItemDrop check below throws when the template has
            // none.
            GameObject item = PrefabManager.Instance.CreateClonedPrefab(id, template);
            ItemDrop drop = item.GetComponent<ItemDrop>();
            if (drop == null)
            {
                throw new Exception("ItemDrop fehlt an " + template.name);
            }
            drop.m_itemData.m_shared.m_name = "$" + key;
            drop.m_itemData.m_shared.m_description = "$" + key + "_desc";
            // Points the drop prefab at the clone itself, so dropped copies spawn the clone and
            // not the vanilla template.
            drop.m_itemData.m_dropPrefab = item;
            // All inherited effects and the tooltip link are cleared. The callers then attach only
            // what each clone needs.
            drop.m_itemData.m_shared.m_consumeStatusEffect = null;
            drop.m_itemData.m_shared.m_attackStatusEffect = null;
            drop.m_itemData.m_shared.m_equipStatusEffect = null;
            drop.m_itemData.m_shared.m_appendToolTip = null;
            // When the sprite does not load, the template's icons stay in place.
            Sprite icon = LoadSprite(iconId);
            if (icon != null)
            {
                drop.m_itemData.m_shared.m_icons = new Sprite[] { icon };
            }
            return item;
        }

        /// <summary>Eigenes Wikinger-Flaschen-Modell mit farbiger Fuellung anlegen.</summary>
        private void ApplyFlaskModel(GameObject item, Color col)
        {
            // Uses the "attach" child when it exists, otherwise the item root. Bounds and the new
            // flask are both expressed in this transform's space.
            Transform host = item.transform.Find("attach") ?? item.transform;
            Material mat = null;
            Bounds b = new Bounds();
            bool found = false;
            // Four corners of each mesh's local box are carried into host space and merged, giving
            // one box around the vanilla meshes. The first non-null shared material is kept for
            // the flask.
            foreach (MeshFilter mf in host.GetComponentsInChildren<MeshFilter>(true))
            {
                MeshRenderer rend = mf.GetComponent<MeshRenderer>();
                if (rend == null || mf.sharedMesh == null)
                {
                    continue;
                }
                if (mat == null && rend.sharedMaterial != null)
                {
                    mat = rend.sharedMaterial;
                }
                Bounds lb = mf.sharedMesh.bounds;
                Vector3[] corners = new Vector3[]
                {
                    lb.min, lb.max,
                    new Vector3(lb.min.x, lb.max.y, lb.min.z),
                    new Vector3(lb.max.x, lb.min.y, lb.max.z)
                };
                foreach (Vector3 c in corners)
                {
                    Vector3 p = host.InverseTransformPoint(mf.transform.TransformPoint(c));
                    if (!found)
                    {
                        b = new Bounds(p, Vector3.zero);
                        found = true;
                    }
                    else
                    {
                        b.Encapsulate(p);
                    }
                }
            }
            // Throws when no material was found. RegisterDrinks catches this and only logs a
            // warning.
            if (mat == null)
            {
                throw new Exception("kein Material am Vanilla-Met");
            }
            // Every vanilla renderer under host is disabled, so only the flask built next stays
            // visible.
            foreach (Renderer r in host.GetComponentsInChildren<Renderer>(true))
            {
                r.enabled = false;
            }
            // Modell auf die Hoehe des Vanilla-Mets skalieren
            GameObject flask = ModelLoader.Build(host.gameObject, "VFP_MeadFlask", mat);
            // Example: a vanilla height of 0.278 gives a scale of 0.278 / 1.39 = 0.2. When no mesh
            // was found, or the height is at most 0.01, 0.30 is used instead, giving about 0.216.
            float scale = (found && b.size.y > 0.01f ? b.size.y : 0.30f) / 1.39f;
            flask.transform.localScale = Vector3.one * scale;
            // The flask stands on the bottom centre of the vanilla box.
            flask.transform.localPosition = found
                ? new Vector3(b.center.x, b.min.y, b.center.z) : Vector3.zero;
            flask.transform.localRotation = Quaternion.Euler(0f, 55f, 0f);
            // Only the children named Liquid, LiquidTop and Glass are tinted, and their shared
            // materials are changed in place. Any other part keeps its material.
            foreach (MeshRenderer r in flask.GetComponentsInChildren<MeshRenderer>(true))
            {
                Material m = r.sharedMaterial;
                if (m == null)
                {
                    continue;
                }
                Color c;
                Color emis = Color.black;
                switch (r.gameObject.name)
                {
                    case "Liquid":
                        c = col;
                        // Multiplying a Color also scales its alpha, so here the emission alpha
                        // becomes 0.35 times the fill alpha.
                        emis = col * 0.35f;
                        break;
                    case "LiquidTop":
                        c = Color.Lerp(col, Color.white, 0.2f);
                        emis = col * 0.5f;
                        break;
                    case "Glass":
                        // The 0.85 factor also dims alpha, so alpha is reset to 1 afterwards.
                        // Glass keeps a black emission.
                        c = Color.Lerp(col, Color.white, 0.3f) * 0.85f;
                        c.a = 1f;
                        break;
                    default:
                        continue;
                }
                if (m.HasProperty("_Color"))
                {
                    m.SetColor("_Color", c);
                }
                if (m.HasProperty("_EmissionColor"))
                {
                    m.SetColor("_EmissionColor", emis);
                    // The keyword lets shaders that check _EMISSION use the colour just set.
                    m.EnableKeyword("_EMISSION");
                }
            }
        }

        /// <summary>
        /// Returns the item's first icon, or null when it has none. RegisterDrinks uses it as the
        /// effect icon fallback.
        /// </summary>
        private static Sprite FirstIcon(GameObject item)
        {
            ItemDrop.ItemData.SharedData sd = item.GetComponent<ItemDrop>().m_itemData.m_shared;
            if (sd.m_icons == null || sd.m_icons.Length == 0)
            {
                return null;
            }
            return sd.m_icons[0];
        }

        /// <summary>Getränk-Rezept an einer Station anlegen.</summary>
        private void AddDrinkRecipe(string item, string station, int level,
                                    RequirementConfig[] reqs, string suffix)
        {
            // The recipe name is "Recipe_" + item + suffix, for example
            // Recipe_VFP_MeadBase_Skald_Rune. Each craft yields one item.
            ItemManager.Instance.AddRecipe(new CustomRecipe(
                new RecipeConfig
                {
                    Name = "Recipe_" + item + suffix,
                    Item = item,
                    CraftingStation = station,
                    MinStationLevel = level,
                    Amount = 1,
                    Requirements = reqs
                }));
        }

        /// <summary>Konversion „1 Met → eigenes/Vanilla-Faesschen“ ueber m_conversion anhängen
        /// (wie bei Vanillas Mead-base → Mead).</summary>
        private void AddConversion(Fermenter fermenter, GameObject from, GameObject to, int count)
        {
            // A missing fermenter is a silent no-op, so callers can pass optional fermenters
            // unchecked.
            if (fermenter == null)
            {
                return;
            }
            // m_conversion is reached by reflection, whether it is public or not.
            FieldInfo fi = typeof(Fermenter).GetField("m_conversion",
                BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            System.Collections.IList list = fi != null
                ? fi.GetValue(fermenter) as System.Collections.IList : null;
            if (list == null)
            {
                throw new Exception("Fermenter.m_conversion fehlt");
            }
            // The conversion type is taken from the list's generic argument, so this only works on
            // a generic list.
            Type convType = list.GetType().GetGenericArguments()[0];
            object conv = Activator.CreateInstance(convType);
            convType.GetField("m_from").SetValue(conv, from.GetComponent<ItemDrop>());
            convType.GetField("m_to").SetValue(conv, to.GetComponent<ItemDrop>());
            // When the conversion type has no m_producedItems field, count is ignored.
            FieldInfo fc = convType.GetField("m_producedItems");
            if (fc != null)
            {
                fc.SetValue(conv, count);
            }
            // The conversion is appended to the given Fermenter component's list.
            list.Add(conv);
        }

        /// <summary>Status-Effekt für ein VFP-Getränk.</summary>
        private StatusEffect CreateDrinkEffect(DrinkSpec d)
        {
            SE_VFPDrink effect = ScriptableObject.CreateInstance<SE_VFPDrink>();
            effect.name = "SE_VFP_Drink_" + d.Id;
            effect.m_name = "$vfp_drinkfx_" + d.Id.ToLowerInvariant();
            effect.m_tooltip = "$vfp_drinkfx_" + d.Id.ToLowerInvariant() + "_tip";
            // Name, tooltip key and category are all derived from the lowercased id, for example
            // vfp_drink_skald.
            effect.m_category = "vfp_drink_" + d.Id.ToLowerInvariant();
            // The duration comes from this drink's config entry.
            effect.m_ttl = drinkDuration[d.Id].Value;
            // Kegs use KegSoundVariant and single drinks use DrinkSoundVariant. When no custom
            // sound exists, the vanilla mead start effects are used. When neither exists, the
            // effect keeps its default start effects.
            EffectList soundVariant = GetDrinkSound(d.Group ? KegSoundVariant : DrinkSoundVariant);
            if (soundVariant != null)
            {
                effect.m_startEffects = soundVariant;
            }
            else if (drinkStartEffects != null)
            {
                effect.m_startEffects = drinkStartEffects;
            }
            effect.Kind = d.Id;
            effect.Group = d.Group;
            effect.BaseStrength = drinkStrength[d.Id].Value;
            // Strength starts equal to the configured base strength.
            effect.Strength = effect.BaseStrength;
            Sprite icon = LoadSprite((d.Group ? "Keg_" : "Mead_") + d.Id);
            if (icon != null)
            {
                effect.m_icon = icon;
            }
            // Only the Skald drink raises all skills, using the configured strength as its
            // modifier.
            if (d.Id == "Skald")
            {
                effect.m_raiseSkill = Skills.SkillType.All;
                effect.m_raiseSkillModifier = effect.BaseStrength;
            }
            // The effect is registered here and also returned, so the caller can attach it to the
            // item.
            ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(effect, false));
            return effect;
        }

        /// <summary>Volles Faesschen samt Servierbrett-Bestueckung anlegen:
        /// Vanilla-Festmahl wird geklont und in den VFP-Met umgehaengt.</summary>
        private GameObject RegisterKeg(DrinkSpec d, StatusEffect se, PieceTable table,
                                       string tableName, out ItemDrop eatDrop)
        {
            // For "Skald" this gives vfp_keg_skald, VFP_Keg_Skald, VFP_Keg_Skald_Material and
            // VFP_Keg_Skald_Piece.
            string kegKey = "vfp_keg_" + d.Id.ToLowerInvariant();
            string itemId = "VFP_Keg_" + d.Id;
            string materialId = "VFP_Keg_" + d.Id + "_Material";
            string pieceId = "VFP_Keg_" + d.Id + "_Piece";

            GameObject vanillaFeast = PrefabManager.Instance.GetPrefab("FeastSwamps");
            GameObject vanillaMat = PrefabManager.Instance.GetPrefab("FeastSwamps_Material");
            if (vanillaFeast == null || vanillaMat == null)
            {
                throw new Exception("Vanilla-Festmahl FeastSwamps nicht gefunden");
            }
            Sprite icon = LoadSprite("Keg_" + d.Id);

            // Servierplatten-Eintrag
            GameObject piece = PrefabManager.Instance.CreateClonedPrefab(itemId, vanillaFeast);
            SetupKegItem(piece.GetComponent<ItemDrop>(), kegKey, icon, se);
            piece.GetComponent<ItemDrop>().m_itemData.m_dropPrefab = piece;
            piece.GetComponent<ItemDrop>().m_itemData.m_shared.m_appendToolTip = null;
            eatDrop = piece.GetComponent<ItemDrop>();
            ItemManager.Instance.AddItem(new CustomItem(piece, true));

            // Stapel
            GameObject stack = PrefabManager.Instance.CreateClonedPrefab(materialId, vanillaMat);
            // The material clone gets no consume effect. Its tooltip shows the edible keg item.
            SetupKegItem(stack.GetComponent<ItemDrop>(), kegKey, icon, null);
            stack.GetComponent<ItemDrop>().m_itemData.m_dropPrefab = stack;
            stack.GetComponent<ItemDrop>().m_itemData.m_shared.m_appendToolTip = eatDrop;
            ItemManager.Instance.AddItem(new CustomItem(stack, true));

            // Gewaehlte Vanilla-Platte im Servierbrett
            GameObject vanilla = null;
            // Finds the Feaster table entry that lists the vanilla feast material among its
            // resources. That entry serves as the geometry template for the new piece.
            foreach (GameObject p in table.m_pieces)
            {
                Piece pc = p != null ? p.GetComponent<Piece>() : null;
                if (pc == null || pc.m_resources == null)
                {
                    continue;
                }
                foreach (Piece.Requirement r in pc.m_resources)
                {
                    if (r != null && r.m_resItem != null &&
                        r.m_resItem.gameObject.name == vanillaMat.name)
                    {
                        vanilla = p;
                        break;
                    }
                }
                if (vanilla != null)
                {
                    break;
                }
            }
            if (vanilla == null)
            {
                throw new Exception("Vanilla-Platte FeastSwamps im Servierbrett nicht gefunden");
            }
            // ReplaceItemRefs is called with each vanilla/clone pair: first the feast item, then
            // its material.
            GameObject geoPiece = PrefabManager.Instance.CreateClonedPrefab(pieceId, vanilla);
            ReplaceItemRefs(geoPiece, vanillaFeast, piece);
            ReplaceItemRefs(geoPiece, vanillaMat, stack);
            Feast feast = geoPiece.GetComponentInChildren<Feast>(true);
            if (feast == null)
            {
                throw new Exception("Feast-Komponente fehlt");
            }
            // Eating from the placed keg now uses the drink item. The eat effect is replaced with
            // an empty list.
            feast.m_foodItem = piece.GetComponent<ItemDrop>();
            feast.m_eatEffect = new EffectList();
            // VFP-Faesschenmodell ersetzt die ausgeblendete Vanilla-Geometrie
            Material plankMat = null;
            foreach (MeshRenderer r in geoPiece.GetComponentsInChildren<MeshRenderer>(true))
            {
                if (plankMat == null && r.sharedMaterial != null)
                {
                    plankMat = r.sharedMaterial;
                }
            }
            foreach (Renderer r in geoPiece.GetComponentsInChildren<Renderer>(true))
            {
                r.enabled = false;
            }
            if (plankMat != null)
            {
                try
                {
                    // A keg model failure is only logged, and the piece is still registered.
                    GameObject keg = ModelLoader.Build(geoPiece, "VFP_Keg", plankMat);
                    DecorateKeg(keg, d.Id);
                }
                catch (Exception me)
                {
                    Logger.LogWarning("Faesschen-Modell: " + me.Message);
                }
            }
            // Stapel-Icon: Vanilla-Fass durch VFP-Faesschen-Modell tauschen
            try
            {
                ApplyKegItemModel(stack, d.Id);
            }
            catch (Exception me)
            {
                Logger.LogWarning("Faesschen-Item " + d.Id + ": " + me.Message);
            }
            // Platten-Item ebenso; Fehler werden ignoriert
            try
            {
                // Unlike the material model above, failures on the edible item model are swallowed
                // without logging.
                ApplyKegItemModel(piece, d.Id);
            }
            catch (Exception)
            {
            }
            Piece pieceData = geoPiece.GetComponent<Piece>();
            pieceData.m_name = "$" + kegKey;
            pieceData.m_description = "$" + kegKey + "_desc";
            if (icon != null)
            {
                pieceData.m_icon = icon;
            }
            // Placing the piece consumes one keg material, and the piece appears on the Feaster
            // table.
            PieceManager.Instance.AddPiece(new CustomPiece(geoPiece, true,
                new PieceConfig
                {
                    PieceTable = tableName,
                    Requirements = new RequirementConfig[]
                    {
                        new RequirementConfig(materialId, 1, 0, true)
                    }
                }));
            // The material is returned because it is the barrel conversion's target.
            return stack;
        }

        /// <summary>VFP-Faesschenmodell auf ein Vanilla-Geometrie-Stueck (Stapel/Platte)
        /// setzen: Vanilla-Fass ausblenden, Modell an die Vanilla-Groesse skalieren,
        /// Bandfarbe des Fasses waehlen.</summary>
        private void ApplyKegItemModel(GameObject item, string id)
        {
            Material material = null;
            Bounds b = new Bounds();
            bool found = false;
            Transform host = item.transform;
            // Here six of the eight corners of each vanilla mesh box are merged into item space.
            foreach (MeshFilter mf in item.GetComponentsInChildren<MeshFilter>(true))
            {
                MeshRenderer rend = mf.GetComponent<MeshRenderer>();
                if (rend == null || mf.sharedMesh == null)
                {
                    continue;
                }
                if (material == null && rend.sharedMaterial != null)
                {
                    material = rend.sharedMaterial;
                }
                Bounds lb = mf.sharedMesh.bounds;
                Vector3[] corners = new Vector3[]
                {
                    lb.min, lb.max,
                    new Vector3(lb.min.x, lb.max.y, lb.min.z),
                    new Vector3(lb.max.x, lb.min.y, lb.max.z),
                    new Vector3(lb.min.x, lb.min.y, lb.max.z),
                    new Vector3(lb.max.x, lb.max.y, lb.min.z)
                };
                foreach (Vector3 c in corners)
                {
                    Vector3 p = host.InverseTransformPoint(mf.transform.TransformPoint(c));
                    if (!found)
                    {
                        b = new Bounds(p, Vector3.zero);
                        found = true;
                    }
                    else
                    {
                        b.Encapsulate(p);
                    }
                }
            }
            // Throws without a material or mesh. Both callers catch this.
            if (material == null || !found)
            {
                throw new Exception("kein Modell am Vanilla-Item");
            }
            foreach (Renderer r in item.GetComponentsInChildren<Renderer>(true))
            {
                r.enabled = false;
            }
            GameObject keg = ModelLoader.Build(item, "VFP_Keg", material);
            DecorateKeg(keg, id);
            // Boden ans Vanilla-Boden angleichen und auf groessere Flaeche der
            // Vanilla-Geometrie (Stapel/Platte) skalieren
            Bounds kb = new Bounds();
            bool foundK = false;
            // The built keg is measured in its own local space, using only the min and max corners
            // of each mesh.
            foreach (MeshFilter mf in keg.GetComponentsInChildren<MeshFilter>(true))
            {
                if (mf.sharedMesh == null)
                {
                    continue;
                }
                Bounds lb = mf.sharedMesh.bounds;
                foreach (Vector3 c in new Vector3[] { lb.min, lb.max })
                {
                    Vector3 p = keg.transform.InverseTransformPoint(mf.transform.TransformPoint(c));
                    if (!foundK)
                    {
                        kb = new Bounds(p, Vector3.zero);
                        foundK = true;
                    }
                    else
                    {
                        kb.Encapsulate(p);
                    }
                }
            }
            // Example: a vanilla footprint of 0.6 gives a target of 0.51. A keg width of 1.2 then
            // gives a factor of 0.425. Widths at or below 0.001 leave a factor of 1.
            float vanillaArea = Mathf.Max(b.size.x, b.size.z) * 0.85f;
            float kegArea = foundK ? Mathf.Max(kb.size.x, kb.size.z) : 1f;
            float factor = kegArea > 0.001f ? vanillaArea / kegArea : 1f;
            keg.transform.localScale = Vector3.one * factor;
            // The keg's lowest point, scaled by factor, is moved onto the vanilla bottom. Example:
            // kb.min.y = -0.1 with factor 0.425 lifts the keg by 0.0425.
            keg.transform.localPosition = new Vector3(
                b.center.x,
                b.min.y - (foundK ? kb.min.y * factor : 0f),
                b.center.z);
        }

        /// <summary>Symbol und Bandfarbe am eigenen Faesschenmodell.</summary>
        private void DecorateKeg(GameObject geo, string id)
        {
            AddKegSymbol(geo, id);
            Color col;
            // Only ids listed in KegColors get tinted bands, and only renderers named K_Bands are
            // touched. Their shared material gets the colour and a faint emission at 0.15 of it.
            if (KegColors.TryGetValue(id, out col))
            {
                foreach (MeshRenderer rend in geo.GetComponentsInChildren<MeshRenderer>(true))
                {
                    if (rend.gameObject.name == "K_Bands" && rend.sharedMaterial != null)
                    {
                        Material m = rend.sharedMaterial;
                        if (m.HasProperty("_Color"))
                        {
                            m.SetColor("_Color", col);
                        }
                        if (m.HasProperty("_EmissionColor"))
                        {
                            m.SetColor("_EmissionColor", col * 0.15f);
                        }
                    }
                }
            }
        }

        /// <summary>Trink-Geräusch je Variante: 1 Einzelmet, 2 Faesschen.</summary>
        private EffectList GetDrinkSound(int variant)
        {
            // A variant of zero or less turns the custom sound off, so CreateDrinkEffect falls
            // back to the vanilla mead effects.
            if (variant <= 0)
            {
                return null;
            }
            EffectList existing;
            // Results are cached per variant, including a null from a caught exception. A missing
            // wav returns before the cache write, so it is retried on the next call.
            if (drinkSounds.TryGetValue(variant, out existing))
            {
                return existing;
            }
            EffectList effect = null;
            try
            {
                AudioClip clip = LoadWav("Drink" + variant);
                if (clip == null)
                {
                    return null;
                }
                // Vanilla-Verzehr-Geraeusch als Basis
                GameObject template = null;
                // Uses the first Player consume-effect prefab that has a ZSFX as the template, so
                // the custom clip plays through the same sound setup.
                GameObject player = PrefabManager.Instance.GetPrefab("Player");
                Humanoid humanoid = player != null
                    ? player.GetComponent<Humanoid>() : null;
                if (humanoid != null && humanoid.m_consumeItemEffects != null &&
                    humanoid.m_consumeItemEffects.m_effectPrefabs != null)
                {
                    foreach (EffectList.EffectData ed in humanoid.m_consumeItemEffects.m_effectPrefabs)
                    {
                        if (ed != null && ed.m_prefab != null &&
                            ed.m_prefab.GetComponentInChildren<ZSFX>(true) != null)
                        {
                            template = ed.m_prefab;
                            break;
                        }
                    }
                }
                GameObject sfx;
                if (template != null)
                {
                    sfx = PrefabManager.Instance.CreateClonedPrefab(
                        "sfx_VFP_Drink" + variant, template);
                    // Every ZSFX gets only the custom clip, with a small random pitch range of
                    // 0.95 to 1.05.
                    foreach (ZSFX zsfx in sfx.GetComponentsInChildren<ZSFX>(true))
                    {
                        zsfx.m_audioClips = new AudioClip[] { clip };
                        zsfx.m_minPitch = 0.95f;
                        zsfx.m_maxPitch = 1.05f;
                    }
                    // Particle and mesh renderers are hidden, so the clone only produces sound.
                    foreach (ParticleSystemRenderer r in
                        sfx.GetComponentsInChildren<ParticleSystemRenderer>(true))
                    {
                        r.enabled = false;
                    }
                    foreach (MeshRenderer r in sfx.GetComponentsInChildren<MeshRenderer>(true))
                    {
                        r.enabled = false;
                    }
                }
                else
                {
                    // Without a template, a plain 3D AudioSource plays on spawn, can be heard up
                    // to 20 units away, and is destroyed half a second after the clip ends.
                    sfx = PrefabManager.Instance.CreateEmptyPrefab(
                        "sfx_VFP_Drink" + variant, false);
                    AudioSource source = sfx.AddComponent<AudioSource>();
                    source.clip = clip;
                    source.playOnAwake = true;
                    source.spatialBlend = 1f;
                    source.maxDistance = 20f;
                    TimedDestruction kill = sfx.AddComponent<TimedDestruction>();
                    kill.m_timeout = clip.length + 0.5f;
                    kill.m_triggerOnAwake = true;
                }
                PrefabManager.Instance.AddPrefab(new CustomPrefab(sfx, false));
                effect = new EffectList();
                // The single sound prefab is attached to the target, with m_variant -1.
                effect.m_effectPrefabs = new EffectList.EffectData[]
                {
                    new EffectList.EffectData
                    {
                        m_prefab = sfx,
                        m_enabled = true,
                        m_variant = -1,
                        m_attach = true
                    }
                };
                Logger.LogInfo("Getraenke: eigenes Trinkgeraeusch " + variant +
                               (template != null ? " (ueber " + template.name + ")" : " (AudioSource)"));
            }
            catch (Exception e)
            {
                Logger.LogWarning("Trinkgeraeusch: " + e.Message);
            }
            drinkSounds[variant] = effect;
            return effect;
        }
    }
}
