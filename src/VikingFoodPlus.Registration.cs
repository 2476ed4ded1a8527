/*
 * Builds the mod's stations, extensions, foods, buffs, feasts and fire with Jotunn, using clones
 * and data from vanilla prefabs. Register runs each group in its own try/catch, so a failing group
 * logs an error and the later groups still register. Most groups are gated by config entries. The
 * cauldron is cloned from the vanilla cauldron and can get a child fire object: its fuel values
 * and flame objects are read by reflection from the vanilla fire_pit, and trigger areas are added
 * for the station's fire check points. Seasonal recipes are moved into the Player prefab's
 * seasonal item groups, or enabled year-round when no group can be found.
 */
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
        /// <summary>
        /// The order matters: the station is created before anything that may reference it, and
        /// translations are registered last so they run even when earlier groups failed.
        /// </summary>
        private void Register()
        {
            // Unsubscribing first means a second raise of the event cannot register every prefab a
            // second time.
            PrefabManager.OnVanillaPrefabsAvailable -= Register;
            try { RegisterStation(); } catch (System.Exception e) { Logger.LogError("Runenkessel: " + e); }
            try
            {
                // The second argument is "fermenter" only when drinks are enabled and that vanilla
                // prefab exists; otherwise it falls back to "piece_workbench_ext1".
                RegisterExtension(BarrelId, drinksEnabled.Value && PrefabManager.Instance.GetPrefab("fermenter") != null
                    ? "fermenter" : "piece_workbench_ext1",
                    "Gärfass", "Fermentation barrel", 2,
                    new[] { new RequirementConfig("FineWood", 15), new RequirementConfig("Iron", 8),
                    new RequirementConfig("ElderBark", 5) });
            }
            catch (System.Exception e) { Logger.LogError("Gärfass: " + e); }
            try
            {
                RegisterExtension("VFP_RuneDryingRack", "piece_workbench_ext1",
                    "Runen-Trockengestell", "Runic drying rack", 3,
                    new[] { new RequirementConfig("YggdrasilWood", 15), new RequirementConfig("BlackMetal", 10),
                    new RequirementConfig("BlackMarble", 5) });
            }
            catch (System.Exception e) { Logger.LogError("Trockengestell: " + e); }
            // The cost comes from a config string, so a malformed value throws inside
            // ParseRequirements and only the distillery is skipped.
            try { RegisterExtension("VFP_IceDistillery", "piece_workbench_ext1", "Eisdestillerie", "Ice distillery", 4, ParseRequirements(distilleryCost.Value)); }
            catch (System.Exception e) { Logger.LogError("Eisdestillerie: " + e); }
            foreach (var food in Foods)
            {
                // When seasonal dishes are off, a seasonal food is skipped even if its own food
                // toggle is on.
                if (Seasons.ContainsKey(food.Id) && !seasonalEnabled.Value) continue;
                // A failure for one food is logged as a warning with only the message, and the
                // loop moves on to the next food.
                try { if (foodEnabled[food.Id].Value) RegisterFood(food); }
                catch (System.Exception e) { Logger.LogWarning("Rezept " + food.Id + " übersprungen: " + e.Message); }
            }
            try { RegisterSecrets(); } catch (System.Exception e) { Logger.LogError("Geheimrezepte: " + e); }
            if (feastsEnabled.Value) { try { RegisterFeasts(); } catch (System.Exception e) { Logger.LogError("Festmahle: " + e); } }
            if (drinksEnabled.Value) { try { RegisterDrinks(); } catch (System.Exception e) { Logger.LogError("Getraenke: " + e); } }
            // Flatbread baking depends on the HeartyFlatbread food toggle, not on a setting of its
            // own.
            try { if (foodEnabled["HeartyFlatbread"].Value) RegisterFlatbreadBaking(); } catch (System.Exception e) { Logger.LogError("Fladenbrot-Kochofen: " + e); }
            if (feedEnabled.Value) { try { RegisterFeeds(); } catch (System.Exception e) { Logger.LogError("Tierfutter: " + e); } }
            if (victoryEnabled.Value) { try { RegisterVictoryFeasts(); } catch (System.Exception e) { Logger.LogError("Siegesmaehler: " + e); } }
            try { RegisterTranslations(); } catch (System.Exception e) { Logger.LogError("Localization: " + e); }
            Logger.LogInfo("Viking Feast 2.0.0 registration complete.");
        }

        /// <summary>
        /// Failures of the clone or a missing CraftingStation throw to Register. Icon, steam and
        /// fire failures are only logged, so the piece is still added without them.
        /// </summary>
        private void RegisterStation()
        {
            var station = PrefabManager.Instance.CreateClonedPrefab(Station, "piece_cauldron");
            if (station == null) throw new System.Exception("piece_cauldron missing");
            var cs = station.GetComponent<CraftingStation>();
            if (cs == null) throw new System.Exception("CraftingStation missing");
            cs.m_name = CauldronCooking.StationName;
            var piece = station.GetComponent<Piece>();
            piece.m_name = "$vfp_station";
            piece.m_description = "$vfp_station_desc";
            Decorate(station, 1);
            try { ApplyPieceIcon(piece, "BuildRuneCauldron"); }
            catch (System.Exception e) { Logger.LogWarning("Baumenü-Icon Runenkessel: " + e.Message); }
            try
            {
                // A false result means no particle material was found; the station is then
                // registered without steam.
                if (!CauldronCooking.AddSteam(station))
                    Logger.LogWarning("Kochdampf: kein Partikel-Material gefunden, Kochen ohne Dampf");
            }
            catch (System.Exception e) { Logger.LogWarning("Kochdampf: " + e.Message); }
            if (integratedFire.Value)
            {
                try { AddIntegratedFire(station); } catch (System.Exception e) { Logger.LogError("Kesselfeuer: " + e); }
            }
            // The piece goes into the hammer's Crafting category at a cost of 15 Wood, 10 Stone
            // and 5 Bronze.
            PieceManager.Instance.AddPiece(new CustomPiece(station, true, new PieceConfig
            {
                PieceTable = "_HammerPieceTable",
                Category = "Crafting",
                Requirements = new[]
                {
                    new RequirementConfig("Wood", 15), new RequirementConfig("Stone", 10), new RequirementConfig("Bronze", 5)
                }
            }));
        }

        /// <summary>
        /// Assembles the fire as a child of the station. Its BurningObjects list collects the
        /// embers, the copied vanilla flames and the fire areas, in that order.
        /// </summary>
        private void AddIntegratedFire(GameObject stationGo)
        {
            var fireGo = new GameObject("VFP_CauldronFire");
            // worldPositionStays is false, so the offset below is local to the station and lifts
            // the fire by the configured height.
            fireGo.transform.SetParent(stationGo.transform, false);
            fireGo.transform.localPosition = new Vector3(0f, fireHeightOffset.Value, 0f);
            // Uses the station's layer so colliders and raycasts treat the fire like the rest of
            // the cauldron.
            fireGo.layer = stationGo.layer;

            fireGo.AddComponent<Switch>();
            var fire = fireGo.AddComponent<CauldronFire>();

            // Holzscheite mit dem ersten Material des Kesselmodells bauen.
            Material woodMat = null;
            // Takes the first renderer, including inactive children, that has a non-null shared
            // material; later renderers are ignored.
            foreach (var mr in stationGo.GetComponentsInChildren<MeshRenderer>(true))
                if (mr.sharedMaterial != null) { woodMat = mr.sharedMaterial; break; }
            if (woodMat != null)
            {
                var logs = ModelLoader.Build(fireGo, "VFP_FireLogs", woodMat);
                // Only children named F_Embers are added to BurningObjects; the other log meshes
                // are not added to the list.
                foreach (Transform t in logs.transform)
                    if (t.name == "F_Embers") fire.BurningObjects.Add(t.gameObject);
            }
            else Logger.LogWarning("Kesselfeuer: kein Material fuer die Holzscheite gefunden");

            // Brennstoffwerte und Flammen der Vanilla-Feuerstelle uebernehmen.
            var pitPrefab = PrefabManager.Instance.GetPrefab("fire_pit");
            var pit = pitPrefab != null ? pitPrefab.GetComponent<Fireplace>() : null;
            if (pit != null)
            {
                // Each read passes the fire's current value as the last argument, next to the
                // vanilla field name.
                fire.MaxFuel = ReadField(pit, "m_maxFuel", fire.MaxFuel);
                fire.SecPerFuel = ReadField(pit, "m_secPerFuel", fire.SecPerFuel);
                fire.StartFuel = ReadField(pit, "m_startFuel", fire.StartFuel);
                fire.FuelAddedEffects = ReadField<EffectList>(pit, "m_fuelAddedEffects", null);
                var fuelItem = ReadField<ItemDrop>(pit, "m_fuelItem", null);
                // The fuel is stored by its shared item name, taken from the pit's fuel ItemDrop.
                if (fuelItem != null) fire.FuelItemName = fuelItem.m_itemData.m_shared.m_name;
                var enabledObjects = new List<GameObject>();
                var enabledObject = ReadField<GameObject>(pit, "m_enabledObject", null);
                var enabledHigh = ReadField<GameObject>(pit, "m_enabledObjectHigh", null);
                var enabledLow = ReadField<GameObject>(pit, "m_enabledObjectLow", null);
                // The base flame object is always copied when present. The high variant is
                // preferred, and the low one is used only when high is missing, so at most two
                // copies are made.
                if (enabledObject != null) enabledObjects.Add(enabledObject);
                if (enabledHigh != null) enabledObjects.Add(enabledHigh);
                else if (enabledLow != null) enabledObjects.Add(enabledLow);
                foreach (var source in enabledObjects)
                {
                    // The copy is created under the fire root with its local transform kept, not
                    // placed in world space.
                    var copy = Instantiate(source, fireGo.transform, false);
                    copy.name = "VFP_" + source.name;
                    if (!fireSmoke.Value) RemoveSmoke(copy);
                    // Copies start inactive, the same way the fire areas do.
                    copy.SetActive(false);
                    fire.BurningObjects.Add(copy);
                }
            }
            else Logger.LogWarning("Kesselfeuer: Vanilla fire_pit nicht gefunden, Feuer ohne Flammen");

            // A collider 0.3 high centred at 0.15 sits with its bottom on the fire root and spans
            // FeastWidth in both horizontal directions.
            var col = fireGo.AddComponent<BoxCollider>();
            col.center = new Vector3(0f, 0.15f, 0f);
            col.size = new Vector3(FeastWidth, 0.3f, FeastWidth);

            // Runs after the flames are copied, so AddFireAreas can take its layer from an
            // EffectArea inside those copies.
            AddFireAreas(stationGo, fireGo, fire);
        }

        // Die kopierten Vanilla-Flammen enthalten Rauchquellen.
        private void RemoveSmoke(GameObject fireCopy)
        {
            // Matches are collected first and destroyed afterwards, so the hierarchy is not
            // changed while it is being walked.
            var remove = new List<Object>();
            foreach (var comp in fireCopy.GetComponentsInChildren<Component>(true))
            {
                if (comp == null) continue;
                // SmokeSpawner is matched by type name, so no compile-time reference to the type
                // is needed. Only that component is removed, but a smoke-named particle system on
                // a child loses its whole GameObject. The copy's root is never destroyed.
                if (comp.GetType().Name == "SmokeSpawner") remove.Add(comp);
                else if (comp is ParticleSystem && comp.gameObject != fireCopy && comp.gameObject.name.ToLowerInvariant().Contains("smoke"))
                    remove.Add(comp.gameObject);
            }
            // Destroying a parent also destroys child entries already in the list; Unity's null
            // check on destroyed objects skips those.
            foreach (var o in remove)
                if (o != null) Object.DestroyImmediate(o);
        }

        /// <summary>
        /// The layer is tried from the first EffectArea found in BurningObjects, then the
        /// "effect_area" layer, then "effect". NameToLayer returns -1 for an unknown name. If all
        /// three fail, no areas are added.
        /// </summary>
        private void AddFireAreas(GameObject stationGo, GameObject fireRoot, CauldronFire fire)
        {
            int layer = -1;
            foreach (var obj in fire.BurningObjects)
            {
                if (obj == null) continue;
                var area = obj.GetComponentInChildren<EffectArea>(true);
                if (area != null) { layer = area.gameObject.layer; break; }
            }
            if (layer < 0) layer = LayerMask.NameToLayer("effect_area");
            if (layer < 0) layer = LayerMask.NameToLayer("effect");
            if (layer < 0)
            {
                Logger.LogInfo("Kesselfeuer: keine eigene Feuer-Zone noetig, Lagerfeuer-Flammen erkennen das Feuer");
                return;
            }

            // Reads the station's m_fireCheckPoints by reflection and skips null entries. If there
            // are none, the fire root becomes the only point.
            var points = new List<Transform>();
            var station = stationGo.GetComponent<CraftingStation>();
            var pointsField = typeof(CraftingStation).GetField("m_fireCheckPoints", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            if (station != null && pointsField != null)
            {
                if (pointsField.GetValue(station) is Transform[] existing)
                    foreach (var t in existing)
                        if (t != null) points.Add(t);
            }
            if (points.Count == 0) points.Add(fireRoot.transform);

            // If the m_type field cannot be found, the areas are still created but their type is
            // left at its default.
            var typeField = typeof(EffectArea).GetField("m_type", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            foreach (var point in points)
            {
                var areaGo = new GameObject("VFP_FireArea");
                areaGo.layer = layer;
                areaGo.transform.SetParent(point, false);
                var collider = areaGo.AddComponent<SphereCollider>();
                collider.isTrigger = true;
                // A 0.5 radius trigger is placed at each check point. One area is made per point,
                // so three points give three areas.
                collider.radius = 0.5f;
                var area = areaGo.AddComponent<EffectArea>();
                if (typeField != null)
                    typeField.SetValue(area, ParseFlags(typeField.FieldType, "Heat", "Fire", "Burning"));
                // Areas start inactive like the flame copies and are added to the same
                // BurningObjects list.
                areaGo.SetActive(false);
                fire.BurningObjects.Add(areaGo);
            }
        }

        /// <summary>
        /// ORs together every name that parses and silently skips the rest. For example, if the
        /// enum had Heat = 1 and Fire = 2 but no Burning, the result is 3. If no name parses, the
        /// result is the enum's zero value.
        /// </summary>
        private object ParseFlags(System.Type enumType, params string[] names)
        {
            int flags = 0;
            foreach (var name in names)
            {
                try { flags |= System.Convert.ToInt32(System.Enum.Parse(enumType, name)); }
                catch (System.Exception) { }
            }
            return System.Enum.ToObject(enumType, flags);
        }

        /// <summary>
        /// Names the effect SE_VFP_&lt;foodId&gt; and builds its text keys from buff.Key. It
        /// returns null when a damage buff cannot be built, so callers must handle a null effect.
        /// Regen multipliers are set by reflection only when they are above zero, and a missing
        /// field is skipped without a log.
        /// </summary>
        private StatusEffect CreateBuff(string foodId, BuffSpec buff, Sprite icon)
        {
            var se = ScriptableObject.CreateInstance<SE_Stats>();
            se.name = "SE_VFP_" + foodId;
            se.m_name = "$vfp_buff_" + buff.Key;
            se.m_tooltip = "$vfp_buff_" + buff.Key + "_tip";
            se.m_ttl = BuffDuration;
            if (icon != null) se.m_icon = icon;

            if (buff.DamageType != null)
            {
                // Both enums are parsed by name, so a missing member yields null instead of
                // failing to compile or throwing.
                var mod = TryParseEnum(typeof(HitData.DamageModifier), "SlightlyResistant");
                var dmg = TryParseEnum(typeof(HitData.DamageType), buff.DamageType);
                // Ohne gültige Schutzstufe entfällt der Effekt komplett.
                if (mod == null || dmg == null)
                {
                    Logger.LogWarning("Effekt " + foodId + ": Schutzstufe nicht verfuegbar, Effekt uebersprungen");
                    return null;
                }
                se.m_mods = new List<HitData.DamageModPair>
                {
                    new HitData.DamageModPair { m_type = (HitData.DamageType)dmg, m_modifier = (HitData.DamageModifier)mod }
                };
            }
            // Zero or negative values leave the SE_Stats default in place.
            if (buff.StaminaRegen > 0)
            {
                var f = typeof(SE_Stats).GetField("m_staminaRegenMultiplier", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (f != null) f.SetValue(se, buff.StaminaRegen);
            }
            if (buff.HealthRegen > 0)
            {
                var f = typeof(SE_Stats).GetField("m_healthRegenMultiplier", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (f != null) f.SetValue(se, buff.HealthRegen);
            }
            if (buff.EitrRegen > 0)
            {
                var f = typeof(SE_Stats).GetField("m_eitrRegenMultiplier", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (f != null) f.SetValue(se, buff.EitrRegen);
            }
            ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(se, false));
            return se;
        }

        /// <summary>
        /// Any parse failure, including an unknown name, returns null instead of throwing.
        /// </summary>
        private object TryParseEnum(System.Type enumType, string name)
        {
            try { return System.Enum.Parse(enumType, name); }
            catch (System.Exception) { return null; }
        }

        // Saisongerichte nur in ihren Jahreszeiten einreihen, damit sie im Kochfenster verschwinden.
        private void AssignSeasonalRecipes()
        {
            // Nothing is done when seasonal dishes are off, when they are set to be always
            // available, or before ObjectDB exists.
            if (!seasonalEnabled.Value || seasonalAlways.Value || ObjectDB.instance == null) return;
            try
            {
                var playerPrefab = PrefabManager.Instance.GetPrefab("Player");
                var groupsField = typeof(Player).GetField("m_seasonalItemGroups", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                var player = playerPrefab != null ? playerPrefab.GetComponent<Player>() : null;
                // The groups field is read by reflection from the Player prefab's component. Any
                // missing link makes every seasonal recipe available year-round.
                var groups = player != null && groupsField != null ? groupsField.GetValue(player) as System.Collections.IEnumerable : null;
                if (groups == null)
                {
                    Logger.LogWarning("Saisongerichte: Valheims Saison-Gruppen nicht gefunden, Gerichte ganzjaehrig");
                    EnableSeasonalRecipes();
                    return;
                }
                foreach (var season in Seasons)
                {
                    // A season key can match several recipes, because every recipe that produces
                    // VFP_<key> is handled.
                    foreach (var recipe in FindRecipes("VFP_" + season.Key))
                    {
                        SeasonalItemGroup match = null;
                        // The first group whose names contain any keyword of this season wins; the
                        // group list is walked again for each recipe.
                        foreach (var g in groups)
                        {
                            var group = g as SeasonalItemGroup;
                            if (group != null && GroupMatches(group, season.Value)) { match = group; break; }
                        }
                        if (match == null)
                        {
                            Logger.LogWarning("Saisongericht " + season.Key + ": passende Saison nicht gefunden, ganzjaehrig verfuegbar");
                            // Without a matching group, the recipe is simply enabled so it is
                            // never lost.
                            recipe.m_enabled = true;
                            continue;
                        }
                        // Removes nulls and any earlier copy of this recipe, matched by instance
                        // or name, so repeated calls do not add it twice.
                        match.Recipes.RemoveAll(r => r == null || r == recipe || r.name == recipe.name);
                        match.Recipes.Add(recipe);
                    }
                }
            }
            catch (System.Exception e)
            {
                Logger.LogWarning("Saisongerichte: " + e.Message);
                // Any exception falls back to enabling all seasonal recipes.
                EnableSeasonalRecipes();
            }
        }

        private void EnableSeasonalRecipes()
        {
            foreach (var key in Seasons.Keys)
                foreach (var recipe in FindRecipes("VFP_" + key))
                    recipe.m_enabled = true;
        }

        /// <summary>
        /// Matches by the produced item's prefab name and returns an empty list when nothing
        /// matches. ObjectDB.instance must already exist.
        /// </summary>
        private List<Recipe> FindRecipes(string itemName)
        {
            var found = new List<Recipe>();
            foreach (var recipe in ObjectDB.instance.m_recipes)
                if (recipe != null && recipe.m_item != null && recipe.m_item.name == itemName)
                    found.Add(recipe);
            return found;
        }

        /// <summary>
        /// Gathers recipe names, their item names, piece names and the group's own name, then
        /// lowercases each one and tests for keyword substrings. Since names are lowercased but
        /// keywords are not, only lowercase keywords can match.
        /// </summary>
        private bool GroupMatches(SeasonalItemGroup group, string[] keywords)
        {
            var names = new List<string>();
            if (group.Recipes != null)
                foreach (var recipe in group.Recipes)
                    if (recipe != null)
                    {
                        names.Add(recipe.name);
                        if (recipe.m_item != null) names.Add(recipe.m_item.name);
                    }
            if (group.Pieces != null)
                foreach (var p in group.Pieces)
                {
                    // Piece entries that are not UnityEngine.Object are ignored.
                    var o = p as Object;
                    if (o != null) names.Add(o.name);
                }
            names.Add(group.name);
            foreach (var name in names)
            {
                var n = (name ?? "").ToLowerInvariant();
                // Skipping vfp_ names stops a group from matching only because one of this mod's
                // dishes was added to it earlier.
                if (n.StartsWith("vfp_")) continue; // die eigenen Gerichte gehören nicht zur Vanilla-Gruppe
                foreach (var k in keywords)
                    if (n.Contains(k)) return true;
            }
            return false;
        }

        /// <summary>
        /// If the Feaster or its build table is missing, the method throws and no feast is
        /// registered. Otherwise each feast fails on its own.
        /// </summary>
        private void RegisterFeasts()
        {
            // Das Servierbrett (Feaster) liefert Bau-Menue und Servier-Mechanik der Schuesseln.
            var feaster = PrefabManager.Instance.GetPrefab("Feaster");
            var feasterItem = feaster != null ? feaster.GetComponent<ItemDrop>() : null;
            var table = feasterItem != null ? feasterItem.m_itemData.m_shared.m_buildPieces : null;
            if (table == null) throw new System.Exception("Servierbrett (Feaster) oder sein Bau-Menue nicht gefunden");
            var tableName = table.gameObject.name;
            var stationPrefab = ResolveFeastStation();
            foreach (var feast in Feasts)
            {
                try { RegisterFeast(feast, table, tableName, stationPrefab); }
                catch (System.Exception e) { Logger.LogWarning("Festmahl " + feast.Id + " übersprungen: " + e.Message); }
            }
        }

        /// <summary>
        /// The RuneCauldron setting picks the cauldron. Otherwise it uses piece_preptable, then the
        /// first scene prefab whose station name contains "prep" in any case, and finally the
        /// cauldron.
        /// </summary>
        private string ResolveFeastStation()
        {
            if (feastStation.Value == "RuneCauldron") return Station;
            if (PrefabManager.Instance.GetPrefab("piece_preptable") != null) return "piece_preptable";
            var zs = ZNetScene.instance;
            if (zs != null)
                foreach (var prefab in zs.m_prefabs)
                {
                    var cs = prefab != null ? prefab.GetComponent<CraftingStation>() : null;
                    if (cs != null && cs.m_name != null && cs.m_name.ToLowerInvariant().Contains("prep"))
                        return prefab.name;
                }
            Logger.LogWarning("Festmahle: Zubereitungstisch nicht gefunden, Herstellung am Runenkessel");
            return Station;
        }

        /// <summary>
        /// Clones three vanilla prefabs: the edible dish, its placeable material and the board
        /// piece. The piece is rewired to the clones, and a recipe makes the material from the
        /// configured ingredients.
        /// </summary>
        private void RegisterFeast(FeastSpec feast, PieceTable table, string tableName, string stationPrefab)
        {
            var key = "vfp_" + feast.Id.ToLowerInvariant();
            var itemName = "VFP_" + feast.Id;
            var materialName = "VFP_" + feast.Id + "_Material";
            var pieceName = "VFP_" + feast.Id + "_Piece";

            var vanillaFood = PrefabManager.Instance.GetPrefab(feast.VanillaBase);
            var vanillaMaterial = PrefabManager.Instance.GetPrefab(feast.VanillaBase + "_Material");
            if (vanillaFood == null || vanillaMaterial == null)
                throw new System.Exception("Vanilla-Festmahl " + feast.VanillaBase + " nicht gefunden");

            var reqs = new List<RequirementConfig>();
            // Ingredients use the form "Prefab:count,Prefab:count", so "A:3,B:2" gives A×3 and
            // B×2. A missing prefab throws, a non-numeric count makes int.Parse throw, and a part
            // without a colon throws on bits[1].
            foreach (var part in feast.Ingredients.Split(','))
            {
                var bits = part.Split(':');
                if (PrefabManager.Instance.GetPrefab(bits[0]) == null)
                    throw new System.Exception("Zutat fehlt: " + bits[0]);
                reqs.Add(new RequirementConfig(bits[0], int.Parse(bits[1])));
            }

            var foodSprite = LoadSprite(feast.Id);
            // Essbare Schuessel: behaelt die Vanilla-Effekte (Feast-Komponente).
            var food = PrefabManager.Instance.CreateClonedPrefab(itemName, vanillaFood);
            // The dish and the material share the same localization key and icon.
            SetupFeastItem(food.GetComponent<ItemDrop>(), feast, key, foodSprite);
            food.GetComponent<ItemDrop>().m_itemData.m_dropPrefab = food; // beim Fallenlassen das eigene Prefab statt des Vanilla-Prefabs
            TintModel(food, feast.Tint);
            ApplyFeastItemModel(food, feast.Id);
            ItemManager.Instance.AddItem(new CustomItem(food, true));

            var material = PrefabManager.Instance.CreateClonedPrefab(materialName, vanillaMaterial);
            SetupFeastItem(material.GetComponent<ItemDrop>(), feast, key, foodSprite);
            material.GetComponent<ItemDrop>().m_itemData.m_dropPrefab = material;
            TintModel(material, feast.Tint);
            ApplyFeastItemModel(material, feast.Id);
            ItemManager.Instance.AddItem(new CustomItem(material, true));

            // Bauobjekt auf dem Servierbrett, klont die Vanilla-Platte.
            GameObject vanillaPiece = null;
            // The vanilla board piece is the first one whose build resources include the vanilla
            // material.
            foreach (var entry in table.m_pieces)
            {
                var p = entry != null ? entry.GetComponent<Piece>() : null;
                if (p == null || p.m_resources == null) continue;
                foreach (var r in p.m_resources)
                    if (r != null && r.m_resItem != null && r.m_resItem.gameObject.name == vanillaMaterial.name)
                    {
                        vanillaPiece = entry;
                        break;
                    }
                if (vanillaPiece != null) break;
            }
            if (vanillaPiece == null) throw new System.Exception("Vanilla-Platte fuer " + feast.VanillaBase + " im Servierbrett nicht gefunden");

            var piecePrefab = PrefabManager.Instance.CreateClonedPrefab(pieceName, vanillaPiece);
            // Alle Referenzen der Bauanleitung auf das eigene Material und das eigene Gericht umbiegen.
            ReplaceItemRefs(piecePrefab, vanillaFood, food);
            ReplaceItemRefs(piecePrefab, vanillaMaterial, material);
            var feastComp = piecePrefab.GetComponentInChildren<Feast>(true);
            if (feastComp != null) feastComp.m_foodItem = food.GetComponent<ItemDrop>();
            else Logger.LogWarning("Festmahl " + feast.Id + ": Feast-Komponente nicht gefunden");
            TintModel(piecePrefab, feast.Tint);
            var pieceData = piecePrefab.GetComponent<Piece>();
            pieceData.m_name = "$" + key;
            pieceData.m_description = "$" + key + "_desc";
            if (foodSprite != null) pieceData.m_icon = foodSprite;

            // Placing the piece on the serving board costs one of the new material.
            PieceManager.Instance.AddPiece(new CustomPiece(piecePrefab, true, new PieceConfig
            {
                PieceTable = tableName,
                Requirements = new[] { new RequirementConfig(materialName, 1) }
            }));
            // The feast's own level is only required at the cauldron. At any other station it
            // drops to 1, so a CauldronLevel of 3 becomes 1 at a prep table.
            int cauldronLevel = stationPrefab == Station ? feast.CauldronLevel : 1;
            ItemManager.Instance.AddRecipe(new CustomRecipe(new RecipeConfig
            {
                Item = materialName,
                CraftingStation = stationPrefab,
                MinStationLevel = cauldronLevel,
                Amount = 1,
                Requirements = reqs.ToArray()
            }));
        }
    }
}
