/*
 * Runs a fuel-burning fire for the cauldron whose fuel level and last-update time are kept in the
 * networked ZDO, so clients read the same state. Once per second, Update lets the ZDO owner burn
 * fuel in proportion to elapsed network time, and then each client toggles the BurningObjects to
 * match. Players add wood through a Switch whose name, use callback and hover callback are wired
 * by reflection in Awake. A successful use removes one item locally and sends an RPC that only the
 * owner applies. Loc resolves text tokens by finding the game's Localization type at runtime and
 * returns the raw text when that fails.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace VikingFoodPlus
{
    // Kesselfeuer mit Brennstoff: Holz wird per Switch nachgelegt, pro SecPerFuel Sekunden wird eine Einheit
    // verbraucht; der Stand liegt in der ZDO.
    public class CauldronFire : MonoBehaviour
    {
        /// <summary>
        /// Upper bound for stored fuel; UpdateFuel and RPC_AddFuel clamp to it, and TryAddFuel
        /// refuses once fuel exceeds MaxFuel - 1.
        /// </summary>
        public float MaxFuel = 10f;
        /// <summary>
        /// Seconds of network time that consume one fuel unit; UpdateFuel treats values below 1 as
        /// 1, so 10,000 elapsed seconds at 5000 burn 2 units.
        /// </summary>
        public float SecPerFuel = 5000f;
        public string FuelItemName = "$item_wood";
        public List<GameObject> BurningObjects = new List<GameObject>();
        public float StartFuel;                 // Brennstoff, solange in der ZDO noch nichts gesetzt ist
        public EffectList FuelAddedEffects;

        /// <summary>
        /// SetBurning compares against this to skip redundant SetActive calls; Awake forces the
        /// first write regardless.
        /// </summary>
        private bool shown = true;
        private ZNetView nview;
        /// <summary>
        /// Countdown to the next once-per-second pass in Update; starting at zero makes the first
        /// frame run a pass immediately.
        /// </summary>
        private float timer;
        /// <summary>
        /// Keeps the RPC from being registered twice on the same ZNetView.
        /// </summary>
        private bool registered;

        // Schalter fuer unendlichen Brennstoff (von aussen setzbar)
        internal static Func<bool> InfiniteFuel = () => false;

        /// <summary>
        /// Wraps the external switch so that a null or throwing delegate counts as normal, finite
        /// fuel.
        /// </summary>
        private static bool Infinite
        {
            get
            {
                try { return InfiniteFuel != null && InfiniteFuel(); } catch (Exception) { return false; }
            }
        }

        // ---------- Mehrsprachige Texte (Localization per Reflection, Fallback Originaltext) ----------
        private static Type locType;
        /// <summary>
        /// Both Localize overloads are looked up once, together with the type; either may stay
        /// null, in which case Loc uses the other branch or returns the raw text.
        /// </summary>
        private static MethodInfo locSimple;
        private static MethodInfo locWords;

        /// <summary>
        /// On first use it searches all loaded assemblies for the Localization type, and on every
        /// call it fetches the static instance through a property or a field. Words are passed only
        /// when some are given and the two-argument overload exists; any missing piece or any
        /// exception returns the input unchanged.
        /// </summary>
        internal static string Loc(string text, params string[] words)
        {
            try
            {
                if (locType == null)
                {
                    foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        Type t = a.GetType("Localization", false);
                        if (t != null) { locType = t; break; }
                    }
                    // When no assembly defines the type, locType stays null and the search repeats
                    // on the next call.
                    if (locType == null) { return text; }
                    locSimple = locType.GetMethod("Localize", new Type[] { typeof(string) });
                    locWords = locType.GetMethod("Localize", new Type[] { typeof(string), typeof(string[]) });
                }
                // The instance is read on every call rather than cached, so a singleton created
                // later is still picked up.
                object inst = locType.GetProperty("instance", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static)?.GetValue(null, null);
                if (inst == null)
                {
                    inst = locType.GetField("instance", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static)?.GetValue(null);
                }
                if (inst == null)
                {
                    return text;
                }
                if (words != null && words.Length > 0 && locWords != null)
                {
                    return (string)locWords.Invoke(inst, new object[] { text, words });
                }
                else if (locSimple != null)
                {
                    return (string)locSimple.Invoke(inst, new object[] { text });
                }
            }
            catch (Exception) { }
            return text;
        }

        private void Awake()
        {
            nview = GetComponentInParent<ZNetView>();
            // Forced so that BurningObjects start hidden, whatever their prefab state, until
            // Update sees fuel.
            SetBurning(false, true);
            HookSwitch();
        }

        // Hover/Use per Code am Switch setzen
        private void HookSwitch()
        {
            // Reuses a Switch already on the object or adds one, so the callbacks below always
            // have a component to attach to.
            Switch sw = GetComponent<Switch>();
            if (sw == null)
            {
                sw = gameObject.AddComponent<Switch>();
            }
            try
            {
                FieldInfo fName = typeof(Switch).GetField("m_name", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (fName != null && fName.FieldType == typeof(string))
                {
                    fName.SetValue(sw, "$vfp_fire");
                }
                FieldInfo fUse = typeof(Switch).GetField("m_onUse", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (fUse != null)
                {
                    // Binds the public OnSwitchUse and OnSwitchHover by name to whatever delegate
                    // type each field declares; a signature mismatch throws, and the catch below
                    // logs it instead of letting Awake fail.
                    fUse.SetValue(sw, Delegate.CreateDelegate(fUse.FieldType, this, GetType().GetMethod("OnSwitchUse")));
                }
                FieldInfo fHover = typeof(Switch).GetField("m_onHover", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (fHover != null)
                {
                    fHover.SetValue(sw, Delegate.CreateDelegate(fHover.FieldType, this, GetType().GetMethod("OnSwitchHover")));
                }
            }
            catch (Exception ex)
            {
                Debug.LogWarning("[Viking Feast] Kesselfeuer: Switch konnte nicht verbunden werden: " + ex.Message);
            }
        }

        private void Start()
        {
            if (nview == null)
            {
                nview = GetComponentInParent<ZNetView>();
            }
            // The ZDO may not exist yet in Awake, so registration waits for Start; without it the
            // owner does not handle the add-fuel RPC.
            if (nview != null && nview.GetZDO() != null && !registered)
            {
                nview.Register("VFP_CauldronAddFuel", new Action<long>(RPC_AddFuel));
                registered = true;
            }
        }

        private void Update()
        {
            // Limits the fuel work to one pass per second of frame time.
            timer -= Time.deltaTime;
            if (timer > 0f)
            {
                return;
            }
            timer = 1f;

            bool burning = false;
            if (nview != null && nview.IsValid())
            {
                // Only the ZDO owner writes fuel and timestamp; other clients only read the synced
                // value to show or hide the flames.
                if (nview.IsOwner())
                {
                    UpdateFuel();
                }
                burning = GetFuel() > 0f;
            }
            SetBurning(burning, false);
        }

        private const string FuelKey = "vfp_fire_fuel";
        private const string TimeKey = "vfp_fire_time";

        /// <summary>
        /// Returns MaxFuel in infinite mode; otherwise it returns the stored value, or StartFuel
        /// while the key still holds the -1 sentinel.
        /// </summary>
        private float GetFuel()
        {
            if (nview == null || !nview.IsValid())
            {
                return 0f;
            }
            if (Infinite)
            {
                return MaxFuel;
            }
            float fuel = nview.GetZDO().GetFloat(FuelKey, -1f);     // -1 = nie gesetzt (Prefab-Wert greift)
            return fuel < 0f ? StartFuel : fuel;
        }

        /// <summary>
        /// Converts the ticks since the stored timestamp to seconds, burns one unit per SecPerFuel
        /// seconds, then stamps the current time. On the first call the stored time is 0, so
        /// nothing burns and only the timestamp is set. For example, 2500 s elapsed with SecPerFuel
        /// 5000 removes 0.5 units.
        /// </summary>
        private void UpdateFuel()
        {
            ZDO zdo = nview.GetZDO();
            // Any gap between owner updates, however long, is burned in a single step on the next
            // update.
            long now = ZNet.instance.GetTime().Ticks;
            long last = zdo.GetLong(TimeKey, 0L);
            float fuel = GetFuel();
            if (Infinite)
            {
                fuel = MaxFuel;
            }
            else if (last > 0L && now > last)
            {
                double seconds = (now - last) / (double)TimeSpan.TicksPerSecond;
                fuel -= (float)(seconds / Mathf.Max(1f, SecPerFuel));
            }
            // Clamping keeps fuel within 0..MaxFuel, so a long gap empties the fire instead of
            // driving it negative.
            fuel = Mathf.Clamp(fuel, 0f, MaxFuel);
            zdo.Set(FuelKey, fuel);
            zdo.Set(TimeKey, now);
        }

        /// <summary>
        /// Burns down the elapsed time first, so the new unit is not charged for time before it was
        /// added. It then adds one unit capped at MaxFuel and lights the flames locally at once.
        /// </summary>
        private void RPC_AddFuel(long sender)
        {
            if (nview == null || !nview.IsValid() || !nview.IsOwner())
            {
                return;
            }
            UpdateFuel();
            float fuel = GetFuel();
            nview.GetZDO().Set(FuelKey, Mathf.Clamp(fuel + 1f, 0f, MaxFuel));
            SetBurning(true, false);
        }

        /// <summary>
        /// force bypasses the change check; null entries in BurningObjects are skipped.
        /// </summary>
        private void SetBurning(bool burning, bool force)
        {
            if (!force && burning == shown)
            {
                return;
            }
            shown = burning;
            foreach (GameObject go in BurningObjects)
            {
                if (go != null)
                {
                    go.SetActive(burning);
                }
            }
        }

        // ---------- Hover-Text ----------
        public string OnSwitchHover()
        {
            if (nview == null || !nview.IsValid())
            {
                return "";
            }
            if (Infinite)
            {
                // In infinite mode the hover shows full fuel and leaves out the add prompt.
                return Loc("$vfp_fire ( $vfp_fire_fuel " + Mathf.RoundToInt(MaxFuel) + "/" + Mathf.RoundToInt(MaxFuel) + " )");
            }
            // CeilToInt counts a partly burnt unit as whole, so 3.2 fuel reads 4/10 when MaxFuel
            // is 10.
            return Loc("$vfp_fire ( $vfp_fire_fuel " + Mathf.CeilToInt(GetFuel()) + "/" + Mathf.RoundToInt(MaxFuel) + " )\n[<color=yellow><b>$KEY_Use</b></color>] $vfp_fire_add");
        }

        // true = Holz nachgelegt; sonst false
        public bool OnSwitchUse(Switch caller, Humanoid user, ItemDrop.ItemData item)
        {
            // With infinite fuel, adding wood has no effect, so the use is refused.
            if (Infinite)
            {
                return false;
            }
            // A use without an item goes straight to TryAddFuel; a held item passes only if its
            // shared name equals FuelItemName.
            if (item != null)
            {
                if (item.m_shared == null || item.m_shared.m_name != FuelItemName)
                {
                    return false;
                }
            }
            return TryAddFuel(user);
        }

        /// <summary>
        /// Checks room and stock before taking anything. With fuel above MaxFuel - 1 (for example
        /// 9.1 of 10) the add is refused, so one more unit is not clamped away. One item is removed
        /// from the user's inventory before the RPC is sent, and the owner performs the actual
        /// increase.
        /// </summary>
        private bool TryAddFuel(Humanoid user)
        {
            if (user == null)
            {
                return false;
            }
            if (nview == null || !nview.IsValid())
            {
                return false;
            }
            if (GetFuel() > MaxFuel - 1f)
            {
                user.Message(MessageHud.MessageType.Center, Loc("$msg_cantaddmore"), 0, null, false);
                return false;
            }
            Inventory inventory = user.GetInventory();
            if (inventory == null || inventory.CountItems(FuelItemName, -1, true) <= 0)
            {
                user.Message(MessageHud.MessageType.Center, Loc("$msg_outof " + FuelItemName), 0, null, false);
                return false;
            }
            inventory.RemoveItem(FuelItemName, 1, -1, true);
            // The handler returns early on any peer that is not the owner, so only the owner
            // changes the stored fuel.
            nview.InvokeRPC("VFP_CauldronAddFuel");
            // Effekt beim Nachlegen
            try
            {
                // Errors from the effect are swallowed, so they cannot abort the method after the
                // item was removed and the RPC sent.
                if (FuelAddedEffects != null)
                {
                    FuelAddedEffects.Create(transform.position, transform.rotation, null, 1f, -1, default(ZDOID));
                }
            }
            catch (Exception) { }
            user.Message(MessageHud.MessageType.Center, Loc("$msg_fireadding", FuelItemName), 0, null, false);
            return true;
        }
    }
}
