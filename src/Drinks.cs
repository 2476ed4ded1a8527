/*
 * Implements the drink status effects and the game patches that read them. SE_VFPDrink carries a
 * Kind and a Strength. Setup derives Strength from BaseStrength plus a group bonus when at least
 * three players are within 10 m, and the per-tick update enforces a cap on simultaneous drinks and
 * adds the Bog and resting extras. DrinkPatches.Get finds the first active drink of a given Kind
 * on a character, and each Harmony patch scales or overrides one game result by that drink's
 * Strength. The barrel patches act only on fermenters that carry a VFPBarrelMarker.
 */
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace VikingFoodPlus
{
    // Aktiver Getraenke-Effekt. Group: Bonus ab drei Spielern in Reichweite.
    // Kind waehlt die Sonderlogik des Getraenks.
    public class SE_VFPDrink : SE_Stats
    {
        /// <summary>
        /// Turns on the proximity bonus in Setup and the faster resting progress in
        /// UpdateStatusEffect.
        /// </summary>
        public bool Group;
        public float BaseStrength;     // Grundwert ohne Gruppenbonus
        /// <summary>
        /// Setup assigns this, so a group bonus gained or lost after the effect starts does not
        /// change it; every patch below reads it.
        /// </summary>
        public float Strength;         // wirksamer Wert
        /// <summary>
        /// The patches compare this against fixed strings such as "Cook" or "Fisher"; an empty or
        /// unknown Kind gets no special logic.
        /// </summary>
        public string Kind = "";       // Art des Getraenks oder leer

        // StatusEffect.m_time per Reflection
        private static readonly FieldInfo TimeField = typeof(StatusEffect).GetField("m_time", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
        /// <summary>
        /// Ensures EnforceLimit runs only on the first update tick, when this effect is already
        /// among the character's effects.
        /// </summary>
        private bool limitChecked;

        /// <summary>
        /// GetPlayersInRange includes the drinker, so the drinker plus two others within 10 m reach
        /// the threshold; with BaseStrength 0.1 that gives 0.1 + GroupBonus.
        /// </summary>
        public override void Setup(Character character)
        {
            base.Setup(character);
            Strength = BaseStrength;
            // Gruppenbonus ab drei Spielern in Reichweite (nicht fuer Rower/Skald)
            if (Group && character != null && Kind != "Rower" && Kind != "Skald")
            {
                List<Player> near = new List<Player>();
                Player.GetPlayersInRange(character.transform.position, 10f, near);
                if (near.Count >= 3)
                {
                    Strength = BaseStrength + VikingFoodPlus.GroupBonus;
                }
            }
            // Skald: Bonus ueber m_raiseSkillModifier
            if (Group && Kind == "Skald" && character != null)
            {
                List<Player> near = new List<Player>();
                Player.GetPlayersInRange(character.transform.position, 10f, near);
                // Skald puts its value into the inherited skill-raise modifier instead of
                // Strength, adding the group bonus at three or more players in range.
                m_raiseSkillModifier = BaseStrength + (near.Count >= 3 ? VikingFoodPlus.GroupBonus : 0f);
            }
        }

        public override void UpdateStatusEffect(float dt)
        {
            base.UpdateStatusEffect(dt);
            if (m_character == null)
            {
                return;
            }
            SEMan seman = m_character.GetSEMan();
            if (seman == null)
            {
                return;
            }

            // 1x beim ersten Tick: Getraenke-Limit durchsetzen
            if (!limitChecked)
            {
                limitChecked = true;
                EnforceLimit(seman);
            }

            // Bog: Nass-Effekt sofort ablaufen lassen
            if (Kind == "Bog" && TimeField != null)
            {
                // Setting the wet effect's elapsed time past its duration makes it expire instead
                // of running out its timer.
                StatusEffect wet = seman.GetStatusEffect(SEMan.s_statusEffectWet);
                if (wet != null && wet.m_ttl > 0f)
                {
                    try { TimeField.SetValue(wet, wet.m_ttl + 1f); } catch (System.Exception) { }
                }
            }
            // Group: Resting-Zeit schneller vorruecken
            if (Group && VikingFoodPlus.RestBonus > 0f && TimeField != null)
            {
                StatusEffect resting = seman.GetStatusEffect(SEMan.s_statusEffectResting);
                if (resting != null)
                {
                    // Adds dt * RestBonus on top of normal progress, so RestBonus 1 makes resting
                    // advance at double speed.
                    try { TimeField.SetValue(resting, (float)TimeField.GetValue(resting) + dt * VikingFoodPlus.RestBonus); } catch (System.Exception) { }
                }
            }
        }

        // Zu viele aktive Getraenke: die am laengsten laufenden (ausser diesem) laufen ab
        private void EnforceLimit(SEMan seman)
        {
            // Collects every drink effect, including this one, then repeatedly expires the one
            // with the largest elapsed time until the count fits MaxActiveDrinks. For example,
            // with a limit of 2 and drinks at 300 s, at 50 s and this new one, the 300 s drink
            // expires.
            List<SE_VFPDrink> all = new List<SE_VFPDrink>();
            foreach (StatusEffect se in seman.GetStatusEffects())
            {
                SE_VFPDrink vfp = se as SE_VFPDrink;
                if (vfp != null)
                {
                    all.Add(vfp);
                }
            }
            while (all.Count > VikingFoodPlus.MaxActiveDrinks)
            {
                SE_VFPDrink remove = null;
                float most = -1f;
                foreach (SE_VFPDrink e in all)
                {
                    if (e == this)
                    {
                        continue; // das neue Getraenk bleibt
                    }
                    float t = TimeField != null ? (float)TimeField.GetValue(e) : 0f;
                    if (t > most)
                    {
                        most = t;
                        remove = e;
                    }
                }
                // Only this effect is left to consider, so the loop stops instead of expiring the
                // new drink.
                if (remove == null)
                {
                    break;
                }
                // Pushing the elapsed time past the TTL makes the chosen drink expire; removing it
                // from the local list lets the loop count it as gone right away.
                try { TimeField.SetValue(remove, remove.m_ttl + 1f); } catch (System.Exception) { }
                all.Remove(remove);
            }
        }

        // Shieldbrothers: weniger Schaden, wenn ein anderer Spieler nah ist
        public override void OnDamaged(HitData hit, Character attacker)
        {
            base.OnDamaged(hit, attacker);
            if (Kind == "Shieldbrothers" && hit != null && DrinkPatches.AllyNearby(m_character))
            {
                // Scales the incoming hit, so Strength 0.2 leaves 80% of the damage.
                hit.ApplyModifier(1f - Strength);
            }
        }

        // Battlecry: mehr Schaden, wenn ein anderer Spieler nah ist
        public override void ModifyAttack(Skills.SkillType skill, ref HitData hitData)
        {
            base.ModifyAttack(skill, ref hitData);
            if (Kind == "Battlecry" && hitData != null && DrinkPatches.AllyNearby(m_character))
            {
                // Scales the outgoing hit, so Strength 0.15 multiplies the damage by 1.15.
                hitData.ApplyModifier(1f + Strength);
            }
        }
    }

    public static class DrinkPatches
    {
        /// <summary>
        /// Returns the first drink effect of the requested Kind, or null when the character, its
        /// SEMan or such an effect is missing; the patches treat null as no bonus.
        /// </summary>
        internal static SE_VFPDrink Get(Character c, string kind)
        {
            if (c == null)
            {
                return null;
            }
            SEMan man = c.GetSEMan();
            if (man == null)
            {
                return null;
            }
            foreach (StatusEffect se in man.GetStatusEffects())
            {
                SE_VFPDrink vfp = se as SE_VFPDrink;
                if (vfp != null && vfp.Kind == kind)
                {
                    return vfp;
                }
            }
            return null;
        }

        // Anderer Spieler in Reichweite (fuer Shieldbrothers/Battlecry)

        private static readonly MethodInfo GetOwner = AccessTools.Method(typeof(FishingFloat), "GetOwner");
        /// <summary>
        /// Both lookups run once when the class loads; a null result makes the Fisher or Rower
        /// patch return without changing anything.
        /// </summary>
        private static readonly FieldInfo ShipPlayers = typeof(Ship).GetField("m_players", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

        /// <summary>
        /// Counts only other players within 10 m: the drinker appears in the range result and is
        /// skipped, and non-player characters never qualify.
        /// </summary>
        internal static bool AllyNearby(Character c)
        {
            if (c == null || !c.IsPlayer())
            {
                return false;
            }
            List<Player> near = new List<Player>();
            Player.GetPlayersInRange(c.transform.position, 10f, near);
            foreach (Player p in near)
            {
                if (p != null && p != c)
                {
                    return true;
                }
            }
            return false;
        }

        // ---------- Fisher: Anbiss-Chance ----------
        [HarmonyPatch(typeof(Fish), "TestBate")]
        public static class FishBite
        {
            /// <summary>
            /// Only turns a failed bite check into a success, with probability Strength, so 0.25
            /// converts about a quarter of misses; the owner is read through the float's GetOwner
            /// method.
            /// </summary>
            public static void Postfix(FishingFloat __0, ref bool __result)
            {
                if (__result || __0 == null || GetOwner == null)
                {
                    return;
                }
                Character owner = null;
                try { owner = GetOwner.Invoke(__0, null) as Character; } catch (System.Exception) { return; }
                SE_VFPDrink d = Get(owner, "Fisher");
                if (d != null && Random.value < d.Strength)
                {
                    __result = true;
                }
            }
        }

        // ---------- Cook: Nahrungsdauer ----------
        [HarmonyPatch(typeof(Player), "UpdateFood")]
        public static class FoodDuration
        {
            public static void Prefix(Player __instance, ref float __0)
            {
                SE_VFPDrink d = Get(__instance, "Cook");
                if (d != null)
                {
                    // Divides the first argument passed to UpdateFood by 1 + Strength, so Strength
                    // 0.5 makes it two thirds of its value.
                    __0 = __0 / (1f + d.Strength);
                }
            }
        }

        // ---------- Hunter: Bogen spannen ----------
        [HarmonyPatch(typeof(Humanoid), "GetAttackDrawPercentage")]
        public static class DrawSpeed
        {
            public static void Postfix(Humanoid __instance, ref float __result)
            {
                // Only partial draws are scaled: 0.4 with Strength 0.5 becomes 0.6, and Clamp01
                // caps the result at a full draw.
                if (__result <= 0f || __result >= 1f)
                {
                    return; // ungespannt und voll gespannt bleiben unveraendert
                }
                SE_VFPDrink d = Get(__instance, "Hunter");
                if (d != null)
                {
                    __result = Mathf.Clamp01(__result * (1f + d.Strength));
                }
            }
        }

        // ---------- Galdr: Eitr-Kosten ----------
        [HarmonyPatch(typeof(Attack), "GetAttackEitr", new System.Type[] { typeof(Character), typeof(ItemDrop.ItemData) })]
        public static class EitrCost
        {
            public static void Postfix(Character __0, ref float __result)
            {
                if (__result <= 0f)
                {
                    return; // Normalangriff bleibt kostenlos
                }
                SE_VFPDrink d = Get(__0, "Galdr");
                if (d != null)
                {
                    // Max(0, …) keeps the cost from going negative; Strength 0.3 cuts a cost of 20
                    // to 14.
                    __result = __result * Mathf.Max(0f, 1f - d.Strength);
                }
            }
        }

        // ---------- Gardener: Extra-Ernte mit Chance Strength ----------
        [HarmonyPatch(typeof(Pickable), "Interact")]
        public static class ExtraHarvest
        {
            public static void Postfix(Pickable __instance, Humanoid __0, bool __result)
            {
                // Rolls only after a successful pick, and only where the picker is the local
                // player.
                if (!__result || __instance == null || __instance.m_itemPrefab == null)
                {
                    return;
                }
                // nur beim lokalen Spieler wuerfeln
                if (__0 == null || __0 != Player.m_localPlayer)
                {
                    return;
                }
                SE_VFPDrink d = Get(__0, "Gardener");
                if (d == null || Random.value >= d.Strength)
                {
                    return;
                }
                Vector3 pos = __instance.transform.position + Vector3.up * 0.5f;
                // Spawns one extra copy of the item prefab half a metre above the plant, alongside
                // whatever the pick itself yields.
                Object.Instantiate(__instance.m_itemPrefab, pos, Quaternion.identity);
            }
        }

        // ---------- Helmsman: Seitenwind ----------
        [HarmonyPatch(typeof(Ship), "GetWindAngleFactor")]
        public static class SideWind
        {
            public static void Postfix(Ship __instance, ref float __result)
            {
                Player p = Player.m_localPlayer;
                // Applies only to the ship the local player is steering, and only while the wind
                // factor is below full.
                if (p == null || __result >= 1f || p.GetControlledShip() != __instance)
                {
                    return;
                }
                SE_VFPDrink d = Get(p, "Helmsman");
                if (d != null)
                {
                    // Min(1, …) caps the boost at full wind; 0.5 with Strength 0.4 becomes 0.7.
                    __result = Mathf.Min(1f, __result * (1f + d.Strength));
                }
            }
        }

        // ---------- Rower: Ruderkraft ----------
        [HarmonyPatch(typeof(Ship), "GetSailForce")]
        public static class RowerSpeed
        {
            public static void Postfix(Ship __instance, ref Vector3 __result)
            {
                // Reads the ship's player list by reflection; each entry is cast to Character, and
                // players without a Rower drink add nothing.
                System.Collections.IList players = ShipPlayers != null ? ShipPlayers.GetValue(__instance) as System.Collections.IList : null;
                if (players == null || players.Count == 0)
                {
                    return;
                }
                float sum = 0f;
                foreach (object o in players)
                {
                    SE_VFPDrink d = Get(o as Character, "Rower");
                    if (d != null)
                    {
                        sum += d.Strength;
                    }
                }
                if (sum > 0f)
                {
                    // Rower strengths of everyone aboard are added and capped at RowerMax; two
                    // rowers at 0.1 with RowerMax 0.15 scale the force by 1.15.
                    __result = __result * (1f + Mathf.Min(sum, VikingFoodPlus.RowerMax));
                }
            }
        }

        // ---------- Bog: kein Nass ----------
        [HarmonyPatch]
        public static class NoWet
        {
            /// <summary>
            /// Picks the first AddStatusEffect overload whose first parameter is an int, the hash
            /// form that Prefix compares against s_statusEffectWet.
            /// </summary>
            public static MethodBase TargetMethod()
            {
                // AddStatusEffect-Ueberladung mit dem Hash als erstem Parameter
                foreach (MethodInfo mi in typeof(SEMan).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
                {
                    if (mi.Name != "AddStatusEffect")
                    {
                        continue;
                    }
                    ParameterInfo[] ps = mi.GetParameters();
                    if (ps.Length > 0 && ps[0].ParameterType == typeof(int))
                    {
                        return mi;
                    }
                }
                return null;
            }

            // m_character ist privat
            internal static readonly FieldInfo SemanCharacter = typeof(SEMan).GetField("m_character", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

            /// <summary>
            /// For the wet hash, when the character has a Bog drink, it skips the original and
            /// returns null, so no wet effect is added; every other effect passes through.
            /// </summary>
            public static bool Prefix(SEMan __instance, int __0, ref StatusEffect __result)
            {
                if (__0 != SEMan.s_statusEffectWet || SemanCharacter == null)
                {
                    return true;
                }
                if (Get(SemanCharacter.GetValue(__instance) as Character, "Bog") == null)
                {
                    return true;
                }
                __result = null;
                return false;
            }
        }

        // ---------- Met: kein Ess-Sound ----------
        [HarmonyPatch(typeof(Humanoid), "UseItem")]
        public static class NoEatSound
        {
            internal static readonly FieldInfo ConsumeFx = AccessTools.Field(typeof(Humanoid), "m_consumeItemEffects");
            private static readonly EffectList NoFx = new EffectList();

            /// <summary>
            /// For items whose shared name starts with $vfp_mead_, it swaps the consume effect list
            /// for an empty one and keeps the original in __state; Postfix restores it, so other
            /// items keep their effects.
            /// </summary>
            public static void Prefix(Humanoid __instance, ItemDrop.ItemData __1, out EffectList __state)
            {
                __state = null;
                if (__instance == null || __1 == null || ConsumeFx == null)
                {
                    return;
                }
                string n = __1.m_shared.m_name;
                if (n == null || !n.StartsWith("$vfp_mead_"))
                {
                    return;
                }
                __state = ConsumeFx.GetValue(__instance) as EffectList;
                ConsumeFx.SetValue(__instance, NoFx);
            }

            public static void Postfix(Humanoid __instance, EffectList __state)
            {
                if (__state != null && ConsumeFx != null)
                {
                    ConsumeFx.SetValue(__instance, __state);
                }
            }
        }

        // ---------- Fass: verbleibende Gaerzeit im Hover-Text ----------
        [HarmonyPatch(typeof(Fermenter), "GetHoverText")]
        public static class BarrelRemaining
        {
            // interne Methoden per Reflection
            private static readonly MethodInfo FermStatus = AccessTools.Method(typeof(Fermenter), "GetStatus");
            private static readonly MethodInfo FermTime = AccessTools.Method(typeof(Fermenter), "GetFermentationTime");

            /// <summary>
            /// Appends the remaining time only while the status reads Fermenting; the remainder is
            /// m_fermentationDuration minus the elapsed time, floored at zero.
            /// </summary>
            public static void Postfix(Fermenter __instance, ref string __result)
            {
                if (!VikingFoodPlus.ShowFermentTime || __instance == null || __instance.GetComponent<VFPBarrelMarker>() == null
                    || FermStatus == null || FermTime == null)
                {
                    return;
                }
                try
                {
                    string status = FermStatus.Invoke(__instance, null).ToString();
                    if (status != "Fermenting")
                    {
                        return; // Ready/Empty: Vanilla-Text genügt
                    }
                    double elapsed = (double)FermTime.Invoke(__instance, null);
                    double left = __instance.m_fermentationDuration - elapsed;
                    if (left < 0d) { left = 0d; }
                    System.TimeSpan ts = System.TimeSpan.FromSeconds(left);
                    // Hours appear only from one hour on, so 3725 s shows 1:02:05 and 125 s shows
                    // 2:05.
                    string text = ts.TotalHours >= 1d
                        ? string.Format("{0}:{1:00}:{2:00}", (int)ts.TotalHours, ts.Minutes, ts.Seconds)
                        : string.Format("{0}:{1:00}", ts.Minutes, ts.Seconds);
                    string label = CauldronFire.Loc("$vfp_ferment_left");
                    // A result starting with [ or $ is treated as an unresolved token.
                    if (string.IsNullOrEmpty(label) || label.StartsWith("[") || label.StartsWith("$"))
                    {
                        label = "Fertig in"; // Loc ausstehend/unbekannt: deutscher Fallback
                    }
                    __result = __result + "\n" + label + ": <color=orange>" + text + "</color>";
                }
                catch (System.Exception) { }
            }
        }

        // ---------- Fass: kein Dach nötig ----------
        [HarmonyPatch(typeof(Fermenter), "UpdateCover")]
        public static class BarrelNoRoof
        {
            private static readonly FieldInfo FermExposed = typeof(Fermenter).GetField("m_exposed", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            private static readonly FieldInfo FermRoof = typeof(Fermenter).GetField("m_hasRoof", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

            /// <summary>
            /// For marked barrels it sets the cover fields as if the barrel were fully roofed and
            /// skips the original cover check, so exposure never blocks fermentation.
            /// </summary>
            public static bool Prefix(Fermenter __instance)
            {
                if (__instance == null || __instance.GetComponent<VFPBarrelMarker>() == null)
                {
                    return true; // andere Faesser behalten Vanilla-Verhalten
                }
                if (FermExposed != null)
                {
                    FermExposed.SetValue(__instance, false);
                }
                if (FermRoof != null)
                {
                    FermRoof.SetValue(__instance, true);
                }
                return false;
            }
        }
    }
}
