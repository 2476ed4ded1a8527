/*
 * Defines the plugin's data records for feeds, drinks, secrets, victory dishes, buffs, feasts and
 * foods, plus the behaviour of animal feed and of cooking at the mod's own cauldron station.
 * Animal feed reaches a creature through RequestFeed, the VFP_AnimalFeed RPC or EatNearbyFeed
 * picking a feed item off the ground, and each of these ends in ApplyLocal. ApplyLocal stores the
 * active entries as a semicolon list in the creature's ZDO under vfp_feeds. Every client's
 * AnimalFeed re-reads that string twice a second to drive the glow, while only the owner applies
 * healing, breeding and calming. Each call to CauldronCooking.Tick rewrites InventoryGui's craft
 * duration through reflection and switches a single steam emitter that AddSteam attached to the
 * station.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using BepInEx;
using HarmonyLib;
using Jotunn.Managers;
using Jotunn.Utils;
using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;

namespace VikingFoodPlus
{
    public partial class VikingFoodPlus : BaseUnityPlugin
    {
        // ------------------------------------------------------------------
        // DATA
        // ------------------------------------------------------------------
        internal sealed class FeedSpec
        {
            public readonly string Id, German, English, Ingredients, TextHex, DescDe, DescEn, Key;
            public readonly int Level;
            public readonly Color Glow;
            public readonly float Intensity;
            public FeedSpec(string id, string german, string english, int level, string ingredients,
                Color glow, float intensity, string textHex, string descDe, string descEn)
            {
                Id = id; German = german; English = english; Level = level; Ingredients = ingredients;
                Glow = glow; Intensity = intensity; TextHex = textHex; DescDe = descDe; DescEn = descEn;
                // The key is built from the lower-cased id, so an id of "EmberShell" gives
                // "vfp_feed_embershell"; HoverLines looks it up with a leading "$".
                Key = "vfp_feed_" + id.ToLowerInvariant();
            }
        }


        /// <summary>
        /// Immutable description of one drink; Strength scales its effect and Group marks a drink
        /// flagged as a group drink.
        /// </summary>
        private sealed class DrinkSpec
        {
            public readonly string Id, German, English, DescDe, DescEn, FxDe, FxEn, TipDe, TipEn, Ingredients;
            public readonly bool Group;
            public readonly float Strength;
            public DrinkSpec(string id, bool group, string german, string english, string descDe, string descEn,
                string fxDe, string fxEn, string tipDe, string tipEn, string ingredients, float strength)
            {
                Id = id; Group = group; German = german; English = english;
                DescDe = descDe; DescEn = descEn; FxDe = fxDe; FxEn = fxEn; TipDe = tipDe; TipEn = tipEn;
                Ingredients = ingredients; Strength = strength;
            }
        }

        /// <summary>
        /// Mutable description of a secret recipe; unlike the feed and drink records it has public
        /// writable fields, so it is filled by object initialisers rather than a constructor.
        /// </summary>
        private sealed class SecretSpec
        {
            public string Id, De, En, Model, Ingredients, Loot, Trader, BossKey, BossDe, BossEn;
            public float Hp, Stamina, Eitr, Regen;
            public int Level;
            public string DescDe, DescEn, HintDe, HintEn, EffDe, EffEn, TipDe, TipEn, BiomeDe, BiomeEn;
            public string Effect;
            public float EffectValue;
            public Color Seal;
        }

        /// <summary>
        /// Links a secret's scroll prefab to the name patterns in Patterns and to the secret's
        /// display name.
        /// </summary>
        internal sealed class SecretLoot
        {
            public string[] Patterns;
            public GameObject Scroll;
            public string SecretName;
        }

        /// <summary>
        /// Offer of a secret scroll at a trader for Price, identified by Key.
        /// </summary>
        internal sealed class SecretTrade
        {
            public string Trader;
            public ItemDrop Scroll;
            public int Price;
            public string SecretName;
            public string Key;
        }


        /// <summary>
        /// Description of a dish tied to a boss; its id and key are not stored but computed from
        /// Boss on each access.
        /// </summary>
        internal sealed class VictorySpec
        {
            public string Boss, De, En, DescDe, DescEn, VanillaBase, Ingredients, Trophy;
            public string BossKey, BossDe, BossEn;
            public string Effect, EffDe, EffEn, TipDe, TipEn;
            public float Hp, Stamina, Eitr, Regen;
            public int Level;
            public Color Tint;
            /// <summary>
            /// For a Boss of "Eikthyr" this yields "Victory_Eikthyr" and the key
            /// "vfp_victory_eikthyr"; a null Boss makes the Key getter throw.
            /// </summary>
            public string Id { get { return "Victory_" + Boss; } }
            public string Key { get { return "vfp_victory_" + Boss.ToLowerInvariant(); } }
        }


        /// <summary>
        /// Immutable buff record: a key, a damage type and per-resource regeneration values, with
        /// health regen defaulting to 0.
        /// </summary>
        private sealed class BuffSpec
        {
            public readonly string Key, DamageType;
            public readonly float StaminaRegen, EitrRegen, HealthRegen;
            public BuffSpec(string key, string damageType, float staminaRegen, float eitrRegen, float healthRegen = 0f)
            {
                Key = key; DamageType = damageType;
                StaminaRegen = staminaRegen; EitrRegen = eitrRegen; HealthRegen = healthRegen;
            }
        }

        /// <summary>
        /// Immutable feast record built on a vanilla prefab named by VanillaBase, with food stats,
        /// the cauldron level it needs and a tint colour.
        /// </summary>
        private sealed class FeastSpec
        {
            public readonly string Id, German, English, DescDe, DescEn, VanillaBase, Ingredients;
            public readonly float Hp, Stamina, Eitr, Regen;
            public readonly int CauldronLevel;
            public readonly Color Tint;
            public FeastSpec(string id, string german, string english, string descDe, string descEn,
                string vanillaBase, string ingredients, float hp, float stamina, float eitr, float regen,
                int cauldronLevel, Color tint)
            {
                Id = id; German = german; English = english; DescDe = descDe; DescEn = descEn;
                VanillaBase = vanillaBase; Ingredients = ingredients;
                Hp = hp; Stamina = stamina; Eitr = eitr; Regen = regen;
                CauldronLevel = cauldronLevel; Tint = tint;
            }
        }

        /// <summary>
        /// Immutable food record; a duration of 0 or less is replaced by a default that depends on
        /// Level.
        /// </summary>
        private sealed class FoodSpec
        {
            public readonly string Id, German, English, Model, Ingredients;
            public readonly float Hp, Stamina, Eitr, Duration, Regen;
            public readonly int Level;
            public FoodSpec(string id, string german, string english, string model,
                float hp, float stamina, int level, string ingredients,
                float eitr = 0f, float duration = 0f, float regen = 0f)
            {
                Id = id; German = german; English = english; Model = model;
                Hp = hp; Stamina = stamina; Eitr = eitr; Level = level; Ingredients = ingredients;
                // Level 2 gives 1500, level 1 gives 1200 and any other level, including 0 or 3,
                // gives 1800; an explicit positive duration always wins.
                Duration = duration > 0f ? duration : (level == 2 ? 1500f : (level == 1 ? 1200f : 1800f));
                Regen = regen;
            }
        }
    }

    // ==================================================================
    // REGELN - Einstellungen fuer das Viehfutter, das Verhalten liegt im
    // gemeinsamen AnimalFeed-Mechanismus.
    // ==================================================================
    internal static class FeedRules
    {
        /// <summary>
        /// Glow turns the creature light on or off; TamingCalm lets IsCalm report true at all.
        /// </summary>
        public static bool Glow = true, TamingCalm = true;
        /// <summary>
        /// Duration is measured in the same seconds as AnimalFeed.Now, so 1800 sets End 1800
        /// seconds after Start; BreedSpeed must exceed 1 for UpdateBreeding to boost.
        /// </summary>
        public static float Duration = 1800f, TameSpeed = 2f, BreedSpeed = 2f;
        /// <summary>
        /// HealPercent is the share of max health healed every 5 seconds while EmberShell is
        /// active; a value of 0 turns that healing off.
        /// </summary>
        public static float StarChance = 0.25f, DamageBonus = 0.25f, Armor = 0.25f, FireReduction = 0.5f, HealPercent = 0.02f;
        public static int MaxLevel = 3;

        /// <summary>
        /// At most this many feeds can be active on one creature; ApplyLocal evicts the oldest to
        /// stay within it.
        /// </summary>
        public const int MaxFeeds = 2;

        /// <summary>
        /// ByName is keyed by the item's shared m_name and is what FromItem uses to recognise a
        /// dropped or held item as feed.
        /// </summary>
        public static readonly Dictionary<string, VikingFoodPlus.FeedSpec> ByName = new Dictionary<string, VikingFoodPlus.FeedSpec>();
        /// <summary>
        /// ById is keyed by spec id; Parse drops any stored entry whose id is not in it, and
        /// several methods index it directly after that check.
        /// </summary>
        public static readonly Dictionary<string, VikingFoodPlus.FeedSpec> ById = new Dictionary<string, VikingFoodPlus.FeedSpec>();

        /// <summary>
        /// Runs on first use of FeedRules and fills ById from the plugin's Feeds collection; a
        /// duplicate id keeps the later spec.
        /// </summary>
        static FeedRules()
        {
            foreach (VikingFoodPlus.FeedSpec spec in VikingFoodPlus.Feeds)
            {
                ById[spec.Id] = spec;
            }
        }

        /// <summary>
        /// Returns the feed spec for an item, or null when the item, its shared data or a matching
        /// ByName entry is missing.
        /// </summary>
        public static VikingFoodPlus.FeedSpec FromItem(ItemDrop.ItemData item)
        {
            VikingFoodPlus.FeedSpec spec;
            if (item == null || item.m_shared == null || !ByName.TryGetValue(item.m_shared.m_name, out spec))
            {
                return null;
            }
            return spec;
        }
    }

    // ==================================================================
    // ANIMAL FEED - die aktiven Futter eines Tieres.
    //
    // Viehfutter wird auf den Boden geworfen: Das Tier in der Naehe frisst es
    // von selbst. Darum wird regelmaessig nach liegendem Futter gescannt.
    // ApplyLocal bleibt der einzige Weg eines Futters ins Tier.
    // ==================================================================
    public class AnimalFeed : MonoBehaviour
    {
        /// <summary>
        /// One active feed; Start and End are whole seconds of network time from Now.
        /// </summary>
        internal struct Entry
        {
            public string Id;
            public long Start, End;
        }

        /// <summary>
        /// The ZDO string has the form "id:start:end;id:start:end", for example
        /// "TamingHerb:100:1900".
        /// </summary>
        internal const string ZdoKey = "vfp_feeds";
        private const string RpcName = "VFP_AnimalFeed";

        // VIEHHIRTE - das Tier wird beruhigt, waehrend das Futter wirkt.
        internal static bool Calming;
        /// <summary>
        /// The game members below are found once by name through reflection; each may be null, and
        /// every use checks for that and swallows exceptions.
        /// </summary>
        private static readonly System.Reflection.MethodInfo ResetFeeding =
            HarmonyLib.AccessTools.Method(typeof(Tameable), "ResetFeedingTimer");
        private static readonly System.Reflection.FieldInfo SootheField =
            HarmonyLib.AccessTools.Field(typeof(Tameable), "m_sootheEffect");
        private static readonly System.Reflection.MethodInfo SetAlertedMethod =
            HarmonyLib.AccessTools.Method(typeof(MonsterAI), "SetAlerted", new Type[] { typeof(bool) });
        private static readonly System.Reflection.FieldInfo TargetField =
            HarmonyLib.AccessTools.Field(typeof(MonsterAI), "m_targetCreature");
        private static readonly System.Reflection.FieldInfo HurtField =
            HarmonyLib.AccessTools.Field(typeof(BaseAI), "m_timeSinceHurt");

        /// <summary>
        /// Cache of the parsed ZDO entries, refreshed by Update; IsActive and UpdateGlow read it
        /// instead of parsing each frame.
        /// </summary>
        private readonly List<Entry> active = new List<Entry>();
        private ZNetView nview;
        private Character character;
        private Tameable tameable;
        private Procreation procreation;
        private MonsterAI monsterAI;
        /// <summary>
        /// The procreation values as they were at Awake, used as the base for boosting and for
        /// restoring.
        /// </summary>
        private float baseChance, baseDuration;
        private bool breedBoosted;
        private Light glow;

        private string cachedRaw;
        private float nextRead;
        private float nextHeal;
        private float nextScan;
        /// <summary>
        /// Shared across all instances; -1 means the "item" layer mask has not been looked up yet.
        /// </summary>
        private static int itemMask = -1;

        /// <summary>
        /// Caches sibling components and the unboosted procreation values; the RPC is registered
        /// only when the view already has a ZDO.
        /// </summary>
        private void Awake()
        {
            nview = GetComponent<ZNetView>();
            character = GetComponent<Character>();
            tameable = GetComponent<Tameable>();
            procreation = GetComponent<Procreation>();
            monsterAI = GetComponent<MonsterAI>();
            if (procreation != null)
            {
                baseChance = procreation.m_pregnancyChance;
                baseDuration = procreation.m_pregnancyDuration;
            }
            if (nview != null && nview.GetZDO() != null)
            {
                nview.Register<string>(RpcName, RPC_Feed);
            }
        }

        /// <summary>
        /// Network time in whole seconds, or 0 when no ZNet exists; with 0 every stored entry whose
        /// End is positive counts as active.
        /// </summary>
        internal static long Now()
        {
            return ZNet.instance != null ? (long)ZNet.instance.GetTimeSeconds() : 0L;
        }

        // Aktive Eintraege (Zeiten in Spielsekunden).
        internal static List<Entry> Parse(string raw, long now)
        {
            List<Entry> result = new List<Entry>();
            if (string.IsNullOrEmpty(raw))
            {
                return result;
            }
            string[] parts = raw.Split(';');
            for (int i = 0; i < parts.Length; i++)
            {
                string[] f = parts[i].Split(':');
                long start, end;
                if (f.Length == 3 && long.TryParse(f[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out start)
                    && long.TryParse(f[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out end)
                    && end > now && FeedRules.ById.ContainsKey(f[0]))
                {
                    Entry entry = new Entry();
                    entry.Id = f[0];
                    entry.Start = start;
                    entry.End = end;
                    result.Add(entry);
                }
            }
            return result;
        }

        /// <summary>
        /// Inverse of Parse; numbers are written in invariant culture so Parse reads them back on
        /// any locale.
        /// </summary>
        private static string Serialize(List<Entry> list)
        {
            List<string> parts = new List<string>();
            foreach (Entry entry in list)
            {
                parts.Add(entry.Id + ":" + entry.Start.ToString(CultureInfo.InvariantCulture)
                    + ":" + entry.End.ToString(CultureInfo.InvariantCulture));
            }
            return string.Join(";", parts.ToArray());
        }

        /// <summary>
        /// Answers from the ZDO string rather than the cached list, so the result is current even
        /// between Update reads and on non-owner clients.
        /// </summary>
        internal static bool Has(Component c, string id)
        {
            if (c == null)
            {
                return false;
            }
            AnimalFeed af = c.GetComponent<AnimalFeed>();
            if (af == null || af.nview == null || !af.nview.IsValid())
            {
                return false;
            }
            List<Entry> now = Parse(af.nview.GetZDO().GetString(ZdoKey, ""), Now());
            for (int i = 0; i < now.Count; i++)
            {
                if (now[i].Id == id)
                {
                    return true;
                }
            }
            return false;
        }

        // ------------------------------------------------------------------
        // ERNAEHRUNG
        // ------------------------------------------------------------------
        internal void RequestFeed(string id)
        {
            if (nview == null || !nview.IsValid())
            {
                return;
            }
            if (nview.IsOwner())
            {
                ApplyLocal(id);
                return;
            }
            nview.InvokeRPC(RpcName, id);
        }

        private void RPC_Feed(long sender, string id)
        {
            if (nview != null && nview.IsValid() && nview.IsOwner())
            {
                ApplyLocal(id);
            }
        }

        /// <summary>
        /// Renews the given feed on the creature: any entry with the same id is removed, then the
        /// entry with the smallest Start is evicted until fewer than MaxFeeds remain, and the new
        /// entry is added. With A (start 100) and B (start 200) active, feeding C leaves B and C;
        /// feeding A again leaves B plus a fresh A. Unknown ids, invalid views and dead creatures
        /// are ignored.
        /// </summary>
        internal void ApplyLocal(string id)
        {
            if (nview == null || !nview.IsValid() || !FeedRules.ById.ContainsKey(id))
            {
                return;
            }
            if (character != null && character.IsDead())
            {
                return;
            }
            long now = Now();
            List<Entry> list = Parse(nview.GetZDO().GetString(ZdoKey, ""), now);
            list.RemoveAll(e => e.Id == id);   // frischer Start nachlegen
            while (list.Count >= FeedRules.MaxFeeds)
            {
                int oldest = 0;
                for (int i = 1; i < list.Count; i++)
                {
                    if (list[i].Start < list[oldest].Start)
                    {
                        oldest = i;
                    }
                }
                list.RemoveAt(oldest);
            }
            Entry entry = new Entry();
            entry.Id = id;
            entry.Start = now;
            entry.End = now + (long)FeedRules.Duration;
            list.Add(entry);
            // Clearing nextRead makes the next Update re-read the ZDO at once instead of waiting
            // up to half a second.
            nview.GetZDO().Set(ZdoKey, Serialize(list));
            nextRead = 0f;

            // Fuetterungszeit zuruecksetzen und den Beruhigungs-Effekt zeigen.
            if (tameable != null)
            {
                // Reflection calls can fail if the game members changed; failures are swallowed so
                // the feed itself still counts.
                try
                {
                    if (ResetFeeding != null)
                    {
                        ResetFeeding.Invoke(tameable, null);
                    }
                }
                catch (Exception)
                {
                }
                try
                {
                    // Shows the creature's own soothe effect at its position, the same visual the
                    // game uses for taming.
                    EffectList so = SootheField != null ? SootheField.GetValue(tameable) as EffectList : null;
                    if (so != null)
                    {
                        so.Create(transform.position, transform.rotation);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        // Hover-Text: eine Zeile je aktivem Futter mit Restzeit.
        internal string HoverLines()
        {
            if (nview == null || !nview.IsValid())
            {
                return "";
            }
            long now = Now();
            List<Entry> list = Parse(nview.GetZDO().GetString(ZdoKey, ""), now);
            if (list.Count == 0)
            {
                return "";
            }
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < list.Count; i++)
            {
                VikingFoodPlus.FeedSpec spec = FeedRules.ById[list[i].Id];
                long rest = Math.Max(0L, list[i].End - now);
                // Times of an hour or more use h:mm:ss, shorter ones m:ss; 3725 seconds gives
                // "1:02:05" and 125 seconds gives "2:05".
                string t = rest >= 3600
                    ? (rest / 3600) + ":" + ((rest / 60) % 60).ToString("00") + ":" + (rest % 60).ToString("00")
                    : (rest / 60) + ":" + (rest % 60).ToString("00");
                string name = CauldronFire.Loc("$" + spec.Key);
                // When the localisation result is empty or starts with "[" or "$", the German name
                // is used instead.
                if (string.IsNullOrEmpty(name) || name.StartsWith("[") || name.StartsWith("$"))
                {
                    name = spec.German;
                }
                sb.Append("\n<color=").Append(spec.TextHex).Append(">").Append(name)
                    .Append("</color> ").Append(t);
            }
            return sb.ToString();
        }

        // ------------------------------------------------------------------
        // WIRKUNG
        // ------------------------------------------------------------------
        private void Update()
        {
            if (nview == null || !nview.IsValid())
            {
                return;
            }
            // Jeder Client liest nach, damit Schein und Restzeit stimmen.
            if (Time.time >= nextRead)
            {
                nextRead = Time.time + 0.5f;
                string raw = nview.GetZDO().GetString(ZdoKey, "");
                // Re-parsing while entries are active lets expired ones fall out even when the ZDO
                // string has not changed.
                if (raw != cachedRaw || active.Count > 0)
                {
                    cachedRaw = raw;
                    active.Clear();
                    active.AddRange(Parse(raw, Now()));
                }
            }
            UpdateGlow();
            if (!nview.IsOwner())
            {
                return;
            }
            UpdateBreeding();
            UpdateCalm();
            // Heilung - das Tier regeneriert, solange das Futter wirkt.
            if (Time.time >= nextHeal)
            {
                // Heals every 5 seconds; with HealPercent 0.02 and max health 200 that is 4 health
                // per tick while EmberShell is active.
                nextHeal = Time.time + 5f;
                if (IsActive("EmberShell")
                    && character != null && !character.IsDead() && FeedRules.HealPercent > 0f
                    && character.GetHealth() < character.GetMaxHealth())
                {
                    character.Heal(character.GetMaxHealth() * FeedRules.HealPercent, true);
                }
            }
            // Viehfutter liegt auf dem Boden - das Tier in der Naehe frisst es.
            if (Time.time >= nextScan)
            {
                // The ground scan runs every 1.5 seconds, and any exception inside it is swallowed
                // so Update keeps running.
                nextScan = Time.time + 1.5f;
                try
                {
                    EatNearbyFeed();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Checks the cached list, so it can lag the ZDO by up to half a second.
        /// </summary>
        private bool IsActive(string id)
        {
            for (int i = 0; i < active.Count; i++)
            {
                if (active[i].Id == id)
                {
                    return true;
                }
            }
            return false;
        }

        // Ruhig, solange das Zaehm-Futter wirkt und das Tier nicht kuerzlich
        // verletzt wurde (Schaden weckt es).
        internal bool IsCalm()
        {
            if (!FeedRules.TamingCalm || tameable == null || tameable.IsTamed() || !IsActive("TamingHerb"))
            {
                return false;
            }
            if (character != null && character.IsDead())
            {
                return false;
            }
            if (monsterAI != null && HurtField != null)
            {
                try
                {
                    float hurt = (float)HurtField.GetValue(monsterAI);
                    if (hurt < 10f)
                    {
                        return false;
                    }
                }
                catch (Exception)
                {
                }
            }
            return true;
        }

        /// <summary>
        /// While calm, clears a player target and drops the alerted state so the creature stops
        /// reacting to players.
        /// </summary>
        private void UpdateCalm()
        {
            if (monsterAI == null || !IsCalm())
            {
                return;
            }
            try
            {
                if (TargetField != null && TargetField.GetValue(monsterAI) is Player)
                {
                    TargetField.SetValue(monsterAI, null);
                }
                if (monsterAI.IsAlerted() && SetAlertedMethod != null)
                {
                    Calming = true;
                    try
                    {
                        SetAlertedMethod.Invoke(monsterAI, new object[] { false });
                    }
                    finally
                    {
                        Calming = false;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// While FreyaLure is active, pregnancy chance is multiplied and duration divided by
        /// BreedSpeed; base chance 0.5 and duration 10 with speed 2 give 1.0 and 5. The flag makes
        /// the base values be restored once when the boost ends, without overwriting them each
        /// frame otherwise.
        /// </summary>
        private void UpdateBreeding()
        {
            if (procreation == null)
            {
                return;
            }
            bool want = IsActive("FreyaLure") && FeedRules.BreedSpeed > 1f;
            if (want)
            {
                procreation.m_pregnancyChance = Mathf.Min(1f, baseChance * FeedRules.BreedSpeed);
                procreation.m_pregnancyDuration = baseDuration / FeedRules.BreedSpeed;
                breedBoosted = true;
            }
            else if (breedBoosted)
            {
                procreation.m_pregnancyChance = baseChance;
                procreation.m_pregnancyDuration = baseDuration;
                breedBoosted = false;
            }
        }

        // Futterbrocken im Umkreis aufnehmen.
        private void EatNearbyFeed()
        {
            if (character != null && character.IsDead())
            {
                return;
            }
            // A mask of 0 means the "item" layer was not found; the scan is then skipped for good,
            // as the cached value is no longer negative.
            if (itemMask < 0)
            {
                itemMask = LayerMask.GetMask("item");
            }
            if (itemMask == 0)
            {
                return;
            }
            // Searches a 1.8 unit radius around the creature; at most one feed item is eaten per
            // scan because of the break, and only when RemoveOne reports success.
            Collider[] hits = Physics.OverlapSphere(transform.position, 1.8f, itemMask);
            for (int i = 0; i < hits.Length; i++)
            {
                Collider col = hits[i];
                ItemDrop item = col != null ? col.GetComponentInParent<ItemDrop>() : null;
                VikingFoodPlus.FeedSpec spec = item != null ? FeedRules.FromItem(item.m_itemData) : null;
                if (spec != null && item.RemoveOne())
                {
                    ApplyLocal(spec.Id);
                    break;
                }
            }
        }

        // Schein der aktiven Futter: kleiner, pulsierender Lichtpunkt, je
        // aktivem Futter reihum. Im Tod erloschen.
        private void UpdateGlow()
        {
            bool want = FeedRules.Glow && active.Count > 0 && (character == null || !character.IsDead());
            if (!want)
            {
                if (glow != null && glow.enabled)
                {
                    glow.enabled = false;
                }
                return;
            }
            if (glow == null)
            {
                CreateGlow();
            }
            if (glow == null)
            {
                return;
            }
            VikingFoodPlus.FeedSpec spec = FeedRules.ById[active[(int)(Time.time / 2f) % active.Count].Id];
            glow.color = spec.Glow;
            glow.intensity = spec.Intensity * (0.85f + 0.15f * Mathf.Sin(Time.time * 2.5f));
            glow.enabled = true;
        }

        /// <summary>
        /// Places a disabled point light on a child object, slightly above the centre of the first
        /// collider found, and sizes its range by the collider height.
        /// </summary>
        private void CreateGlow()
        {
            GameObject go = new GameObject("VFP_FeedGlow");
            go.transform.SetParent(transform, false);
            float h = 1f;
            Collider col = GetComponentInChildren<Collider>();
            if (col != null)
            {
                go.transform.position = col.bounds.center + Vector3.up * col.bounds.extents.y * 0.3f;
                h = col.bounds.size.y;
            }
            else
            {
                go.transform.localPosition = Vector3.up;
            }
            glow = go.AddComponent<Light>();
            glow.type = LightType.Point;
            // Range is 2 plus 1.5 times the height, clamped to 2.5..7: height 2 gives 5, height
            // 0.2 gives 2.5, height 4 gives 7.
            glow.range = Mathf.Clamp(2.0f + h * 1.5f, 2.5f, 7f);
            // Bewusst ohne Schatten: diese Lampe ist Kosmetik, die muss sparsam sein.
            glow.shadows = LightShadows.None;
            glow.enabled = false;
        }
    }

    // Kochzeit am eigenen Kessel.
    public static class CauldronCooking
    {
        public const string StationName = "$vfp_station";
        private const System.Reflection.BindingFlags Flags =
            System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public;

        private static System.Reflection.FieldInfo craftDurationField;
        private static System.Reflection.FieldInfo craftTimerField;
        /// <summary>
        /// The reflection lookup runs once even if it fails, so a missing field logs one warning
        /// and Tick becomes a no-op afterwards.
        /// </summary>
        private static bool fieldsSearched;
        /// <summary>
        /// The duration seen on the first successful Tick is kept as the vanilla value and restored
        /// whenever the player is away from the mod's station.
        /// </summary>
        private static float vanillaDuration = -1f;
        /// <summary>
        /// The one steam emitter currently switched on; SetSteam keeps at most one active.
        /// </summary>
        private static CauldronCookSteam activeSteam;

        // Setzt die Kochzeit des Menues auf unsere Kesselzeit (nur am eigenen Kessel).
        public static void Tick(float cookTime)
        {
            InventoryGui gui = InventoryGui.instance;
            Player player = Player.m_localPlayer;
            if (gui == null || player == null)
            {
                // Without a GUI or local player any running steam is switched off.
                SetSteam(null);
                return;
            }
            if (!fieldsSearched)
            {
                fieldsSearched = true;
                craftDurationField = typeof(InventoryGui).GetField("m_craftDuration", Flags);
                craftTimerField = typeof(InventoryGui).GetField("m_craftTimer", Flags);
                if (craftDurationField == null || craftDurationField.FieldType != typeof(float))
                {
                    craftDurationField = null;
                    UnityEngine.Debug.LogWarning("[Viking Feast] Kochzeit: InventoryGui.m_craftDuration nicht gefunden, Kochzeit bleibt Vanilla");
                }
            }
            if (craftDurationField == null)
            {
                return;
            }
            CraftingStation station = player.GetCurrentCraftingStation();
            bool ours = station != null && station.m_name == StationName;
            float current = (float)craftDurationField.GetValue(gui);
            if (vanillaDuration < 0f)
            {
                vanillaDuration = current;
            }
            float target = ours && cookTime > 0f ? Mathf.Max(0.5f, cookTime) : vanillaDuration;
            if (Mathf.Abs(current - target) > 0.001f)
            {
                craftDurationField.SetValue(gui, target);
            }
            // Dampf nur waehrend des eigenen Kochgangs (m_craftTimer >= 0).
            bool cooking = false;
            if (ours && craftTimerField != null)
            {
                try
                {
                    cooking = Convert.ToSingle(craftTimerField.GetValue(gui)) >= 0f;
                }
                catch (Exception)
                {
                    cooking = false;
                }
            }
            SetSteam(cooking ? station.GetComponent<CauldronCookSteam>() : null);
        }

        /// <summary>
        /// Switching to a different emitter turns the old one off first; passing the same one again
        /// does nothing.
        /// </summary>
        private static void SetSteam(CauldronCookSteam steam)
        {
            if (activeSteam == steam)
            {
                return;
            }
            if (activeSteam != null)
            {
                activeSteam.SetCooking(false);
            }
            activeSteam = steam;
            if (activeSteam != null)
            {
                activeSteam.SetCooking(true);
            }
        }

        // Leichter Dampf aus dem Kessel. Emitter per Skript; das Material wird
        // von vorhandenen Partikelsystemen des Kessels oder der Feuerstelle geliehen.
        public static bool AddSteam(GameObject stationGo)
        {
            Material mat = FindParticleMaterial(stationGo, "steam")
                ?? FindParticleMaterial(PrefabManagerGet("fire_pit"), "smoke")
                ?? FindParticleMaterial(stationGo, "")
                ?? FindParticleMaterial(PrefabManagerGet("fire_pit"), "");
            if (mat == null)
            {
                return false;
            }
            GameObject steam = new GameObject("VFP_CookSteam");
            steam.transform.SetParent(stationGo.transform, false);
            // Aus dem Kesselinnern (oberste Kesselflaeche).
            steam.transform.localPosition = new Vector3(0f, PotTop(stationGo), 0f);

            ParticleSystem ps = steam.AddComponent<ParticleSystem>();
            ParticleSystem.MainModule main = ps.main;
            main.loop = true;
            main.playOnAwake = true;
            main.startLifetime = new ParticleSystem.MinMaxCurve(2.0f, 3.0f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(0.4f, 0.8f);
            main.startSize = new ParticleSystem.MinMaxCurve(0.35f, 0.7f);
            main.startRotation = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);
            // Weisser, halbtransparenter Dampf.
            main.startColor = new Color(1f, 1f, 1f, 0.7f);
            main.gravityModifier = -0.04f;    // leichtes Aufsteigen, langes Schweben
            main.maxParticles = 80;
            // World simulation space lets released particles stay where they rose instead of
            // moving with the station.
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            ParticleSystem.EmissionModule emission = ps.emission;
            emission.rateOverTime = 14f;
            ParticleSystem.ShapeModule shape = ps.shape;
            shape.shapeType = ParticleSystemShapeType.Circle;
            shape.radius = 0.3f;
            shape.rotation = new Vector3(-90f, 0f, 0f);   // Kreis flach legen, Ausstoss entlang +Y
            ParticleSystem.ColorOverLifetimeModule col = ps.colorOverLifetime;
            col.enabled = true;
            Gradient grad = new Gradient();
            // Alpha fades in to 0.8 over the first fifth of a particle's life and back to 0 at its
            // end, so puffs neither pop in nor vanish abruptly.
            grad.SetKeys(
                new GradientColorKey[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                new GradientAlphaKey[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(0.8f, 0.2f), new GradientAlphaKey(0f, 1f) });
            col.color = grad;
            ParticleSystem.SizeOverLifetimeModule size = ps.sizeOverLifetime;
            size.enabled = true;
            size.size = new ParticleSystem.MinMaxCurve(1f,
                AnimationCurve.Linear(0f, 0.6f, 1f, 2.0f));   // waechst beim Auffasern
            ParticleSystemRenderer pr = steam.GetComponent<ParticleSystemRenderer>();
            pr.renderMode = ParticleSystemRenderMode.Billboard;
            pr.sharedMaterial = mat;
            // Starts inactive; CauldronCookSteam.SetCooking is what turns it on.
            steam.SetActive(false);
            stationGo.AddComponent<CauldronCookSteam>().SteamRoot = steam;
            return true;
        }

        /// <summary>
        /// Returns null instead of throwing when the prefab manager is unavailable or the lookup
        /// fails.
        /// </summary>
        private static GameObject PrefabManagerGet(string name)
        {
            try
            {
                return PrefabManager.Instance.GetPrefab(name);
            }
            catch (Exception)
            {
                return null;
            }
        }

        // Erstes nicht-eigene Partikelmaterial; ohne Namenshinweis das erste gefundene.
        private static Material FindParticleMaterial(GameObject go, string nameHint)
        {
            if (go == null)
            {
                return null;
            }
            ParticleSystemRenderer[] psrs = go.GetComponentsInChildren<ParticleSystemRenderer>(true);
            for (int i = 0; i < psrs.Length; i++)
            {
                if (psrs[i] == null || psrs[i].sharedMaterial == null || psrs[i].name.StartsWith("VFP_"))
                {
                    continue;
                }
                if (nameHint.Length == 0)
                {
                    return psrs[i].sharedMaterial;
                }
                string lower = (psrs[i].name + " " + psrs[i].sharedMaterial.name).ToLowerInvariant();
                if (lower.Contains(nameHint))
                {
                    return psrs[i].sharedMaterial;
                }
            }
            return null;
        }

        // Hoechste Mesh-Oberkante (lokales Y, unter 2.5) als Kesselrand; eigene
        // VFP_-Objekte ausgenommen. Fallback 0.9.
        private static float PotTop(GameObject stationGo)
        {
            float top = -1f;
            MeshFilter[] mfs = stationGo.GetComponentsInChildren<MeshFilter>(true);
            for (int i = 0; i < mfs.Length; i++)
            {
                if (mfs[i] == null || mfs[i].sharedMesh == null)
                {
                    continue;
                }
                bool own = false;
                Transform t = mfs[i].transform;
                // Walks up the parent chain only as far as the station itself, so a VFP_ name
                // above the station does not exclude its meshes.
                while (t != null && t != stationGo.transform)
                {
                    if (t.name.StartsWith("VFP_"))
                    {
                        own = true;
                        break;
                    }
                    t = t.parent;
                }
                if (own)
                {
                    continue;
                }
                Bounds b = mfs[i].sharedMesh.bounds;
                Vector3 p = stationGo.transform.InverseTransformPoint(
                    mfs[i].transform.TransformPoint(b.center + new Vector3(0f, b.extents.y, 0f)));
                if (p.y > top && p.y < 2.5f)
                {
                    top = p.y;
                }
            }
            return top > 0.1f ? top : 0.9f;
        }
    }
}
