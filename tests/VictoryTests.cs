/*
 * Covers victory feasts in play. A boss kill sets its global key, which unlocks the feast in the
 * rune cauldron list; the feast is then crafted, placed as a table piece with its trophy, and
 * eaten, and each boss effect is measured by the factor its tip names. Taken gives the damage of
 * one hit on a target reset to full health, Rows finds list rows by exact text, and the check
 * helper compares one measure without and with a boss effect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace VikingFoodPlus.Tests
{
    public class VictoryTests
    {
        private static Character Spawn(string prefab)
        {
            // All spawns share the spot (0, 0, 5).
            return UnityEngine.Object.Instantiate(Host.Prefab(prefab), new Vector3(0f, 0f, 5f), Quaternion.identity).GetComponent<Character>();
        }

        // Health the target loses from one hit of the attacker.
        private static float Taken(Character target, Character attacker, Action<HitData> damage)
        {
            // Resetting to max health first keeps the result from being capped by health already
            // lost.
            target.SetHealth(target.GetMaxHealth());
            HitData hit = new HitData();
            damage(hit);
            hit.SetAttacker(attacker);
            float before = target.GetHealth();
            target.Damage(hit);
            return before - target.GetHealth();
        }

        private static List<GameObject> Rows(InventoryGui gui, string text)
        {
            List<GameObject> rows = new List<GameObject>();
            foreach (Transform t in gui.m_recipeListRoot)
            {
                // Inactive or destroyed rows and rows without a "name" child are skipped.
                Transform name = t != null && t.gameObject.activeSelf ? t.Find("name") : null;
                if (name != null && name.GetComponent<Text>().text == text) { rows.Add(t.gameObject); }
            }
            return rows;
        }

        [Fact]
        public void FeastUnlocksWithItsBossIsCraftedPlacedAndEaten()
        {
            Host.Load("German");
            Player p = Player.m_localPlayer;
            InventoryGui gui = InventoryGui.instance;
            CraftingStation cauldron = Host.Place("VFP_RuneCauldron", 0f, 3f).GetComponent<CraftingStation>();
            Host.HadMaterials("VFP_RuneCauldron");
            cauldron.Interact(p, false, false);
            Assert.Single(Rows(gui, "▼ Siegesmähler (0/8)"));
            // Locked rows are indented, so their text is "   ???"; this counts them across all
            // groups.
            int locked = Rows(gui, "   ???").Count;
            Assert.Empty(Rows(gui, "Hirschkönigs-Braten"));
            // Die erste gesperrte Zeile unter der Kopfzeile zeigt die Trophaee ihres Bosses.
            float header = ((RectTransform)Rows(gui, "▼ Siegesmähler (0/8)").Single().transform).anchoredPosition.y;
            // Among the locked rows below the header, the highest one is the first row of the
            // group.
            Rows(gui, "   ???").Select(r => (RectTransform)r.transform).Where(r => r.anchoredPosition.y < header)
                .OrderByDescending(r => r.anchoredPosition.y).First().GetComponent<Button>().onClick.Invoke();
            Host.Frames(1);
            Sprite icon = Host.Prefab("TrophyEikthyr").GetComponent<ItemDrop>().m_itemData.GetIcon();
            Assert.NotNull(icon);
            Assert.Same(icon, gui.m_recipeIcon.sprite);

            // 1000 slash kills Eikthyr, which must set the defeated key.
            Taken(Spawn("Eikthyr"), p, h => h.m_damage.m_slash = 1000f);
            Assert.True(ZoneSystem.instance.GetGlobalKey("defeated_eikthyr"));
            cauldron.Interact(p, false, false);
            Assert.Single(Rows(gui, "▼ Siegesmähler (1/8)"));
            // The unlock turns exactly one locked row into the named feast.
            Assert.Equal(locked - 1, Rows(gui, "   ???").Count);
            Rows(gui, "Hirschkönigs-Braten").Single().GetComponent<Button>().onClick.Invoke();
            Recipe recipe = ObjectDB.instance.m_recipes.Single(r => r.m_item.name == "VFP_Victory_Eikthyr_Material");
            foreach (Piece.Requirement r in recipe.m_resources) { p.GetInventory().AddItem(r.m_resItem.gameObject, r.m_amount); }
            gui.OnCraftPressed();
            // 200 frames let the craft finish.
            Host.Frames(200);
            Assert.Equal(1, p.GetInventory().CountItems("$vfp_victory_eikthyr"));

            GameObject placed = Host.Place("VFP_Victory_Eikthyr_Piece", 0f, 2f, "_FeasterPieceTable");
            Assert.Equal(0, p.GetInventory().CountItems("$vfp_victory_eikthyr"));
            Transform trophy = placed.transform.Find("VFP_TrophyDecoration/Trophy");
            // The trophy decoration must sit above the placed feast.
            Assert.True(trophy != null && trophy.position.y > placed.transform.position.y);
            Feast feast = placed.GetComponentInChildren<Feast>();
            int hash = "SE_VFP_Victory_Eikthyr".GetStableHashCode();
            Assert.True(feast.Interact(p, false, false));
            Assert.Equal(1800f, p.GetSEMan().GetStatusEffect(hash).m_ttl);
            Host.Frames(1, 1510f);   // the food is gone, the effect still on
            Assert.True(feast.Interact(p, false, false));
            // Across both servings exactly one celebration message is shown.
            Assert.Single(MessageHud.instance.m_messages, "Ihr feiert den Sieg über Eikthyr!");
            // 1790 s after the second serving the effect is still on, and 20 s later (1810 s) it
            // is gone, so eating again restarted the 1800 s timer.
            Host.Frames(1, 1790f);
            Assert.NotNull(p.GetSEMan().GetStatusEffect(hash));
            Host.Frames(1, 20f);
            Assert.Null(p.GetSEMan().GetStatusEffect(hash));
        }

        [Fact]
        public void NoMessageWithShowMessageOff()
        {
            Host.Load("English", "7 - Victory Feasts|ShowMessage|false");
            GameObject placed = Host.Place("VFP_Victory_Moder_Piece", 0f, 2f, "_FeasterPieceTable");
            Assert.True(placed.GetComponentInChildren<Feast>().Interact(Player.m_localPlayer, false, false));
            // With ShowMessage off the effect is still granted; only the message is left out.
            Assert.NotNull(Player.m_localPlayer.GetSEMan().GetStatusEffect("SE_VFP_Victory_Moder".GetStableHashCode()));
            Assert.DoesNotContain(MessageHud.instance.m_messages, m => m.Contains("Moder"));
        }

        [Fact]
        public void EachEffectDoesWhatItsTipSays()
        {
            Host.Load();
            Player p = Player.m_localPlayer;
            // The high health keeps the 100-damage hits from killing the player during the
            // measurements.
            p.m_health = 10000f;
            ItemDrop.ItemData meat = p.GetInventory().AddItem(Host.Prefab("CookedMeat"), 1);
            p.UseItem(null, meat, true);
            Character lox = Spawn("Lox");
            // This Attack object only serves to read the attack stamina cost.
            Attack attack = new Attack();
            // Sets health to 100 and measures the gain over one 10 s frame.
            Func<float> regen = () => { p.SetHealth(100f); Host.Frames(1, 10f); return p.GetHealth() - 100f; };
            // Spends 40 stamina, then measures the regeneration over one 1 s frame.
            Func<float> staminaRegen = () => { p.UseStamina(40f); float s = p.GetStamina(); Host.Frames(1, 1f); return p.GetStamina() - s; };
            Func<string, float> from = foe => Taken(p, Spawn(foe), h => h.m_damage.m_slash = 100f);
            Func<float> hitLox = () => Taken(lox, p, h => h.m_damage.m_slash = 50f);
            Func<HitData.DamageType, float> element = t => Taken(p, null, h =>
            {
                if (t == HitData.DamageType.Poison) h.m_damage.m_poison = 100f;
                if (t == HitData.DamageType.Frost) h.m_damage.m_frost = 100f;
                if (t == HitData.DamageType.Fire) h.m_damage.m_fire = 100f;
            });
            // Landing at fall speed 14 from full health; the result is the fall damage taken.
            Func<float> fall = () => { p.SetHealth(p.GetMaxHealth()); p.Land(14f); return p.GetMaxHealth() - p.GetHealth(); };
            // Each measure alone and under the boss's effect: the factor the tip names.
            Action<string, Func<float>, float> check = (boss, measure, factor) =>
            {
                float without = measure();
                StatusEffect se = Host.Prefab("VFP_Victory_" + boss).GetComponent<ItemDrop>().m_itemData.m_shared.m_consumeStatusEffect;
                p.GetSEMan().AddStatusEffect(se, true);
                float with = measure();
                p.GetSEMan().RemoveStatusEffect(se.NameHash());
                // The tolerance is 0.01 in absolute terms. Removing the effect after each check
                // keeps the next measurement free of it.
                Assert.True(Math.Abs(with - without * factor) < 0.01f, boss + ": " + without + " -> " + with);
            };
            check("Eikthyr", p.GetRunSpeed, 1.1f);
            check("Elder", () => attack.GetAttackStamina(p, null), 0.85f);
            check("Bonemass", () => element(HitData.DamageType.Poison), 0.5f);
            check("Bonemass", regen, 1.25f);
            check("Moder", () => element(HitData.DamageType.Frost), 0.5f);
            check("Moder", fall, 0.5f);
            check("Yagluth", hitLox, 1.1f);
            // Queen raises carry weight from 300 to 400.
            check("Queen", p.GetMaxCarryWeight, 400f / 300f);
            check("Queen", () => from("Seeker"), 0.85f);
            // Boar damage stays the same, so Queen only reduces damage from seekers.
            check("Queen", () => from("Boar"), 1f);
            check("Fader", () => element(HitData.DamageType.Fire), 0.5f);
            check("Fimbul", () => element(HitData.DamageType.Frost), 0.5f);
            check("Fimbul", staminaRegen, 1.15f);
        }
    }
}
