using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace VikingFoodPlus
{
    /// <summary>
    /// Collapsible recipe groups inside the vanilla crafting panel. Groups are built only at the
    /// rune cauldron (GroupsEnabled), and foods can be sorted by a stat at any station that
    /// qualifies under SortScope. Works on the private "m_availableRecipes" list.
    /// </summary>
    public static class RecipeGroups
    {
        internal static bool FoodOpen = true;
        internal static bool MeadOpen = true;
        // A secret whose scroll has not been found shows as a greyed "???" row.
        internal static bool SecretOpen = true;
        internal static bool FeedOpen = true;
        internal static bool VictoryOpen = true;
        // Victory items: {0} item prefab name; {2} marker text key; {3} icon prefab; {4} lock title key;
        // {5} lock text key; {6} the boss that must be beaten (only checked while VictoryNeedKill).
        internal static readonly List<string[]> VictoryItems = new List<string[]>();
        internal static bool VictoryNeedKill = true;
        internal static readonly List<string[]> SecretItems = new List<string[]>();
        // Secrets the player has not found appear as greyed rows inside the recipe list.
        internal static bool SecretsNeedScroll = true;
        private static readonly FieldInfo SelectedField =
            AccessTools.Field(typeof(InventoryGui), "m_selectedRecipe");
        // m_recipeName is a text component (set .text); m_recipeDecription (sic) likewise.
        private static readonly FieldInfo NameField =
            AccessTools.Field(typeof(InventoryGui), "m_recipeName");
        private static readonly FieldInfo DescField =
            AccessTools.Field(typeof(InventoryGui), "m_recipeDecription");

        internal static string FoodLabel = "Essen";
        internal static string MeadLabel = "Met";
        internal static bool GroupsEnabled = true;
        internal static string SortScope = "RuneCauldron";
        internal static int SortMode = 0;
        private static readonly List<GameObject> headers = new List<GameObject>();
        private static readonly FieldInfo AvailableField =
            AccessTools.Field(typeof(InventoryGui), "m_availableRecipes");
        private static readonly FieldInfo BaseSizeField =
            AccessTools.Field(typeof(InventoryGui), "m_recipeListBaseSize");

        /// <summary>
        /// Clicking a locked (???) row clears the vanilla selection and remembers the row's info;
        /// the LockedDetails postfix then shows its title, marker, text and icon in the recipe panel
        /// for as long as no real recipe is selected.
        /// </summary>
        internal static string LockedSel;
        private static string[] lockedInfo;

        /// <summary>Selects a locked row: clears the vanilla selection, hides the `selected` marker on
        /// every pooled recipe element and highlights only the clicked locked row.</summary>
        private static void SelectLocked(InventoryGui gui, string[] info, GameObject row)
        {
            // Both are set before the try, so the details postfix shows the locked row even if
            // clearing the vanilla selection throws.
            LockedSel = info[0];
            lockedInfo = info;
            try
            {
                if (SelectedField != null)
                {
                    // A struct field cannot take null, so a value-type field is reset to a default
                    // instance and a reference-type field to null.
                    SelectedField.SetValue(gui, SelectedField.FieldType.IsValueType
                        ? Activator.CreateInstance(SelectedField.FieldType) : null);
                }
                // the pooled elements keep their `selected` child — strip it from all of them
                var available = AvailableField != null ? AvailableField.GetValue(gui) as IList : null;
                if (available != null)
                {
                    foreach (var r in available)
                    {
                        var pi = r.GetType().GetProperty("InterfaceElement");
                        var el = pi != null ? pi.GetValue(r, null) as GameObject : null;
                        var t = el != null ? el.transform.Find("selected") : null;
                        if (t != null) t.gameObject.SetActive(false);
                    }
                }
                // ...and the only highlighted row left is the clicked ???-row
                foreach (var go in headers)
                {
                    if (go == null) continue;
                    var name = go.transform.Find("name");
                    var label = name != null ? name.GetComponent<UnityEngine.UI.Graphic>() : null;
                    // Only locked rows are recoloured. The selected one gets the same accent as
                    // the group headers, the rest grey; group headers keep their accent.
                    if (label != null && go.name == "VFP_LockedRow")
                        label.color = (go == row) ? new Color(1f, 0.82f, 0.45f) : new Color(0.62f, 0.56f, 0.48f);
                }
            }
            catch (Exception)
            {
            }
        }

        private static void SetText(object tmp, string text)
        {
            if (tmp == null) return;
            // Asking for a string-typed "text" property finds the text on any component type that
            // exposes one.
            var pi = tmp.GetType().GetProperty("text", typeof(string));
            if (pi != null && pi.CanWrite) pi.SetValue(tmp, text, null);
            var b = tmp as Behaviour;
            if (b != null) b.enabled = true;
        }

        // Groups are recognised by the item's prefab name prefix.
        private static bool IsSecret(Recipe r)
        {
            // A missing recipe or item gives "", which matches no prefix, so that entry is treated
            // as food.
            string n = r != null && r.m_item != null ? r.m_item.name : "";
            return n.StartsWith("VFP_Secret_");
        }

        private static bool IsVictory(Recipe r)
        {
            string n = r != null && r.m_item != null ? r.m_item.name : "";
            return n.StartsWith("VFP_Victory_");
        }

        private static bool IsFeed(Recipe r)
        {
            string n = r != null && r.m_item != null ? r.m_item.name : "";
            return n.StartsWith("VFP_Feed_");
        }

        private static bool IsMead(Recipe r)
        {
            string n = r != null && r.m_item != null ? r.m_item.name : "";
            return n.StartsWith("VFP_MeadBase_") || n.StartsWith("VFP_KegBase_");
        }

        /// <summary>The crafting station currently in use — null while the player crafts by hand.</summary>
        private static CraftingStation CurrentStation()
        {
            Player p = Player.m_localPlayer;
            return p != null ? p.GetCurrentCraftingStation() : null;
        }

        private static bool IsRuneCauldron(CraftingStation cs)
        {
            // Matched either by station name or by prefab name prefix; StartsWith also accepts
            // instance names with a suffix such as "(Clone)".
            return cs != null && (cs.m_name == CauldronCooking.StationName || cs.gameObject.name.StartsWith("VFP_RuneCauldron"));
        }

        /// <summary>The rune cauldron or one of the vanilla cooking stations, matched by prefab name
        /// or by station name.</summary>
        private static bool IsCooking(CraftingStation cs)
        {
            if (cs == null) return false;
            if (IsRuneCauldron(cs)) return true;
            string n = cs.gameObject.name;
            string m = cs.m_name ?? "";
            foreach (string b in new[] { "piece_cauldron", "piece_preptable", "piece_oven" })
                if (n.StartsWith(b) || m == "$" + b) return true;
            return false;
        }

        /// <summary>Where the sorting bar and sorting apply: RuneCauldron = only at the rune cauldron,
        /// Cooking = at the cooking stations (IsCooking), All = at every crafting station, else never.</summary>
        private static bool SortHere(CraftingStation cs)
        {
            // The switch is case-sensitive, so any other spelling turns sorting off.
            switch (SortScope)
            {
                case "RuneCauldron": return IsRuneCauldron(cs);
                case "Cooking":      return IsCooking(cs);
                // Hand crafting (no station) never sorts, even with All.
                case "All":          return cs != null;
                default:             return false;
            }
        }

        private static void Apply(InventoryGui gui)
        {
            if (gui == null) return;
            CraftingStation station = CurrentStation();
            bool craft = gui.InCraftTab();
            bool here = craft && SortHere(station);
            // The sort bar is updated before any early return, so it is also hidden when the
            // player leaves a qualifying station or switches away from the craft tab.
            try { UpdateSortBar(gui, here); } catch { /* no sorting bar is not a reason to skip the sorting itself */ }
            bool group = craft && GroupsEnabled && IsRuneCauldron(station);
            bool sort = here && SortMode > 0;
            // no grouping and no sorting → vanilla list completely unchanged
            if ((!group && !sort) || AvailableField == null) return;
            IList avail = AvailableField.GetValue(gui) as IList;
            if (avail == null || avail.Count == 0) return;

            var foods = new List<object>();
            var meads = new List<object>();
            var secrets = new List<object>();
            var feeds = new List<object>();
            var victories = new List<object>();
            PropertyInfo recipeProp = null, elementProp = null;
            foreach (object it in avail)
            {
                // Both properties are looked up once, from the first entry. If either is missing,
                // the method returns before avail.Clear(), so the list stays intact.
                if (recipeProp == null)
                {
                    recipeProp = it.GetType().GetProperty("Recipe");
                    elementProp = it.GetType().GetProperty("InterfaceElement");
                    if (recipeProp == null || elementProp == null) return;
                }
                Recipe r = recipeProp.GetValue(it, null) as Recipe;
                // Without grouping, every entry lands in foods, so sorting covers the whole flat
                // list.
                if (group && IsMead(r)) meads.Add(it);
                else if (group && IsSecret(r)) secrets.Add(it);
                else if (group && IsFeed(r)) feeds.Add(it);
                else if (group && IsVictory(r)) victories.Add(it);
                else foods.Add(it);
            }

            // sorting: foods and secrets by the selected stat, highest first; ties by display name
            if (sort)
            {
                var rp = recipeProp;
                // Comparing b to a gives highest first; ties go by ordinal name, ascending.
                // Example: stats 30, 50 ("Bread") and 50 ("Apple") order as Apple, Bread, then the
                // 30 entry. List.Sort is not stable, so only the name decides ties.
                Comparison<object> cmp = (a, b) =>
                {
                    int c = FoodStat(rp.GetValue(b, null) as Recipe)
                        .CompareTo(FoodStat(rp.GetValue(a, null) as Recipe));   // highest first
                    return c != 0 ? c : String.Compare(RecipeName(rp.GetValue(a, null) as Recipe),
                        RecipeName(rp.GetValue(b, null) as Recipe), StringComparison.Ordinal);
                };
                // Only foods and secrets are sorted; feeds, victories and meads keep vanilla
                // order.
                foods.Sort(cmp);
                secrets.Sort(cmp);
            }

            float space = gui.m_recipeListSpace;
            // row advances for every placed row, headers and ??? rows included, and its final
            // value sizes the list box.
            int row = 0;                                    // rows WITH an element in the pool
            // Only entries added back below stay in the list for this update. Everything else has
            // its element destroyed so that no row is left visible without an entry.
            avail.Clear();
            if (!group)
            {
                // not at the rune cauldron: sorting only, one flat list
                foreach (object it in foods) { avail.Add(it); Place(elementProp.GetValue(it, null) as GameObject, row++, space); }
            }
            else
            {
                // rows of collapsed sections are removed from the list and their elements destroyed
                foreach (object it in foods)
                {
                    // Collapsed elements are destroyed, not hidden. The next UpdateRecipeList
                    // creates them again, which is how expanding via Refresh brings them back.
                    if (FoodOpen) avail.Add(it);
                    else UnityEngine.Object.Destroy(elementProp.GetValue(it, null) as GameObject);
                }
                foreach (object it in secrets)
                {
                    if (SecretOpen) avail.Add(it);
                    else UnityEngine.Object.Destroy(elementProp.GetValue(it, null) as GameObject);
                }
                // victory items whose boss has not been beaten are removed as well
                {
                    var shownV = new List<object>();
                    foreach (object it in victories)
                    {
                        Recipe r = recipeProp.GetValue(it, null) as Recipe;
                        string[] vinfo = null;
                        foreach (var vi in VictoryItems)
                            if (r != null && r.m_item != null && r.m_item.name == vi[0]) { vinfo = vi; break; }
                        // The boss check applies only to items listed in VictoryItems; an unlisted
                        // victory recipe is always kept. Items whose boss is not beaten are
                        // destroyed even while the section is open.
                        if (vinfo != null && VictoryNeedKill && !VikingFoodPlus.BossDefeated(vinfo[6]))
                        { UnityEngine.Object.Destroy(elementProp.GetValue(it, null) as GameObject); continue; }
                        if (VictoryOpen) { avail.Add(it); shownV.Add(it); }
                        else UnityEngine.Object.Destroy(elementProp.GetValue(it, null) as GameObject);
                    }
                    // From here on victories holds only rows that were added to avail, so the
                    // placement and count below see the same set.
                    victories = shownV;
                }
                foreach (object it in feeds)
                {
                    if (FeedOpen) avail.Add(it);
                    else UnityEngine.Object.Destroy(elementProp.GetValue(it, null) as GameObject);
                }
                foreach (object it in meads)
                {
                    if (MeadOpen) avail.Add(it);
                    else UnityEngine.Object.Destroy(elementProp.GetValue(it, null) as GameObject);
                }

                // Headers are placed in the same section order in which entries were added back to
                // avail: food, secret, victory, feed, mead.
                string gFood = CauldronFire.Loc("$vfp_group_food");
                string gMead = CauldronFire.Loc("$vfp_group_mead");
                // A lookup result that is empty or starts with "[" or "$" is replaced by the
                // built-in label.
                if (string.IsNullOrEmpty(gFood) || gFood.StartsWith("[") || gFood.StartsWith("$")) gFood = FoodLabel;
                if (string.IsNullOrEmpty(gMead) || gMead.StartsWith("[") || gMead.StartsWith("$")) gMead = MeadLabel;

                // foods first
                headers.Add(MakeHeader(gui, (FoodOpen ? "▼ " : "▶ ") + gFood + " (" + foods.Count + ")",
                    row++, () => { FoodOpen = !FoodOpen; Refresh(gui); }));
                // The food header is always added, even when foods is empty; the feed and mead
                // headers are not.
                if (FoodOpen) foreach (object it in foods) Place(elementProp.GetValue(it, null) as GameObject, row++, space);

                // secrets: known ones as normal rows, unknown ones (scroll not found) as greyed ??? rows
                if (SecretItems.Count > 0)
                {
                    var lockedSecrets = new List<string[]>();
                    Player p = Player.m_localPlayer;
                    // Without SecretsNeedScroll or a local player, nothing counts as locked and
                    // the header shows total/total.
                    if (SecretsNeedScroll && p != null)
                    {
                        foreach (var info in SecretItems)
                        {
                            bool selected = false;
                            foreach (object it in secrets)
                            {
                                Recipe r = recipeProp.GetValue(it, null) as Recipe;
                                if (r != null && r.m_item != null && r.m_item.name == info[0]) { selected = true; break; }
                            }
                            // A secret is locked only when it is not in the list and the player
                            // does not know the recipe named by info[1].
                            if (!selected && !p.IsRecipeKnown(info[1])) lockedSecrets.Add(info);
                        }
                    }

                    // With no known and no locked secrets, the whole section, header included, is
                    // left out.
                    if (secrets.Count > 0 || lockedSecrets.Count > 0)
                    {
                        string gSecret = CauldronFire.Loc("$vfp_group_secret");
                        if (string.IsNullOrEmpty(gSecret) || gSecret.StartsWith("[") || gSecret.StartsWith("$")) gSecret = "Geheimrezepte";
                        int total = SecretItems.Count;
                        // Example: 5 SecretItems with 2 locked gives "(3/5)".
                        int known = total - lockedSecrets.Count;
                        headers.Add(MakeHeader(gui, (SecretOpen ? "▼ " : "▶ ") + gSecret + " (" + known + "/" + total + ")",
                            row++, () => { SecretOpen = !SecretOpen; Refresh(gui); }));
                        if (SecretOpen) foreach (object it in secrets) Place(elementProp.GetValue(it, null) as GameObject, row++, space);

                        // the rest show as greyed rows in the SAME list
                        if (SecretOpen)
                        foreach (var info in lockedSecrets)
                        {
                            // lockInfo is a per-iteration copy, so each row's click passes its own
                            // entry.
                            string[] lockInfo = info;
                            // lockRow is declared before MakeHeader so the click lambda can
                            // capture it. The lambda runs only on a click, by which time lockRow
                            // holds the created row.
                            GameObject lockRow = null;
                            lockRow = MakeHeader(gui, "   ???", row++, () => { SelectLocked(gui, lockInfo, lockRow); });
                            var ln = lockRow.transform.Find("name");
                            var lg = ln != null ? ln.GetComponent<UnityEngine.UI.Graphic>() : null;
                            // Rows are recreated on every update, so the highlight of the selected
                            // locked row is restored from LockedSel.
                            if (lg != null) lg.color = (LockedSel == lockInfo[0]) ? new Color(1f, 0.82f, 0.45f) : new Color(0.62f, 0.56f, 0.48f);
                            // This must come after MakeHeader, which names the object
                            // VFP_RecipeGroupHeader; SelectLocked recolours only rows with this
                            // name.
                            lockRow.name = "VFP_LockedRow";   // recognised by SelectLocked
                            // Adding it to headers lets the next Postfix destroy it and lets
                            // SelectLocked find it.
                            headers.Add(lockRow);
                        }
                    }
                }

                // victory items: shown rows first, then greyed "???" rows for bosses not yet beaten
                if (VictoryItems.Count > 0 || victories.Count > 0)
                {
                    var lockedV = new List<string[]>();
                    foreach (var vi in VictoryItems)
                    {
                        bool known = false;
                        foreach (object it in victories)
                        {
                            Recipe r = recipeProp.GetValue(it, null) as Recipe;
                            if (r != null && r.m_item != null && r.m_item.name == vi[0]) { known = true; break; }
                        }
                        // With VictoryNeedKill off, no victory row is locked, and missing items
                        // get neither a ??? row nor a lower count.
                        if (!known && VictoryNeedKill && !VikingFoodPlus.BossDefeated(vi[6])) lockedV.Add(vi);
                    }
                    // Example: 4 VictoryItems with 1 boss not beaten gives "(3/4)".
                    int count = VictoryItems.Count - lockedV.Count;
                    string gVictory = CauldronFire.Loc("$vfp_group_victory");
                    if (string.IsNullOrEmpty(gVictory) || gVictory.StartsWith("[") || gVictory.StartsWith("$")) gVictory = "Siegesmähler";
                    headers.Add(MakeHeader(gui, (VictoryOpen ? "▼ " : "▶ ") + gVictory + " (" + count + "/" + VictoryItems.Count + ")",
                        row++, () => { VictoryOpen = !VictoryOpen; Refresh(gui); }));
                    if (VictoryOpen) foreach (object it in victories) Place(elementProp.GetValue(it, null) as GameObject, row++, space);
                    if (VictoryOpen)
                    foreach (var vi in lockedV)
                    {
                        string[] lockInfo = vi;
                        GameObject lockRow = null;
                        lockRow = MakeHeader(gui, "   ???", row++, () => { SelectLocked(gui, lockInfo, lockRow); });
                        var ln = lockRow.transform.Find("name");
                        var lg = ln != null ? ln.GetComponent<UnityEngine.UI.Graphic>() : null;
                        if (lg != null) lg.color = (LockedSel == lockInfo[0]) ? new Color(1f, 0.82f, 0.45f) : new Color(0.62f, 0.56f, 0.48f);
                        lockRow.name = "VFP_LockedRow";
                        headers.Add(lockRow);
                    }
                }

                // animal feed
                if (feeds.Count > 0)
                {
                    string gFeed = CauldronFire.Loc("$vfp_group_feed");
                    if (string.IsNullOrEmpty(gFeed) || gFeed.StartsWith("[") || gFeed.StartsWith("$")) gFeed = "Tierfutter";
                    headers.Add(MakeHeader(gui, (FeedOpen ? "▼ " : "▶ ") + gFeed + " (" + feeds.Count + ")",
                        row++, () => { FeedOpen = !FeedOpen; Refresh(gui); }));
                    if (FeedOpen) foreach (object it in feeds) Place(elementProp.GetValue(it, null) as GameObject, row++, space);
                }

                // mead
                if (meads.Count > 0)
                {
                    headers.Add(MakeHeader(gui, (MeadOpen ? "▼ " : "▶ ") + gMead + " (" + meads.Count + ")",
                        row++, () => { MeadOpen = !MeadOpen; Refresh(gui); }));
                    if (MeadOpen) foreach (object it in meads) Place(elementProp.GetValue(it, null) as GameObject, row++, space);
                }
            }

            // fit the list box to the actual row count (vanilla reset it to base size)
            float baseSize = BaseSizeField != null ? (float)BaseSizeField.GetValue(gui) : 0f;
            gui.m_recipeListRoot.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,
                Mathf.Max(baseSize, row * space));
        }

        /// <summary>The value the current sorting mode sorts by:
        /// 1 Health = m_food, 2 Stamina = m_foodStamina, 3 Eitr = m_foodEitr. Anything else is 0.</summary>
        private static float FoodStat(Recipe r)
        {
            // An entry without item data sorts as 0, so it goes to the bottom and is ordered by
            // name there.
            ItemDrop.ItemData d = r != null && r.m_item != null ? r.m_item.m_itemData : null;
            if (d == null || d.m_shared == null) return 0f;
            ItemDrop.ItemData.SharedData s = d.m_shared;
            switch (SortMode)
            {
                case 1: return s.m_food;
                case 2: return s.m_foodStamina;
                case 3: return s.m_foodEitr;
                default: return 0f;
            }
        }

        /// <summary>The localized item name shown to the player.</summary>
        private static string RecipeName(Recipe r)
        {
            if (r == null || r.m_item == null) return "";
            // A null lookup becomes "", which sorts before any name.
            return CauldronFire.Loc(r.m_item.m_itemData.m_shared.m_name) ?? "";
        }

        // Sort bar above the crafting list: three toggle buttons (Health, Stamina, Eitr) using the
        // vanilla mead icons, falling back to embedded ring icons. Clicking the active mode turns
        // sorting off; the active icon is bright, the others grey. Each icon has a text label that
        // appears on hover. The bar is shown only where SortHere applies.
        private static GameObject sortBar;
        private static UnityEngine.UI.Image[] sortImages;
        private static GameObject[] sortLabels;   // text labels (show on hover)

        private static void UpdateSortBar(InventoryGui gui, bool show)
        {
            if (!show)
            {
                // The bar is only deactivated and is reused on the next show.
                if (sortBar != null) sortBar.SetActive(false);
                return;
            }
            RectTransform panel = gui.m_crafting;   // crafting-station layout panel
            if (panel == null || gui.m_tabCraft == null) return;

            // Built once and kept in a static field. If the panel is destroyed, Unity's == reports
            // the bar as null and it is built again.
            if (sortBar == null)
            {
                sortBar = new GameObject("VFP_SortBar", typeof(RectTransform));
                sortBar.transform.SetParent(panel, false);

                sortImages = new UnityEngine.UI.Image[3];
                sortLabels = new GameObject[3];
                string[] labelKeys = { "$vfp_sort_health", "$vfp_sort_stamina", "$vfp_sort_eitr" };
                string[] labelDefaults = { "Health", "Stamina", "Eitr" };
                string[] propItems = { "MeadHealthMinor", "MeadStaminaMinor", "MeadEitrMinor" };
                string[] propIcons = { "Sort_Health", "Sort_Stamina", "Sort_Eitr" };
                for (int i = 0; i < 3; i++)
                {
                    // A for-loop variable is shared by all closures, so the mode is copied per
                    // iteration; otherwise every button would see i == 3.
                    int mode = i + 1;
                    GameObject go = new GameObject("VFP_Sort" + mode, typeof(RectTransform), typeof(UnityEngine.UI.Image), typeof(UnityEngine.UI.Button));
                    go.transform.SetParent(sortBar.transform, false);
                    UnityEngine.UI.Image img = go.GetComponent<UnityEngine.UI.Image>();
                    // vanilla item icon; fallback to the embedded ring icon
                    img.sprite = ItemIcon(propItems[i]) ?? LoadIcon(propIcons[i]);
                    img.preserveAspect = true;
                    Button btn = go.GetComponent<Button>();
                    btn.targetGraphic = img;
                    btn.onClick.AddListener(delegate
                    {
                        // Clicking the active mode sets 0, which turns sorting off and grey-draws
                        // all icons.
                        SortMode = SortMode == mode ? 0 : mode;   // toggle: again = off
                        Refresh(gui);                             // rebuild (also keeps the bar)
                    });
                    sortImages[i] = img;

                    // text label above the icon (shown on hover), cloned from the vanilla recipe name
                    string lbl = CauldronFire.Loc(labelKeys[i]);
                    if (string.IsNullOrEmpty(lbl) || lbl.StartsWith("[") || lbl.StartsWith("$")) lbl = labelDefaults[i];
                    // A label that fails to build leaves the button itself working.
                    try
                    {
                        sortLabels[i] = MakeLabel(gui, go.transform, lbl);
                        if (sortLabels[i] != null)
                        {
                            sortLabels[i].SetActive(false);
                            go.AddComponent<SortHover>().Label = sortLabels[i];
                        }
                    }
                    catch (Exception) { }
                }
            }
            sortBar.SetActive(true);
            sortBar.transform.SetAsLastSibling();   // drawn on top of the panel's other children

            // geometry: square buttons sized after the craft tab, placed at the craft tab's height
            // at the right edge of the crafting panel
            RectTransform tab = gui.m_tabCraft.transform as RectTransform;
            // Example: a tab 60 high gives 48-unit buttons; without a tab the size is 32.
            float d = tab != null ? UnityEngine.Mathf.Clamp(tab.rect.height, 24f, 48f) : 32f;
            // The y offset is measured from the panel's top edge, matching the top-right anchor
            // below.
            float y = tab != null ? panel.InverseTransformPoint(tab.position).y - panel.rect.yMax : -60f;
            float gap = d + 4f;
            RectTransform bar = (RectTransform)sortBar.transform;
            bar.anchorMin = bar.anchorMax = new Vector2(1f, 1f);   // right edge
            bar.pivot = new Vector2(1f, 0.5f);
            // Three icons with 4 units between them: with d = 32, gap is 36 and the width is 104.
            bar.sizeDelta = new Vector2(2f * gap + d, d);
            bar.anchoredPosition = new Vector2(-22f, y);
            for (int i = 0; i < 3; i++)
            {
                RectTransform icon = (RectTransform)sortImages[i].transform;
                icon.anchorMin = icon.anchorMax = new Vector2(0f, 0.5f);
                icon.pivot = new Vector2(0f, 0.5f);
                icon.sizeDelta = new Vector2(d, d);
                // With d = 32 the icons sit at x = 0, 36 and 72.
                icon.anchoredPosition = new Vector2(i * gap, 0f);
                sortImages[i].color = (SortMode == i + 1) ? Color.white
                    : new Color(0.6f, 0.6f, 0.6f, 0.6f);
                // text label: centered above its icon (hidden until hover)
                if (sortLabels[i] != null)
                {
                    RectTransform lt = sortLabels[i].transform as RectTransform;
                    if (lt != null)
                    {
                        lt.anchorMin = lt.anchorMax = new Vector2(0.5f, 1f);
                        lt.pivot = new Vector2(0.5f, 0f);
                        lt.sizeDelta = new Vector2(120f, 16f);
                        lt.anchoredPosition = new Vector2(0f, 1f);   // 1 canvas px above the icon
                    }
                    var t = sortLabels[i].GetComponent<UnityEngine.UI.Graphic>();
                    if (t != null) t.color = (SortMode == i + 1) ? new Color(1f, 0.82f, 0.45f)
                        : new Color(0.85f, 0.78f, 0.65f, 0.8f);
                }
            }
        }

        /// <summary>Clones the vanilla recipe-name text element as a sort-icon label: children are
        /// removed, the text is set, font size fixed at 13, auto-sizing and word wrap turned off and
        /// the alignment centered where possible.</summary>
        private static GameObject MakeLabel(InventoryGui gui, Transform parent, string text)
        {
            Transform src = gui.m_recipeElementPrefab != null ? gui.m_recipeElementPrefab.transform.Find("name") : null;
            if (src == null) return null;
            var go = UnityEngine.Object.Instantiate(src.gameObject, parent, false);
            go.name = "VFP_SortLabel";
            go.SetActive(true);
            // the vanilla element's children (e.g. a shadow text) would render beside the label
            var kids = new List<GameObject>();
            // Children are collected first so the transform is not changed while it is being
            // iterated.
            foreach (Transform ch in go.transform) kids.Add(ch.gameObject);
            foreach (GameObject ch in kids) UnityEngine.Object.Destroy(ch);
            // Only the first component with a writable string "text" property is set up; the loop
            // then breaks.
            foreach (Component c in go.GetComponents<Component>())
            {
                if (c == null) continue;
                Type t = c.GetType();
                PropertyInfo p = t.GetProperty("text", typeof(string));
                if (p == null || !p.CanWrite) continue;
                p.SetValue(c, text, null);
                PropertyInfo pf = t.GetProperty("fontSize");
                if (pf != null && pf.CanWrite)
                {
                    // fontSize is float or int depending on the text component, so both are
                    // handled.
                    if (pf.PropertyType == typeof(float)) pf.SetValue(c, 13f, null);
                    else if (pf.PropertyType == typeof(int)) pf.SetValue(c, 13, null);
                }
                foreach (string flag in new[] { "enableAutoSizing", "resizeTextForBestFit" })
                {
                    PropertyInfo pbf = t.GetProperty(flag, typeof(bool));
                    if (pbf != null && pbf.CanWrite) pbf.SetValue(c, false, null);
                }
                PropertyInfo pw = t.GetProperty("enableWordWrapping", typeof(bool));
                if (pw != null && pw.CanWrite) pw.SetValue(c, false, null);
                PropertyInfo pa = t.GetProperty("alignment");
                if (pa != null && pa.CanWrite && pa.PropertyType.IsEnum)
                {
                    // use the first centered alignment the enum defines
                    foreach (string a in new[] { "Center", "MiddleCenter", "Bottom", "LowerCenter" })
                        if (Enum.IsDefined(pa.PropertyType, a)) { pa.SetValue(c, Enum.Parse(pa.PropertyType, a), null); break; }
                }
                break;
            }
            var g = go.GetComponent<UnityEngine.UI.Graphic>();
            if (g != null) g.raycastTarget = false;   // hover belongs to the icon button
            return go;
        }

        /// <summary>Vanilla item icon by prefab name; null if the prefab is missing.</summary>
        private static Sprite ItemIcon(string prefab)
        {
            try
            {
                GameObject pf = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(prefab) : null;
                ItemDrop id = pf != null ? pf.GetComponent<ItemDrop>() : null;
                return id != null ? id.m_itemData.GetIcon() : null;
            }
            catch (Exception) { return null; }
        }

        // embedded PNG icon from the assembly's resources
        private static Sprite LoadIcon(string id)
        {
            try
            {
                using (Stream s = typeof(RecipeGroups).Assembly.GetManifestResourceStream("VikingFoodPlus.Icons." + id + ".png"))
                {
                    if (s == null) return null;
                    byte[] data = new byte[s.Length];
                    // Stream.Read may return fewer bytes than asked, so reading repeats until the
                    // buffer is full or the stream ends.
                    for (int o = 0; o < data.Length;)
                    {
                        int n = s.Read(data, o, data.Length - o);
                        if (n <= 0) break;
                        o += n;
                    }
                    // The 2x2 size is only a starting value; LoadImage resizes the texture to the
                    // PNG.
                    var tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                    if (!ImageConversion.LoadImage(tex, data)) return null;
                    tex.name = "VFP_" + id;
                    return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                }
            }
            catch (Exception) { return null; }
        }

        private static void Place(GameObject element, int row, float space)
        {
            if (element == null) return;
            RectTransform rt = element.transform as RectTransform;
            // Rows stack downward from the top. Example: row 3 with space 32 sits at y = -96.
            if (rt != null) rt.anchoredPosition = new Vector2(0f, -row * space);
        }

        /// <summary>
        /// Expand/collapse bar: a vanilla recipe element with icon, durability, quality and
        /// selection marker hidden; the name child shows the group text in the accent colour.
        /// </summary>
        private static GameObject MakeHeader(InventoryGui gui, string text, int row, Action onClick)
        {
            // A header is an element under the list root but has no entry in avail, so clicking it
            // runs only the onClick given here.
            GameObject go = UnityEngine.Object.Instantiate(gui.m_recipeElementPrefab, gui.m_recipeListRoot);
            go.name = "VFP_RecipeGroupHeader";
            go.SetActive(true);
            Place(go, row, gui.m_recipeListSpace);

            Transform icon = go.transform.Find("icon");
            if (icon != null)
            {
                UnityEngine.UI.Image img = icon.GetComponent<UnityEngine.UI.Image>();
                if (img != null) img.enabled = false;
            }
            foreach (string hidden in new[] { "Durability", "QualityLevel", "selected" })
            {
                Transform t = go.transform.Find(hidden);
                if (t != null) t.gameObject.SetActive(false);
            }

            Transform nameT = go.transform.Find("name");
            if (nameT != null)
            {
                // the recipe name may be any text component — reflect its text property
                foreach (Component c in nameT.GetComponents<Component>())
                {
                    if (c == null) continue;
                    PropertyInfo pi = c.GetType().GetProperty("text", typeof(string));
                    if (pi != null && pi.CanWrite)
                    {
                        pi.SetValue(c, text, null);
                        break;
                    }
                }
                UnityEngine.UI.Graphic g = nameT.GetComponent<UnityEngine.UI.Graphic>();
                if (g != null) g.color = new Color(1f, 0.82f, 0.45f); // bright accent
            }

            Button btn = go.GetComponent<Button>();
            if (btn != null)
            {
                // Listeners the prefab carries are removed so that a click runs only the group
                // action.
                btn.onClick.RemoveAllListeners();
                btn.onClick.AddListener(() => onClick());
            }
            return go;
        }

        /// <summary>Re-run the panel update via the game's own private method.</summary>
        private static void Refresh(InventoryGui gui)
        {
            // Rebuilding the panel reruns UpdateRecipeList, whose Postfix rebuilds the groups with
            // the new open state or sort mode.
            try { if (UpdatePanel != null && gui != null) UpdatePanel.Invoke(gui, new object[] { false }); }
            catch (Exception) { /* cosmetic only */ }
        }

        private static readonly MethodInfo UpdatePanel =
            AccessTools.Method(typeof(InventoryGui), "UpdateCraftingPanel", new Type[] { typeof(bool) });

        [HarmonyPatch(typeof(InventoryGui), "UpdateRecipeList")]
        public static class Patch
        {
            /// <summary>
            /// Last update's headers are destroyed before Apply, so headers afterwards holds only
            /// this update's rows.
            /// </summary>
            public static void Postfix(InventoryGui __instance)
            {
                // drop the previous headers first (vanilla re-fills the pool every update)
                foreach (GameObject go in headers)
                    if (go != null) UnityEngine.Object.Destroy(go);
                headers.Clear();
                try { Apply(__instance); }
                catch (Exception) { /* fail safe to vanilla list */ }
            }
        }

        // While a locked row is selected and no real recipe is, the recipe panel shows the locked
        // item's title, marker, explanation and icon (view only, crafting stays vanilla).
        [HarmonyPatch(typeof(InventoryGui), "UpdateRecipe")]
        public static class LockedDetails
        {
            public static void Postfix(InventoryGui __instance)
            {
                // Nothing to do unless a locked row was clicked.
                if (LockedSel == null || lockedInfo == null || SelectedField == null) return;
                try
                {
                    var selObj = SelectedField.GetValue(__instance);
                    var rp = selObj != null ? selObj.GetType().GetProperty("Recipe") : null;
                    Recipe sel = rp != null ? rp.GetValue(selObj, null) as Recipe : null;
                    // Selecting a real recipe or leaving the craft tab ends the locked view for
                    // good; it returns only after another click.
                    if (sel != null || !__instance.InCraftTab()) { LockedSel = null; lockedInfo = null; return; }

                    // Entries shorter than 5 or 6 fall back to the secret texts. Index 2 is always
                    // read, so each entry needs at least three items. The title fallback checks
                    // only "[", not "$".
                    string title = CauldronFire.Loc(lockedInfo.Length > 4 ? lockedInfo[4] : "$vfp_secret_locked");
                    if (string.IsNullOrEmpty(title) || title.StartsWith("[")) title = "??? – Geheimrezept";
                    string hint = CauldronFire.Loc(lockedInfo[2]);
                    string text = CauldronFire.Loc(lockedInfo.Length > 5 ? lockedInfo[5] : "$vfp_secret_locked_desc");
                    if (string.IsNullOrEmpty(text) || text.StartsWith("[")) text = "Finde die passende Rezeptrolle, um dieses Geheimrezept zu lernen.";

                    SetText(NameField != null ? NameField.GetValue(__instance) : null, title);
                    SetText(DescField != null ? DescField.GetValue(__instance) : null,
                        "<color=#ffd27a>" + hint + "</color>\n\n" + text);
                    // The icon is replaced only when the entry has an index 3 and that prefab has
                    // an ItemDrop.
                    if (__instance.m_recipeIcon != null && lockedInfo.Length > 3
                        && ObjectDB.instance != null)
                    {
                        GameObject prefab = ObjectDB.instance.GetItemPrefab(lockedInfo[3]);
                        ItemDrop id = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
                        if (id != null)
                        {
                            __instance.m_recipeIcon.sprite = id.m_itemData.GetIcon();
                            __instance.m_recipeIcon.enabled = true;
                        }
                    }
                }
                catch (Exception) { /* view-only cosmetics */ }
            }
        }
    }
}
