using System.Collections.Generic;
using HarmonyLib;

namespace VikingFoodPlus
{
    // Siegesmaehler: die Harmony-Patches fuer die Meldung beim ersten Essen und die Schadens-Wirkungen
    // (Feuer des Koenigs, Panzer der Koenigin).
    public static class VictoryPatches
    {
        // Prefab-Namen der Angreifer, vor denen der Panzer der Koenigin schuetzt (Sucher, Gjall, Zecken)
        private static readonly HashSet<string> QueenFoes = new HashSet<string>
        {
            "Seeker", "SeekerBrute", "SeekerSoldier", "SeekerBrood", "Gjall", "Tick"
        };

        /// <summary>
        /// True when the character carries the status effect with this name hash. Hash 0 (effect
        /// not registered) is never on.
        /// </summary>
        internal static bool Has(Character c, int hash)
        {
            if (c == null || hash == 0)
            {
                return false;
            }
            SEMan man = c.GetSEMan();
            return man != null && man.GetStatusEffect(hash) != null;
        }

        // ---------- Meldung beim ersten Essen eines Siegesmahls ----------
        [HarmonyPatch(typeof(Player), "EatFood")]
        public static class VictoryMessage
        {
            /// <summary>
            /// The state is the feast's text key, or null when no message is due: the item is no
            /// victory portion, ShowMessage is off, or the feast's effect is already on.
            /// </summary>
            public static void Prefix(Player __instance, ItemDrop.ItemData __0, out string __state)
            {
                __state = null;
                if (!VikingFoodPlus.VictoryShowMessage || __instance == null || __0 == null || __0.m_dropPrefab == null)
                {
                    return;
                }
                // The portion is found by its prefab name VFP_<Id>, as RegisterVictory stores it.
                VikingFoodPlus.VictorySpec v;
                if (!VikingFoodPlus.VictoryByEatItem.TryGetValue(__0.m_dropPrefab.name, out v))
                {
                    return;
                }
                // The check runs before the meal, so eating again while the effect lasts shows
                // nothing.
                StatusEffect se = __0.m_shared.m_consumeStatusEffect;
                if (se != null && Has(__instance, se.NameHash()))
                {
                    return;
                }
                __state = v.Key;
            }

            public static void Postfix(Player __instance, bool __result, string __state)
            {
                // Only a meal that was really eaten gets the message.
                if (__state == null || !__result)
                {
                    return;
                }
                // Example: "Ihr feiert den Sieg über" + " " + "Moder" + "!"
                string text = CauldronFire.Loc("$vfp_victory_msg") + " " + CauldronFire.Loc("$" + __state + "_boss") + "!";
                __instance.Message(MessageHud.MessageType.Center, text, 0, null, false);
            }
        }

        // ---------- Feuer des Koenigs: 10 % Feuerschaden extra ----------
        [HarmonyPatch(typeof(Character), "Damage")]
        public static class KingFire
        {
            public static void Prefix(HitData __0)
            {
                if (__0 == null || !Has(__0.GetAttacker(), VikingFoodPlus.VictoryFireHash))
                {
                    return;
                }
                // 10 % of the hit's whole damage is added as fire, e.g. 50 slash gives 5 fire on
                // top. The target's fire resistance then applies to it as usual.
                __0.m_damage.m_fire += __0.GetTotalDamage() * 0.1f;
            }
        }

        // ---------- Panzer der Koenigin: weniger Schaden von Suchern, Gjall und Zecken ----------
        [HarmonyPatch(typeof(Character), "Damage")]
        public static class QueenCarapace
        {
            public static void Prefix(Character __instance, HitData __0)
            {
                if (__0 == null || !Has(__instance, VikingFoodPlus.VictoryQueenHash))
                {
                    return;
                }
                Character attacker = __0.GetAttacker();
                if (attacker == null || !QueenFoes.Contains(Utils.GetPrefabName(attacker.gameObject)))
                {
                    return;
                }
                // 85 % of every damage type is left.
                __0.ApplyModifier(0.85f);
            }
        }
    }
}
