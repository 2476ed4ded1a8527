/*
 * Drives the crafting menu at a station the way a player does and reads its recipe list back as
 * text. OpenAt places the station and any extensions, binds the local player to it and shows the
 * GUI. Rows, Text and Sections then turn the list children into ordered sections keyed by their
 * header text. The tests check the grouped headers and their counts, collapsing a group, the sort
 * bar, and the recipe panel view of a locked row, including how switching tabs clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace VikingFoodPlus.Tests
{
    public class RecipeGroupsTests
    {
        // Stellt die Station hin (mit den gegebenen Erweiterungen daneben), stellt den Spieler daran und oeffnet das Herstellmenue.
        private static InventoryGui OpenAt(string station, params string[] extensions)
        {
            // The station stands at x=2 and each extension at x=3 with z = 1, 2, 3, ..., so no two
            // objects share a spot.
            GameObject c = UnityEngine.Object.Instantiate(Host.Prefab(station), new Vector3(2f, 0f, 0f), Quaternion.identity);
            for (int i = 0; i < extensions.Length; i++)
                UnityEngine.Object.Instantiate(Host.Prefab(extensions[i]), new Vector3(3f, 0f, i + 1f), Quaternion.identity);
            Host.HadMaterials(station);
            Player.m_localPlayer.SetCraftingStation(c.GetComponent<CraftingStation>());
            InventoryGui.instance.Show();
            // One frame lets the GUI build its recipe list before any row is read.
            Host.Frames(1);
            return InventoryGui.instance;
        }

        // Die sichtbaren Zeilen der Liste von oben nach unten.
        private static List<Transform> Rows(InventoryGui gui)
        {
            // Sorting by anchored y, highest first, gives the on-screen top-to-bottom order
            // whatever the child order in the hierarchy.
            return gui.m_recipeListRoot.Cast<Transform>().Where(t => t != null && t.gameObject.activeSelf)
                .OrderByDescending(t => ((RectTransform)t).anchoredPosition.y).ToList();
        }

        /// <summary>
        /// Every row kind, header and locked rows included, must have a child "name" with a Text,
        /// or this throws.
        /// </summary>
        private static string Text(Transform row) { return row.Find("name").GetComponent<Text>().text; }
        private static void Click(Transform t) { t.GetComponent<Button>().onClick.Invoke(); }

        // Abschnitte: Kopfzeile und die Zeilen darunter ("???" fuer gesperrte).
        private static List<KeyValuePair<string, List<string>>> Sections(InventoryGui gui)
        {
            var s = new List<KeyValuePair<string, List<string>>>();
            foreach (Transform t in Rows(gui))
            {
                // A header opens a new section and every other row joins the last one, so the
                // topmost visible row must be a header; otherwise s[s.Count - 1] throws on the
                // empty list.
                if (t.name == "VFP_RecipeGroupHeader") s.Add(new KeyValuePair<string, List<string>>(Text(t), new List<string>()));
                else s[s.Count - 1].Value.Add(t.name == "VFP_LockedRow" ? "???" : Text(t));
            }
            return s;
        }

        [Fact]
        public void RuneCauldronListIsGroupedAndHeadersCollapse()
        {
            Host.Load("German");
            // This key unlocks exactly one victory feast, so that group reads (1/8) with one named
            // row followed by seven "???" rows.
            ZoneSystem.instance.SetGlobalKey("defeated_eikthyr");
            InventoryGui gui = OpenAt("VFP_RuneCauldron", "VFP_FermentBarrel", "VFP_RuneDryingRack", "VFP_IceDistillery");
            var s = Sections(gui);
            // The food and mead counts come from the rows themselves, so the header numbers must
            // equal the number of rows listed under them.
            int food = s[0].Value.Count, mead = s[4].Value.Count;
            Assert.Equal(new[] { "▼ Essen (" + food + ")", "▼ Geheimrezepte (0/7)", "▼ Siegesmähler (1/8)", "▼ Tierfutter (6)", "▼ Met (" + mead + ")" },
                s.Select(x => x.Key));
            Assert.True(food > 0 && mead > 0);
            Assert.Equal(Enumerable.Repeat("???", 7), s[1].Value);
            Assert.Equal(new[] { "Hirschkönigs-Braten" }.Concat(Enumerable.Repeat("???", 7)), s[2].Value);
            // The animal feed header carries a plain count of 6 with no fraction, and all six rows
            // are named, not "???".
            Assert.Equal(6, s[3].Value.Count(n => n != "???"));

            // Row 0 is the food header. Clicking it switches ▼ to ▶ and hides its rows, and a
            // second click brings back the same number of rows.
            Click(Rows(gui)[0]);
            s = Sections(gui);
            Assert.Equal("▶ Essen (" + food + ")", s[0].Key);
            Assert.Empty(s[0].Value);
            Click(Rows(gui)[0]);
            Assert.Equal(food, Sections(gui)[0].Value.Count);
        }

        [Fact]
        public void SortButtonsOrderDishesByHealthAndToggleOff()
        {
            Host.Load();
            InventoryGui gui = OpenAt("VFP_RuneCauldron");
            // Pairs each row of the first section with the health value of the recipe whose
            // localized item name equals the row text. It takes the rows after the first header
            // and stops at the next one.
            var pairs = Rows(gui).Skip(1).TakeWhile(t => t.name != "VFP_RecipeGroupHeader")
                .Select(t => new { Name = Text(t), Hp = ObjectDB.instance.m_recipes.First(r => r.m_item != null
                    && Localization.instance.Localize(r.m_item.m_itemData.m_shared.m_name) == Text(t)).m_item.m_itemData.m_shared.m_food }).ToList();
            Func<List<string>> foods = () => Sections(gui)[0].Value;
            List<string> vanilla = foods();
            GameObject button = gui.m_crafting.Find("VFP_SortBar/VFP_Sort1").gameObject;
            GameObject label = button.transform.Find("VFP_SortLabel").gameObject;

            // The label only shows while the pointer is over the button.
            PointerInput.Enter(button);
            Assert.True(label.activeSelf);
            Assert.Equal("Health", label.GetComponent<Text>().text);
            PointerInput.Exit(button);
            Assert.False(label.activeSelf);

            button.GetComponent<Button>().onClick.Invoke();
            // First click: health descending, with equal health ordered by name using ordinal
            // comparison. The second click returns to the unsorted order.
            Assert.Equal(pairs.OrderByDescending(p => p.Hp).ThenBy(p => p.Name, StringComparer.Ordinal).Select(p => p.Name), foods());
            Assert.NotEqual(vanilla, foods());
            button.GetComponent<Button>().onClick.Invoke();
            Assert.Equal(vanilla, foods());

            // SortButtons=RuneCauldron: am Valheim-Kessel keine Sortierleiste
            OpenAt("piece_cauldron");
            // The bar object stays on the GUI and is only deactivated, so Find still succeeds.
            Assert.False(gui.m_crafting.Find("VFP_SortBar").gameObject.activeSelf);
        }

        [Fact]
        public void LockedRowShowsItsLockInTheRecipePanelUntilARecipeIsChosen()
        {
            Host.Load();
            InventoryGui gui = OpenAt("VFP_RuneCauldron");
            Click(Rows(gui).First(t => t.name == "VFP_LockedRow"));
            // Three frames let the panel take over the locked row's view before it is read.
            Host.Frames(3);
            ItemDrop scroll = ObjectDB.instance.m_items.First(g => g.name.StartsWith("VFP_Scroll_")).GetComponent<ItemDrop>();
            // Substring(11) strips the 11-character "VFP_Scroll_" prefix, so
            // VFP_Scroll_GraveShroom gives the key $vfp_secret_graveshroom_hint.
            string hint = Localization.instance.Localize("$vfp_secret_" + scroll.name.Substring(11).ToLowerInvariant() + "_hint");
            Assert.Equal("??? – Secret recipe", gui.m_recipeName.text);
            Assert.Equal("<color=#ffd27a>" + hint + "</color>\n\nFind the matching recipe scroll to learn this secret recipe.", gui.m_recipeDecription.text);
            // The panel shows the scroll's own icon, the same sprite instance, and enables the
            // icon image.
            Assert.Same(scroll.m_itemData.GetIcon(), gui.m_recipeIcon.sprite);
            Assert.True(gui.m_recipeIcon.enabled);

            // Der Verbessern-Reiter beendet die Ansicht und verbirgt die Sortierleiste; im Herstellen-Reiter sind Gruppen und Leiste wieder da.
            GameObject bar = gui.m_crafting.Find("VFP_SortBar").gameObject;
            List<string> groups = Sections(gui).Select(x => x.Key).ToList();
            gui.m_tabUpgrade.onClick.Invoke();
            Assert.False(bar.activeSelf);
            // After leaving for the upgrade tab and coming back, the name stays empty, so the
            // locked-row view does not return by itself.
            Assert.Equal("", gui.m_recipeName.text);
            gui.m_tabCraft.onClick.Invoke();
            Assert.True(bar.activeSelf);
            Assert.Equal("", gui.m_recipeName.text);
            Assert.Equal(groups, Sections(gui).Select(x => x.Key));

            // Row 1 is the first dish under the first header; choosing it replaces the locked view
            // with that dish's name.
            Transform dish = Rows(gui)[1];
            Click(dish);
            Host.Frames(1);
            Assert.Equal(Text(dish), gui.m_recipeName.text);
        }
    }
}
