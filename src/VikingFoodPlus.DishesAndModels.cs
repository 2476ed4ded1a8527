/*
 * Builds the mod's food items, feast items and crafting-station extension pieces by cloning
 * vanilla prefabs through Jotunn and then rewriting their data, icons and visuals. Item names and
 * descriptions become localization tokens, and food stats come from config entries keyed by food
 * id. Icons are decoded from PNG resources embedded in the assembly, and custom 3D models replace
 * the vanilla meshes, scaled and placed to sit where the old mesh stood. RegisterFood and
 * RegisterExtension drive the flow and call the icon, model and Decorate helpers before handing
 * the results to ItemManager or PieceManager. RegisterFlatbreadBaking depends on RegisterFood
 * having already created the flatbread item and its dough.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using System;
using System.Collections.Generic;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace VikingFoodPlus
{
    public partial class VikingFoodPlus : BaseUnityPlugin
    {
        /// <summary>
        /// Fills a cloned feast item's shared data from a FeastSpec: key becomes the "$key" and
        /// "$key_desc" tokens, and the four stat values are copied. Burn time is not set here, so
        /// it stays as on the source item. A null icon keeps the clone's existing icons, while a
        /// null drop throws before anything is written.
        /// </summary>
        private void SetupFeastItem(ItemDrop drop, FeastSpec feast, string key, Sprite icon)
        {
            if (drop == null) throw new Exception("ItemDrop fehlt");
            var s = drop.m_itemData.m_shared;
            s.m_name = "$" + key;
            s.m_description = "$" + key + "_desc";
            s.m_food = feast.Hp;
            s.m_foodStamina = feast.Stamina;
            s.m_foodEitr = feast.Eitr;
            s.m_foodRegen = feast.Regen;
            if (icon != null) s.m_icons = new Sprite[] { icon };
        }

        /// <summary>
        /// Recolors every non-particle renderer under root, including inactive ones, by multiplying
        /// the color properties of copied materials by tint.
        /// </summary>
        private void TintModel(GameObject root, Color tint)
        {
            // A lerp with t = 1 returns tint itself, so the multiplier is exactly the requested
            // color.
            Color faerbung = Color.Lerp(Color.white, tint, 1.0f);
            // Maps each original shared material to its tinted copy, so each material is cloned
            // once and renderers that share a material also share its copy.
            Dictionary<Material, Material> ersetzt = new Dictionary<Material, Material>();
            foreach (var rend in root.GetComponentsInChildren<Renderer>(true))
            {
                // Partikel (Brennen/Kohlen) NIE umfaerben: sonst brennt das Gras lila, nicht nur der Stern
                if (rend == null || rend.GetType().Name == "ParticleSystemRenderer") continue;
                // sharedMaterials hands back an array copy, so edits only take effect through the
                // assignment after the loop.
                var mats = rend.sharedMaterials;
                bool geaendert = false;
                for (int i = 0; i < mats.Length; i++)
                {
                    var m = mats[i];
                    if (m == null) continue;
                    Material nm;
                    if (!ersetzt.TryGetValue(m, out nm))
                    {
                        // Copying keeps the source material untouched, because vanilla objects
                        // that reference it would otherwise change color too.
                        nm = new Material(m);
                        nm.name = m.name + "_VFP";
                        foreach (var prop in new[] { "_Color", "_BaseColor", "_MainColor", "_TintColor" })
                        {
                            if (nm.HasProperty(prop))
                            {
                                var c = nm.GetColor(prop);
                                // Multiplies rgb and keeps alpha. For example, c = (0.8, 0.8, 0.8,
                                // 1) with tint (1, 0, 1) gives (0.8, 0, 0.8, 1).
                                nm.SetColor(prop, new Color(c.r * faerbung.r, c.g * faerbung.g, c.b * faerbung.b, c.a));
                            }
                        }
                        ersetzt[m] = nm;
                    }
                    mats[i] = nm;
                    // Set for any non-null slot, so every renderer that has at least one material
                    // gets its array written back.
                    geaendert = true;
                }
                if (geaendert) rend.sharedMaterials = mats;
            }
        }

        /// <summary>
        /// Walks every component under root, including inactive ones and excluding Transforms, and
        /// redirects reflected instance fields that point to oldItem. An ItemDrop field is switched
        /// to the new ItemDrop, a GameObject field to newItem, and a string equal to oldItem's name
        /// to newItem's name. List or array elements are replaced in place.
        /// </summary>
        private void ReplaceItemRefs(GameObject root, GameObject oldItem, GameObject newItem)
        {
            var oldDrop = oldItem.GetComponent<ItemDrop>();
            var newDrop = newItem.GetComponent<ItemDrop>();
            foreach (var comp in root.GetComponentsInChildren<Component>(true))
            {
                if (comp == null || comp is Transform) continue;
                foreach (var f in comp.GetType().GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance))
                {
                    try
                    {
                        // readonly and const fields cannot be reassigned through SetValue, so they
                        // are skipped.
                        if (f.IsInitOnly || f.IsLiteral) continue;
                        var val = f.GetValue(comp);
                        if (val == null) continue;
                        if (f.FieldType == typeof(ItemDrop))
                        {
                            if (val == (object)oldDrop) f.SetValue(comp, newDrop);
                        }
                        else if (f.FieldType == typeof(GameObject))
                        {
                            if (val == (object)oldItem) f.SetValue(comp, newItem);
                        }
                        else if (f.FieldType == typeof(string))
                        {
                            // Only an exact, case-sensitive match with the whole name is replaced.
                            // Strings that merely contain the name stay unchanged.
                            if ((string)val == oldItem.name) f.SetValue(comp, newItem.name);
                        }
                        else if (val is System.Collections.IList list)
                        {
                            // Elements are changed in place, so the component keeps its own list
                            // or array instance.
                            for (int i = 0; i < list.Count; i++)
                            {
                                if (list[i] == (object)oldDrop) list[i] = newDrop;
                                else if (list[i] == (object)oldItem) list[i] = newItem;
                            }
                        }
                    }
                    catch (Exception) { }
                }
            }
        }

        /// <summary>
        /// Decodes the embedded "VikingFoodPlus.Icons.&lt;id&gt;.png" into a center-pivoted sprite.
        /// It returns null with a warning if the resource is missing, and null without a warning on
        /// a short read or a failed decode.
        /// </summary>
        private Sprite LoadSprite(string id)
        {
            using (var stream = typeof(VikingFoodPlus).Assembly.GetManifestResourceStream("VikingFoodPlus.Icons." + id + ".png"))
            {
                if (stream == null) { Logger.LogWarning("Icon fehlt: " + id); return null; }
                byte[] buf = new byte[stream.Length];
                // Stream.Read may return fewer bytes than asked, so the loop keeps reading until
                // the buffer is full. A zero read before then counts as a failure.
                for (int r = 0; r < buf.Length; ) { int n = stream.Read(buf, r, buf.Length - r); if (n <= 0) return null; r += n; }
                // The 2x2 size is only a placeholder, because LoadImage resizes the texture to the
                // PNG's dimensions.
                var t = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                if (!ImageConversion.LoadImage(t, buf)) return null;
                t.name = "VFP_Icon_" + id;
                return Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(0.5f, 0.5f));
            }
        }

        /// <summary>
        /// Reads an instance field, public or not, by name. The fallback is returned when the field
        /// does not exist or its value is not a T, which includes a null value.
        /// </summary>
        private T ReadField<T>(object obj, string name, T fallback)
        {
            var field = obj.GetType().GetField(name, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            return field != null && field.GetValue(obj) is T ? (T)field.GetValue(obj) : fallback;
        }
        /// <summary>
        /// Parses a "Prefab:Amount" list separated by commas. For example, "Wood:10,Stone:5" yields
        /// two requirements, each with per-level amount 0 and the recover flag set.
        /// </summary>
        private RequirementConfig[] ParseRequirements(string spec)
        {
            var list = new List<RequirementConfig>();
            foreach (string entry in spec.Split(','))
            {
                string[] parts = entry.Trim().Split(':');
                int amount;
                // An entry without exactly one colon, or with a non-integer amount, is logged and
                // skipped rather than aborting the whole list.
                if (parts.Length != 2 || !int.TryParse(parts[1], out amount)) { Logger.LogWarning("Ungueltige Baukosten: " + entry); continue; }
                // Prefab names must already resolve in PrefabManager, so this only works after the
                // vanilla prefabs are loaded.
                if (PrefabManager.Instance.GetPrefab(parts[0]) == null) { Logger.LogWarning("Baukosten: Prefab nicht gefunden, uebersprungen: " + parts[0]); continue; }
                list.Add(new RequirementConfig(parts[0], amount, 0, true));
            }
            // The method only throws when no entry survives, so a partly valid spec still
            // registers with the entries that remain.
            if (list.Count == 0) throw new Exception("Keine gueltigen Baukosten in der Config");
            return list.ToArray();
        }

        /// <summary>
        /// Clones basePrefab into a hammer-buildable extension of the station named by Station. id
        /// must be longer than four characters, because the first four are cut to form the tokens.
        /// For example, an id "VFP_Rack" gives "$vfp_rack". style selects both the menu icon and
        /// the model: 3 and 2 have their own assets, and any other value falls to the ice
        /// distillery icon.
        /// </summary>
        private void RegisterExtension(string id, string basePrefab, string de, string en, int style, RequirementConfig[] requirements)
        {
            GameObject ext = PrefabManager.Instance.CreateClonedPrefab(id, basePrefab);
            if (ext == null) throw new Exception(basePrefab + " missing");
            Piece piece = ext.GetComponent<Piece>();
            if (piece == null) throw new Exception("Piece missing");
            piece.m_name = "$vfp_" + id.Substring(4).ToLowerInvariant();
            piece.m_description = "$vfp_" + id.Substring(4).ToLowerInvariant() + "_desc";
            // A missing or broken icon only logs a warning, and the piece still registers.
            try { ApplyPieceIcon(piece, style == 3 ? "BuildRuneDryingRack" : (style == 2 ? "BuildFermentBarrel" : "BuildIceDistillery")); } catch (Exception e) { Logger.LogWarning("Baumenü-Icon " + id + ": " + e.Message); }
            if (ext.GetComponent<Fermenter>() != null) PrepareBarrelFermenter(ext);
            StationExtension extension = ext.GetComponent<StationExtension>();
            if (extension == null) throw new Exception("StationExtension missing");
            var distField = typeof(StationExtension).GetField("m_maxStationDistance", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            // The reach to the station is overridden only if a float field with this name exists.
            // Otherwise the base prefab's distance stays.
            if (distField != null && distField.FieldType == typeof(float)) { distField.SetValue(extension, ExtensionDistance); } else Logger.LogWarning("Erweiterung " + id + ": StationExtension.m_maxStationDistance nicht gefunden, Abstand bleibt Vanilla");
            var stationField = typeof(StationExtension).GetField("m_craftingStation");
            if (stationField == null) throw new Exception("StationExtension.m_craftingStation missing");
            GameObject stationPrefab = PrefabManager.Instance.GetPrefab(Station);
            if (stationPrefab == null) throw new Exception("Runenkessel prefab missing");
            CraftingStation stationComponent = stationPrefab.GetComponent<CraftingStation>();
            // The field may hold either a CraftingStation component or a station name, so the
            // value is written in the matching form and any other type aborts.
            if (stationField.FieldType == typeof(CraftingStation)) stationField.SetValue(extension, stationComponent);
            else if (stationField.FieldType == typeof(string)) stationField.SetValue(extension, Station);
            else throw new Exception("Unsupported crafting station field: " + stationField.FieldType);
            // The vanilla renderers are hidden before Decorate runs, so anything Decorate attaches
            // is not caught by this loop.
            foreach (var renderer in ext.GetComponentsInChildren<Renderer>(true)) renderer.enabled = false;
            Decorate(ext, style);
            // Barrel states are set after Decorate has built the model, and a failure here does
            // not stop registration.
            if (ext.GetComponent<Fermenter>() != null) { try { SetupBarrelStates(ext); } catch (Exception e) { Logger.LogWarning("Gaerfass-Zustaende: " + e.Message); } }
            // Scales the whole prefab root, so the custom geometry and any colliders scale
            // together.
            ext.transform.localScale = Vector3.one * ExtensionScale;
            PieceManager.Instance.AddPiece(new CustomPiece(ext, true, new PieceConfig
                {
                    PieceTable = "_HammerPieceTable",
                    Category = "Crafting",
                    Requirements = requirements
                }));
        }

        /// <summary>
        /// Returns the first MeshRenderer material on the prefab whose shader name contains
        /// "Piece". If none matches, it returns the first non-null material instead, and null when
        /// the prefab is missing or has no materials.
        /// </summary>
        private static Material PieceBaseMaterial(string prefabName)
        {
            var prefab = PrefabManager.Instance.GetPrefab(prefabName);
            if (prefab == null) return null;
            Material fallback = null;
            foreach (var mr in prefab.GetComponentsInChildren<MeshRenderer>(true))
            {
                var m = mr.sharedMaterial;
                if (m == null || m.shader == null) continue;
                if (m.shader.name.Contains("Piece")) return m;
                if (fallback == null) fallback = m;
            }
            return fallback;
        }

        /// <summary>
        /// Feast models are looked up as "VFP_&lt;id&gt;". A missing model or a failed build leaves
        /// the vanilla look and only logs.
        /// </summary>
        private void ApplyFeastItemModel(GameObject item, string id)
        {
            string model = "VFP_" + id;
            if (!ModelLoader.Has(model)) { Logger.LogWarning("Festmahl " + id + ": kein eigenes Modell, Vanilla-Optik bleibt"); return; }
            try { ApplyDishModel(item, model); }
            catch (Exception e) { Logger.LogWarning("Festmahl " + id + ": eigenes Modell nicht moeglich: " + e.Message); }
        }

        // Sockelfrei: Gericht/Festmahl steht unmittelbar auf der Unterkante der bisherigen Form.
        // Rendering: Material nach Vanilla-Vorbild piece_workbench_ext1.
        internal void ApplyDishModel(GameObject item, string model)
        {
            // Measures the visible mesh of the old model in the local space of the anchor: the
            // "attach" child when present, else the item root. Several corners of each mesh's
            // bounding box are moved into anchor space and merged into one box.
            Transform attach = item.transform.Find("attach");
            Transform anchor = attach != null ? attach : item.transform;
            Bounds oldBounds = new Bounds();
            bool hasOld = false;
            foreach (var f in anchor.GetComponentsInChildren<MeshFilter>(true))
            {
                if (f.GetComponent<MeshRenderer>() == null || f.sharedMesh == null) continue;
                Bounds m = f.sharedMesh.bounds;
                foreach (Vector3 c in new[] { m.min, m.max, new Vector3(m.min.x, m.max.y, m.min.z), new Vector3(m.max.x, m.min.y, m.max.z), new Vector3(m.min.x, m.min.y, m.max.z), new Vector3(m.max.x, m.max.y, m.min.z) })
                {
                    Vector3 p = anchor.InverseTransformPoint(f.transform.TransformPoint(c));
                    if (!hasOld) { oldBounds = new Bounds(p, Vector3.zero); hasOld = true; } else oldBounds.Encapsulate(p);
                }
            }
            // With no measurable mesh, a 0.3-unit cube centered at the anchor origin is assumed,
            // which puts the bottom at y = -0.15.
            if (!hasOld) oldBounds = new Bounds(Vector3.zero, Vector3.one * 0.3f);
            // Takes the workbench extension's material first. If that is unavailable, it falls
            // back to the first material found on the item, and it throws only when neither
            // exists.
            Material mat = PieceBaseMaterial("piece_workbench_ext1");
            if (mat == null) foreach (var mr in item.GetComponentsInChildren<MeshRenderer>(true)) if (mat == null && mr.sharedMaterial != null) mat = mr.sharedMaterial;
            if (mat == null) throw new Exception("kein Material");
            // Hides every existing renderer before Build, so only the geometry added afterwards
            // stays visible.
            foreach (var r in item.GetComponentsInChildren<Renderer>(true)) r.enabled = false;
            GameObject child = ModelLoader.Build(anchor.gameObject, model, mat);
            // Das eigene Gericht steht gerade, unabhaengig von der Drehung von attach.
            if (attach != null && DishModelTweaks.TryGetValue(model, out float[] dishTweak) && dishTweak.Length > 2 && dishTweak[2] > 0f) child.transform.localRotation = Quaternion.Inverse(attach.localRotation);
            Bounds newBounds = new Bounds();
            bool hasNew = false;
            foreach (var f in child.GetComponentsInChildren<MeshFilter>(true))
            {
                if (f.sharedMesh == null) continue;
                Bounds m = f.sharedMesh.bounds;
                foreach (Vector3 c in new[] { m.min, m.max, new Vector3(m.min.x, m.max.y, m.min.z), new Vector3(m.max.x, m.min.y, m.max.z), new Vector3(m.min.x, m.min.y, m.max.z), new Vector3(m.max.x, m.max.y, m.min.z) })
                {
                    // The child's position is subtracted so newBounds is measured relative to the
                    // child's own origin. This lets the later scale and offset be applied from
                    // that origin.
                    Vector3 p = anchor.InverseTransformPoint(f.transform.TransformPoint(c)) - child.transform.localPosition;
                    if (!hasNew) { newBounds = new Bounds(p, Vector3.zero); hasNew = true; } else newBounds.Encapsulate(p);
                }
            }
            // The wider of the two horizontal sizes drives scaling, and the fallback is 1 when the
            // new model has no mesh.
            float extent = hasNew ? Mathf.Max(newBounds.size.x, newBounds.size.z) : 1f;
            // Dividing by the anchor's world scale makes the target width hold in world units. For
            // example, with target 0.4, ls 2 and extent 0.5, factor = (0.4 / 2) / 0.5 = 0.4, which
            // gives a world width of 0.5 * 0.4 * 2 = 0.4.
            float ls = Mathf.Abs(anchor.lossyScale.x) > 1e-5f ? Mathf.Abs(anchor.lossyScale.x) : 1f;
            // Nur Fest-Modelle (VFP_Feast*/VFP_Victory*) bekommen die Festmahl-Breite, alle anderen die Gericht-Breite;
            // eigene Anpassungen aus DishModelTweaks ueberschreiben danach.
            float targetWidth;
            if (model.StartsWith("VFP_Feast") || model.StartsWith("VFP_Victory")) targetWidth = FeastWidth;
            else targetWidth = DishWidth;
            float factor = extent > 0.001f ? (targetWidth / ls) / extent : 1f;
            float extraDown = 0f;
            // Tweak entries work as follows: [0] > 0 overrides the width, and [1] is a downward
            // shift in world units. Each array therefore needs at least two elements, and [2] is
            // the upright flag used above.
            if (DishModelTweaks.TryGetValue(model, out float[] dishModelTweak))
            {
                if (dishModelTweak[0] > 0f && extent > 0.001f) factor = (dishModelTweak[0] / ls) / extent;
                extraDown = dishModelTweak[1] / ls;
            }
            child.transform.localScale = Vector3.one * factor;
            // Centers the scaled model on the old model's x/z center and puts its lowest point at
            // the old lowest point. For example, old min.y -0.1, new min.y 0.2 and factor 0.5 give
            // y = -0.1 - 0.1 = -0.2, so the bottom lands at 0.2 * 0.5 - 0.2 = -0.1.
            float cx = oldBounds.center.x - (hasNew ? newBounds.center.x * factor : 0f);
            float cz = oldBounds.center.z - (hasNew ? newBounds.center.z * factor : 0f);
            float top = oldBounds.min.y - (hasNew ? newBounds.min.y * factor : 0f);
            child.transform.localPosition = new Vector3(cx, top + extraDown, cz);
        }

        /// <summary>
        /// Attaches the custom geometry for an extension or station to parent and adds its
        /// stage-visual component. Style 3, 2 and 1 map to the rune rack, BarrelId and Station
        /// models, and any other value maps to the ice distillery.
        /// </summary>
        private void Decorate(GameObject parent, int style)
        {
            string model = style == 3 ? "VFP_RuneDryingRack" : (style == 2 ? BarrelId : (style == 1 ? Station : "VFP_IceDistillery"));
            // Fermenter bases get the workbench extension material. Other parents reuse their
            // first mesh material, which works even after RegisterExtension has disabled their
            // renderers.
            Material mat = parent.GetComponent<Fermenter>() != null ? PieceBaseMaterial("piece_workbench_ext1") : null;
            if (mat == null) foreach (var r in parent.GetComponentsInChildren<MeshRenderer>(true)) if (r.sharedMaterial != null) { mat = r.sharedMaterial; break; }
            if (mat == null) { Logger.LogWarning("No source material for custom geometry"); return; }
            // Style 1 gets CauldronStageVisuals, and style 2 or higher gets ExtensionStageVisuals
            // with OwnTier set to the style. Each is added only if missing, and any failure is
            // logged instead of thrown.
            try { ModelLoader.Build(parent, model, mat); if (style == 1 && parent.GetComponent<CauldronStageVisuals>() == null) parent.AddComponent<CauldronStageVisuals>(); if (style >= 2 && parent.GetComponent<ExtensionStageVisuals>() == null) parent.AddComponent<ExtensionStageVisuals>().OwnTier = style; }
            catch (Exception e) { Logger.LogError("Modell " + model + ": " + e); }
        }

        /// <summary>
        /// Creates one food item from a FoodSpec by cloning QueensJam, then registers it with
        /// recipes at the configured cooking stations. The stat, duration, portion and ingredient
        /// values are all read from config dictionaries keyed by food.Id, so every food id needs an
        /// entry in each of them.
        /// </summary>
        private void RegisterFood(FoodSpec food)
        {
            string prefabName = "VFP_" + food.Id;
            GameObject item = PrefabManager.Instance.CreateClonedPrefab(prefabName, "QueensJam");
            if (item == null) throw new Exception("Missing item model: " + food.Model);
            ItemDrop drop = item.GetComponent<ItemDrop>();
            if (drop == null) throw new Exception("Missing ItemDrop on " + food.Model);
            // Points the drop prefab at the clone, so dropping the item spawns the clone rather
            // than QueensJam.
            drop.m_itemData.m_dropPrefab = item;
            var shared = drop.m_itemData.m_shared;
            shared.m_name = "$vfp_" + food.Id.ToLowerInvariant();
            shared.m_description = "$vfp_" + food.Id.ToLowerInvariant() + "_desc";
            shared.m_food = health[food.Id].Value;
            shared.m_foodStamina = stamina[food.Id].Value;
            shared.m_foodEitr = eitr[food.Id].Value;
            shared.m_foodBurnTime = duration[food.Id].Value;
            // Regen is written only for foods with positive Regen. Others keep the regen value of
            // the cloned item.
            if (food.Regen > 0) shared.m_foodRegen = regen[food.Id].Value;
            // The icon is applied before the buff, so the buff can reuse the item's first icon.
            try { ApplyEmbeddedIcon(drop, food.Id); } catch (Exception e) { Logger.LogWarning("Icon " + food.Id + ": " + e.Message); }
            if (foodBuffs.Value && Buffs.TryGetValue(food.Id, out BuffSpec buff))
            {
                try { Sprite effectIcon = shared.m_icons != null && shared.m_icons.Length > 0 ? shared.m_icons[0] : null; StatusEffect effect = CreateBuff(food.Id, buff, effectIcon); if (effect != null) shared.m_consumeStatusEffect = effect; }
                catch (Exception e) { Logger.LogWarning("Effekt " + food.Id + ": " + e.Message); }
            }
            // Eigenes 3D-Modell statt des Vanilla-Essensgeschirrs; Fehler beim Laden werden nur protokolliert.
            string model = DishModels.Contains(food.Id) ? "VFP_" + food.Id : "VFP_Food_" + food.Id;
            try { ApplyDishModel(item, model); }
            catch (Exception e) { Logger.LogWarning("Modell " + food.Id + ": " + e.Message); }
            // The item is registered before the ingredients are parsed, so a bad ingredient entry
            // leaves the item added but with no recipes.
            ItemManager.Instance.AddItem(new CustomItem(item, true));
            var requirements = new List<RequirementConfig>();
            foreach (string entry in ingredients[food.Id].Value.Split(','))
            {
                string[] parts = entry.Trim().Split(':');
                if (parts.Length != 2) throw new Exception("Invalid ingredient " + entry);
                string prefab = parts[0];
                if (PrefabManager.Instance.GetPrefab(prefab) == null) throw new Exception("Missing ingredient prefab: " + prefab);
                // Unlike ParseRequirements, a bad amount throws instead of being skipped.
                requirements.Add(new RequirementConfig(prefab, int.Parse(parts[1]), 0, true));
            }
            // Hearty flatbread is crafted as dough, and RegisterFlatbreadBaking later adds the
            // oven step that bakes that dough into the flatbread item.
            if (food.Id == "HeartyFlatbread") RegisterFlatbreadDough();
            string recipeItem = food.Id == "HeartyFlatbread" ? "VFP_HeartyFlatbreadDough" : prefabName;
            // Adds one recipe per station. With "Both", the names are "Recipe_<item>" and
            // "Recipe_<item>_Cauldron". A seasonal food starts disabled unless seasonalAlways is
            // on.
            foreach (string station in CookingStations())
            ItemManager.Instance.AddRecipe(new CustomRecipe(new RecipeConfig
                {
                    Name = "Recipe_" + recipeItem + (station == Station ? "" : "_Cauldron"),
                    Item = recipeItem,
                    CraftingStation = station,
                    MinStationLevel = food.Level,
                    Amount = portions[food.Id].Value,
                    Requirements = requirements.ToArray(),
                    Enabled = !Seasons.ContainsKey(food.Id) || seasonalAlways.Value
                }));
        }

        /// <summary>
        /// Maps the config value to station prefab names: "Cauldron" and "Both" are recognized, and
        /// any other value means the mod's own station only.
        /// </summary>
        private string[] CookingStations()
        {
            switch (cookingStation.Value)
            {
                case "Cauldron": return new string[] { "piece_cauldron" };
                case "Both": return new string[] { Station, "piece_cauldron" };
                default: return new string[] { Station };
            }
        }

        /// <summary>
        /// Clones vanilla BreadDough as the flatbread's intermediate item, with its own tokens and
        /// with food, stamina and eitr set to zero.
        /// </summary>
        private void RegisterFlatbreadDough()
        {
            GameObject dough = PrefabManager.Instance.CreateClonedPrefab("VFP_HeartyFlatbreadDough", "BreadDough");
            if (dough == null) throw new Exception("Vanilla BreadDough prefab not found");
            ItemDrop drop = dough.GetComponent<ItemDrop>();
            if (drop == null) throw new Exception("BreadDough has no ItemDrop");
            drop.m_itemData.m_dropPrefab = dough;
            drop.m_itemData.m_shared.m_name = "$vfp_flatbreaddough";
            drop.m_itemData.m_shared.m_description = "$vfp_flatbreaddough_desc";
            drop.m_itemData.m_shared.m_food = 0;
            drop.m_itemData.m_shared.m_foodStamina = 0;
            drop.m_itemData.m_shared.m_foodEitr = 0;
            ItemManager.Instance.AddItem(new CustomItem(dough, true));
        }

        /// <summary>
        /// Adds a dough-to-flatbread conversion to the oven prefab's list, modelled on the vanilla
        /// bread entry. Both VFP_HeartyFlatbread and its dough must already be registered, and each
        /// call appends another entry.
        /// </summary>
        private void RegisterFlatbreadBaking()
        {
            var oven = PrefabManager.Instance.GetPrefab("piece_oven");
            if (oven == null) throw new Exception("Vanilla piece_oven not found");
            CookingStation station = oven.GetComponent<CookingStation>();
            if (station == null) throw new Exception("Oven CookingStation not found");
            var field = typeof(CookingStation).GetField("m_conversion", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            if (field == null) throw new Exception("CookingStation.m_conversion not found");
            System.Collections.IList conversions = field.GetValue(station) as System.Collections.IList;
            if (conversions == null) throw new Exception("Oven conversion list unavailable");
            GameObject flatbread = PrefabManager.Instance.GetPrefab("VFP_HeartyFlatbread");
            GameObject dough = PrefabManager.Instance.GetPrefab("VFP_HeartyFlatbreadDough");
            if (flatbread == null || dough == null) throw new Exception("Flatbread item or dough missing");
            object template = null;
            foreach (var entry in conversions)
            {
                var from = entry.GetType().GetField("m_from")?.GetValue(entry) as ItemDrop;
                var to = entry.GetType().GetField("m_to")?.GetValue(entry) as ItemDrop;
                // Takes the first entry whose input name contains "BreadDough" and whose output
                // name contains "Bread" as the template.
                if (from != null && to != null && from.name.Contains("BreadDough") && to.name.Contains("Bread")) { template = entry; break; }
            }
            if (template == null) throw new Exception("Vanilla bread oven conversion not found");
            // A shallow MemberwiseClone keeps the template's other settings, such as cooking time,
            // and then only the input and output items are repointed.
            var copy = typeof(object).GetMethod("MemberwiseClone", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(template, null);
            copy.GetType().GetField("m_from").SetValue(copy, dough.GetComponent<ItemDrop>());
            copy.GetType().GetField("m_to").SetValue(copy, flatbread.GetComponent<ItemDrop>());
            conversions.Add(copy);
            Logger.LogInfo("Fladenbrot: Teig am Runenkessel, Backen im Kochofen registriert.");
        }

        /// <summary>
        /// Sets a piece's build-menu icon from the embedded "VikingFoodPlus.Icons.&lt;id&gt;.png".
        /// Unlike LoadSprite, it throws on a missing resource, a short read or a bad PNG, and
        /// RegisterExtension catches the exception.
        /// </summary>
        private void ApplyPieceIcon(Piece piece, string id)
        {
            var asm = typeof(VikingFoodPlus).Assembly;
            string resource = "VikingFoodPlus.Icons." + id + ".png";
            using (var stream = asm.GetManifestResourceStream(resource))
            {
                if (stream == null) throw new Exception("Icon resource missing: " + resource);
                byte[] bytes = new byte[stream.Length];
                int read = 0; while (read < bytes.Length) { int n = stream.Read(bytes, read, bytes.Length - read); if (n <= 0) throw new Exception("Unable to read icon: " + resource); read += n; }
                var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false); if (!ImageConversion.LoadImage(texture, bytes)) throw new Exception("Invalid PNG: " + resource);
                texture.name = "VFP_PieceIcon_" + id;
                piece.m_icon = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            }
        }

        /// <summary>
        /// Replaces an item's icon list with a single sprite from the embedded PNG. A missing
        /// resource only warns and keeps the cloned icon, while read or decode failures throw and
        /// RegisterFood catches them.
        /// </summary>
        private void ApplyEmbeddedIcon(ItemDrop item, string id)
        {
            var asm = typeof(VikingFoodPlus).Assembly;
            string resource = "VikingFoodPlus.Icons." + id + ".png";
            using (var stream = asm.GetManifestResourceStream(resource))
            {
                if (stream == null) { Logger.LogWarning("Eigenes Icon fehlt: " + resource); return; }
                byte[] bytes = new byte[stream.Length];
                int read = 0; while (read < bytes.Length) { int n = stream.Read(bytes, read, bytes.Length - read); if (n <= 0) throw new Exception("Could not read embedded icon"); read += n; }
                var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false); if (!ImageConversion.LoadImage(texture, bytes)) throw new Exception("PNG decode failed");
                texture.name = "VFP_Icon_" + id;
                item.m_itemData.m_shared.m_icons = new[] { Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f)) };
            }
        }
    }
}
