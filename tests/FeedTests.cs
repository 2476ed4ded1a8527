/*
 * The helpers place an animal 2.5 m ahead of the player by default and add feed items named
 * VFP_Feed_ plus an id. Feed presses the item as from the hotbar and then runs 30 frames. Each
 * test reads the result from the animal's vfp_feeds ZDO string, its Tameable hover text and light,
 * its MonsterAI alert state, or the health left after a HitData. Frames count 0.02 s each unless a
 * step is given.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace VikingFoodPlus.Tests
{
    // Tierfutter: Fuettern aus der Hotbar, vom Boden, durch die KI, und die Wirkung jedes Futters.
    public class FeedTests
    {
        // Ein Tier der Welt, 2.5 m vor dem Spieler (im Blick) oder an pos.
        private static GameObject Place(string animal, float x = 0f, float z = 2.5f)
        {
            return Object.Instantiate(Host.Prefab(animal), new Vector3(x, 0f, z), Quaternion.identity);
        }

        private static ItemDrop.ItemData Give(string id, int amount = 1)
        {
            return Player.m_localPlayer.GetInventory().AddItem(Host.Prefab("VFP_Feed_" + id), amount);
        }

        // Hotbar-Taste mit dem Futter, waehrend der Spieler das Tier vor sich ansieht.
        private static void Feed(string id)
        {
            Player.m_localPlayer.UseItem(null, Give(id), false);
            Host.Frames(30);
        }

        /// <summary>
        /// Entries are split by ';', and each starts with the feed id and ':'. An animal never fed
        /// gives an empty string.
        /// </summary>
        private static string Zdo(GameObject animal) { return animal.GetComponent<ZNetView>().GetZDO().GetString("vfp_feeds", ""); }
        private static string LastMessage { get { return MessageHud.instance.m_messages.Last(); } }

        private static void Hit(GameObject target, Character attacker, float slash, float fire = 0f)
        {
            HitData hit = new HitData();
            hit.m_damage.m_slash = slash;
            hit.m_damage.m_fire = fire;
            hit.SetAttacker(attacker);
            target.GetComponent<Character>().Damage(hit);
        }

        [Fact]
        public void FeedingFromHotbarTakesOneAndShowsInZdoHoverAndGlow()
        {
            Host.Load("English", "6 - Animal Feed|Duration|60");
            Player p = Player.m_localPlayer;
            ItemDrop.ItemData herb = Give("TamingHerb", 3);
            p.UseItem(null, herb, false);
            Assert.Equal("Look at an animal to feed it.", LastMessage);
            GameObject deer = new GameObject("Deer");
            deer.AddComponent<ZNetView>();
            deer.AddComponent<Character>();
            deer.AddComponent<BoxCollider>().size = Vector3.one;
            deer.transform.position = new Vector3(0f, 0f, 2.5f);
            p.UseItem(null, herb, false);
            // The deer is a bare Character with no Tameable, so feeding is refused and all 3 herbs
            // remain.
            Assert.Equal("This animal does not eat animal feed.", LastMessage);
            Assert.Equal(3, herb.m_stack);
            Object.Destroy(deer);

            GameObject boar = Place("Boar");
            p.UseItem(null, herb, false);
            Host.Frames(30);
            // Exactly one herb is spent, and the player's own food list stays empty, so feeding
            // does not eat the item.
            Assert.Equal(2, herb.m_stack);
            Assert.Equal("Fed: Taming herb", LastMessage);
            Assert.Empty(p.GetFoods());
            Assert.StartsWith("TamingHerb:", Zdo(boar));
            // A Duration of 60 shows as 1:00 in the hover text.
            Assert.Contains("Taming herb</color> 1:00", boar.GetComponent<Tameable>().GetHoverText());
            Assert.True(boar.GetComponentInChildren<Light>().enabled);

            Feed("FreyaLure");
            Feed("FenrirBite");
            // The list now holds exactly these two, in feeding order, and no longer the herb
            // entry.
            Assert.Equal(new[] { "FreyaLure", "FenrirBite" }, Zdo(boar).Split(';').Select(e => e.Split(':')[0]));
            // 61 frames of 1 s pass the 60 s duration, so the feed leaves the hover text and the
            // glow goes off.
            Host.Frames(61, 1f);
            Assert.DoesNotContain("</color>", boar.GetComponent<Tameable>().GetHoverText());
            Assert.False(boar.GetComponentInChildren<Light>().enabled);
        }

        [Fact]
        public void FeedOnTheGroundIsEatenWithinAScan()
        {
            Host.Load();
            GameObject hen = Place("Hen", 6f, 6f);
            GameObject feed = Object.Instantiate(Host.Prefab("VFP_Feed_EmberShell"), new Vector3(6.5f, 0f, 6f), Quaternion.identity);
            // The hen stands 0.5 m from the feed, and 100 frames (2 s) are enough for a scan to
            // find and eat it.
            Host.Frames(100);
            Assert.StartsWith("EmberShell:", Zdo(hen));
            // This uses Unity's overloaded equality, which is true for a destroyed object.
            Assert.True(feed == null);
        }

        [Fact]
        public void AnimalAiEatingFeedFromItsConsumeListAppliesIt()
        {
            Host.Load();
            GameObject lox = Place("Lox", 6f, 6f);
            // With a 4 m consume range, the feed 3 m away is within reach.
            lox.GetComponent<MonsterAI>().m_consumeRange = 4f;
            GameObject feed = Object.Instantiate(Host.Prefab("VFP_Feed_ArmorGrain"), new Vector3(9f, 0f, 6f), Quaternion.identity);
            Host.Frames(12, 1f);
            Assert.StartsWith("ArmorGrain:", Zdo(lox));
            Assert.True(feed == null);
        }

        [Fact]
        public void TamingHerbTamesTwiceAsFastAndKeepsCalmUntilHit()
        {
            Host.Load();
            GameObject boar = Place("Boar");
            MonsterAI ai = boar.GetComponent<MonsterAI>();
            Host.Frames(5);
            // After 5 frames the boar has seen the player and is alerted; the herb calms it.
            Assert.True(ai.IsAlerted());
            Feed("TamingHerb");
            Assert.False(ai.IsAlerted());
            Tameable tameable = boar.GetComponent<Tameable>();
            float left = tameable.GetRemainingTime();
            Host.Frames(50);
            // 50 frames are 1 s and the timer drops by 2, twice the normal rate; the check uses 2
            // decimal places.
            Assert.Equal(left - 2f, tameable.GetRemainingTime(), 2);
            Hit(boar, Player.m_localPlayer, 1f);
            Host.Frames(5);
            // A hit of only 1 slash is enough to alert the boar again.
            Assert.True(ai.IsAlerted());
        }

        [Fact]
        public void FreyaLureRaisesPregnancyChanceAndShortensIt()
        {
            Host.Load();
            GameObject boar = Place("Boar");
            Feed("FreyaLure");
            Procreation procreation = boar.GetComponent<Procreation>();
            Assert.Equal(1f, procreation.m_pregnancyChance);
            Assert.Equal(30f, procreation.m_pregnancyDuration);
        }

        [Fact]
        public void NornBlessingGivesTheOffspringOneMoreStar()
        {
            Host.Load("English", "6 - Animal Feed|StarChance|1");
            GameObject lox = Place("Lox");
            Place("Lox", 0f, 5f);
            // The first lox is tamed and a second stands 2.5 m behind it; a StarChance of 1 makes
            // the extra star certain.
            lox.GetComponent<Tameable>().Tame();
            Feed("FreyaLure");
            Feed("NornBlessing");
            Host.Frames(90, 1f);
            // The offspring is the one level 2 character; Single fails if there is none or more
            // than one.
            Character young = Resources.FindObjectsOfTypeAll<Character>().Single(c => c.GetLevel() == 2);
            Assert.Contains("The Norns' blessing works: an offspring with one more star!", MessageHud.instance.m_messages);
            // Das Junge ist ein neues Tier seiner Art, ohne das Lockfutter des Elterntiers.
            Assert.Equal(Host.Prefab("Lox").GetComponent<Procreation>().m_pregnancyChance, young.GetComponent<Procreation>().m_pregnancyChance);
        }

        [Fact]
        public void FenrirBiteRaisesTheAnimalsDamage()
        {
            Host.Load();
            GameObject wolf = Place("Wolf");
            Feed("FenrirBite");
            GameObject lox = Place("Lox", 8f, 8f);
            Hit(lox, wolf.GetComponent<Character>(), 10f);
            // 987.5 is 12.5 below 1000, so the 10 slash was raised by a quarter if the lox starts
            // at 1000, a start the two tests below also fit.
            Assert.Equal(987.5f, lox.GetComponent<Character>().GetHealth(), 3);
        }

        [Fact]
        public void ArmorGrainLowersDamageTaken()
        {
            Host.Load();
            GameObject lox = Place("Lox");
            Feed("ArmorGrain");
            Hit(lox, Player.m_localPlayer, 100f);
            // 100 slash costing 75 means the grain takes off a quarter.
            Assert.Equal(925f, lox.GetComponent<Character>().GetHealth(), 3);
        }

        [Fact]
        public void EmberShellHalvesFireDamageAndHeals()
        {
            Host.Load();
            GameObject lox = Place("Lox");
            Feed("EmberShell");
            Character c = lox.GetComponent<Character>();
            Hit(lox, Player.m_localPlayer, 0f, 100f);
            // 100 fire costing 50 is the halving, and 300 frames (6 s) then heal 20.
            Assert.Equal(950f, c.GetHealth(), 3);
            Host.Frames(300);
            Assert.Equal(970f, c.GetHealth(), 3);
        }
    }
}
