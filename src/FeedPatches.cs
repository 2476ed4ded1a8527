using HarmonyLib;
using UnityEngine;

namespace VikingFoodPlus
{
    // Tierfutter: die Harmony-Patches, die die Futter an das Spiel binden.
    // Die aktiven Futter liegen in AnimalFeed (ZDO), die Werte in FeedRules.
    public static class FeedPatches
    {
        // ---------- Zaehmkraut: schneller zahm ----------
        [HarmonyPatch(typeof(Tameable), "DecreaseRemainingTime")]
        public static class TameSpeed
        {
            public static void Prefix(Tameable __instance, ref float __0)
            {
                // Only wild animals are affected. TameSpeed 2 takes twice the taming time off
                // per update.
                if (__instance != null && !__instance.IsTamed() && AnimalFeed.Has(__instance, "TamingHerb"))
                {
                    __0 = __0 * FeedRules.TameSpeed;
                }
            }
        }

        // ---------- Zaehmkraut: nicht alarmiert ----------
        [HarmonyPatch(typeof(MonsterAI), "SetAlerted", new System.Type[] { typeof(bool) })]
        public static class CalmAlert
        {
            public static bool Prefix(MonsterAI __instance)
            {
                // The plugin's own SetAlerted(false) from UpdateCalm always goes through.
                if (AnimalFeed.Calming || __instance == null)
                {
                    return true;
                }
                AnimalFeed af = __instance.GetComponent<AnimalFeed>();
                // While calm the alert state is left as it is; UpdateCalm clears it.
                return af == null || !af.IsCalm();
            }
        }

        // ---------- Nornensegen: Junges mit einem Stern mehr ----------
        [HarmonyPatch(typeof(Procreation), "SpawnOffspring")]
        public static class OffspringStar
        {
            public static void Postfix(Procreation __instance, GameObject __result)
            {
                if (__instance == null || __result == null || !AnimalFeed.Has(__instance, "NornBlessing"))
                {
                    return;
                }
                Character young = __result.GetComponent<Character>();
                // MaxLevel counts from 1 for an animal without stars: MaxStars 2 gives level 3 at
                // most.
                if (young == null || young.GetLevel() >= FeedRules.MaxLevel || Random.value >= FeedRules.StarChance)
                {
                    return;
                }
                young.SetLevel(young.GetLevel() + 1);
                Player p = Player.m_localPlayer;
                if (p != null)
                {
                    p.Message(MessageHud.MessageType.Center, CauldronFire.Loc("$vfp_feed_star"), 0, null, false);
                }
            }
        }

        // ---------- Fenrirs Biss: mehr Schaden des Tiers ----------
        [HarmonyPatch(typeof(Character), "Damage", new System.Type[] { typeof(HitData) })]
        public static class BiteDamage
        {
            public static void Prefix(HitData __0)
            {
                if (__0 != null && AnimalFeed.Has(__0.GetAttacker(), "FenrirBite"))
                {
                    // DamageBonus 0.25 gives 125 % of the damage.
                    __0.ApplyModifier(1f + FeedRules.DamageBonus);
                }
            }
        }

        // ---------- Panzerkorn: weniger erlittener Schaden ----------
        [HarmonyPatch(typeof(Character), "Damage", new System.Type[] { typeof(HitData) })]
        public static class GrainArmor
        {
            public static void Prefix(Character __instance, HitData __0)
            {
                if (__0 != null && AnimalFeed.Has(__instance, "ArmorGrain"))
                {
                    // Armor 0.25 leaves 75 % of every damage type.
                    __0.ApplyModifier(1f - FeedRules.Armor);
                }
            }
        }

        // ---------- Glutpanzer: weniger Feuerschaden ----------
        [HarmonyPatch(typeof(Character), "Damage", new System.Type[] { typeof(HitData) })]
        public static class EmberFire
        {
            public static void Prefix(Character __instance, HitData __0)
            {
                if (__0 != null && AnimalFeed.Has(__instance, "EmberShell"))
                {
                    // Only the fire part shrinks: FireReduction 0.5 halves it.
                    __0.m_damage.m_fire *= 1f - FeedRules.FireReduction;
                }
            }
        }

        // ---------- Hover-Text: aktive Futter mit Restzeit ----------
        [HarmonyPatch(typeof(Tameable), "GetHoverText")]
        public static class FeedHover
        {
            public static void Postfix(Tameable __instance, ref string __result)
            {
                AnimalFeed af = __instance != null ? __instance.GetComponent<AnimalFeed>() : null;
                if (af != null)
                {
                    __result = __result + af.HoverLines();
                }
            }
        }

        // ---------- Hotbar: Futter dem angeschauten Tier geben ----------
        [HarmonyPatch(typeof(Humanoid), "UseItem")]
        public static class FeedFromHotbar
        {
            public static bool Prefix(Humanoid __instance, Inventory __0, ItemDrop.ItemData __1)
            {
                Player p = __instance as Player;
                VikingFoodPlus.FeedSpec spec = FeedRules.FromItem(__1);
                if (p == null || spec == null)
                {
                    return true; // kein Futter: Vanilla-Verhalten
                }
                // From here on the original is skipped, so the player never eats the feed.
                GameObject hover = p.GetHoverObject();
                Character target = hover != null ? hover.GetComponentInParent<Character>() : null;
                if (target == null)
                {
                    p.Message(MessageHud.MessageType.Center, CauldronFire.Loc("$vfp_feed_notarget"), 0, null, false);
                    return false;
                }
                AnimalFeed af = target.GetComponent<AnimalFeed>();
                if (af == null)
                {
                    p.Message(MessageHud.MessageType.Center, CauldronFire.Loc("$vfp_feed_wrong"), 0, null, false);
                    return false;
                }
                af.RequestFeed(spec.Id);
                Inventory inv = __0 != null ? __0 : p.GetInventory();
                if (inv != null)
                {
                    inv.RemoveItem(__1, 1);
                }
                // Example: "Fed: Taming herb".
                p.Message(MessageHud.MessageType.Center, CauldronFire.Loc("$vfp_feed_given " + __1.m_shared.m_name), 0, null, false);
                return false;
            }
        }

        // ---------- Tier frisst Futter aus seiner Verzehrliste ----------
        [HarmonyPatch(typeof(Tameable), "OnConsumedItem")]
        public static class AIEatsFeed
        {
            public static void Postfix(Tameable __instance, ItemDrop __0)
            {
                // The last piece of a stack is already gone, so only the reference is checked.
                VikingFoodPlus.FeedSpec spec = (object)__0 != null ? FeedRules.FromItem(__0.m_itemData) : null;
                AnimalFeed af = __instance != null && spec != null ? __instance.GetComponent<AnimalFeed>() : null;
                if (af != null)
                {
                    // ApplyLocal stays the only way in; the AI runs on the owner.
                    af.ApplyLocal(spec.Id);
                }
            }
        }
    }
}
