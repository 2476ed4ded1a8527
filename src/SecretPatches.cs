using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace VikingFoodPlus
{
    // Geheimrezepte: die Harmony-Patches, die Sperre, Rollen, Truhenfunde, Haendler und Untoten-Bonus an das Spiel binden.
    // Die Tabellen (ScrollToSecret, LootTable, TradeTable) fuellt VikingFoodPlus beim Registrieren.
    public static class SecretPatches
    {
        // Merker in der ZDO der Truhe: Rollen-Wurf schon gemacht
        private const string RolledKey = "vfp_scroll_rolled";

        // Player.AddKnownRecipe per Reflection (nicht oeffentlich)
        private static readonly MethodInfo AddKnown = AccessTools.Method(typeof(Player), "AddKnownRecipe", new System.Type[] { typeof(Recipe) });

        /// <summary>
        /// Returns the first recipe in ObjectDB that makes this item prefab, or null.
        /// </summary>
        internal static Recipe FindRecipe(string itemPrefab)
        {
            ObjectDB db = ObjectDB.instance;
            if (db == null || db.m_recipes == null)
            {
                return null;
            }
            foreach (Recipe r in db.m_recipes)
            {
                if (r != null && r.m_item != null && r.m_item.name == itemPrefab)
                {
                    return r;
                }
            }
            return null;
        }

        // ---------- Sperre: Geheimrezepte nur per Rolle ----------
        [HarmonyPatch(typeof(Player), "AddKnownRecipe", new System.Type[] { typeof(Recipe) })]
        public static class LearnLock
        {
            public static bool Prefix(Recipe __0)
            {
                // Without NeedScroll, or while a scroll is being read, secrets are learned like any
                // other recipe.
                if (!VikingFoodPlus.NeedScroll || VikingFoodPlus.AllowSecretLearn)
                {
                    return true;
                }
                string n = __0 != null && __0.m_item != null ? __0.m_item.name : "";
                return !n.StartsWith("VFP_Secret_");
            }
        }

        // ---------- Rolle lesen: Geheimrezept lernen ----------
        [HarmonyPatch(typeof(Humanoid), "UseItem")]
        public static class ReadScroll
        {
            public static bool Prefix(Humanoid __instance, Inventory __0, ItemDrop.ItemData __1)
            {
                string dish;
                Player p = __instance as Player;
                if (p == null || __1 == null || __1.m_shared == null || __1.m_shared.m_name == null
                    || !VikingFoodPlus.ScrollToSecret.TryGetValue(__1.m_shared.m_name, out dish))
                {
                    return true;
                }
                Recipe recipe = FindRecipe(dish);
                if (recipe == null || AddKnown == null)
                {
                    return true; // Gericht nicht registriert: Vanilla-Verhalten
                }
                string name = recipe.m_item.m_itemData.m_shared.m_name;
                if (p.IsRecipeKnown(name))
                {
                    // A known recipe keeps the scroll.
                    p.Message(MessageHud.MessageType.Center, CauldronFire.Loc("$vfp_scroll_known"), 0, null, false);
                    return false;
                }
                // The lock lets this one call through; it is closed again even if learning throws.
                VikingFoodPlus.AllowSecretLearn = true;
                try { AddKnown.Invoke(p, new object[] { recipe }); }
                catch (System.Exception) { }
                finally { VikingFoodPlus.AllowSecretLearn = false; }
                if (!p.IsRecipeKnown(name))
                {
                    return false; // nicht gelernt: Rolle bleibt
                }
                Inventory inv = __0 != null ? __0 : p.GetInventory();
                if (inv != null)
                {
                    inv.RemoveItem(__1, 1);
                }
                // Example: "Secret recipe learned: Stuffed grave shroom".
                p.Message(MessageHud.MessageType.Center, CauldronFire.Loc("$vfp_scroll_learned " + name), 0, null, false);
                return false;
            }
        }

        // ---------- Truhen: Rolle beim ersten Oeffnen ----------
        [HarmonyPatch(typeof(Container), "RPC_OpenRespons")]
        public static class ChestLoot
        {
            public static void Prefix(Container __instance, bool __1)
            {
                if (!__1 || __instance == null)
                {
                    return; // nicht geoeffnet
                }
                ZNetView nview = __instance.GetComponent<ZNetView>();
                ZDO zdo = nview != null ? nview.GetZDO() : null;
                Inventory inv = __instance.GetInventory();
                // Each chest rolls once, on its first opening; the mark lives in the chest's ZDO.
                if (zdo == null || inv == null || zdo.GetBool(RolledKey, false))
                {
                    return;
                }
                zdo.Set(RolledKey, true);
                string chest = VikingFoodPlus.PrefabName(__instance.gameObject);
                string lower = chest.ToLowerInvariant();
                Player p = Player.m_localPlayer;
                string log = "";
                foreach (VikingFoodPlus.SecretLoot e in VikingFoodPlus.LootTable)
                {
                    bool match = false;
                    foreach (string pat in e.Patterns)
                    {
                        if (lower.Contains(pat)) { match = true; break; }
                    }
                    if (!match || e.Scroll == null)
                    {
                        continue;
                    }
                    // One roll per matching entry. Example: ScrollChance 0.12 puts the scroll into
                    // about one chest in eight.
                    float roll = Random.value;
                    bool known = p != null && p.IsRecipeKnown(e.SecretName);
                    if (roll < VikingFoodPlus.ScrollChanceValue && !known)
                    {
                        inv.AddItem(e.Scroll, 1);
                    }
                    log += ", passt " + e.Scroll.name + " (Wurf " + roll.ToString("0.00") + " / "
                        + VikingFoodPlus.ScrollChanceValue.ToString("0.00") + (known ? ", Rezept schon bekannt" : "") + ")";
                }
                if (VikingFoodPlus.LogChests && VikingFoodPlus.Self != null)
                {
                    VikingFoodPlus.Self.LogChest(chest + (log.Length > 0 ? log : ", passt nicht"));
                }
            }
        }

        // ---------- Haendler: Rolle nach dem Bosssieg ----------
        [HarmonyPatch(typeof(Trader), "GetAvailableItems")]
        public static class TraderScrolls
        {
            public static void Postfix(Trader __instance, List<Trader.TradeItem> __result)
            {
                if (__instance == null || __result == null)
                {
                    return;
                }
                string n = VikingFoodPlus.PrefabName(__instance.gameObject).ToLowerInvariant();
                foreach (VikingFoodPlus.SecretTrade e in VikingFoodPlus.TradeTable)
                {
                    // An empty Key offers the scroll at once.
                    if (e.Scroll == null || !n.Contains(e.Trader)
                        || (!string.IsNullOrEmpty(e.Key) && !VikingFoodPlus.BossDefeated(e.Key)))
                    {
                        continue;
                    }
                    bool listed = false;
                    foreach (Trader.TradeItem t in __result)
                    {
                        if (t != null && t.m_prefab == e.Scroll) { listed = true; break; }
                    }
                    if (!listed)
                    {
                        __result.Add(new Trader.TradeItem { m_prefab = e.Scroll, m_stack = 1, m_price = e.Price });
                    }
                }
            }
        }

        // ---------- Blutwurst: mehr Schaden gegen Untote ----------
        [HarmonyPatch(typeof(Character), "Damage", new System.Type[] { typeof(HitData) })]
        public static class UndeadDamage
        {
            public static void Prefix(Character __instance, HitData __0)
            {
                if (VikingFoodPlus.UndeadEffectHash == 0 || __instance == null || __0 == null
                    || __instance.m_faction != Character.Faction.Undead)
                {
                    return;
                }
                Character attacker = __0.GetAttacker();
                SEMan man = attacker != null ? attacker.GetSEMan() : null;
                if (man != null && man.GetStatusEffect(VikingFoodPlus.UndeadEffectHash) != null)
                {
                    // UndeadBonus 0.1 gives 110 % of the damage.
                    __0.ApplyModifier(1f + VikingFoodPlus.UndeadBonus);
                }
            }
        }
    }
}
