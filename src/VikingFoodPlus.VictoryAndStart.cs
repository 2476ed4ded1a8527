/*
 * Registers one feast dish per boss and starts the plugin. Awake binds every config section first.
 * If the mod is enabled, it applies the Harmony patch sets of the enabled features and defers item
 * creation to PrefabManager.OnVanillaPrefabsAvailable. For each enabled VictorySpec,
 * RegisterVictoryFeasts lets RegisterFeast build the portion, plate and piece prefabs, then
 * relabels them with "$"+Key tokens, attaches a timed SE_Stats buff and optionally places a scaled
 * copy of the boss trophy on the plate. It also records the feast in VictoryByEatItem and
 * RecipeGroups.VictoryItems. BindVictoryConfig must run before the feasts are registered, because
 * RegisterVictoryFeasts reads vicOn, vicIng and the trophy placement entries by boss name. Update
 * then ticks CauldronCooking every frame until that throws once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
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
        #region Siegesmähler (pro Boss-Trophäe ein eigenes Festmahl)

        /// <summary>
        /// Binds the global victory switches and one "Victory - &lt;Boss&gt;" section per
        /// VictorySpec. All per-boss dictionaries are keyed by v.Boss, so two specs with the same
        /// Boss share one slot.
        /// </summary>
        private void BindVictoryConfig()
        {
            victoryEnabled = Config.Bind(SecVictory, "Enabled", true, "Siegesmaehler: pro Boss ein Festmahl aus seiner Trophaee (Runenkessel, Gruppe Siegesmaehler, mit dem Servierbrett aufstellen). Neustart noetig.");
            victoryNeedKill = Config.Bind(SecVictory, "NeedBossKill", true, "true = ein Siegesmahl ist erst kochbar, wenn sein Boss in der Welt besiegt ist (vorher ??? mit Hinweis). false = immer kochbar. Neustart noetig.");
            victoryMessage = Config.Bind(SecVictory, "ShowMessage", true, "Meldung beim ersten Essen eines Siegesmahls (z. B. \"Ihr feiert den Sieg ueber Moder!\"). Sofort wirksam.");
            victoryTrophy = Config.Bind(SecVictory, "TrophyDecoration", true, "Das Modell der Boss-Trophaee steht als Tafelschmuck auf der Platte. Neustart noetig.");

            VictoryShowMessage = victoryMessage.Value;
            // Only ShowMessage follows live edits through SettingChanged; every other value here
            // is read once, which is why those descriptions say a restart is needed.
            victoryMessage.SettingChanged += (_, _) => VictoryShowMessage = victoryMessage.Value;
            // Snapshot only; RegisterVictoryFeasts copies it into RecipeGroups, so changing it
            // later has no effect until restart.
            VictoryNeedKill = victoryNeedKill.Value;

            foreach (VictorySpec v in Victories)
            {
                string sec = "Victory - " + v.Boss;
                vicOn[v.Boss] = Config.Bind(sec, "Enabled", true, "Dieses Siegesmahl an/aus. Neustart noetig.");
                vicIng[v.Boss] = Config.Bind(sec, "Ingredients", v.Ingredients, "Prefab:Anzahl kommagetrennt. Neustart noetig.");

                // Tafelschmuck (der kleine 3D-Helfer)
                if (!TrophyDefaults.TryGetValue(v.Boss, out float[] dt))
                {
                    // Fallback placement values in the order yaw, pitch, scale, height, back, with
                    // an optional sixth value for side. A back of 0.45 puts the trophy a little
                    // behind the plate centre.
                    dt = new[] { 0f, 0f, 1f, 0f, 0.45f };
                }
                vicYaw[v.Boss] = Config.Bind(sec, "TrophyTurn", dt[0], new ConfigDescription("Tafelschmuck: Drehung der Trophaee zur Seite in Grad (z. B. 90 oder -90, damit sie nach vorn schaut). Neustart noetig.", new AcceptableValueRange<float>(-180f, 180f)));
                vicPitch[v.Boss] = Config.Bind(sec, "TrophyTilt", dt[1], new ConfigDescription("Tafelschmuck: Kippen nach vorn/hinten in Grad. Neustart noetig.", new AcceptableValueRange<float>(-90f, 90f)));
                vicScale[v.Boss] = Config.Bind(sec, "TrophySize", dt[2], new ConfigDescription("Tafelschmuck: Groesse (1 = etwa 38 % der Plattenbreite). Neustart noetig.", new AcceptableValueRange<float>(0.2f, 3f)));
                vicHeight[v.Boss] = Config.Bind(sec, "TrophyHeight", dt[3], new ConfigDescription("Tafelschmuck: hoeher (+) oder tiefer (-), in Anteilen der Trophaeengroesse. Neustart noetig.", new AcceptableValueRange<float>(-1f, 2f)));
                vicBack[v.Boss] = Config.Bind(sec, "TrophyBack", dt[4], new ConfigDescription("Tafelschmuck: Position auf der Platte, -1 = ganz vorn, 0 = Mitte, 1 = ganz hinten. Neustart noetig.", new AcceptableValueRange<float>(-1f, 1.5f)));
                // Five-element default arrays have no side value, so the side setting defaults to
                // 0, the plate centre line.
                vicSide[v.Boss] = Config.Bind(sec, "TrophySide", dt.Length > 5 ? dt[5] : 0f, new ConfigDescription("Tafelschmuck: nach links (-) oder rechts (+) verschieben, -1 .. 1 = Plattenrand. Neustart noetig.", new AcceptableValueRange<float>(-1.5f, 1.5f)));
            }
        }

        /// <summary>
        /// Each nested type of VictoryPatches is patched on its own. A class whose patch fails only
        /// logs a warning, and the remaining classes are still applied.
        /// </summary>
        private void ApplyVictoryPatches()
        {
            try
            {
                // The harmony instance may already exist from another feature's patches; it is
                // reused so all patches share one Harmony id.
                if (harmony == null)
                {
                    harmony = new Harmony(Guid);
                }
                foreach (System.Type type in typeof(VictoryPatches).GetNestedTypes(BindingFlags.NonPublic | BindingFlags.Public))
                {
                    try
                    {
                        harmony.CreateClassProcessor(type).Patch();
                    }
                    catch (Exception e)
                    {
                        Logger.LogWarning("Siegesmahl-Patch " + type.Name + " nicht aktiv: " + e.Message);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Siegesmahl-Patches: " + e);
            }
        }

        /// <summary>
        /// Victory feasts are placed through the Serving Tray (Feaster) build menu. Without that
        /// piece table the method throws before any feast is made. After that, each enabled spec is
        /// registered separately, and a failing one is logged and skipped.
        /// </summary>
        private void RegisterVictoryFeasts()
        {
            GameObject feaster = PrefabManager.Instance.GetPrefab("Feaster");
            ItemDrop feastDrop = feaster != null ? feaster.GetComponent<ItemDrop>() : null;
            PieceTable feastTable = feastDrop != null ? feastDrop.m_itemData.m_shared.m_buildPieces : null;
            if (feastTable == null)
            {
                throw new Exception("Servierbrett (Feaster) oder sein Bau-Menue nicht gefunden");
            }
            // Pass the kill requirement on before any entries are added to
            // RecipeGroups.VictoryItems.
            RecipeGroups.VictoryNeedKill = VictoryNeedKill;

            int made = 0;
            foreach (VictorySpec v in Victories)
            {
                if (!vicOn[v.Boss].Value)
                {
                    continue;
                }
                try
                {
                    RegisterVictory(v, feastTable);
                    made++;
                }
                catch (Exception e)
                {
                    Logger.LogWarning("Siegesmahl " + v.Boss + " übersprungen: " + e.Message);
                }
            }
            Logger.LogInfo("Siegesmaehler: " + made + " registriert" + (VictoryNeedKill ? ", Freischalten nach dem Bosssieg" : ""));

            // Die Prefab-Namen der Trophaeen stehen im Log, damit die Festmahl-Liste ergaenzt werden kann.
            if (made < Victories.Length)
            {
                // made counts only successful registrations, so switched-off feasts also trigger
                // this listing, not only failures.
                LogTrophyNames();
            }
        }

        /// <summary>
        /// Builds one victory feast on top of RegisterFeast and then finds its three prefabs by
        /// name. Any missing prefab or component throws, and RegisterVictoryFeasts catches that and
        /// skips the boss.
        /// </summary>
        private void RegisterVictory(VictorySpec v, PieceTable table)
        {
            string vanillaBase = v.VanillaBase;
            // RegisterFeast needs both the vanilla feast and its _Material plate; if either is
            // missing, FeastPlains is used as the base instead.
            if (PrefabManager.Instance.GetPrefab(vanillaBase) == null || PrefabManager.Instance.GetPrefab(vanillaBase + "_Material") == null)
            {
                Logger.LogWarning("Siegesmahl " + v.Boss + ": Vanilla-Festmahl " + vanillaBase + " fehlt, nutze FeastPlains");
                vanillaBase = "FeastPlains";
            }
            // Ingredients come from the config entry, not from v.Ingredients, so the player's
            // edited recipe is what gets built.
            FeastSpec spec = new FeastSpec(v.Id, v.De, v.En, v.DescDe, v.DescEn, vanillaBase, vicIng[v.Boss].Value,
                v.Hp, v.Stamina, v.Eitr, v.Regen, v.Level, v.Tint);
            RegisterFeast(spec, table, table.gameObject.name, Station);

            // These names must match the prefabs RegisterFeast creates from v.Id; otherwise the
            // lookups below return null and the feast is dropped.
            string baseName = "VFP_" + v.Id;
            string matName = baseName + "_Material";
            string pieceName = baseName + "_Piece";
            GameObject portion = PrefabManager.Instance.GetPrefab(baseName);
            GameObject plate = PrefabManager.Instance.GetPrefab(matName);
            GameObject piece = PrefabManager.Instance.GetPrefab(pieceName);
            if (portion == null || plate == null || piece == null)
            {
                throw new Exception("Festmahl-Prefabs nicht erstellt");
            }

            // Portion and plate both receive the same name and description tokens, whatever names
            // they carried before.
            foreach (GameObject go in new[] { portion, plate })
            {
                ItemDrop.ItemData.SharedData sd = go.GetComponent<ItemDrop>().m_itemData.m_shared;
                sd.m_name = "$" + v.Key;
                sd.m_description = "$" + v.Key + "_desc";
            }
            Piece pc = piece.GetComponent<Piece>();
            pc.m_name = "$" + v.Key;
            pc.m_description = "$" + v.Key + "_desc";

            ItemDrop.ItemData.SharedData portSd = portion.GetComponent<ItemDrop>().m_itemData.m_shared;
            // The first portion icon doubles as the buff icon; with no icons the effect keeps its
            // own default.
            Sprite icon = portSd.m_icons != null && portSd.m_icons.Length > 0 ? portSd.m_icons[0] : null;
            StatusEffect victoryEffect = CreateVictoryEffect(v, icon);
            if (victoryEffect != null)
            {
                // The buff is attached only to the portion, so it is applied when a portion is
                // eaten, not when the plate is placed.
                portSd.m_consumeStatusEffect = victoryEffect;
            }

            // Maps the portion prefab name to its spec so the feast can be looked up from the
            // eaten item's name.
            VictoryByEatItem[baseName] = v;
            if (victoryTrophy.Value)
            {
                try
                {
                    // item=false: the placed piece is measured over all meshes, hidden ones
                    // included.
                    AddTrophyDecoration(piece, v, false);
                }
                catch (Exception e)
                {
                    Logger.LogWarning("Siegesmahl " + v.Boss + ": Tafelschmuck nicht moeglich: " + e.Message);
                }
                foreach (GameObject food in new[] { plate, portion })
                {
                    // Plate and portion are decorated only when they carry a VFP_CustomGeometry
                    // child, either at the root or under attach; other items stay unchanged.
                    if (food.transform.Find("VFP_CustomGeometry") != null || food.transform.Find("attach/VFP_CustomGeometry") != null)
                    {
                        try
                        {
                            // item=true restricts the plate measurement to enabled MeshRenderers,
                            // so inactive vanilla meshes do not distort the size.
                            AddTrophyDecoration(food, v, true);
                        }
                        catch (Exception e)
                        {
                            Logger.LogWarning("Siegesmahl " + v.Boss + ": Trophaee am Gegenstand nicht moeglich: " + e.Message);
                        }
                    }
                }
            }

            // Positional string entry: plate prefab, name token, hint token, trophy prefab, locked
            // name, locked description and the boss global key. The order must stay fixed.
            RecipeGroups.VictoryItems.Add(new[] {
                baseName + "_Material",
                "$" + v.Key,
                "$" + v.Key + "_hint",
                v.Trophy,
                "$vfp_victory_locked",
                "$vfp_victory_locked_desc",
                v.BossKey   // Freischalten erst nach dem Bosssieg
            });
        }

        /// <summary>
        /// Creates an SE_Stats buff lasting VictoryBuffDuration and registers it with Jotunn.
        /// v.Effect selects the stat changes; a name with no case, including "firedamage", gives an
        /// effect that carries only its name, tooltip, icon and duration.
        /// </summary>
        private StatusEffect CreateVictoryEffect(VictorySpec v, Sprite icon)
        {
            SE_Stats effect = ScriptableObject.CreateInstance<SE_Stats>();
            effect.name = "SE_VFP_" + v.Id;
            effect.m_name = "$" + v.Key + "_eff";
            effect.m_tooltip = "$" + v.Key + "_tip";
            effect.m_ttl = VictoryBuffDuration;
            if (icon != null)
            {
                effect.m_icon = icon;
            }
            switch (v.Effect)
            {
                case "speed":
                    // The values are written straight into the SE_Stats fields, e.g. -0.15 on
                    // attack stamina use for "attackstamina" or +100 carry weight for "carry".
                    effect.m_speedModifier = 0.1f;
                    break;
                case "attackstamina":
                    effect.m_attackStaminaUseModifier = -0.15f;
                    break;
                case "poison":
                    effect.m_mods = DamageMods("Poison", "Resistant");
                    effect.m_healthRegenMultiplier = 1.25f;
                    break;
                case "frostfall":
                    effect.m_mods = DamageMods("Frost", "Resistant");
                    effect.m_fallDamageModifier = -0.5f;
                    break;
                case "carry":
                    effect.m_addMaxCarryWeight = 100f;
                    break;
                case "fire":
                    effect.m_mods = DamageMods("Fire", "Resistant");
                    break;
                case "cold":
                    effect.m_mods = DamageMods("Frost", "Resistant");
                    effect.m_staminaRegenMultiplier = 1.15f;
                    break;
            }
            ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(effect, false));
            // The "firedamage" buff has no stats of its own here; its name hash is stored in
            // VictoryFireHash so it can be recognised by that hash.
            if (v.Effect == "firedamage")
            {
                VictoryFireHash = effect.NameHash();
            }
            if (v.Effect == "carry")
            {
                // The "carry" buff's hash is likewise kept in VictoryQueenHash.
                VictoryQueenHash = effect.NameHash();
            }
            return effect;
        }

        /// <summary>
        /// Builds the resistance list from enum names via TryParseEnum. ("Frost", "Resistant")
        /// yields one pair. If either name does not parse, the list is empty and the buff gives no
        /// resistance.
        /// </summary>
        private List<HitData.DamageModPair> DamageMods(string type, string modifier)
        {
            List<HitData.DamageModPair> mods = new List<HitData.DamageModPair>();
            object dt = TryParseEnum(typeof(HitData.DamageType), type);
            object dm = TryParseEnum(typeof(HitData.DamageModifier), modifier);
            if (dt != null && dm != null)
            {
                mods.Add(new HitData.DamageModPair { m_type = (HitData.DamageType)dt, m_modifier = (HitData.DamageModifier)dm });
            }
            return mods;
        }

        // Die Trophaee steht als Tafelschmuck auf der Platte und wird auf einen Anteil der Plattenbreite skaliert.
        private void AddTrophyDecoration(GameObject piece, VictorySpec v, bool item)
        {
            // A missing trophy prefab throws; both callers in RegisterVictory catch it and log a
            // warning.
            GameObject trophy = PrefabManager.Instance.GetPrefab(v.Trophy);
            if (trophy == null)
            {
                throw new Exception("Trophaee " + v.Trophy + " nicht gefunden");
            }
            // Copies only the attach child when it exists, otherwise the whole trophy prefab.
            Component visual = trophy.transform.Find("attach") ?? trophy.transform;

            // Messung in lokalen Plattenkoordinaten
            Bounds plateBounds = LocalBounds(piece.transform, piece, item);
            // The holder carries the scale and offset, while the model inside carries the
            // rotation, so the measurement below includes the rotation.
            GameObject holder = new GameObject("VFP_TrophyDecoration");
            holder.transform.SetParent(piece.transform, false);
            GameObject model = UnityEngine.Object.Instantiate(visual.gameObject, holder.transform, false);
            model.name = "Trophy";
            model.transform.localPosition = Vector3.zero;
            // Pitch tilts about X and yaw turns about Y; there is no roll.
            model.transform.localRotation = Quaternion.Euler(vicPitch[v.Boss].Value, vicYaw[v.Boss].Value, 0f);

            // Alles Spielverhalten der Trophaee wird entfernt; nur Transforms, Polygonnetze und Renderer bleiben erhalten.
            List<Component> removable = new List<Component>();
            // Inactive children are included. Components are collected first and then removed with
            // DestroyImmediate, so the model is already stripped when it is measured right after.
            foreach (Component component in model.GetComponentsInChildren<Component>(true))
            {
                if (component is Transform || component is MeshFilter || component is MeshRenderer || component is SkinnedMeshRenderer)
                {
                    continue;
                }
                removable.Add(component);
            }
            foreach (Component component in removable)
            {
                UnityEngine.Object.DestroyImmediate(component);
            }

            // Messen erst, nachdem das Modell in seiner Lage ist, denn der Inhalt liegt off-center.
            Bounds trophyBounds = LocalBounds(holder.transform, model);
            // Worked example: a plate of 1.0 by 0.8 with scale 1 gives target 0.38. A trophy whose
            // largest side is 0.76 gets factor 0.5. A near-zero trophy size keeps factor 1 so
            // nothing divides by zero.
            float target = Mathf.Max(plateBounds.size.x, plateBounds.size.z) * 0.38f * vicScale[v.Boss].Value;
            float native = Mathf.Max(trophyBounds.size.x, Mathf.Max(trophyBounds.size.y, trophyBounds.size.z));
            float factor = native > 0.001f ? target / native : 1f;
            holder.transform.localScale = Vector3.one * factor;

            // Hoehe auf der Platte plus einstellbarem Abstand, Fuss der Trophaee darauf
            float surface = plateBounds.min.y + plateBounds.size.y * 0.55f;
            // The surface lies 55 % up the plate box. With plate min.y 0 and height 0.2, that is
            // 0.11; a TrophyHeight of 0.5 with target 0.38 raises it by 0.19 to 0.30.
            float height = surface + vicHeight[v.Boss].Value * target;
            // Side and back scale the plate half-extents, so back 0.45 with extents.z 0.4 moves
            // 0.18 toward +z. Subtracting the scaled trophy centre and min.y centres the model and
            // puts its lowest point on the computed height.
            holder.transform.localPosition = new Vector3(
                plateBounds.center.x + plateBounds.extents.x * vicSide[v.Boss].Value - trophyBounds.center.x * factor,
                height - trophyBounds.min.y * factor,
                plateBounds.center.z + plateBounds.extents.z * vicBack[v.Boss].Value - trophyBounds.center.z * factor);
        }

        // Begrenzungsbox aus den Polygonnetzen, umgerechnet in den Raum von space.
        private static Bounds LocalBounds(Transform space, GameObject root, bool onlyVisible = false)
        {
            // Combines all eight corners of each mesh's local bounds, taken to world space and
            // then into space, into one axis-aligned box. Rotated meshes therefore give a box at
            // least as large as their true extent.
            Bounds bounds = new Bounds();
            bool any = false;
            void Include(Vector3 p)
            {
                // The first point starts a zero-size box, so the origin is not pulled into the
                // result unless a mesh reaches it.
                if (!any) { bounds = new Bounds(p, Vector3.zero); any = true; }
                else { bounds.Encapsulate(p); }
            }

            foreach (MeshFilter filter in root.GetComponentsInChildren<MeshFilter>(true))
            {
                // Meshes on objects whose name starts with VFP_TrophyDecoration are left out of
                // the measurement.
                if (filter.sharedMesh == null || filter.gameObject.name.StartsWith("VFP_TrophyDecoration"))
                {
                    continue;
                }
                if (onlyVisible)
                {
                    // With onlyVisible, a MeshFilter counts only if it has an enabled MeshRenderer
                    // on the same object.
                    MeshRenderer renderer = filter.GetComponent<MeshRenderer>();
                    if (renderer == null || !renderer.enabled)
                    {
                        continue;
                    }
                }
                Bounds b = filter.sharedMesh.bounds;
                Vector3[] corners = {
                    b.min, b.max,
                    new Vector3(b.min.x, b.max.y, b.min.z), new Vector3(b.max.x, b.min.y, b.max.z),
                    new Vector3(b.min.x, b.min.y, b.max.z), new Vector3(b.max.x, b.max.y, b.min.z),
                    new Vector3(b.min.x, b.max.y, b.max.z), new Vector3(b.max.x, b.min.y, b.min.z)
                };
                foreach (Vector3 c in corners)
                {
                    Include(space.InverseTransformPoint(filter.transform.TransformPoint(c)));
                }
            }
            foreach (SkinnedMeshRenderer renderer in root.GetComponentsInChildren<SkinnedMeshRenderer>(true))
            {
                if (renderer.sharedMesh == null || (onlyVisible && !renderer.enabled))
                {
                    continue;
                }
                // Skinned meshes use their shared mesh bounds at the renderer's transform, not the
                // current animated pose.
                Bounds b = renderer.sharedMesh.bounds;
                Vector3[] corners = {
                    b.min, b.max, new Vector3(b.min.x, b.max.y, b.min.z), new Vector3(b.max.x, b.min.y, b.max.z),
                    new Vector3(b.min.x, b.min.y, b.max.z), new Vector3(b.max.x, b.max.y, b.min.z),
                    new Vector3(b.min.x, b.max.y, b.max.z), new Vector3(b.max.x, b.min.y, b.min.z)
                };
                foreach (Vector3 c in corners)
                {
                    Include(space.InverseTransformPoint(renderer.transform.TransformPoint(c)));
                }
            }
            if (!any)
            {
                // With no measurable mesh, the result is a 0.5 cube around the origin, which keeps
                // the scaling math finite.
                bounds = new Bounds(Vector3.zero, Vector3.one * 0.5f);
            }
            return bounds;
        }

        // Findet die tatsaechlichen Prefab-Namen der Trophaeen ueber die ZNetScene.
        private void LogTrophyNames()
        {
            // Purely diagnostic: any exception is swallowed. Nothing is logged when ZNetScene is
            // not up yet or no prefab name starts with "Trophy".
            try
            {
                List<string> names = new List<string>();
                ZNetScene scene = ZNetScene.instance;
                if (scene != null)
                {
                    foreach (GameObject go in scene.m_prefabs)
                    {
                        if (go != null && go.name.StartsWith("Trophy"))
                        {
                            names.Add(go.name);
                        }
                    }
                }
                if (names.Count == 0)
                {
                    return;
                }
                // Sorted case-insensitively so the names read alphabetically in the log.
                names.Sort(StringComparer.OrdinalIgnoreCase);
                Logger.LogInfo("Trophaeen-Prefabs (" + names.Count + "): " + string.Join(", ", names.ToArray()));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Fills both languages with the shared victory texts and, per spec, the keys Key, _desc,
        /// _eff, _tip, _hint and _boss. These are the tokens RegisterVictory and
        /// CreateVictoryEffect reference with a "$" prefix.
        /// </summary>
        private void AddVictoryTranslations(Dictionary<string, string> de, Dictionary<string, string> en)
        {
            de["vfp_group_victory"] = "Siegesmähler";
            en["vfp_group_victory"] = "Victory feasts";
            de["vfp_victory_locked"] = "??? – Siegesmahl";
            en["vfp_victory_locked"] = "??? – Victory feast";
            de["vfp_victory_locked_desc"] = "Besiege den Boss, um dieses Siegesmahl freizuschalten.";
            en["vfp_victory_locked_desc"] = "Defeat the boss to unlock this victory feast.";
            de["vfp_victory_msg"] = "Ihr feiert den Sieg über";
            en["vfp_victory_msg"] = "You celebrate the victory over";
            foreach (VictorySpec v in Victories)
            {
                string k = v.Key;
                de[k] = v.De; en[k] = v.En;
                de[k + "_desc"] = v.DescDe + "\n\n<color=#ffd27a>Siegesmahl für die ganze Gruppe: " + v.TipDe + " (30 Minuten)</color>\nMit dem Servierbrett aufstellen.";
                en[k + "_desc"] = v.DescEn + "\n\n<color=#ffd27a>Victory feast for the whole group: " + v.TipEn + " (30 minutes)</color>\nPlace it with the Serving Tray.";
                de[k + "_eff"] = v.EffDe; en[k + "_eff"] = v.EffEn;
                de[k + "_tip"] = v.TipDe; en[k + "_tip"] = v.TipEn;
                de[k + "_hint"] = "Besiege " + v.BossDe + ".";
                en[k + "_hint"] = "Defeat " + v.BossEn + ".";
                de[k + "_boss"] = v.BossDe; en[k + "_boss"] = v.BossEn;
            }
        }

        // Prueft den globalen Schluessel des Bosses; fuer defeated_frozenking zaehlt auch defeated_frozenking_p3.
        internal static bool BossDefeated(string key)
        {
            // Returns false without a ZoneSystem, for an empty key, and on any exception, so
            // callers treat an unknown state as not yet defeated.
            try
            {
                ZoneSystem zs = ZoneSystem.instance;
                if (zs == null || string.IsNullOrEmpty(key))
                {
                    return false;
                }
                return zs.GetGlobalKey(key)
                    || (key == "defeated_frozenking" && zs.GetGlobalKey("defeated_frozenking_p3"));
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion

        /// <summary>
        /// All config sections are bound before the enable check, so the config file lists every
        /// entry even when the mod is off. Feature patches follow only for enabled features. Items
        /// are created later in Register, once the vanilla prefabs exist.
        /// </summary>
        private void Awake()
        {
            enabledMod = Config.Bind(SecGeneral, "Enabled", true, "Viking Feast an/aus. Neustart noetig.");
            language = Config.Bind(SecGeneral, "Language", "Auto", new ConfigDescription("Language of the mod texts. Auto = the game language if the mod has it (English, German, Russian, Spanish, Portuguese, French, Polish, Chinese), otherwise English. Any other value = always this language. Each player sets this in their own config (not synced by the server). Restart required.\nSprache der Mod-Texte. Auto = die Spielsprache, wenn der Mod sie hat, sonst Englisch. Jeder andere Wert = immer diese Sprache. Jeder Spieler stellt das in seiner eigenen Config ein. Neustart noetig.",
                new AcceptableValueList<string>("Auto", "English", "German", "Russian", "Spanish", "Portuguese_Brazilian", "French", "Polish", "Chinese")));

            // One "Dish - <Id>" section per FoodSpec, with defaults taken from the spec; all
            // dictionaries are keyed by food.Id.
            foreach (FoodSpec food in Foods)
            {
                string sec = "Dish - " + food.Id;
                foodEnabled[food.Id] = Config.Bind(sec, "Enabled", true, "Enable this dish; restart required.");
                health[food.Id] = Config.Bind(sec, "Health", food.Hp, "Health per portion; restart required.");
                stamina[food.Id] = Config.Bind(sec, "Stamina", food.Stamina, "Stamina per portion; restart required.");
                eitr[food.Id] = Config.Bind(sec, "Eitr", food.Eitr, "Eitr per portion; restart required.");
                duration[food.Id] = Config.Bind(sec, "Duration", food.Duration, "Food duration in seconds; restart required.");
                regen[food.Id] = Config.Bind(sec, "Regen", food.Regen, "Food healing per tick; restart required.");
                ingredients[food.Id] = Config.Bind(sec, "Ingredients", food.Ingredients, "Prefab:count comma-separated; restart required.");
                portions[food.Id] = Config.Bind(sec, "Portions", 2, new ConfigDescription("Output portions; restart required.", new AcceptableValueRange<int>(1, 10)));
            }

            distilleryCost = Config.Bind(SecGeneral, "IceDistilleryCost", "Crystal:20,DragonTear:5,BlackMetalScrap:10,YggdrasilWood:2", "Baukosten der Eisdestillerie als Prefab:Anzahl, kommagetrennt. Unbekannte Prefabs werden uebersprungen (Warnung im Log). Namen per Konsole 'spawn' + Autovervollstaendigung pruefen; Neustart noetig.");
            integratedFire = Config.Bind(SecGeneral, "CauldronFire", true, "Eingebautes Feuer unter dem Runenkessel (ob es Holz braucht, steuert CauldronFireInfinite). false = der Kessel braucht wie in Vanilla ein separates Feuer darunter. Neustart noetig.");
            fireInfinite = Config.Bind(SecGeneral, "CauldronFireInfinite", true, "Das eingebaute Feuer unter dem Runenkessel bleibt immer voll, Holz geht nie aus und muss nicht nachgelegt werden. false = brennt wie ein Lagerfeuer herunter. Sofort wirksam.");
            // The delegate reads the entry on every call, which is why this setting takes effect
            // at once.
            CauldronFire.InfiniteFuel = () => fireInfinite.Value;
            fireHeightOffset = Config.Bind(SecGeneral, "CauldronFireHeight", 0f, "Hoehe des eingebauten Feuers relativ zum Kessel in Metern (z. B. -0.2 oder 0.1). Neustart noetig.");
            foodBuffs = Config.Bind(SecFood, "FoodBuffs", true, "Einige Gerichte geben zusaetzlich einen kleinen Effekt fuer 10 Minuten (z. B. etwas Frostschutz). Neustart noetig.");
            cookTime = Config.Bind(SecGeneral, "CookTime", 0f, new ConfigDescription("Kochzeit am Runenkessel in Sekunden. 0 = wie in Valheim (Standard). Groessere Werte verlaengern den Fortschrittsbalken beim Herstellen. Sofort wirksam.", new AcceptableValueRange<float>(0f, 15f)));
            fireSmoke = Config.Bind(SecGeneral, "CauldronFireSmoke", true, "Rauch des eingebauten Kesselfeuers (wie beim Lagerfeuer). false = Feuer ohne Rauch. Neustart noetig.");
            cookingStation = Config.Bind(SecGeneral, "CookingStation", "RuneCauldron", new ConfigDescription("Wo die Gerichte gekocht werden: RuneCauldron = nur am Runenkessel (Standard), Cauldron = nur am normalen Valheim-Kessel, Both = an beiden. Die benoetigte Kochstufe gilt auch am Valheim-Kessel (dort ueber dessen eigene Erweiterungen). Neustart noetig.",
                new AcceptableValueList<string>("RuneCauldron", "Cauldron", "Both")));
            feastsEnabled = Config.Bind(SecFood, "Feasts", true, "Festmahl-Platten (Moorschmaus, Goldene Erntetafel, Nordlicht-Festtafel). Werden mit dem Servierbrett aufgestellt. Neustart noetig.");
            feastStation = Config.Bind(SecFood, "FeastStation", "PrepTable", new ConfigDescription("Wo die Festmahl-Platten hergestellt werden: PrepTable = Zubereitungstisch (wie in Valheim), RuneCauldron = Runenkessel (Stufe 2/3/4). Neustart noetig.",
                new AcceptableValueList<string>("PrepTable", "RuneCauldron")));
            seasonalEnabled = Config.Bind(SecSeasonal, "Enabled", true, "Saisongerichte (Mittsommer-Beerenkuchen, Grinsende Rübenbrühe, Julfest-Braten). Neustart noetig.");
            seasonalAlways = Config.Bind(SecSeasonal, "AlwaysAvailable", true, "true = Saisongerichte das ganze Jahr kochbar (Standard). false = nur waehrend Valheims Mittsommer-, Halloween- und Julfest-Zeit. Neustart noetig.");

            BindDrinkConfig();
            BindSecretConfig();
            BindFeedConfig();
            // Must run before Register, because the victory registration reads the per-boss
            // entries this fills.
            BindVictoryConfig();

            // A disabled mod stops here: no patches, no recipe groups and no event handlers.
            if (!enabledMod.Value)
            {
                return;
            }
            if (drinksEnabled.Value)
            {
                ApplyDrinkStatics();
            }
            if (secretsEnabled.Value)
            {
                ApplySecretPatches();
            }
            if (feedEnabled.Value)
            {
                ApplyFeedPatches();
            }
            if (victoryEnabled.Value)
            {
                ApplyVictoryPatches();
            }
            // Recipe groups are active only when the recipeGroups setting is on and at least one
            // of the four grouped features is enabled.
            RecipeGroups.GroupsEnabled = (drinksEnabled.Value || secretsEnabled.Value || feedEnabled.Value || victoryEnabled.Value) && recipeGroups.Value;
            ApplyRecipeGroups();
            ItemManager.OnItemsRegistered += AssignSeasonalRecipes;
            PrefabManager.OnVanillaPrefabsAvailable += Register;
        }

        /// <summary>
        /// Runs every frame. It returns early until Awake has bound cookTime, and whenever the mod
        /// or cooking is off. The first exception from CauldronCooking.Tick clears enabledCooking,
        /// which stops ticking for the rest of the session.
        /// </summary>
        private void Update()
        {
            if (!enabledCooking || enabledMod == null || !enabledMod.Value || cookTime == null)
            {
                return;
            }
            try
            {
                CauldronCooking.Tick(cookTime.Value);
            }
            catch (Exception e)
            {
                Logger.LogWarning("Kochzeit: " + e.Message);
                enabledCooking = false;
            }
        }
    }
}
