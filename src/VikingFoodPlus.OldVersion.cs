/*
 * Adds a runic cauldron crafting station, three extensions for it, configurable dishes, three
 * feast platters and a flatbread dough baked in the base oven, all built by cloning base-game
 * prefabs through Jotunn. Awake binds every setting, then hooks Register, which runs once when
 * base prefabs become available. Register wraps each step in its own try block, so one failure
 * only logs. The order matters: the cauldron prefab must exist before the extensions point at it,
 * dishes before the feasts that use them as ingredients, and the flatbread item and dough before
 * the oven conversion. Reflection reads and writes game fields that may be non-public, with
 * fallbacks when a field is absent, and Update drives a per-frame cooking-time tick until it first
 * throws.
 */
using BepInEx;
using BepInEx.Configuration;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace VikingFoodPlus
{
    /// <summary>
    /// BepInEx loads the class under this GUID. The 1.4.5 given here is repeated by hand in the
    /// completion log message at the end of Register.
    /// </summary>
    [BepInPlugin(Guid, "Viking's Feast", "1.4.5")]
    [BepInDependency(Jotunn.Main.ModGuid, BepInDependency.DependencyFlags.HardDependency)]
    public class VikingFoodPlus : BaseUnityPlugin
    {
        /// <summary>
        /// Public so that other code can reference the plugin identifier the attribute above uses.
        /// </summary>
        public const string Guid = "de.vikingfoodplus.mod";
        /// <summary>
        /// Prefab name of the cloned cauldron. It is reused as the crafting station of every dish
        /// recipe, as the station the extensions link to, as one possible feast station, and as the
        /// model name Decorate builds for style 1.
        /// </summary>
        private const string Station = "VFP_RuneCauldron";

        /// <summary>
        /// Master switch read in Awake. When it is false no registration hook is attached, and
        /// Update stops ticking.
        /// </summary>
        private ConfigEntry<bool> enabledMod;
        private ConfigEntry<string> distilleryCost;
        private ConfigEntry<bool> integratedFire;
        private ConfigEntry<float> fireHeightOffset;
        private ConfigEntry<float> extensionScale;
        private ConfigEntry<float> extensionDistance;
        private ConfigEntry<bool> foodBuffs;
        private ConfigEntry<float> cookTime;
        /// <summary>
        /// Runtime flag, not a setting. It is cleared after the first exception from the cooking
        /// tick, so the failing call isn't retried every frame.
        /// </summary>
        private bool enabledCooking = true;
        private ConfigEntry<bool> fireSmoke;
        private ConfigEntry<bool> feastsEnabled;
        /// <summary>
        /// Limited by the AcceptableValueList in Awake to PrepTable or RuneCauldron, and read only
        /// by ResolveFeastStation.
        /// </summary>
        private ConfigEntry<string> feastStation;
        /// <summary>
        /// The arguments after the two descriptions are: base feast prefab, ingredients as
        /// Prefab:count, health, stamina, eitr, regen, required cauldron level and model tint.
        /// FeastBog therefore has 40 health, 30 stamina, 0 eitr, regen 3 and needs level 2. Dish
        /// items such as VFP_DraugrStew appear as ingredients, so each feast needs those dishes to
        /// have been registered first.
        /// </summary>
        private static readonly FeastSpec[] Feasts = new[] {
            new FeastSpec("FeastBog", "Moorschmaus", "Bog feast", "Riecht nach Moor. Alle essen trotzdem mit.", "Smells of the bog. Everyone eats anyway.", "FeastSwamps", "VFP_DraugrStew:4,VFP_SwampFishStew:2,Bloodbag:4,SpiceForests:1", 40f, 30f, 0f, 3f, 2, new Color(0.70f, 1f, 0.6f)),
            new FeastSpec("FeastHarvest", "Goldene Erntetafel", "Golden harvest table", "Genug für ein ganzes Dorf. Oder drei hungrige Wikinger.", "Enough for a whole village. Or three hungry vikings.", "FeastPlains", "VFP_HeartyFlatbread:3,VFP_PufferBarleyPan:2,Cloudberry:5,SpicePlains:1", 50f, 60f, 0f, 4f, 3, new Color(1f, 0.85f, 0.5f)),
            new FeastSpec("FeastNorthernLights", "Nordlicht-Festtafel", "Northern lights banquet", "Wärmt Bauch und Seele, wenn draußen alles gefriert.", "Warms belly and soul when everything outside freezes.", "FeastDeepNorth", "VFP_MooseBurger:3,VFP_NorthernOatPorridge:2,Lingonberry:5,SpiceDeepNorth:1", 70f, 60f, 80f, 7f, 4, new Color(0.75f, 0.9f, 1f)) };
        /// <summary>
        /// Lifetime in seconds of every buff that CreateBuff makes: 600 s is the ten minutes the
        /// FoodBuffs setting text promises.
        /// </summary>
        private const float BuffDuration = 600f;

        private void Awake()
        {
            enabledMod = Config.Bind("General", "Enabled", true, "Enable mod content; restart required.");
            // Each dish gets its own config section named "Dish - <Id>", with defaults from the
            // FoodSpec table. The entries are stored by Id in the per-dish dictionaries, where
            // RegisterFood and Register later look them up.
            foreach (FoodSpec f in Foods)
            {
                foodEnabled[f.Id] = Config.Bind("Dish - " + f.Id, "Enabled", true, "Enable this dish; restart required.");
                health[f.Id] = Config.Bind("Dish - " + f.Id, "Health", f.Hp, "Health per portion; restart required.");
                stamina[f.Id] = Config.Bind("Dish - " + f.Id, "Stamina", f.Stamina, "Stamina per portion; restart required.");
                eitr[f.Id] = Config.Bind("Dish - " + f.Id, "Eitr", f.Eitr, "Eitr per portion; restart required.");
                duration[f.Id] = Config.Bind("Dish - " + f.Id, "Duration", f.Duration, "Food duration in seconds; restart required.");
                regen[f.Id] = Config.Bind("Dish - " + f.Id, "Regen", f.Regen, "Food healing per tick; restart required.");
                ingredients[f.Id] = Config.Bind("Dish - " + f.Id, "Ingredients", f.Ingredients, "Prefab:count comma-separated; restart required.");
                // BepInEx clamps this to 1..10, and the value becomes the recipe's output amount.
                portions[f.Id] = Config.Bind("Dish - " + f.Id, "Portions", 2, new ConfigDescription("Output portions; restart required.", new AcceptableValueRange<int>(1, 10)));
            }
            // Marker for the revision of the dish values. If a config file holds a value below 3,
            // or no value so that the default 0 applies, the health, stamina and eitr of every
            // dish are reset once to the current defaults. The marker is then raised to 3, so
            // later starts keep user edits. Duration, regen, ingredients and portions are not
            // touched by this reset.
            var balanceVersion = Config.Bind("General", "BalanceVersion", 0, "Intern: Stand der Gericht-Werte. Nicht aendern.");
            if (balanceVersion.Value < 3)
            {
                foreach (FoodSpec f in Foods)
                {
                    // DefaultValue is typed object, so the cast unboxes the float default that
                    // came from the FoodSpec table.
                    health[f.Id].Value = (float)health[f.Id].DefaultValue;
                    stamina[f.Id].Value = (float)stamina[f.Id].DefaultValue;
                    eitr[f.Id].Value = (float)eitr[f.Id].DefaultValue;
                }
                balanceVersion.Value = 3;
            }
            // Parsed later by ParseRequirements, which skips invalid or unknown entries. If no
            // entry is left, the distillery is not registered.
            distilleryCost = Config.Bind("Piece - IceDistillery", "Requirements", "Crystal:20,DragonTear:5,BlackMetalScrap:10,YggdrasilWood:2", "Baukosten der Eisdestillerie als Prefab:Anzahl, kommagetrennt. Unbekannte Prefabs werden uebersprungen (Warnung im Log). Namen per Konsole 'spawn' + Autovervollstaendigung pruefen; Neustart noetig.");
            integratedFire = Config.Bind("Piece - RuneCauldron", "IntegratedFire", true, "Eingebautes Feuer unter dem Runenkessel. Brennt wie ein Lagerfeuer: Holz nachlegen, brennt herunter, geht aus. false = der Kessel braucht wie in Vanilla ein separates Feuer darunter. Neustart noetig.");
            fireHeightOffset = Config.Bind("Piece - RuneCauldron", "FireHeightOffset", 0f, "Hoehe des eingebauten Feuers relativ zum Kessel in Metern (z. B. -0.2 oder 0.1). Neustart noetig.");
            extensionScale = Config.Bind("Piece - Extensions", "Scale", 0.75f, new ConfigDescription("Groesse der Kessel-Erweiterungen (Gaerfass, Trockengestell, Eisdestillerie). 1 = Originalgroesse. Neustart noetig.", new AcceptableValueRange<float>(0.3f, 1.5f)));
            extensionDistance = Config.Bind("Piece - Extensions", "MaxDistance", 10f, new ConfigDescription("Maximaler Abstand in Metern, in dem eine Erweiterung noch zum Runenkessel zaehlt (Vanilla-Werkbank: 5). Naeher geht immer. Neustart noetig.", new AcceptableValueRange<float>(2f, 30f)));
            foodBuffs = Config.Bind("General", "FoodBuffs", true, "Einige Gerichte geben zusaetzlich einen kleinen Effekt fuer 10 Minuten (z. B. etwas Frostschutz). Neustart noetig.");
            // Unlike most settings this one is read every frame in Update, so a change takes
            // effect without a restart.
            cookTime = Config.Bind("Piece - RuneCauldron", "CookTime", 0f, new ConfigDescription("Kochzeit am Runenkessel in Sekunden. 0 = wie in Valheim (Standard). Groessere Werte verlaengern den Fortschrittsbalken beim Herstellen. Sofort wirksam.", new AcceptableValueRange<float>(0f, 15f)));
            fireSmoke = Config.Bind("Piece - RuneCauldron", "FireSmoke", true, "Rauch des eingebauten Kesselfeuers (wie beim Lagerfeuer). false = Feuer ohne Rauch. Neustart noetig.");
            feastsEnabled = Config.Bind("Feasts", "Enabled", true, "Festmahl-Platten (Moorschmaus, Goldene Erntetafel, Nordlicht-Festtafel). Werden mit dem Servierbrett aufgestellt. Neustart noetig.");
            feastStation = Config.Bind("Feasts", "Station", "PrepTable", new ConfigDescription("Wo die Festmahl-Platten hergestellt werden: PrepTable = Zubereitungstisch (wie in Valheim), RuneCauldron = Runenkessel (Stufe 2/3/4). Neustart noetig.", new AcceptableValueList<string>("PrepTable", "RuneCauldron")));
            // All settings are bound before this check, so they appear in the config file even
            // when the mod is disabled.
            if (!enabledMod.Value) return;
            // Register is attached only here. It fires once base prefabs can be cloned and looked
            // up.
            PrefabManager.OnVanillaPrefabsAvailable += Register;
        }

        private void Update()
        {
            // Skips the tick when cooking was switched off after an error, when the mod is
            // disabled, or when the entries are not bound.
            if (!enabledCooking || enabledMod == null || !enabledMod.Value || cookTime == null) return;
            // CauldronCooking.Tick is called every frame with the current setting, where 0 is the
            // documented default. Any exception logs one warning and turns the tick off for the
            // rest of the session.
            try { CauldronCooking.Tick(cookTime.Value); }
            catch (Exception e) { Logger.LogWarning("Kochzeit: " + e.Message); enabledCooking = false; }
        }

        private void Register()
        {
            // Unsubscribes first, so the registration runs once even if the event fires again.
            PrefabManager.OnVanillaPrefabsAvailable -= Register;
            // Each step has its own try/catch, so a failure is logged and the later steps still
            // run. The cauldron comes first because RegisterExtension looks up the Station prefab
            // and throws without it.
            try { RegisterStation(); } catch (Exception e) { Logger.LogError("Runenkessel: " + e); }
            try { RegisterExtension("VFP_FermentBarrel", "piece_workbench_ext1", "Gärfass", "Fermentation barrel", 2, new RequirementConfig("FineWood", 15), new RequirementConfig("Iron", 8), new RequirementConfig("ElderBark", 5)); }
            catch (Exception e) { Logger.LogError("Gärfass: " + e); }
            try { RegisterExtension("VFP_RuneDryingRack", "piece_workbench_ext1", "Runen-Trockengestell", "Runic drying rack", 3, new RequirementConfig("YggdrasilWood", 15), new RequirementConfig("BlackMetal", 10), new RequirementConfig("BlackMarble", 5)); }
            catch (Exception e) { Logger.LogError("Trockengestell: " + e); }
            // The cost string is parsed while the call arguments are built. If ParseRequirements
            // throws because no entry is valid, the exception lands in this catch and no
            // distillery is added.
            try { RegisterExtension("VFP_IceDistillery", "piece_workbench_ext1", "Eisdestillerie", "Ice distillery", 4, ParseRequirements(distilleryCost.Value)); }
            catch (Exception e) { Logger.LogError("Eisdestillerie: " + e); }
            // Dishes switched off in config are never cloned. A failing dish is skipped with a
            // warning, and any feast that lists it as an ingredient then fails its prefab lookup
            // and is skipped as well.
            foreach (FoodSpec f in Foods) try { if (foodEnabled[f.Id].Value) RegisterFood(f); } catch (Exception e) { Logger.LogWarning("Rezept " + f.Id + " übersprungen: " + e.Message); }
            // Feasts come after the dish loop because their ingredient lists name dish items such
            // as VFP_HeartyFlatbread.
            if (feastsEnabled.Value) try { RegisterFeasts(); } catch (Exception e) { Logger.LogError("Festmahle: " + e); }
            // Baking needs the flatbread item and its dough, both of which RegisterFood creates
            // for HeartyFlatbread. It therefore runs after the dish loop and only when that dish
            // is enabled.
            try { if (foodEnabled["HeartyFlatbread"].Value) RegisterFlatbreadBaking(); } catch (Exception e) { Logger.LogError("Fladenbrot-Kochofen: " + e); }
            // Translations are added last. They cover every dish and feast key, whether or not
            // that item's registration succeeded.
            try { RegisterTranslations(); } catch (Exception e) { Logger.LogError("Localization: " + e); }
            // Logged even when some steps failed, since those failures appear as earlier log
            // entries.
            Logger.LogInfo("Viking's Feast 1.4.5 registration complete.");
        }

        private void RegisterStation()
        {
            // Cloning the base cauldron keeps its CraftingStation, Piece and colliders. The two
            // throws below are caught in Register, so only the cauldron is lost.
            GameObject clone = PrefabManager.Instance.CreateClonedPrefab(Station, "piece_cauldron");
            if (clone == null) throw new Exception("piece_cauldron missing");
            CraftingStation station = clone.GetComponent<CraftingStation>();
            if (station == null) throw new Exception("CraftingStation missing");
            // The station and the piece share one localization token, which RegisterTranslations
            // defines.
            station.m_name = "$vfp_station";
            Piece piece = clone.GetComponent<Piece>();
            piece.m_name = "$vfp_station";
            piece.m_description = "$vfp_station_desc";
            // Style 1 builds the cauldron model and adds CauldronStageVisuals.
            Decorate(clone, 1);
            try { ApplyPieceIcon(piece, "BuildRuneCauldron"); }
            catch (Exception e) { Logger.LogWarning("Baumenü-Icon Runenkessel: " + e.Message); }
            // AddSteam returns false when it finds no particle material. That case and any
            // exception are only warnings, and the station is still registered.
            try { if (!CauldronCooking.AddSteam(clone)) Logger.LogWarning("Kochdampf: kein Partikel-Material gefunden, Kochen ohne Dampf"); }
            catch (Exception e) { Logger.LogWarning("Kochdampf: " + e.Message); }
            // When IntegratedFire is off, no fire child is added here and nothing else in the
            // station changes.
            if (integratedFire.Value) try { AddIntegratedFire(clone); } catch (Exception e) { Logger.LogError("Kesselfeuer: " + e); }
            // The second CustomPiece argument is Jotunn's fix-reference flag. The station goes
            // into the hammer's Crafting category for 15 Wood, 10 Stone and 5 Bronze.
            PieceManager.Instance.AddPiece(new CustomPiece(clone, true, new PieceConfig
            {
                PieceTable = "_HammerPieceTable", Category = "Crafting",
                Requirements = new[] { new RequirementConfig("Wood", 15), new RequirementConfig("Stone", 10), new RequirementConfig("Bronze", 5) }
            }));
        }

        private void AddIntegratedFire(GameObject stationGo)
        {
            // The fire lives on a child object, which keeps its height offset, collider and
            // burning objects apart from the cauldron root. Passing false to SetParent keeps the
            // local position set on the next line.
            var fireGo = new GameObject("VFP_CauldronFire");
            fireGo.transform.SetParent(stationGo.transform, false);
            fireGo.transform.localPosition = new Vector3(0f, fireHeightOffset.Value, 0f);
            // The fire root takes the cauldron's layer; the box collider added below sits on this
            // object.
            fireGo.layer = stationGo.layer;
            // The Switch is added before CauldronFire, so it is already present when CauldronFire
            // is attached.
            fireGo.AddComponent<Switch>();
            CauldronFire fire = fireGo.AddComponent<CauldronFire>();

            // The first mesh material found on the cauldron, searching inactive children too, is
            // passed to ModelLoader for the log model. Children of that model named F_Embers are
            // registered as burning objects.
            Material mat = null;
            foreach (MeshRenderer mr in stationGo.GetComponentsInChildren<MeshRenderer>(true))
                if (mr.sharedMaterial != null) { mat = mr.sharedMaterial; break; }
            if (mat != null)
            {
                GameObject logs = ModelLoader.Build(fireGo, "VFP_FireLogs", mat);
                foreach (Transform child in logs.transform)
                    if (child.name == "F_Embers") fire.BurningObjects.Add(child.gameObject);
            }
            else Logger.LogWarning("Kesselfeuer: kein Material fuer die Holzscheite gefunden");

            // Optik und Werte vom Lagerfeuer kopieren; die Kopien bleiben zunaechst inaktiv
            GameObject pitPrefab = PrefabManager.Instance.GetPrefab("fire_pit");
            // Without the base fire pit, the fire keeps only the log model and the fuel values
            // CauldronFire starts with.
            Fireplace pit = pitPrefab != null ? pitPrefab.GetComponent<Fireplace>() : null;
            if (pit != null)
            {
                // The fuel values are read from the base fire pit by reflection. Each read falls
                // back to the value CauldronFire already holds when the field is missing or has
                // another type.
                fire.MaxFuel = ReadField(pit, "m_maxFuel", fire.MaxFuel);
                fire.SecPerFuel = ReadField(pit, "m_secPerFuel", fire.SecPerFuel);
                fire.StartFuel = ReadField(pit, "m_startFuel", fire.StartFuel);
                fire.FuelAddedEffects = ReadField<EffectList>(pit, "m_fuelAddedEffects", null);
                ItemDrop typicalFuel = ReadField<ItemDrop>(pit, "m_fuelItem", null);
                // Only the display name of the pit's fuel item is kept.
                if (typicalFuel != null) fire.FuelItemName = typicalFuel.m_itemData.m_shared.m_name;
                var flameObjects = new List<GameObject>();
                GameObject enabledObject = ReadField<GameObject>(pit, "m_enabledObject", null);
                GameObject enabledHigh = ReadField<GameObject>(pit, "m_enabledObjectHigh", null);
                GameObject enabledLow = ReadField<GameObject>(pit, "m_enabledObjectLow", null);
                // The plain enabled object is taken whenever present. Of the two quality variants
                // only one is taken: the high one, or the low one when there is no high one. A pit
                // with all three therefore yields two copies, the plain object and the high
                // variant.
                if (enabledObject != null) flameObjects.Add(enabledObject);
                if (enabledHigh != null) flameObjects.Add(enabledHigh);
                else if (enabledLow != null) flameObjects.Add(enabledLow);
                foreach (GameObject source in flameObjects)
                {
                    // Each copy becomes a child of the fire root with a VFP_ prefix, optionally
                    // loses its smoke, starts inactive and is handed to CauldronFire through
                    // BurningObjects.
                    GameObject flame = UnityEngine.Object.Instantiate(source, fireGo.transform, false);
                    flame.name = "VFP_" + source.name;
                    if (!fireSmoke.Value) RemoveSmoke(flame);
                    flame.SetActive(false);
                    fire.BurningObjects.Add(flame);
                }
            }
            else Logger.LogWarning("Kesselfeuer: Vanilla fire_pit nicht gefunden, Feuer ohne Flammen");

            // A 0.8 × 0.3 × 0.8 m box centred 0.15 m up spans local heights 0 to 0.3, so the
            // collider starts exactly at the fire root.
            var box = fireGo.AddComponent<BoxCollider>();
            box.center = new Vector3(0f, 0.15f, 0f);
            box.size = new Vector3(0.8f, 0.3f, 0.8f);

            // Called last because it searches the flame copies already in BurningObjects for an
            // effect-area layer.
            AddFireAreas(stationGo, fireGo, fire);
        }

        // Entfernt die Rauchquelle aus einer Kopie des Lagerfeuers
        private void RemoveSmoke(GameObject fireCopy)
        {
            // Targets are collected first and destroyed afterwards. An entry is either a component
            // or a whole GameObject.
            var doomed = new List<UnityEngine.Object>();
            foreach (var comp in fireCopy.GetComponentsInChildren<Component>(true))
            {
                // Components whose script is missing come back as null.
                if (comp == null) continue;
                // Vanilla-Rauch ist ein eigenes Objekt mit SmokeSpawner-Skript
                if (comp.GetType().Name == "SmokeSpawner") { doomed.Add(comp); continue; }
                // Any other particle system counts as smoke only when its GameObject's name
                // contains "smoke" in any case. It must also not sit on the copy's root, so this
                // branch never destroys the root object.
                if (comp is ParticleSystem ps && ps.gameObject != fireCopy && ps.gameObject.name.ToLowerInvariant().Contains("smoke"))
                    doomed.Add(ps.gameObject);
            }
            // Unity's overloaded null check skips entries that were already destroyed along with a
            // parent earlier in this loop. DestroyImmediate removes the targets at once, before
            // the copy is deactivated and stored.
            foreach (UnityEngine.Object o in doomed)
                if (o != null) UnityEngine.Object.DestroyImmediate(o);
        }

        // Eigene Feuer-Zonen (Heat) an den Kochpunkten des Kessels
        private void AddFireAreas(GameObject stationGo, GameObject fireRoot, CauldronFire fire)
        {
            // The layer is taken from the first EffectArea inside the copied flames, so new zones
            // match the base fire pit's. Otherwise two named layers are tried in turn, and -1
            // means none was found.
            int layer = -1;
            foreach (GameObject b in fire.BurningObjects)
            {
                if (b == null) continue;
                EffectArea donor = b.GetComponentInChildren<EffectArea>(true);
                if (donor != null) { layer = donor.gameObject.layer; break; }
            }
            if (layer < 0) layer = LayerMask.NameToLayer("effect_area");
            if (layer < 0) layer = LayerMask.NameToLayer("effect");
            // When no layer is known at all, no zones are created and the copied flames are left
            // to provide the fire, as the log line says.
            if (layer < 0)
            {
                Logger.LogInfo("Kesselfeuer: keine eigene Feuer-Zone noetig, Lagerfeuer-Flammen erkennen das Feuer");
                return;
            }
            var points = new List<Transform>();
            CraftingStation station = stationGo.GetComponent<CraftingStation>();
            // m_fireCheckPoints is read by reflection with non-public flags. Every non-null
            // transform in it becomes a zone position.
            FieldInfo fieldPoints = typeof(CraftingStation).GetField("m_fireCheckPoints", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (station != null && fieldPoints != null && fieldPoints.GetValue(station) is Transform[] checkPoints)
                foreach (Transform child in checkPoints)
                    if (child != null) points.Add(child);
            if (points.Count == 0) points.Add(fireRoot.transform); // Kessel hat keinen definierten Kochpunkt
            // Looked up once. If EffectArea has no m_type field, the zones are still created, only
            // without a type.
            FieldInfo fieldType = typeof(EffectArea).GetField("m_type", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            foreach (Transform p in points)
            {
                var geo = new GameObject("VFP_FireArea");
                // Each zone is a 0.5 m trigger sphere on the chosen layer, parented to its check
                // point. It starts inactive and is added to BurningObjects together with the
                // flames.
                geo.layer = layer;
                geo.transform.SetParent(p, false);
                SphereCollider col = geo.AddComponent<SphereCollider>();
                col.isTrigger = true;
                col.radius = 0.5f;
                EffectArea area = geo.AddComponent<EffectArea>();
                if (fieldType != null)
                    fieldType.SetValue(area, ParseFlags(fieldType.FieldType, "Heat", "Fire", "Burning"));
                geo.SetActive(false);
                fire.BurningObjects.Add(geo);
            }
        }

        private object ParseFlags(Type enumType, params string[] names)
        {
            // Returns the bitwise OR of every name that parses, ignoring names for which
            // Enum.Parse throws. If Heat and Fire exist but Burning does not, the result is Heat |
            // Fire. If none exists, the result is the enum's zero value.
            int value = 0;
            foreach (string n in names)
                try { value |= Convert.ToInt32(Enum.Parse(enumType, n)); } catch (Exception) { }
            return Enum.ToObject(enumType, value);
        }

        private StatusEffect CreateBuff(string foodId, BuffSpec buff, Sprite icon)
        {
            // One SE_Stats per dish, named SE_VFP_<foodId>. The name and tooltip are tokens built
            // from the buff key, so key frost gives $vfp_buff_frost and $vfp_buff_frost_tip.
            var se = ScriptableObject.CreateInstance<SE_Stats>();
            se.name = "SE_VFP_" + foodId;
            se.m_name = "$vfp_buff_" + buff.Key;
            se.m_tooltip = "$vfp_buff_" + buff.Key + "_tip";
            se.m_ttl = BuffDuration;
            if (icon != null) se.m_icon = icon;
            // A damage type adds one SlightlyResistant modifier, with both enum values parsed by
            // name. If either name is missing, the buff is dropped and null is returned, so
            // RegisterFood sets no consume effect.
            if (buff.DamageType != null)
            {
                object modifier = TryParseEnum(typeof(HitData.DamageModifier), "SlightlyResistant");
                object damageType = TryParseEnum(typeof(HitData.DamageType), buff.DamageType);
                if (modifier == null || damageType == null) { Logger.LogWarning("Effekt " + foodId + ": Schutzstufe nicht verfuegbar, Effekt uebersprungen"); return null; }
                se.m_mods = new List<HitData.DamageModPair> { new HitData.DamageModPair { m_type = (HitData.DamageType)damageType, m_modifier = (HitData.DamageModifier)modifier } };
            }
            // The regen multipliers are written by reflection and only when above 0, so a spec
            // value of 0 leaves the SE_Stats default. AnglerMistSoup sets 1.1 for eitr and
            // NorthernOatPorridge 1.1 for stamina.
            if (buff.StaminaRegen > 0f)
            {
                FieldInfo field = typeof(SE_Stats).GetField("m_staminaRegenMultiplier", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (field != null) field.SetValue(se, buff.StaminaRegen);
            }
            if (buff.EitrRegen > 0f)
            {
                FieldInfo field = typeof(SE_Stats).GetField("m_eitrRegenMultiplier", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (field != null) field.SetValue(se, buff.EitrRegen);
            }
            // The effect is registered with Jotunn before it is returned, so it is known to the
            // game's effect list and not only to the item.
            ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(se, false));
            return se;
        }

        private object TryParseEnum(Type enumType, string name)
        {
            // Returns the boxed enum value, or null when the name is not defined.
            try { return Enum.Parse(enumType, name); } catch (Exception) { return null; }
        }

        private void RegisterFeasts()
        {
            // Muster der Vanilla-Festmahl-Platten: Zutatenteller (Feaster) + platzierbare Platte (Feast)
            GameObject feaster = PrefabManager.Instance.GetPrefab("Feaster");
            // The build table of the base serving tray becomes the table for the new platters, and
            // PieceConfig needs its GameObject name. A missing tray or table aborts all feasts,
            // and Register logs it.
            ItemDrop feasterItem = feaster != null ? feaster.GetComponent<ItemDrop>() : null;
            PieceTable table = feasterItem != null ? feasterItem.m_itemData.m_shared.m_buildPieces : null;
            if (table == null) throw new Exception("Servierbrett (Feaster) oder sein Bau-Menue nicht gefunden");
            string tableName = table.gameObject.name;
            // The station is resolved once and shared by all three feasts. Each feast has its own
            // catch, so one missing base feast skips only that feast.
            string stationPrefab = ResolveFeastStation();
            foreach (FeastSpec feast in Feasts)
                try { RegisterFeast(feast, table, tableName, stationPrefab); }
                catch (Exception e) { Logger.LogWarning("Festmahl " + feast.Id + " übersprungen: " + e.Message); }
        }

        private string ResolveFeastStation()
        {
            // The station is chosen in this order: the cauldron when configured, the
            // piece_preptable prefab, then any prefab in the network scene whose station m_name
            // contains "prep" in any case, and finally the cauldron with a warning.
            if (feastStation.Value == "RuneCauldron") return Station;
            if (PrefabManager.Instance.GetPrefab("piece_preptable") != null) return "piece_preptable";
            ZNetScene scene = ZNetScene.instance; // weitere Stationen nach Namen "prep" durchsuchen
            if (scene != null)
                foreach (GameObject go in scene.m_prefabs)
                {
                    CraftingStation s = go != null ? go.GetComponent<CraftingStation>() : null;
                    if (s != null && s.m_name != null && s.m_name.ToLowerInvariant().Contains("prep")) return go.name;
                }
            Logger.LogWarning("Festmahle: Zubereitungstisch nicht gefunden, Herstellung am Runenkessel");
            return Station;
        }

        private void RegisterFeast(FeastSpec feast, PieceTable table, string tableName, string stationPrefab)
        {
            // For FeastBog this gives key vfp_feastbog and prefabs VFP_FeastBog,
            // VFP_FeastBog_Material and VFP_FeastBog_Piece, cloned from FeastSwamps and
            // FeastSwamps_Material.
            string key = "vfp_" + feast.Id.ToLowerInvariant();
            string itemName = "VFP_" + feast.Id, materialName = "VFP_" + feast.Id + "_Material", pieceName = "VFP_" + feast.Id + "_Piece";
            GameObject baseItem = PrefabManager.Instance.GetPrefab(feast.VanillaBase);
            GameObject baseMaterial = PrefabManager.Instance.GetPrefab(feast.VanillaBase + "_Material");
            if (baseItem == null || baseMaterial == null) throw new Exception("Vanilla-Festmahl " + feast.VanillaBase + " nicht gefunden");
            var requirements = new List<RequirementConfig>();
            // Entries are split without trimming. An unknown prefab aborts this feast, and the
            // catch in RegisterFeasts logs it.
            foreach (string entry in feast.Ingredients.Split(','))
            {
                string[] kv = entry.Split(':');
                if (PrefabManager.Instance.GetPrefab(kv[0]) == null) throw new Exception("Zutat fehlt: " + kv[0]);
                requirements.Add(new RequirementConfig(kv[0], int.Parse(kv[1])));
            }
            // The icon is optional; when it is null, the cloned base icons stay in place.
            Sprite icon = LoadSprite(feast.Id);

            // Zutatenteller (Feaster-Pendant)
            GameObject itemPrefab = PrefabManager.Instance.CreateClonedPrefab(itemName, baseItem);
            SetupFeastItem(itemPrefab.GetComponent<ItemDrop>(), feast, key, icon);
            // Pointing m_dropPrefab at the clone itself makes dropped stacks come back as the new
            // item rather than as the base feast. The material prefab below gets the same
            // treatment.
            itemPrefab.GetComponent<ItemDrop>().m_itemData.m_dropPrefab = itemPrefab;
            TintModel(itemPrefab, feast.Tint);
            ItemManager.Instance.AddItem(new CustomItem(itemPrefab, true));

            // platzierbare Platte (Material-Pendant)
            GameObject matPrefab = PrefabManager.Instance.CreateClonedPrefab(materialName, baseMaterial);
            SetupFeastItem(matPrefab.GetComponent<ItemDrop>(), feast, key, icon);
            matPrefab.GetComponent<ItemDrop>().m_itemData.m_dropPrefab = matPrefab;
            TintModel(matPrefab, feast.Tint);
            ItemManager.Instance.AddItem(new CustomItem(matPrefab, true));

            // Bau-Piece der Platte: nur im Hammer-Menue des Servierbretts (Vanilla-Muster)
            GameObject vanillaMaterial = null;
            // Finds the base platter piece in the tray's table: the first piece with a requirement
            // whose item GameObject has the base material's name. The inner break leaves the
            // requirement loop and the outer one leaves the piece loop.
            foreach (GameObject p in table.m_pieces)
            {
                Piece piece = p != null ? p.GetComponent<Piece>() : null;
                if (piece == null || piece.m_resources == null) continue;
                foreach (Piece.Requirement r in piece.m_resources)
                    if (r != null && r.m_resItem != null && r.m_resItem.gameObject.name == baseMaterial.name) { vanillaMaterial = p; break; }
                if (vanillaMaterial != null) break;
            }
            if (vanillaMaterial == null) throw new Exception("Vanilla-Platte fuer " + feast.VanillaBase + " im Servierbrett nicht gefunden");
            GameObject piecePrefab = PrefabManager.Instance.CreateClonedPrefab(pieceName, vanillaMaterial);
            // The cloned piece still references the base feast item and material, so both are
            // redirected to the new prefabs.
            ReplaceItemRefs(piecePrefab, baseItem, itemPrefab);
            ReplaceItemRefs(piecePrefab, baseMaterial, matPrefab);
            Feast feastComp = piecePrefab.GetComponentInChildren<Feast>(true);
            // The Feast component is set explicitly so it refers to the new item. A missing
            // component only logs a warning and the piece is still registered.
            if (feastComp != null) feastComp.m_foodItem = itemPrefab.GetComponent<ItemDrop>();
            else Logger.LogWarning("Festmahl " + feast.Id + ": Feast-Komponente nicht gefunden");
            TintModel(piecePrefab, feast.Tint);
            Piece clonePiece = piecePrefab.GetComponent<Piece>();
            clonePiece.m_name = "$" + key;
            clonePiece.m_description = "$" + key + "_desc";
            if (icon != null) clonePiece.m_icon = icon;

            // The platter is placed from the tray's menu and costs one new material item. The
            // chain is: craft the material at the station, then place the platter.
            PieceManager.Instance.AddPiece(new CustomPiece(piecePrefab, true, new PieceConfig
            {
                PieceTable = tableName,
                Requirements = new[] { new RequirementConfig(materialName, 1) }
            }));
            // Cauldron levels apply only when crafting at the cauldron, and anywhere else level 1
            // suffices. FeastNorthernLights needs cauldron level 4, or level 1 at a prep table.
            int minLevel = stationPrefab == Station ? feast.CauldronLevel : 1;
            ItemManager.Instance.AddRecipe(new CustomRecipe(new RecipeConfig { Item = materialName, CraftingStation = stationPrefab, MinStationLevel = minLevel, Amount = 1, Requirements = requirements.ToArray() }));
        }

        private void SetupFeastItem(ItemDrop drop, FeastSpec feast, string key, Sprite icon)
        {
            // The item and the material get the same name, description, food values and icon. Burn
            // time is not set, so the value cloned from the base feast remains.
            if (drop == null) throw new Exception("ItemDrop fehlt");
            ItemDrop.ItemData.SharedData data = drop.m_itemData.m_shared;
            data.m_name = "$" + key;
            data.m_description = "$" + key + "_desc";
            data.m_food = feast.Hp;
            data.m_foodStamina = feast.Stamina;
            data.m_foodEitr = feast.Eitr;
            data.m_foodRegen = feast.Regen;
            if (icon != null) data.m_icons = new[] { icon };
        }

        // Eingefaerbte Kopie pro Quell-Material teilen; Partikel-Renderer bleiben unberuehrt
        private void TintModel(GameObject root, Color tint)
        {
            // Lerp at t = 1 returns the tint itself, so the tint is the multiplier. With
            // FeastBog's (0.70, 1, 0.6), a white _Color becomes (0.7, 1, 0.6) and alpha is kept.
            Color factor = Color.Lerp(Color.white, tint, 1f);
            // Maps each source material to one tinted copy. Renderers that share a material also
            // share its copy, and no material is copied twice.
            var materials = new Dictionary<Material, Material>();
            foreach (Renderer r in root.GetComponentsInChildren<Renderer>(true))
            {
                // Particle renderers are matched by type name and left alone, so flames and
                // effects keep their own colours.
                if (r == null || r.GetType().Name == "ParticleSystemRenderer") continue;
                Material[] shared = r.sharedMaterials;
                bool changed = false;
                for (int i = 0; i < shared.Length; i++)
                {
                    Material m = shared[i];
                    if (m == null) continue;
                    if (!materials.TryGetValue(m, out Material tinted))
                    {
                        tinted = new Material(m);
                        tinted.name = m.name + "_VFP";
                        foreach (string prop in new[] { "_Color", "_BaseColor", "_MainColor", "_TintColor" })
                        {
                            // Only colour properties the shader has are changed. A material with
                            // none of the four is still copied and swapped in, but its colour is
                            // unchanged.
                            if (!tinted.HasProperty(prop)) continue;
                            Color c = tinted.GetColor(prop);
                            tinted.SetColor(prop, new Color(c.r * factor.r, c.g * factor.g, c.b * factor.b, c.a));
                        }
                        materials[m] = tinted;
                    }
                    shared[i] = tinted;
                    changed = true;
                }
                // Unity's sharedMaterials getter returns a copy of the array, so the edited array
                // must be assigned back for the swap to take effect.
                if (changed) r.sharedMaterials = shared;
            }
        }

        // Alle Referenzen auf das Vanilla-Item im Prefab-Baum auf unser neues Item umbiegen
        private void ReplaceItemRefs(GameObject root, GameObject oldItem, GameObject newItem)
        {
            ItemDrop oldDrop = oldItem.GetComponent<ItemDrop>();
            ItemDrop newDrop = newItem.GetComponent<ItemDrop>();
            foreach (Component c in root.GetComponentsInChildren<Component>(true))
            {
                // Scans every instance field, public or not, of every component in the tree except
                // Transform.
                if (c == null || c is Transform) continue;
                foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    // Fields that can't be read or written end in the empty catch, so one odd
                    // field doesn't stop the scan. Readonly and const fields cannot be set and are
                    // skipped first.
                    try
                    {
                        if (f.IsInitOnly || f.IsLiteral) continue;
                        object v = f.GetValue(c);
                        if (v == null) continue;
                        // ItemDrop and GameObject fields are swapped only when they hold the exact
                        // old object. A string field is swapped when it equals the old item's
                        // name, so "FeastSwamps" becomes "VFP_FeastBog".
                        if (f.FieldType == typeof(ItemDrop)) { if (ReferenceEquals(v, oldDrop)) f.SetValue(c, newDrop); }
                        else if (f.FieldType == typeof(GameObject)) { if (ReferenceEquals(v, oldItem)) f.SetValue(c, newItem); }
                        else if (f.FieldType == typeof(string)) { if ((string)v == oldItem.name) f.SetValue(c, newItem.name); }
                        else if (v is System.Collections.IList list)
                        {
                            // Any other field holding an IList, arrays included, is edited in
                            // place element by element. Only the element references change, never
                            // the length.
                            for (int i = 0; i < list.Count; i++)
                                if (ReferenceEquals(list[i], oldDrop)) list[i] = newDrop;
                                else if (ReferenceEquals(list[i], oldItem)) list[i] = newItem;
                        }
                    }
                    catch (Exception) { }
                }
            }
        }

        // Eingebettetes Icon laden; fehlt es, wird null geliefert
        private Sprite LoadSprite(string id)
        {
            // Icons are embedded resources named VikingFoodPlus.Icons.<id>.png. A missing
            // resource, a short read or a failed decode each return null.
            using (Stream s = typeof(VikingFoodPlus).Assembly.GetManifestResourceStream("VikingFoodPlus.Icons." + id + ".png"))
            {
                if (s == null) { Logger.LogWarning("Icon fehlt: " + id); return null; }
                byte[] bytes = new byte[s.Length];
                int read = 0;
                // Reads in a loop because one Read call may return fewer bytes than asked. A 0
                // return before the buffer is full ends with null.
                while (read < bytes.Length) { int n = s.Read(bytes, read, bytes.Length - read); if (n <= 0) return null; read += n; }
                // LoadImage replaces the 2×2 size with the PNG's own dimensions.
                var tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                if (!tex.LoadImage(bytes)) return null;
                tex.name = "VFP_Icon_" + id;
                // The sprite covers the whole texture, with its pivot at the centre.
                return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
            }
        }

        private T ReadField<T>(object obj, string name, T fallback)
        {
            // Looks the field up on the object's runtime type with public and non-public flags.
            // The fallback is returned when the field is absent, or when its value is null or not
            // a T.
            FieldInfo f = obj.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            return f != null && f.GetValue(obj) is T v ? v : fallback;
        }

        private RequirementConfig[] ParseRequirements(string spec)
        {
            var reqs = new List<RequirementConfig>();
            // Each part is trimmed and split at colons. It needs exactly one colon, an integer
            // count and a known prefab. The default
            // Crystal:20,DragonTear:5,BlackMetalScrap:10,YggdrasilWood:2 gives four requirements
            // when all four prefabs exist.
            foreach (string part in spec.Split(','))
            {
                string[] p = part.Trim().Split(':');
                if (p.Length != 2 || !int.TryParse(p[1], out int amount)) { Logger.LogWarning("Ungueltige Baukosten: " + part); continue; }
                if (PrefabManager.Instance.GetPrefab(p[0]) == null) { Logger.LogWarning("Baukosten: Prefab nicht gefunden, uebersprungen: " + p[0]); continue; }
                reqs.Add(new RequirementConfig(p[0], amount));
            }
            // Throws only when no entry is left. A partly valid list returns its good entries.
            if (reqs.Count == 0) throw new Exception("Keine gueltigen Baukosten in der Config");
            return reqs.ToArray();
        }

        private void RegisterExtension(string id, string basePrefab, string de, string en, int style, params RequirementConfig[] requirements)
        {
            // All three extensions clone the same base workbench extension and differ in model,
            // icon, cost and style.
            GameObject go = PrefabManager.Instance.CreateClonedPrefab(id, basePrefab);
            if (go == null) throw new Exception(basePrefab + " missing");
            Piece piece = go.GetComponent<Piece>();
            if (piece == null) throw new Exception("Piece missing");
            // Substring(4) drops the VFP_ prefix: VFP_FermentBarrel gives $vfp_fermentbarrel, the
            // key defined in RegisterTranslations.
            piece.m_name = "$vfp_" + id.Substring(4).ToLowerInvariant();
            piece.m_description = "$vfp_" + id.Substring(4).ToLowerInvariant() + "_desc";
            // The style picks the icon: 3 is the drying rack, 2 the barrel, and any other value
            // the distillery.
            try { ApplyPieceIcon(piece, style == 3 ? "BuildRuneDryingRack" : style == 2 ? "BuildFermentBarrel" : "BuildIceDistillery"); }
            catch (Exception e) { Logger.LogWarning("Baumenü-Icon " + id + ": " + e.Message); }
            StationExtension extension = go.GetComponent<StationExtension>();
            if (extension == null) throw new Exception("StationExtension missing");
            // Sets the configured reach (2–30 m) when the field exists as a float. Otherwise the
            // distance cloned from the base extension stays.
            FieldInfo maxDist = typeof(StationExtension).GetField("m_maxStationDistance", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (maxDist != null && maxDist.FieldType == typeof(float)) maxDist.SetValue(extension, extensionDistance.Value);
            else Logger.LogWarning("Erweiterung " + id + ": StationExtension.m_maxStationDistance nicht gefunden, Abstand bleibt Vanilla");
            // GetField without flags finds only a public m_craftingStation. The field may hold a
            // station component or a prefab name, and both forms are handled. Either way the
            // cauldron prefab must already exist, which is why it is registered first.
            FieldInfo stationField = typeof(StationExtension).GetField("m_craftingStation");
            if (stationField == null) throw new Exception("StationExtension.m_craftingStation missing");
            GameObject stationPrefab = PrefabManager.Instance.GetPrefab(Station);
            if (stationPrefab == null) throw new Exception("Runenkessel prefab missing");
            CraftingStation craftingStation = stationPrefab.GetComponent<CraftingStation>();
            if (stationField.FieldType == typeof(CraftingStation))
                stationField.SetValue(extension, craftingStation);
            else if (stationField.FieldType == typeof(string))
                stationField.SetValue(extension, Station);
            else
                throw new Exception("Unsupported crafting station field: " + stationField.FieldType);
            // The base extension's renderers are disabled, so only the model that Decorate adds is
            // visible. Decorate still finds its source material, because GetComponentsInChildren
            // also returns disabled renderers.
            foreach (Renderer renderer in go.GetComponentsInChildren<Renderer>(true)) renderer.enabled = false;
            Decorate(go, style);
            // Uniform scale on the root also scales the colliders. The default is 0.75, limited to
            // 0.3–1.5.
            go.transform.localScale = Vector3.one * extensionScale.Value;
            PieceManager.Instance.AddPiece(new CustomPiece(go, true, new PieceConfig
            {
                PieceTable = "_HammerPieceTable", Category = "Crafting", Requirements = requirements
            }));
        }

        private void Decorate(GameObject parent, int style)
        {
            // Style 1 is the cauldron, whose model name equals Station; 2 is the barrel, 3 the
            // drying rack, and any other value the distillery.
            string modelName = style == 1 ? Station : style == 3 ? "VFP_RuneDryingRack" : style == 2 ? "VFP_FermentBarrel" : "VFP_IceDistillery";
            Material material = null;
            // The first mesh material, searching inactive children too, is handed to ModelLoader.
            // Without one no model is built and the piece keeps its current look.
            foreach (MeshRenderer renderer in parent.GetComponentsInChildren<MeshRenderer>(true))
                if (renderer.sharedMaterial != null) { material = renderer.sharedMaterial; break; }
            if (material == null) { Logger.LogWarning("No source material for custom geometry"); return; }
            try
            {
                ModelLoader.Build(parent, modelName, material);
                // The visual helpers are added at most once each. The cauldron gets
                // CauldronStageVisuals, and an extension gets ExtensionStageVisuals with OwnTier
                // set to its style of 2, 3 or 4. Errors are logged here and do not stop the
                // piece's registration.
                if (style == 1 && parent.GetComponent<CauldronStageVisuals>() == null) parent.AddComponent<CauldronStageVisuals>();
                if (style >= 2 && parent.GetComponent<ExtensionStageVisuals>() == null) parent.AddComponent<ExtensionStageVisuals>().OwnTier = style;
            }
            catch (Exception e) { Logger.LogError("Modell " + modelName + ": " + e); }
        }

        private void RegisterFood(FoodSpec food)
        {
            // The dish is a clone of the base item named in FoodSpec.Model, so VFP_BoarHerbRoast
            // comes from CookedMeat and keeps that prefab's model and other settings.
            string itemName = "VFP_" + food.Id;
            GameObject prefab = PrefabManager.Instance.CreateClonedPrefab(itemName, food.Model);
            if (prefab == null) throw new Exception("Missing item model: " + food.Model);
            ItemDrop drop = prefab.GetComponent<ItemDrop>();
            if (drop == null) throw new Exception("Missing ItemDrop on " + food.Model);
            ItemDrop.ItemData.SharedData data = drop.m_itemData.m_shared;
            data.m_name = "$vfp_" + food.Id.ToLowerInvariant();
            data.m_description = "$vfp_" + food.Id.ToLowerInvariant() + "_desc";
            // The food values come from the config entries, and the FoodSpec table only supplies
            // their defaults.
            data.m_food = health[food.Id].Value;
            data.m_foodStamina = stamina[food.Id].Value;
            data.m_foodEitr = eitr[food.Id].Value;
            data.m_foodBurnTime = duration[food.Id].Value;
            // Regen is written only for dishes whose table regen is above 0; for the others the
            // config value is ignored and the base item's regen stays. HerbFish (regen 2) uses its
            // config value, while BoarHerbRoast (0) keeps CookedMeat's.
            if (food.Regen > 0f) data.m_foodRegen = regen[food.Id].Value;
            // The icon is applied before the buff so the buff can reuse it. Without an embedded
            // icon, the base item's first icon is used instead.
            try { ApplyEmbeddedIcon(drop, food.Id); }
            catch (Exception e) { Logger.LogWarning("Icon " + food.Id + ": " + e.Message); }
            // A buff needs both the FoodBuffs setting and an entry in Buffs. If CreateBuff returns
            // null, no consume effect is set.
            if (foodBuffs.Value && Buffs.TryGetValue(food.Id, out BuffSpec buff))
            {
                try
                {
                    Sprite icon = data.m_icons != null && data.m_icons.Length > 0 ? data.m_icons[0] : null;
                    StatusEffect se = CreateBuff(food.Id, buff, icon);
                    if (se != null) data.m_consumeStatusEffect = se;
                }
                catch (Exception e) { Logger.LogWarning("Effekt " + food.Id + ": " + e.Message); }
            }
            ItemManager.Instance.AddItem(new CustomItem(prefab, true));
            var requirements = new List<RequirementConfig>();
            // The ingredients come from config and each entry is trimmed. A malformed entry or
            // unknown prefab throws, and Register then skips the dish with a warning.
            foreach (string entry in ingredients[food.Id].Value.Split(','))
            {
                string[] kv = entry.Trim().Split(':');
                if (kv.Length != 2) throw new Exception("Invalid ingredient " + entry);
                string dependency = kv[0];
                if (PrefabManager.Instance.GetPrefab(dependency) == null) throw new Exception("Missing ingredient prefab: " + dependency);
                // int.Parse throws on a non-numeric count, which ends up in the same catch in
                // Register.
                requirements.Add(new RequirementConfig(dependency, int.Parse(kv[1])));
            }
            // For HeartyFlatbread the cauldron recipe makes dough instead of the dish. The dough
            // is registered just before, so the recipe's item exists. The finished flatbread comes
            // from the oven conversion added later.
            if (food.Id == "HeartyFlatbread") RegisterFlatbreadDough();
            ItemManager.Instance.AddRecipe(new CustomRecipe(new RecipeConfig
            {
                Item = food.Id == "HeartyFlatbread" ? "VFP_HeartyFlatbreadDough" : itemName,
                CraftingStation = Station,
                MinStationLevel = food.Level,
                Amount = portions[food.Id].Value,
                Requirements = requirements.ToArray()
            }));
        }

        private void RegisterFlatbreadDough()
        {
            GameObject prefab = PrefabManager.Instance.CreateClonedPrefab("VFP_HeartyFlatbreadDough", "BreadDough");
            if (prefab == null) throw new Exception("Vanilla BreadDough prefab not found");
            ItemDrop drop = prefab.GetComponent<ItemDrop>();
            if (drop == null) throw new Exception("BreadDough has no ItemDrop");
            drop.m_itemData.m_shared.m_name = "$vfp_flatbreaddough";
            drop.m_itemData.m_shared.m_description = "$vfp_flatbreaddough_desc";
            // The health, stamina and eitr cloned from the base dough are cleared, so the dough
            // carries none of these food values.
            drop.m_itemData.m_shared.m_food = 0f;
            drop.m_itemData.m_shared.m_foodStamina = 0f;
            drop.m_itemData.m_shared.m_foodEitr = 0f;
            ItemManager.Instance.AddItem(new CustomItem(prefab, true));
        }

        private void RegisterFlatbreadBaking()
        {
            GameObject ovenPrefab = PrefabManager.Instance.GetPrefab("piece_oven");
            if (ovenPrefab == null) throw new Exception("Vanilla piece_oven not found");
            CookingStation oven = ovenPrefab.GetComponent<CookingStation>();
            if (oven == null) throw new Exception("Oven CookingStation not found");
            // m_conversion is read by reflection, and the list is changed on the oven prefab
            // itself, so ovens built from it carry the extra entry.
            FieldInfo conversionField = typeof(CookingStation).GetField("m_conversion", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            if (conversionField == null) throw new Exception("CookingStation.m_conversion not found");
            System.Collections.IList conversions = conversionField.GetValue(oven) as System.Collections.IList;
            if (conversions == null) throw new Exception("Oven conversion list unavailable");
            GameObject flatbread = PrefabManager.Instance.GetPrefab("VFP_HeartyFlatbread");
            GameObject dough = PrefabManager.Instance.GetPrefab("VFP_HeartyFlatbreadDough");
            if (flatbread == null || dough == null) throw new Exception("Flatbread item or dough missing");
            object vanillaConversion = null;
            // The base entry is found by item names: a source containing BreadDough and a result
            // containing Bread. Fields are read by name from each entry's runtime type.
            foreach (object conversion in conversions)
            {
                ItemDrop from = conversion.GetType().GetField("m_from")?.GetValue(conversion) as ItemDrop;
                ItemDrop to = conversion.GetType().GetField("m_to")?.GetValue(conversion) as ItemDrop;
                if (from != null && to != null && from.name.Contains("BreadDough") && to.name.Contains("Bread"))
                {
                    vanillaConversion = conversion;
                    break;
                }
            }
            if (vanillaConversion == null) throw new Exception("Vanilla bread oven conversion not found");
            // MemberwiseClone is protected, so it is invoked through reflection. The shallow copy
            // keeps the base entry's other fields, and only the from and to items are replaced.
            object clone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(vanillaConversion, null);
            clone.GetType().GetField("m_from").SetValue(clone, dough.GetComponent<ItemDrop>());
            clone.GetType().GetField("m_to").SetValue(clone, flatbread.GetComponent<ItemDrop>());
            // Adding to the existing list, rather than replacing it, leaves the base bread
            // conversion in place.
            conversions.Add(clone);
            Logger.LogInfo("Fladenbrot: Teig am Runenkessel, Backen im Kochofen registriert.");
        }

        /// <summary>
        /// For build-menu icons a missing resource throws, unlike in ApplyEmbeddedIcon. The callers
        /// catch it and keep the cloned icon.
        /// </summary>
        private void ApplyPieceIcon(Piece piece, string id)
        {
            Assembly assembly = typeof(VikingFoodPlus).Assembly;
            string resource = "VikingFoodPlus.Icons." + id + ".png";
            using (Stream stream = assembly.GetManifestResourceStream(resource))
            {
                if (stream == null) throw new Exception("Icon resource missing: " + resource);
                byte[] bytes = new byte[stream.Length];
                int offset = 0;
                while (offset < bytes.Length)
                {
                    int read = stream.Read(bytes, offset, bytes.Length - offset);
                    if (read <= 0) throw new Exception("Unable to read icon: " + resource);
                    offset += read;
                }
                var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                if (!texture.LoadImage(bytes)) throw new Exception("Invalid PNG: " + resource);
                texture.name = "VFP_PieceIcon_" + id;
                piece.m_icon = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            }
        }

        /// <summary>
        /// For item icons a missing resource only warns and keeps the cloned icon, while a read or
        /// decode failure throws to RegisterFood's catch.
        /// </summary>
        private void ApplyEmbeddedIcon(ItemDrop item, string id)
        {
            Assembly assembly = typeof(VikingFoodPlus).Assembly;
            string resource = "VikingFoodPlus.Icons." + id + ".png";
            using (Stream stream = assembly.GetManifestResourceStream(resource))
            {
                if (stream == null) { Logger.LogWarning("Eigenes Icon fehlt: " + resource); return; }
                byte[] bytes = new byte[stream.Length]; int offset = 0;
                while (offset < bytes.Length) { int read = stream.Read(bytes, offset, bytes.Length - offset); if (read <= 0) throw new Exception("Could not read embedded icon"); offset += read; }
                Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                if (!texture.LoadImage(bytes)) throw new Exception("PNG decode failed");
                texture.name = "VFP_Icon_" + id;
                item.m_itemData.m_shared.m_icons = new[] { Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f)) };
            }
        }

        private void RegisterTranslations()
        {
            // Keys are stored without the $ that the item, piece and buff names carry.
            var localization = new CustomLocalization(Info.Metadata);
            var de = new Dictionary<string, string>
            {
                {"vfp_flatbreaddough","Herzhafter Fladenbrot-Teig"},{"vfp_flatbreaddough_desc","Im Kochofen zu herzhaftem Fladenbrot backen."},
                {"vfp_station","Runenkessel"},{"vfp_station_desc","Runenkessel für besondere Gerichte. Mit eingebautem Feuer: Holz nachlegen wie beim Lagerfeuer."},
                {"vfp_fire","Kesselfeuer"},{"vfp_fire_fuel","Brennstoff"},{"vfp_fire_add","Holz nachlegen"},
                {"vfp_buff_poison","Moorfest"},{"vfp_buff_poison_tip","Etwas weniger Giftschaden."},{"vfp_buff_frost","Frostschutz"},{"vfp_buff_frost_tip","Etwas weniger Frostschaden."},
                {"vfp_buff_mind","Klarer Geist"},{"vfp_buff_mind_tip","Eitr erholt sich etwas schneller."},{"vfp_buff_fire","Glutschutz"},{"vfp_buff_fire_tip","Etwas weniger Feuerschaden."},
                {"vfp_buff_north","Nordlichtkraft"},{"vfp_buff_north_tip","Ausdauer erholt sich etwas schneller."},
                {"vfp_fermentbarrel","Gärfass"},{"vfp_fermentbarrel_desc","Erweiterung für den Runenkessel. Erhöht die Kochstufe auf 2. In der Nähe des Runenkessels aufstellen."},
                {"vfp_runedryingrack","Runen-Trockengestell"},{"vfp_runedryingrack_desc","Erweiterung für den Runenkessel. Erhöht die Kochstufe auf 3. In der Nähe des Runenkessels aufstellen."},
                {"vfp_icedistillery","Eisdestillerie"},{"vfp_icedistillery_desc","Erweiterung für den Runenkessel. Erhöht die Kochstufe auf 4 und schaltet die Gerichte des Nordens frei. In der Nähe des Runenkessels aufstellen."}
            };
            var english = new Dictionary<string, string>
            {
                {"vfp_flatbreaddough","Hearty flatbread dough"},{"vfp_flatbreaddough_desc","Bake in an oven to make hearty flatbread."},
                {"vfp_station","Runic Cauldron"},{"vfp_station_desc","A runic cauldron for preparing special dishes. Has a built-in fire: add wood like at a campfire."},
                {"vfp_fire","Cauldron fire"},{"vfp_fire_fuel","Fuel"},{"vfp_fire_add","Add wood"},
                {"vfp_buff_poison","Bog-hardened"},{"vfp_buff_poison_tip","Slightly less poison damage."},{"vfp_buff_frost","Frost ward"},{"vfp_buff_frost_tip","Slightly less frost damage."},
                {"vfp_buff_mind","Clear mind"},{"vfp_buff_mind_tip","Eitr regenerates a little faster."},{"vfp_buff_fire","Ember ward"},{"vfp_buff_fire_tip","Slightly less fire damage."},
                {"vfp_buff_north","Northern strength"},{"vfp_buff_north_tip","Stamina regenerates a little faster."},
                {"vfp_fermentbarrel","Fermentation Barrel"},{"vfp_fermentbarrel_desc","Runic Cauldron upgrade. Raises the cooking station level to 2. Place near the Runic Cauldron."},
                {"vfp_runedryingrack","Runic Drying Rack"},{"vfp_runedryingrack_desc","Runic Cauldron upgrade. Raises the cooking station level to 3. Place near the Runic Cauldron."},
                {"vfp_icedistillery","Ice Distillery"},{"vfp_icedistillery_desc","Runic Cauldron upgrade. Raises the cooking station level to 4 and unlocks the dishes of the North. Place near the Runic Cauldron."}
            };
            // Dish names come from FoodSpec. Descriptions come from Descriptions when the id is
            // listed there, and a generic line in both languages otherwise. Indexer assignment
            // lets a later key overwrite an earlier one.
            foreach (FoodSpec f in Foods)
            {
                string key = "vfp_" + f.Id.ToLowerInvariant();
                de[key] = f.German; english[key] = f.English;
                if (Descriptions.TryGetValue(f.Id, out string[] d))
                {
                    de[key + "_desc"] = d[0]; english[key + "_desc"] = d[1];
                }
                else
                {
                    de[key + "_desc"] = "Kräftiges Wikingergericht."; english[key + "_desc"] = "A hearty Viking dish.";
                }
            }
            foreach (FeastSpec f in Feasts)
            {
                string key = "vfp_" + f.Id.ToLowerInvariant();
                de[key] = f.German; english[key] = f.English;
                de[key + "_desc"] = f.DescDe; english[key + "_desc"] = f.DescEn;
            }
            // AddTranslation takes the language by ref, hence the local variable reused for both
            // calls.
            string lang = "German";
            localization.AddTranslation(ref lang, de);
            lang = "English";
            localization.AddTranslation(ref lang, english);
            LocalizationManager.Instance.AddLocalization(localization);
        }

        /// <summary>
        /// Per-dish config entries keyed by FoodSpec.Id and filled for every dish in Awake; lookups
        /// elsewhere rely on each Id being present.
        /// </summary>
        private readonly Dictionary<string, ConfigEntry<float>> health = new Dictionary<string, ConfigEntry<float>>();
        private readonly Dictionary<string, ConfigEntry<float>> eitr = new Dictionary<string, ConfigEntry<float>>();
        private readonly Dictionary<string, ConfigEntry<float>> stamina = new Dictionary<string, ConfigEntry<float>>();
        private readonly Dictionary<string, ConfigEntry<float>> duration = new Dictionary<string, ConfigEntry<float>>();
        private readonly Dictionary<string, ConfigEntry<float>> regen = new Dictionary<string, ConfigEntry<float>>();
        private readonly Dictionary<string, ConfigEntry<string>> ingredients = new Dictionary<string, ConfigEntry<string>>();
        private readonly Dictionary<string, ConfigEntry<bool>> foodEnabled = new Dictionary<string, ConfigEntry<bool>>();
        private readonly Dictionary<string, ConfigEntry<int>> portions = new Dictionary<string, ConfigEntry<int>>();
        /// <summary>
        /// Static description of a dish. Model is the base item prefab that RegisterFood clones.
        /// </summary>
        private sealed class FoodSpec
        {
            public readonly string Id, German, English, Model, Ingredients;
            public readonly float Hp, Stamina, Eitr, Duration, Regen;
            public readonly int Level;
            public FoodSpec(string id, string german, string english, string model, float hp, float stamina, int level, string ingredients, float eitr = 0f, float duration = 0f, float regen = 0f)
            {
                Id = id; German = german; English = english; Model = model; Hp = hp; Stamina = stamina; Eitr = eitr; Level = level; Ingredients = ingredients;
                // A duration of 0 means a default by level: 1200 s for level 1, 1500 s for level 2
                // and 1800 s otherwise. BoarHerbRoast (level 1, none given) gets 1200, and
                // MagicMushroomCream (level 3) gets 1800.
                Duration = duration > 0f ? duration : (level == 2 ? 1500 : level == 1 ? 1200 : 1800);
                Regen = regen;
            }
        }
        private sealed class BuffSpec
        {
            /// <summary>
            /// Key forms the buff's localization tokens. A null DamageType means no resistance, and
            /// a regen value of 0 means that multiplier is not set.
            /// </summary>
            public readonly string Key, DamageType;
            public readonly float StaminaRegen, EitrRegen;
            public BuffSpec(string key, string damageType, float staminaRegen, float eitrRegen)
            { Key = key; DamageType = damageType; StaminaRegen = staminaRegen; EitrRegen = eitrRegen; }
        }
        /// <summary>
        /// Static description of a feast platter, read by RegisterFeast, SetupFeastItem and
        /// RegisterTranslations.
        /// </summary>
        private sealed class FeastSpec
        {
            public readonly string Id, German, English, DescDe, DescEn, VanillaBase, Ingredients;
            public readonly float Hp, Stamina, Eitr, Regen;
            public readonly int CauldronLevel;
            public readonly Color Tint;
            public FeastSpec(string id, string german, string english, string descDe, string descEn, string vanillaBase, string ingredients, float hp, float stamina, float eitr, float regen, int cauldronLevel, Color tint)
            { Id = id; German = german; English = english; DescDe = descDe; DescEn = descEn; VanillaBase = vanillaBase; Ingredients = ingredients; Hp = hp; Stamina = stamina; Eitr = eitr; Regen = regen; CauldronLevel = cauldronLevel; Tint = tint; }
        }
        // Einige Gerichte geben zusaetzlich einen kleinen Effekt: Schadensresistenz oder schnellere Eitr-/Staminaregeneration
        private static readonly Dictionary<string, BuffSpec> Buffs = new Dictionary<string, BuffSpec>
        {
            { "BloodThistleStew", new BuffSpec("poison", "Poison", 0f, 0f) },
            { "FrostFishRoast", new BuffSpec("frost", "Frost", 0f, 0f) },
            { "AnglerMistSoup", new BuffSpec("mind", null, 0f, 1.1f) },
            { "EmberHerbSoup", new BuffSpec("fire", "Fire", 0f, 0f) },
            { "NorthernOatPorridge", new BuffSpec("north", null, 1.1f, 0f) }
        };
        /// <summary>
        /// The constructor order is: id, German name, English name, base prefab, health, stamina,
        /// cauldron level and ingredients, then the optional eitr, duration and regen.
        /// RoyalMistRagout thus has 30 health, 15 stamina, level 2, 85 eitr, 1800 s and regen 5.
        /// </summary>
        private static readonly FoodSpec[] Foods = new[] {
            new FoodSpec("BoarHerbRoast","Wildschwein-Kräuterbraten","Boar herb roast","CookedMeat",36,13,1,"TrophyBoar:1,Dandelion:5,Honey:3"),
            new FoodSpec("BerryMash","Waldbeerenmus","Forest berry mash","QueensJam",12,40,1,"Raspberry:8,Dandelion:4,Honey:3"),
            new FoodSpec("YellowMushroomSoup","Gelbe Pilzsuppe","Yellow mushroom soup","CarrotSoup",15,48,1,"MushroomYellow:8,Carrot:4,Blueberries:4"),
            new FoodSpec("DraugrStew","Draugr-Fleischtopf","Draugr meat stew","Sausages",66,20,2,"Entrails:5,Turnip:4,Thistle:5"),
            new FoodSpec("BloodThistleStew","Blut-Seetang-Eintopf","Blood seaweed stew","BlackSoup",64,22,2,"Bloodbag:4,Entrails:4,Thistle:5"),
            new FoodSpec("WolfHerbRoast","Wolfsbraten mit Kräutern","Wolf herb roast","CookedWolfMeat",68,22,2,"TrophyWolf:1,WolfMeat:4,Onion:4"),
            new FoodSpec("WolfThistleStew","Drachenbrühe","Dragon broth","WolfMeatSkewer",24,70,2,"PowderedDragonEgg:2,Onion:4,FreezeGland:2"),
            new FoodSpec("GoldenBarleyPorridge","Goldener Gerstenbrei","Golden barley porridge","Bread",25,78,2,"BarleyFlour:8,Cloudberry:6,Honey:4"),
            new FoodSpec("MagicMushroomCream","Magische Pilzcreme","Magic mushroom cream","Salad",28,88,3,"MushroomMagecap:6,MushroomJotunPuffs:6,RoyalJelly:4"),
            new FoodSpec("AsksvinFireRoast","Vulkangeierbraten","Volcanic vulture roast","CookedAsksvinMeat",100,32,3,"VoltureMeat:4,Vineberry:6,MushroomSmokePuff:4"),
            new FoodSpec("EmberHerbSoup","Glutkräuter-Suppe","Ember herb soup","MashedMeat",32,96,3,"Vineberry:7,MushroomSmokePuff:6,MushroomMagecap:4"),
            new FoodSpec("HerbFish","Gebratener Kräuterfisch","Grilled herb fish","FishCooked",38,15,1,"FishRaw:2,Dandelion:3,Honey:2",0,1200,2),
            new FoodSpec("ForestFishPan","Waldpilz-Fischpfanne","Forest mushroom fish pan","FishWraps",42,20,1,"FishRaw:2,MushroomYellow:4,Thistle:3"),
            new FoodSpec("SwampFishStew","Sumpffisch-Eintopf","Swamp fish stew","SerpentStew",22,60,2,"Fish5:2,Thistle:4,Turnip:3"),
            new FoodSpec("FrostFishRoast","Frostfischbraten","Frost fish roast","FishCooked",71,24,2,"Fish10:2,Onion:4,FreezeGland:2",0,1500,3),
            new FoodSpec("PufferBarleyPan","Kugelfisch-Gerstenpfanne","Pufferfish barley pan","FishWraps",82,28,2,"Fish12:2,BarleyFlour:5,Cloudberry:4"),
            new FoodSpec("AnglerMistSoup","Anglerfisch-Nebelsuppe","Anglerfish mist soup","FishAndBread",32,99,3,"Fish9:2,MushroomMagecap:5,RoyalJelly:3"),
            new FoodSpec("RoyalMistRagout","Königliches Nebelragout","Royal mist ragout","MisthareSupreme",30,15,2,"RoyalJelly:4,MushroomMagecap:5,HareMeat:3",85,1800,5),
            new FoodSpec("AsksvinEmberFeast","Asksvin-Glutmahl","Asksvin ember feast","CookedAsksvinMeat",38,20,3,"CelestialFeather:3,ProustitePowder:5,AsksvinMeat:4",100,1800,6),
            new FoodSpec("EternalFrostEssence","Essenz des Ewigen Frosts","Essence of eternal frost","SerpentStew",38,20,4,"FrozenFuel:6,Kale:2,Lingonberry:5",110,1800,7),
            new FoodSpec("TickSud","Zecken-Sud","Tick broth","BlackSoup",70,24,3,"Bloodbag:4,SpiceForests:2,Sap:2",0,1800,3),
            new FoodSpec("HeartyFlatbread","Herzhaftes Fladenbrot","Hearty flatbread","Bread",35,70,2,"BarleyFlour:10,Onion:3,LoxMeat:2",0,1800,3),
            new FoodSpec("MooseBurger","Elchburger","Moose burger","CookedLoxMeat",110,35,4,"MooseMeat:2,BarleyFlour:4,Onion:2,Lingonberry:3",0,1800,5),
            new FoodSpec("NorthernOatPorridge","Nordlicht-Haferbrei","Northern lights oat porridge","QueensJam",35,112,4,"Oat:8,Lingonberry:5,OatMilk:4,Poteitr:3")
        };
        /// <summary>
        /// German and English descriptions per dish id, German at index 0 and English at index 1.
        /// Ids missing here get the generic text in RegisterTranslations.
        /// </summary>
        private static readonly Dictionary<string, string[]> Descriptions = new Dictionary<string, string[]>
        {
            {"BoarHerbRoast",new[]{"Ein ganzes Wildschwein. Na ja, fast.","A whole boar. Well, almost."}},
            {"BerryMash",new[]{"Süß, klebrig und schnell weg.","Sweet, sticky and gone in no time."}},
            {"YellowMushroomSoup",new[]{"Gelb. Warm. Hoffentlich die richtigen Pilze.","Yellow. Warm. Hopefully the right mushrooms."}},
            {"DraugrStew",new[]{"Kein Draugr wurde verletzt. Glaubt man.","No draugr were harmed. Probably."}},
            {"BloodThistleStew",new[]{"Dunkel, dick und ein bisschen lebendig.","Dark, thick and slightly alive."}},
            {"WolfHerbRoast",new[]{"Der Wolf hätte dich auch gegessen.","The wolf would have eaten you too."}},
            {"WolfThistleStew",new[]{"Kribbelt. Das soll so sein.","It tingles. That's normal."}},
            {"GoldenBarleyPorridge",new[]{"Wie ein Sonnenaufgang auf den Ebenen. Nur zum Löffeln.","Like sunrise on the Plains. With a spoon."}},
            {"MagicMushroomCream",new[]{"Schimmert leicht. Nicht zu lange hinsehen.","Shimmers faintly. Don't stare too long."}},
            {"AsksvinFireRoast",new[]{"Scharf. Sehr scharf.","Spicy. Very spicy."}},
            {"EmberHerbSoup",new[]{"Erst pusten. Dann nochmal pusten.","Blow on it first. Then blow again."}},
            {"HerbFish",new[]{"Einfach, ehrlich, fischig.","Simple, honest, fishy."}},
            {"ForestFishPan",new[]{"Duftet nach Wald und Lagerfeuer.","Smells of forest and campfire."}},
            {"SwampFishStew",new[]{"Riecht nach Moor. Schmeckt auch so.","Smells of the bog. Tastes like it too."}},
            {"FrostFishRoast",new[]{"Außen knusprig, innen eisig.","Crispy outside, icy inside."}},
            {"PufferBarleyPan",new[]{"Richtig zubereitet. Hoffentlich.","Prepared correctly. Hopefully."}},
            {"AnglerMistSoup",new[]{"Leuchtet in der Schale. Und danach im Bauch.","Glows in the bowl. And later in your belly."}},
            {"RoyalMistRagout",new[]{"Eines Jarls würdig. Oder eines hungrigen Wikingers.","Fit for a jarl. Or a hungry viking."}},
            {"AsksvinEmberFeast",new[]{"Ein Festmahl aus Asche und Feuer.","A feast of ash and fire."}},
            {"EternalFrostEssence",new[]{"So kalt, dass die Zähne klappern.","So cold your teeth chatter."}},
            {"TickSud",new[]{"Besser nicht fragen, was drin ist.","Better not ask what's in it."}},
            {"HeartyFlatbread",new[]{"Knusprig, herzhaft und gut für unterwegs.","Crispy, hearty and good for the road."}},
            {"MooseBurger",new[]{"Ein Elch zwischen zwei Broten.","A moose between two breads."}},
            {"NorthernOatPorridge",new[]{"Wärmt von innen, wenn draußen alles friert.","Warms you inside when everything outside freezes."}}
        };
    }
}
