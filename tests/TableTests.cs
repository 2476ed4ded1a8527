// Am Tisch: Gerichte, Festmahle, Einzelmets und Metfaesschen, wie ein Spieler sie isst, braut, gaeren laesst und trinkt.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace VikingFoodPlus.Tests
{
    public class TableTests
    {
        private static Player P { get { return Player.m_localPlayer; } }

        private static ItemDrop.ItemData Give(Humanoid who, string prefab, int amount = 1)
        {
            // Works for any humanoid, so a second player can be fed as well as the local player.
            return who.GetInventory().AddItem(Host.Prefab(prefab), amount);
        }

        /// <summary>
        /// Adds one item and uses it at once, which eats or drinks it.
        /// </summary>
        private static void Use(Humanoid who, string prefab) { who.UseItem(null, Give(who, prefab), true); }

        private static Player NewPlayer(Vector3 pos)
        {
            // Other players serve either as the fellow player near the drinker or as a control
            // that did not drink.
            return Object.Instantiate(Host.Prefab("Player"), pos, Quaternion.identity).GetComponent<Player>();
        }

        // Braut am Kessel ueber das Kochfenster: Zutaten ins Inventar, die Zeile mit dem Titel waehlen, Herstellen, fertig werden lassen.
        private static void Brew(GameObject cauldron, string item)
        {
            // Single requires exactly one recipe that produces the item.
            Recipe recipe = ObjectDB.instance.m_recipes.Single(r => r.m_item != null && r.m_item.name == item);
            foreach (Piece.Requirement r in recipe.m_resources) { Give(P, r.m_resItem.name, r.m_amount); }
            Assert.True(cauldron.GetComponent<CraftingStation>().Interact(P, false, false));
            string title = Localization.instance.Localize(recipe.m_item.m_itemData.m_shared.m_name);
            // Single also fails if a header or another row carries the same title text.
            InventoryGui.instance.m_recipeListRoot.Cast<Transform>().Single(t => t.Find("name").GetComponent<UnityEngine.UI.Text>().text == title)
                .GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            InventoryGui.instance.OnCraftPressed();
            // 150 frames give the craft time to finish before the result is checked.
            Host.Frames(150);
        }

        private static List<GameObject> Live(string prefab)
        {
            // FindObjectsOfTypeAll also returns inactive objects and assets; only active clones in
            // the scene count.
            return Resources.FindObjectsOfTypeAll<GameObject>().Where(g => g.activeInHierarchy && g.name == prefab + "(Clone)").ToList();
        }

        /// <summary>
        /// Status effects are looked up by the stable hash of their name; the result is null when
        /// the effect is absent.
        /// </summary>
        private static StatusEffect Effect(Character c, string name) { return c.GetSEMan().GetStatusEffect(name.GetStableHashCode()); }

        /// <summary>
        /// The hit has no attacker, so only defence effects of the target apply; the result is the
        /// health lost.
        /// </summary>
        private static float Hit(Character c, float blunt, float frost = 0f)
        {
            float before = c.GetHealth();
            HitData hit = new HitData();
            hit.m_damage.m_blunt = blunt;
            hit.m_damage.m_frost = frost;
            c.Damage(hit);
            return before - c.GetHealth();
        }

        private static float Attack(Player who, Character target)
        {
            float before = target.GetHealth();
            // The attack must start, and the damage is read right after StartAttack returns.
            Assert.True(who.StartAttack(target, false));
            return before - target.GetHealth();
        }

        [Fact]
        public void EatingADishGivesItsValuesAndItsBuff()
        {
            Host.Load();
            Use(P, "VFP_RoyalMistRagout");
            Use(P, "VFP_FrostFishRoast");
            // The leading 25 and 50 are the base values; the other terms come from the two dishes.
            Assert.Equal(25f + 30f + 71f, P.GetMaxHealth());
            Assert.Equal(50f + 15f + 24f, P.GetMaxStamina());
            Assert.Equal(85f, P.GetMaxEitr());
            // Food durations appear in eating order.
            Assert.Equal(new[] { 1800f, 1500f }, P.GetFoods().Select(f => f.m_time));
            Assert.NotEmpty(Live("sfx_eat"));
            Assert.Equal(600f, Effect(P, "SE_VFP_FrostFishRoast").m_ttl);
            // 20 frost damage costs only 15 health while the roast's buff lasts, which is 25 %
            // less.
            Assert.Equal(15f, Hit(P, 0f, 20f), 3);
            // 61 frames of 10 s make 610 s, which is past the buff's 600 s, so the next hit takes
            // the full 20.
            Host.Frames(61, 10f);
            Assert.Null(Effect(P, "SE_VFP_FrostFishRoast"));
            Assert.Equal(20f, Hit(P, 0f, 20f), 3);
        }

        [Fact]
        public void AFeastPlacedWithTheServingTrayServesItsDish()
        {
            Host.Load();
            GameObject feast = Host.Place("VFP_FeastBog_Piece", 3f, 0f, "_FeasterPieceTable");
            Assert.NotNull(feast);
            // Placing the feast with the serving tray leaves no feast item in the inventory.
            Assert.Equal(0, P.GetInventory().CountItems("$vfp_feastbog"));
            Player guest = NewPlayer(new Vector3(4f, 0f, 1f));
            // Both the player who placed the feast and another player can eat from it; each gets
            // exactly one food with the listed values.
            foreach (Player eater in new[] { P, guest })
            {
                Assert.True(feast.GetComponentInChildren<Feast>().Interact(eater, false, false));
                Player.Food food = eater.GetFoods().Single();
                Assert.Equal("$vfp_feastbog", food.m_name);
                Assert.Equal(new[] { 40f, 30f, 0f, 3f }, new[] { food.m_health, food.m_stamina, food.m_eitr, food.m_item.m_shared.m_foodRegen });
            }
        }

        [Fact]
        public void ASingleMeadIsBrewedFermentedTappedAndDrunk()
        {
            Host.Load("German");
            GameObject kettle = Host.Place("piece_MeadCauldron", 2f);
            Brew(kettle, "VFP_MeadBase_Fisher");
            Assert.Equal(1, P.GetInventory().CountItems("$vfp_meadbase_fisher"));

            // Gaerfass ohne Dach
            Fermenter barrel = Host.Place("VFP_FermentBarrel", 6f).GetComponent<Fermenter>();
            Assert.True(barrel.AddItem(P, P.GetInventory().GetAllItems().Single(i => i.m_shared.m_name == "$vfp_meadbase_fisher")));
            Host.Frames(1, 10f);
            // 10 s in, 39:50 remain, so fermenting takes 40 minutes (2400 s). The following 24
            // frames of 100 s bring the total to 2410 s.
            Assert.Contains("Fertig in: <color=orange>39:50</color>", barrel.GetHoverText());
            Host.Frames(24, 100f);
            Assert.True(barrel.Interact(P, false, false));
            // Tapping one base yields six meads.
            Assert.Equal(6, Live("VFP_Mead_Fisher").Count);

            // Vanilla-Fermenter: ohne Dach ungeschuetzt, mit Dach gaert er
            Fermenter vanilla = Host.Place("fermenter", -6f).GetComponent<Fermenter>();
            Assert.True(vanilla.AddItem(P, Give(P, "VFP_MeadBase_Fisher")));
            // 25 frames of 100 s run past the 2400 s fermenting time, yet the unroofed vanilla
            // fermenter shows itself as unprotected and cannot be tapped.
            Host.Frames(25, 100f);
            Assert.Contains("Ungeschützt", vanilla.GetHoverText());
            Assert.False(vanilla.Interact(P, false, false));
            // A workbench placed 2.5 above the fermenter gives it a roof.
            Object.Instantiate(Host.Prefab("piece_workbench"), new Vector3(-6f, 2.5f, 0f), Quaternion.identity);
            Host.Frames(25, 100f);
            Assert.True(vanilla.Interact(P, false, false));
            Assert.Equal(12, Live("VFP_Mead_Fisher").Count);

            Assert.True(P.Pickup(Live("VFP_Mead_Fisher")[0]));
            P.UseItem(null, P.GetInventory().GetAllItems().Single(i => i.m_shared.m_name == "$vfp_mead_fisher"), true);
            // Drinking uses the mead's own sound, not the eating sound.
            Assert.Equal(600f, Effect(P, "SE_VFP_Drink_Fisher").m_ttl);
            Assert.NotEmpty(Live("sfx_VFP_Drink1"));
            Assert.Empty(Live("sfx_eat"));
        }

        private static int Bites()
        {
            // Even slots hold floats and odd slots hold fish, so GetComponent<FishingFloat>() is
            // null for the fish and they drop out of the count.
            GameObject[] made = new GameObject[400];
            for (int i = 0; i < 200; i++)
            {
                // Pairs stand 20 units apart, and each fish sits 1 unit to the right of its float.
                Vector3 pos = new Vector3(100f + 20f * i, 0f, 100f);
                made[2 * i] = Object.Instantiate(Host.Prefab("fishingfloat"), pos, Quaternion.identity);
                made[2 * i].GetComponent<FishingFloat>().Setup(P, "FishingBait");
                made[2 * i + 1] = Object.Instantiate(Host.Prefab("Fish1"), pos + Vector3.right, Quaternion.identity);
            }
            // One frame of 1.5 s gives every float its chance to get a bite.
            Host.Frames(1, 1.5f);
            int bites = made.Count(g => g.GetComponent<FishingFloat>() != null && g.GetComponent<FishingFloat>().GetCatch() != null);
            foreach (GameObject g in made) { Object.Destroy(g); }
            return bites;
        }

        private static int Picked()
        {
            for (int i = 0; i < 300; i++)
            {
                // Bushes stand 3 units apart; each is picked once and destroyed, so only the
                // dropped raspberries remain.
                GameObject bush = Object.Instantiate(Host.Prefab("RaspberryBush"), new Vector3(3f * i, 0f, -50f), Quaternion.identity);
                Assert.True(bush.GetComponent<Pickable>().Interact(P, false, false));
                Object.Destroy(bush);
            }
            List<GameObject> berries = Live("Raspberry");
            berries.ForEach(Object.Destroy);
            return berries.Count;
        }

        [Fact]
        public void FisherAndGardenerMeadsAddToTheirChances()
        {
            Host.Load();
            int bites = Bites(), picked = Picked();
            Use(P, "VFP_Mead_Fisher");
            Use(P, "VFP_Mead_Gardener");
            int bitesWith = Bites(), pickedWith = Picked();
            // Anbiss 10 %, mit Fischerbraeu 10 % + 90 % * 25 %; 300 Buesche, 20 % Extra-Ernte
            Assert.InRange(bites, 8, 35);
            // 10 % + 90 % × 25 % = 32.5 % of 200 floats is 65 expected bites; without the mead, 10
            // % is 20.
            Assert.InRange(bitesWith, 45, 85);
            Assert.Equal(300, picked);
            // 300 bushes plus 20 % extra harvest gives 360 expected berries.
            Assert.InRange(pickedWith, 330, 390);
        }

        [Fact]
        public void CookHunterAndGaldrMeadsDoWhatTheirTipsSay()
        {
            Host.Load();
            Player other = NewPlayer(new Vector3(30f, 0f, 0f));
            Use(P, "VFP_Mead_Cook");
            Use(P, "VFP_BoarHerbRoast");
            Use(other, "VFP_BoarHerbRoast");
            Host.Frames(110, 1f);
            // In 110 s the other player's roast lost 110 s, so it started at 1200. The cook mead
            // drinker lost only 100 s, so food runs down at 1/1.1 of the normal rate.
            Assert.Equal(1090f, other.GetFoods()[0].m_time, 1);
            Assert.Equal(1100f, P.GetFoods()[0].m_time, 1);

            P.SetAttackDraw(true);
            Host.Frames(20);
            // After 20 frames the draw stands at 0.4 without the hunter mead and at 0.44 with it,
            // a tenth faster.
            Assert.Equal(0.4f, P.GetAttackDrawPercentage(), 3);
            P.SetAttackDraw(false);
            Use(P, "VFP_Mead_Hunter");
            P.SetAttackDraw(true);
            Host.Frames(20);
            Assert.Equal(0.44f, P.GetAttackDrawPercentage(), 3);
            P.SetAttackDraw(false);

            Use(P, "MushroomMagecap");
            P.EquipItem(Give(P, "StaffFireball"));
            Host.Frames(20, 1f);
            // The magecap gives eitr, and 20 s of regeneration bring it to 25; one fireball leaves
            // 5, so a cast costs 20.
            Assert.Equal(25f, P.GetEitr());
            Assert.True(P.StartAttack(null, false));
            Assert.Equal(5f, P.GetEitr(), 3);
            Use(P, "VFP_Mead_Galdr");
            Host.Frames(20, 1f);
            Assert.True(P.StartAttack(null, false));
            // With galdr, 7 is left instead of 5; if eitr had refilled to 25, the cast cost fell
            // from 20 to 18.
            Assert.Equal(7f, P.GetEitr(), 3);
        }

        [Fact]
        public void BogAndHelmsmanMeadsDoWhatTheirTipsSay()
        {
            Host.Load();
            // Setting the wet flag makes the wet effect appear within two frames; the bog mead
            // removes it within 50.
            EnvMan.instance.m_isWet = true;
            Host.Frames(2);
            Assert.NotNull(Effect(P, "Wet"));
            Use(P, "VFP_Mead_Bog");
            Host.Frames(50);
            Assert.Null(Effect(P, "Wet"));

            // Seitenwind: das Schiff faehrt nach +z, der Wind blaest nach +x
            EnvMan.instance.m_windDir = Vector3.right;
            Ship ship = Object.Instantiate(Host.Prefab("Karve"), new Vector3(0f, 0f, 20f), Quaternion.identity).GetComponent<Ship>();
            Player other = NewPlayer(new Vector3(0f, 0.5f, 20f));
            // Measures how far the ship moves along z in 10 frames of 1 s.
            System.Func<float> sail = () => { float z = ship.transform.position.z; Host.Frames(10, 1f); return ship.transform.position.z - z; };
            P.SetControlledShip(ship);
            float plain = sail();
            Use(P, "VFP_Mead_Helmsman");
            Assert.Equal(1.2f, sail() / plain, 3);
            P.SetControlledShip(null);
            other.SetControlledShip(ship);
            // The boost only applies while the drinker steers; with the other player at the helm
            // the ratio is back to 1.
            Assert.Equal(1f, sail() / plain, 3);
        }

        [Fact]
        public void ShieldbrothersAndBattlecryWorkWithAFellowPlayerNear()
        {
            Host.Load();
            Character lox = Object.Instantiate(Host.Prefab("Lox"), new Vector3(0f, 0f, 2f), Quaternion.identity).GetComponent<Character>();
            P.EquipItem(Give(P, "Club"));
            Use(P, "VFP_Keg_Shieldbrothers");
            Use(P, "VFP_Keg_Battlecry");
            // Alone, both kegs do nothing: the full 10 damage is taken and the club deals 20.
            Assert.Equal(10f, Hit(P, 10f), 3);
            Assert.Equal(20f, Attack(P, lox), 3);
            Player ally = NewPlayer(new Vector3(5f, 0f, 0f));
            // With one fellow player 5 units away: 5 % less damage taken (9.5) and 5 % more dealt
            // (21).
            Assert.Equal(9.5f, Hit(P, 10f), 3);
            Assert.Equal(21f, Attack(P, lox), 3);
            // Mit drei Spielern beim Trinken: GroupBonus (0.05) staerker
            NewPlayer(new Vector3(0f, 0f, -5f));
            Use(ally, "VFP_Keg_Shieldbrothers");
            // Each nearby player adds the 0.05 bonus, so the ally, who has two other players near,
            // takes 10 % less.
            Assert.Equal(9f, Hit(ally, 10f), 3);
        }

        [Fact]
        public void SkaldRowerAndRestingKegsDoWhatTheirTipsSay()
        {
            Host.Load();
            Player other = NewPlayer(new Vector3(1f, 0f, 0f));
            Character lox = Object.Instantiate(Host.Prefab("Lox"), new Vector3(0f, 0f, 2f), Quaternion.identity).GetComponent<Character>();
            Use(P, "VFP_Keg_Skald");
            foreach (Player p in new[] { P, other })
            {
                p.EquipItem(Give(p, "Club"));
                Attack(p, lox);
            }
            // The skald keg raises skill gain from a hit by 10 %; the other player, who did not
            // drink, gains the plain 1.
            Assert.Equal(1.1f, P.GetComponent<Skills>().GetSkill(Skills.SkillType.Clubs).m_accumulator, 3);
            Assert.Equal(1f, other.GetComponent<Skills>().GetSkill(Skills.SkillType.Clubs).m_accumulator, 3);

            // Rudern mit Rueckenwind: +3 % je Spieler an Bord, hoechstens +12 %
            Ship ship = Object.Instantiate(Host.Prefab("Karve"), new Vector3(0f, 0f, 30f), Quaternion.identity).GetComponent<Ship>();
            System.Func<float> sail = () => { float z = ship.transform.position.z; Host.Frames(10, 1f); return ship.transform.position.z - z; };
            P.transform.position = new Vector3(0f, 0.5f, 30f);
            P.SetControlledShip(ship);
            float plain = sail();
            Use(P, "VFP_Keg_Rower");
            // One rower on board gives +3 %.
            Assert.Equal(1.03f, sail() / plain, 3);
            for (int i = 0; i < 4; i++) { Use(NewPlayer(ship.transform.position + new Vector3(0.5f, 0.5f, i - 2f)), "VFP_Keg_Rower"); }
            // With five rowers on board, 5 × 3 % = 15 % is capped at +12 %.
            Assert.Equal(1.12f, sail() / plain, 3);

            // Rast am Kesselfeuer: jedes der zwei Faesschen gibt RestBonus 0.5, ausgeruht nach gut 10 s, ohne nach 20 s
            P.SetControlledShip(null);
            Host.Place("VFP_RuneCauldron", 0f, -40f);
            P.transform.position = new Vector3(1.5f, 0f, -40f);
            other.transform.position = new Vector3(-1.5f, 0f, -40f);
            // 18 frames of 0.5 s are 9 s; 6 more make 12 s, when the drinker is rested.
            Host.Frames(18, 0.5f);
            Assert.Null(Effect(P, "Rested"));
            Host.Frames(6, 0.5f);
            Assert.NotNull(Effect(P, "Rested"));
            // The other player drank no keg and is only rested after 22 s.
            Assert.Null(Effect(other, "Rested"));
            Host.Frames(20, 0.5f);
            Assert.NotNull(Effect(other, "Rested"));
        }

        [Fact]
        public void AThirdDrinkEndsTheOneThatHasRunLongest()
        {
            Host.Load();
            Use(P, "VFP_Mead_Fisher");
            Host.Frames(5);
            Use(P, "VFP_Mead_Cook");
            Host.Frames(5);
            Use(P, "VFP_Mead_Hunter");
            Host.Frames(2);
            // Fisher was drunk first, so the third drink ends it while the two later drinks stay.
            Assert.Null(Effect(P, "SE_VFP_Drink_Fisher"));
            Assert.NotNull(Effect(P, "SE_VFP_Drink_Cook"));
            Assert.NotNull(Effect(P, "SE_VFP_Drink_Hunter"));
        }

        [Fact]
        public void AKegBaseFermentsInTheBarrelOnlyAndTheKegServesItsDrink()
        {
            Host.Load();
            GameObject cauldron = Host.Place("VFP_RuneCauldron", 0f, 3f);
            Fermenter barrel = Host.Place("VFP_FermentBarrel", 4f, 3f).GetComponent<Fermenter>();
            Fermenter vanilla = Host.Place("fermenter", -4f, 3f).GetComponent<Fermenter>();
            // The station level must be 2 before brewing the keg base.
            Assert.Equal(2, cauldron.GetComponent<CraftingStation>().GetLevel());
            Brew(cauldron, "VFP_KegBase_Rower");
            ItemDrop.ItemData kegBase = P.GetInventory().GetAllItems().Single(i => i.m_shared.m_name == "$vfp_kegbase_rower");
            // The vanilla fermenter refuses the keg base; only the barrel takes it.
            Assert.False(vanilla.AddItem(P, kegBase));
            Assert.True(barrel.AddItem(P, kegBase));
            Host.Frames(25, 100f);
            Assert.True(barrel.Interact(P, false, false));
            // The barrel yields exactly one keg material, which must be picked up before the keg
            // can be placed.
            Assert.True(P.Pickup(Live("VFP_Keg_Rower_Material").Single()));

            GameObject keg = Host.Place("VFP_Keg_Rower_Piece", 0f, -3f, "_FeasterPieceTable");
            Assert.NotNull(keg);
            Assert.Equal(0, P.GetInventory().CountItems("$vfp_keg_rower"));
            Assert.True(keg.GetComponentInChildren<Feast>().Interact(P, false, false));
            Assert.Equal(1200f, Effect(P, "SE_VFP_Drink_Rower").m_ttl);
            // The keg gives a 1200 s drink effect and no food entry.
            Assert.Empty(P.GetFoods());
        }
    }
}
