// Geheimrezepte: Sperre und Rolle, Truhenfund, Haendler, Untoten-Bonus, ohne Rollen - jeweils ueber das geladene Plugin.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace VikingFoodPlus.Tests
{
    public class SecretTests
    {
        private static Player P { get { return Player.m_localPlayer; } }

        /// <summary>
        /// Adds the item stack to the local player's inventory and returns the resulting item data
        /// so it can be used directly.
        /// </summary>
        private static ItemDrop.ItemData Give(string prefab, int amount = 1)
        {
            return P.GetInventory().AddItem(Host.Prefab(prefab), amount);
        }

        /// <summary>
        /// Last() throws if no message has been shown yet.
        /// </summary>
        private static string LastMessage { get { return MessageHud.instance.m_messages.Last(); } }

        private static T Spawn<T>(string prefab) where T : Component
        {
            // Everything spawns at the origin, so several spawns in one test overlap.
            return Object.Instantiate(Host.Prefab(prefab), Vector3.zero, Quaternion.identity).GetComponent<T>();
        }

        // Die Zeilen der Rezeptliste am Runenkessel (Gruppenkoepfe, Rezepte, "???").
        private static string[] CauldronRows()
        {
            // Each call places a fresh cauldron at the origin and reopens the GUI, so the rows
            // always reflect the current unlock state.
            Host.HadMaterials("VFP_RuneCauldron");
            P.SetCraftingStation(Spawn<CraftingStation>("VFP_RuneCauldron"));
            InventoryGui.instance.Show();
            Host.Frames(1);
            // Texts are trimmed, so locked rows read "???" here, while VictoryTests matches the
            // untrimmed "   ???".
            return InventoryGui.instance.m_recipeListRoot.Cast<Transform>().Where(t => t.gameObject.activeSelf)
                .Select(t => t.Find("name").GetComponent<Text>().text.Trim()).ToArray();
        }

        private static int Opened(Container chest)
        {
            // The interaction opens the chest and SetInUse(false) releases it again, so the same
            // chest can be opened on the next call.
            chest.Interact(P, false, false);
            chest.SetInUse(false);
            return chest.GetInventory().CountItems("$vfp_scroll_graveshroom");
        }

        [Fact]
        public void SecretStaysLockedUntilItsScrollIsRead()
        {
            Host.Load();
            // Der Spieler hat jede Zutat der Geheimgerichte im Inventar; ohne Rolle bleiben sie doch unbekannt.
            Recipe[] secrets = ObjectDB.instance.m_recipes.Where(r => r.m_item.name.StartsWith("VFP_Secret_")).ToArray();
            // Every ingredient of every secret dish goes into the inventory, so HaveRequirements
            // holds for all of them and only the missing scroll keeps them locked.
            foreach (Piece.Requirement q in secrets.SelectMany(r => r.m_resources)) Give(q.m_resItem.name, q.m_amount);
            Assert.All(secrets, r => Assert.True(P.HaveRequirements(r, false, 1)));
            string[] rows = CauldronRows();
            Assert.False(P.IsRecipeKnown("$vfp_secret_graveshroom"));
            Assert.Contains("▼ Secret recipes (0/7)", rows);
            // At least seven, because other locked groups in the list also show "???".
            Assert.True(rows.Count(r => r == "???") >= 7);
            Assert.DoesNotContain("Stuffed grave shroom", rows);

            // Reading a scroll it does not know yet consumes the scroll and learns the recipe.
            P.UseItem(P.GetInventory(), Give("VFP_Scroll_GraveShroom"), true);
            Assert.Equal("Secret recipe learned: Stuffed grave shroom", LastMessage);
            Assert.Equal(0, P.GetInventory().CountItems("$vfp_scroll_graveshroom"));
            rows = CauldronRows();
            Assert.Contains("▼ Secret recipes (1/7)", rows);
            Assert.Contains("Stuffed grave shroom", rows);

            P.UseItem(P.GetInventory(), Give("VFP_Scroll_GraveShroom"), true);
            Assert.Equal("You already know this recipe.", LastMessage);
            // Reading a scroll for a known recipe leaves it in the inventory, so the count stays
            // at 1.
            Assert.Equal(1, P.GetInventory().CountItems("$vfp_scroll_graveshroom"));
        }

        [Fact]
        public void CryptChestsHoldTheScrollAtScrollChanceOnlyOnce()
        {
            Host.Load("English", "4 - Secret Recipes|LogChests|true");
            Container crypt = Spawn<Container>("TreasureChest_forestcrypt");
            for (int i = 0; i < 3; i++) Opened(crypt);
            for (int i = 0; i < 2; i++) Opened(Spawn<Container>("piece_chest_wood"));
            // Each expects exactly one log line, although the crypt chest was opened three times
            // and two wood chests were opened.
            Assert.Single(Host.Log, l => l.Contains("Truhe (LogChests): TreasureChest_forestcrypt, passt VFP_Scroll_GraveShroom (Wurf "));
            Assert.Single(Host.Log, l => l.EndsWith("Truhe (LogChests): piece_chest_wood, passt nicht"));

            // 12 % von 600 Truhen sind 72; jede Truhe bleibt nach dem ersten Oeffnen, wie sie ist.
            int found = 0;
            for (int i = 0; i < 600; i++)
            {
                Container chest = Spawn<Container>("TreasureChest_forestcrypt");
                int first = Opened(chest);
                // A second opening must find the same number of scrolls as the first.
                Assert.Equal(first, Opened(chest));
                found += first;
            }
            // With about 72 expected, the range 40 to 110 allows for random spread without letting
            // the chance drift far.
            Assert.InRange(found, 40, 110);

            P.UseItem(P.GetInventory(), Give("VFP_Scroll_GraveShroom"), true);
            // Once the scroll has been read, none of 200 fresh crypt chests holds it.
            for (int i = 0; i < 200; i++) Assert.Equal(0, Opened(Spawn<Container>("TreasureChest_forestcrypt")));
        }

        [Fact]
        public void HaldorSellsScrollsAfterTheirBoss()
        {
            // ScrollPrice sets every scroll to 300. The empty SoldAfterBoss value puts the fried
            // egg scroll on sale before any boss key.
            Host.Load("English", "4 - Secret Recipes|ScrollPrice|300", "Secret - FulingFriedEgg|SoldAfterBoss|");
            Trader haldor = Spawn<Trader>("Haldor");
            System.Func<string[]> wares = () => haldor.GetAvailableItems().Select(t => t.m_prefab.name + ":" + t.m_price).ToArray();
            Assert.Contains("VFP_Scroll_FulingFriedEgg:300", wares());
            Assert.DoesNotContain(wares(), w => w.StartsWith("VFP_Scroll_GraveShroom"));

            ZoneSystem.instance.SetGlobalKey("defeated_gdking");
            // The gdking key adds the grave shroom scroll, but not the blood sausage scroll.
            Assert.Contains("VFP_Scroll_GraveShroom:300", wares());
            Assert.DoesNotContain(wares(), w => w.StartsWith("VFP_Scroll_BogBloodSausage"));

            // Der Schluessel des Fimbul-Siegesmahls gibt auch die Ymir-Rolle frei.
            ZoneSystem.instance.SetGlobalKey("defeated_frozenking");
            Assert.Contains("VFP_Scroll_YmirPancakeTower:300", wares());
        }

        [Fact]
        public void BloodSausageHitsOnlyUndeadHarder()
        {
            Host.Load();
            // Eating the sausage grants its effect, which only changes hits against undead.
            P.UseItem(P.GetInventory(), Give("VFP_Secret_BogBloodSausage"), true);
            Character draugr = Spawn<Character>("Draugr"), boar = Spawn<Character>("Boar");
            foreach (Character c in new[] { draugr, boar })
            {
                HitData hit = new HitData();
                hit.m_damage.m_slash = 5f;
                hit.SetAttacker(P);
                c.Damage(hit);
            }
            // From 5 slash, the draugr (100 health) loses 5.5, which is 10 % more, while the boar
            // (10 health) loses the plain 5.
            Assert.Equal(100f - 5.5f, draugr.GetHealth(), 3);
            Assert.Equal(10f - 5f, boar.GetHealth(), 3);
        }

        [Fact]
        public void WithoutNeedScrollSecretsUnlockLikeOtherRecipes()
        {
            // With NeedScroll=false, secrets are known without a scroll, all 7 count as learned,
            // no scroll items are registered, and Haldor sells none even after the boss key.
            Host.Load("English", "4 - Secret Recipes|NeedScroll|false");
            string[] rows = CauldronRows();
            Assert.True(P.IsRecipeKnown("$vfp_secret_graveshroom"));
            Assert.Contains("▼ Secret recipes (7/7)", rows);
            Assert.Contains("Stuffed grave shroom", rows);
            Assert.DoesNotContain(ObjectDB.instance.m_items, g => g.name.StartsWith("VFP_Scroll_"));
            ZoneSystem.instance.SetGlobalKey("defeated_gdking");
            Assert.DoesNotContain(Spawn<Trader>("Haldor").GetAvailableItems(), t => t.m_prefab.name.StartsWith("VFP_Scroll_"));
        }
    }
}
