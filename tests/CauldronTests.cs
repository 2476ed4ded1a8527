// Der Runenkessel im Spiel: eingebautes Feuer, Kochzeit und Dampf, Erweiterungen und Stufen, Kochofen, Saisongerichte.
using System.Collections;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace VikingFoodPlus.Tests
{
    public class CauldronTests
    {
        private static Player Me { get { return Player.m_localPlayer; } }

        private static void Give(Piece.Requirement[] resources)
        {
            // Adds each requirement's full m_amount on top of whatever the player already holds,
            // so repeated calls stack materials.
            foreach (Piece.Requirement r in resources) Me.GetInventory().AddItem(r.m_resItem.gameObject, r.m_amount);
        }

        private static Recipe Recipe(string item, string station = "VFP_RuneCauldron")
        {
            // Matches the item and the station by prefab name; First throws if no recipe pairs
            // them, which fails the test early.
            return ObjectDB.instance.m_recipes.First(r => r.m_item.name == item && r.m_craftingStation.name == station);
        }

        // Oeffnet das Kochfenster an der Station: die angebotenen Zeilen (Rezept, Zeile).
        private static (Recipe recipe, GameObject row)[] Rows(GameObject station)
        {
            Host.HadMaterials(Utils.GetPrefabName(station));
            // Opening the station fills InventoryGui's private m_availableRecipes, read here by
            // reflection; if that field is renamed, GetField returns null and GetValue throws.
            station.GetComponent<CraftingStation>().Interact(Me, false, false);
            var list = (IList)typeof(InventoryGui).GetField("m_availableRecipes", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(InventoryGui.instance);
            return list.Cast<InventoryGui.RecipeDataPair>().Select(p => (p.Recipe, p.InterfaceElement)).ToArray();
        }

        private static string[] Offered(GameObject station) { return Rows(station).Select(r => r.recipe.m_item.name).ToArray(); }

        // Waehlt das Rezept in der Liste (Klick auf die Zeile), drueckt Herstellen; gibt die Sekunden bis zum fertigen Gegenstand zurueck.
        private static float Craft(GameObject station, string item)
        {
            Give(Recipe(item, Utils.GetPrefabName(station)).m_resources);
            // Invoking the row button's onClick selects the recipe as a mouse click would, so the
            // craft press below uses it.
            Rows(station).First(r => r.recipe.m_item.name == item).row.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            string name = Host.Prefab(item).GetComponent<ItemDrop>().m_itemData.m_shared.m_name;
            int before = Me.GetInventory().CountItems(name);
            InventoryGui.instance.OnCraftPressed();
            int frames = 0;
            // Polls one frame at a time, for at most 2000 frames, until the item count changes; if
            // the item never comes the result is 40 s, which fails any range check on it.
            while (Me.GetInventory().CountItems(name) == before && frames < 2000) { Host.Frames(1); frames++; }
            // Each frame counts as 0.02 s, so a 5 s cook takes about 250 frames.
            return frames * 0.02f;
        }

        private static string LastMessage { get { return MessageHud.instance.m_messages.Last(); } }

        [Fact]
        public void BuiltInFireBurnsWoodAndGoesOut()
        {
            // The second argument names section, key and value split by |; here infinite fire is
            // off, so the fuel is used up.
            VikingFoodPlus plugin = Host.Load("English", "1 - General|CauldronFireInfinite|false");
            GameObject cauldron = Host.Place("VFP_RuneCauldron", 0f, 2f);
            Switch fire = cauldron.GetComponentInChildren<Switch>();
            CauldronFire burner = cauldron.GetComponentInChildren<CauldronFire>();
            Assert.StartsWith("Cauldron fire ( Fuel 3/10 )", fire.GetHoverText());

            // 16 frames of 1000 s make 16000 s, more than the 15000 s that three units last, so
            // the fuel reaches 0.
            Host.Frames(16, 1000f);      // 3 Einheiten zu je 5000 s
            Assert.StartsWith("Cauldron fire ( Fuel 0/10 )", fire.GetHoverText());
            Assert.All(burner.BurningObjects, o => Assert.False(o.activeSelf));
            Assert.False(fire.Interact(Me, false, false));
            Assert.Equal("Out of Wood", LastMessage);

            ItemDrop.ItemData wood = Me.GetInventory().AddItem(Host.Prefab("Wood"), 20);
            Assert.False(fire.UseItem(Me, Me.GetInventory().AddItem(Host.Prefab("Stone"), 1)));   // aus der Hotbar nur Holz
            Assert.True(fire.UseItem(Me, wood));
            Assert.Equal(19, Me.GetInventory().CountItems("$item_wood"));
            Assert.StartsWith("Cauldron fire ( Fuel 1/10 )", fire.GetHoverText());
            Assert.All(burner.BurningObjects, o => Assert.True(o.activeSelf));
            // Nine interacts take one wood each: the fuel goes from 1 to 10 and the 19 wood drop
            // to 10, so the tenth is refused.
            for (int i = 0; i < 9; i++) fire.Interact(Me, false, false);
            Assert.False(fire.Interact(Me, false, false));
            Assert.Equal("Can't add more", LastMessage);
            Assert.Equal(10, Me.GetInventory().CountItems("$item_wood"));

            // Bind returns the entry already bound for this section and key, so setting its Value
            // changes the live setting.
            plugin.Config.Bind("1 - General", "CauldronFireInfinite", true).Value = true;   // Standard, sofort wirksam
            // 60000 s later the fuel is still full and no wood was taken, so infinite fire neither
            // burns wood nor accepts it.
            Host.Frames(60, 1000f);
            Assert.False(fire.Interact(Me, false, false));
            Assert.Equal("Cauldron fire ( Fuel 10/10 )", fire.GetHoverText());
            Assert.Equal(10, Me.GetInventory().CountItems("$item_wood"));
        }

        [Fact]
        public void CookTimeAndSteamAtTheRuneCauldron()
        {
            Host.Load("English", "1 - General|CookTime|5");
            GameObject rune = Host.Place("VFP_RuneCauldron", 0f, 2f);
            GameObject steam = rune.transform.Find("VFP_CookSteam").gameObject;
            Assert.False(steam.activeSelf);
            // The window from 4.95 to 5.1 allows for the 0.02 s frame step around the configured 5
            // s.
            Assert.InRange(Craft(rune, "VFP_BerryMash"), 4.95f, 5.1f);
            Assert.True(steam.activeSelf);
            Assert.Equal(new Color(1f, 1f, 1f, 0.7f), steam.GetComponent<ParticleSystem>().main.startColor.color);
            // The steam is still on after 90 frames (1.8 s) and off after 110 frames (2.2 s).
            Host.Frames(90);
            Assert.True(steam.activeSelf);
            Host.Frames(20);
            Assert.False(steam.activeSelf);

            Host.Place("VFP_FermentBarrel", 3f, 2f);     // Stufe 2: gruener Dampf
            Craft(rune, "VFP_BerryMash");
            Assert.Equal(new Color(0.45f, 1f, 0.30f, 0.80f), steam.GetComponent<ParticleSystem>().main.startColor.color);

            // The vanilla cauldron does not follow the CookTime of 5: its craft ends in about 2 s.
            GameObject vanilla = Host.Place("piece_cauldron", 20f);
            Assert.InRange(Craft(vanilla, "QueensJam"), 1.95f, 2.1f);
        }

        [Fact]
        public void ExtensionsRaiseTheCauldronLevel()
        {
            Host.Load();
            GameObject rune = Host.Place("VFP_RuneCauldron", 0f);
            CraftingStation station = rune.GetComponent<CraftingStation>();
            Transform geo = rune.transform.Find("VFP_CustomGeometry");
            // A lone cauldron is level 1, and each extension placed near it raises the level by
            // one, up to 4 with the distillery.
            Assert.Equal(1, station.GetLevel());
            Assert.True(geo.Find("S1_Shell").gameObject.activeSelf);

            GameObject barrel = Host.Place("VFP_FermentBarrel", 3f);
            Assert.Equal(2, station.GetLevel());
            Assert.DoesNotContain("VFP_TickSud", Offered(rune));
            GameObject rack = Host.Place("VFP_RuneDryingRack", -3f);
            Assert.Equal(3, station.GetLevel());
            Assert.Contains("VFP_TickSud", Offered(rune));
            Assert.True(barrel.transform.Find("VFP_CustomGeometry/S3_Shell").gameObject.activeSelf);
            GameObject distillery = Host.Place("VFP_IceDistillery", 0f, 3f);
            Assert.Equal(4, station.GetLevel());

            foreach (GameObject go in new[] { rune, barrel, rack, distillery })
            {
                // Only children whose names start with S count as stage parts; at level 4, exactly
                // S4_Shell is active on each of the four pieces.
                Transform[] parts = go.transform.Find("VFP_CustomGeometry").Cast<Transform>().Where(t => t.name.StartsWith("S")).ToArray();
                Assert.All(parts, t => Assert.Equal(t.name == "S4_Shell", t.gameObject.activeSelf));
            }
        }

        [Fact]
        public void HeartyFlatbreadDoughIsBakedInTheOven()
        {
            Host.Load();
            GameObject rune = Host.Place("VFP_RuneCauldron", 0f);
            Host.Place("VFP_FermentBarrel", 3f);    // Fladenbrot braucht Stufe 2
            Craft(rune, "VFP_HeartyFlatbreadDough");
            Inventory inv = Me.GetInventory();
            Assert.Equal(2, inv.CountItems("$vfp_flatbreaddough"));

            CookingStation oven = Host.Place("piece_oven", -5f).GetComponent<CookingStation>();
            Assert.True(oven.UseItem(Me, inv.GetAllItems().First(i => i.m_shared.m_name == "$vfp_flatbreaddough")));
            Assert.False(oven.Interact(Me, false, false));     // noch nicht gar
            // 60 frames of 1 s each give the dough 60 s in the oven before it can be taken out.
            Host.Frames(60, 1f);
            Assert.True(oven.Interact(Me, false, false));
            Assert.Equal(1, inv.CountItems("$vfp_heartyflatbread"));
            Assert.Equal(1, inv.CountItems("$vfp_flatbreaddough"));
        }

        [Fact]
        public void SeasonalDishesOnlyInTheirSeason()
        {
            string[] dishes = { "VFP_MidsummerCake", "VFP_TurnipGhostSoup", "VFP_YuleRoast" };
            Host.Load("English", "5 - Seasonal|AlwaysAvailable|false");
            GameObject rune = Host.Place("VFP_RuneCauldron", 0f);
            Host.Place("VFP_FermentBarrel", 3f);    // Rübenbrühe braucht Stufe 2
            // With AlwaysAvailable false and before the test sets a season, none of the three
            // dishes is offered.
            Assert.Empty(Offered(rune).Intersect(dishes));
            string[] seasons = { "Midsummer", "Halloween", "Yule" };
            for (int i = 0; i < 3; i++)
            {
                // Setting the static ActiveSeason changes the offer at once, and each season
                // offers exactly its own dish and no other.
                SeasonalItemGroup.ActiveSeason = seasons[i];
                Assert.Equal(new[] { dishes[i] }, Offered(rune).Intersect(dishes));
            }

            Host.Load();                            // Standard: ganzjaehrig
            rune = Host.Place("VFP_RuneCauldron", 0f);
            Host.Place("VFP_FermentBarrel", 3f);
            // Sorting by name gives the array's order, so the check does not depend on the order
            // of the window's rows.
            Assert.Equal(dishes, Offered(rune).Intersect(dishes).OrderBy(d => d));
        }
    }
}
