/*
 * Holds the mod's content as static spec tables, plus starting values for tunable settings. The
 * tables cover taming feeds, drink buffs with their colours, secret recipes with their loot and
 * trade sources, and boss victory feasts. They also cover plain dishes with descriptions, extra
 * buffs and holiday seasons, shared feasts and language fallbacks. The tables are tied together by
 * matching strings: drink Keys to DrinkColors and KegColors, Foods Ids to Descriptions, Buffs,
 * Seasons and DishModels, Victories Boss names to TrophyDefaults, and BossKey values between
 * Secrets and Victories. Ingredients are comma-separated "Prefab:count" strings, and
 * ScrollToSecret, LootTable, TradeTable and VictoryByEatItem start empty.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace VikingFoodPlus
{
    public partial class VikingFoodPlus : BaseUnityPlugin
    {
        // Which animals may eat these herbs
        internal static readonly string[] FeedAnimals = { "Boar", "Wolf", "Lox", "Asksvin", "Hen" };

        // Taming feeds: each herb has its own text and color
        /// <summary>
        /// Ingredient strings list "Prefab:count" pairs separated by commas, with no spaces. Min
        /// runs from 1 to 3 across these entries.
        /// </summary>
        internal static readonly FeedSpec[] Feeds = new[]
        {
            new FeedSpec("TamingHerb","Zähmkraut","Taming herb",1,"Dandelion:4,Raspberry:4,Honey:1",
                new Color(0.7f,1f,0.25f),1.4f,"#B8FF4D",
                "Die Wiese duftet. Das Tier wird weich.","Smells like the Meadows. The beast softens."),
            new FeedSpec("FreyaLure","Freyas Lockfutter","Freya's lure",1,"Blueberries:4,Carrot:3,MushroomYellow:2",
                new Color(1f,0.45f,0.7f),1.5f,"#FF7AB8",
                "Freya schaut weg. Die Tiere nicht.","Freya looks away. The animals don't."),
            new FeedSpec("NornBlessing","Nornensegen","Norns' blessing",2,"Turnip:3,Thistle:3,Guck:1",
                new Color(0.05f,0.4f,0.12f),2.4f,"#3FA34D",
                "Die Nornen weben mit. Manchmal einen Stern mehr.","The Norns weave along. Sometimes one star more."),
            new FeedSpec("FenrirBite","Fenrirs Biss","Fenrir's bite",2,"WolfMeat:2,Onion:1,WolfClaw:1",
                new Color(0.55f,0.8f,1f),1.5f,"#8CCBFF",
                "Riecht nach Wolf. Beißt auch so.","Smells like wolf. Bites like one too."),
            new FeedSpec("ArmorGrain","Panzerkorn","Armor grain",2,"Barley:6,Flax:3,Cloudberry:3",
                new Color(1f,0.8f,0.3f),1.4f,"#FFCC4D",
                "Hart wie die Ebene. Zäh wie ein Lox.","Hard as the Plains. Tough as a lox."),
            new FeedSpec("EmberShell","Glutpanzer","Ember shell",3,"Vineberry:4,MushroomSmokePuff:3,ProustitePowder:1",
                new Color(1f,0.35f,0.1f),1.6f,"#FF7A33",
                "Warm von innen. Die Glut kann kommen.","Warm inside. Let the embers come."),
        };

        // Drink buffs: the name says what the horn does for you,
        // the info line says exactly what it changes.
        /// <summary>
        /// Strength is the fraction that the Tip text states by hand, so Cook's 0.10 appears as "10
        /// %". Rower's 0.03 is per player: four players reach RowerMax 0.12, the "max +12%" of its
        /// tip. Every personal Key also appears in DrinkColors, and every group Key appears in
        /// KegColors.
        /// </summary>
        private static readonly DrinkSpec[] Drinks = new[]
        {
            // Personal brews - you alone
            new DrinkSpec("Fisher", false, "Fischerbräu", "Fisher's brew", "Riecht nach Köder. Die Fische mögen das.", "Smells of bait. The fish like that.",
                "Anglerglück", "Angler's luck", "Fische beißen schneller an.", "Fish bite more readily.", "Honey:10,FishRaw:3,FishingBait:10,Dandelion:5", 0.25f),
            new DrinkSpec("Cook", false, "Kochmeister-Bräu", "Master cook's brew", "Ein Schluck, und jedes Mahl sättigt länger.", "One sip, and every meal lasts longer.",
                "Feinschmecker", "Gourmet", "Gegessene Gerichte halten 10 % länger.", "Eaten food lasts 10% longer.", "Honey:10,MushroomYellow:6,Carrot:6,Thistle:4", 0.10f),
            new DrinkSpec("Hunter", false, "Jägerbräu", "Hunter's brew", "Ruhige Hand, schneller Pfeil.", "Steady hand, swift arrow.",
                "Ruhige Hand", "Steady hand", "Bogen und Armbrust spannen 10 % schneller.", "Bows and crossbows draw 10% faster.", "Honey:10,Blueberries:10,RawMeat:3,Feathers:5", 0.10f),
            new DrinkSpec("Bog", false, "Moor-Bitter", "Bog bitter", "Bitter wie der Sumpf, aber er hält dich trocken.", "Bitter as the swamp, but it keeps you dry.",
                "Trocken", "Dry", "Kein Nass-Effekt.", "No wet effect.", "Honey:10,Thistle:6,Turnip:6,Guck:4", 1.00f),
            new DrinkSpec("Helmsman", false, "Steuermanns-Grog", "Helmsman's grog", "Der Wind dreht sich, der Steuermann nicht.", "The wind turns, the helmsman does not.",
                "Windfänger", "Wind catcher", "Seitenwind treibt das Schiff 20 % besser an (als Steuermann).", "Side wind drives the ship 20% better (when steering).", "Honey:10,SerpentScale:3,Onion:8,Resin:6", 0.20f),
            new DrinkSpec("Gardener", false, "Gärtnermet", "Gardener's mead", "Aus der Ernte gebraut, für die nächste Ernte getrunken.", "Brewed from the harvest, drunk for the next one.",
                "Grüner Daumen", "Green thumb", "20 % Chance auf eine Extra-Portion beim Ernten und Pflücken.", "20% chance of an extra yield when harvesting and picking.", "Honey:10,Carrot:5,Turnip:5,Barley:8", 0.20f),
            new DrinkSpec("Galdr", false, "Galdr-Met", "Galdr mead", "Die Runen kosten weniger, wenn der Kopf leicht ist.", "Runes cost less when the head is light.",
                "Galdr", "Galdr", "Zauber kosten 10 % weniger Eitr.", "Spells cost 10% less eitr.", "Honey:10,Sap:6,MushroomMagecap:6,RoyalJelly:4", 0.10f),
            // Group brews - these work while a fellow player is nearby
            new DrinkSpec("Shieldbrothers", true, "Schildbrüder-Met", "Shield brothers' mead", "Wer zusammen trinkt, steht zusammen.", "Those who drink together stand together.",
                "Schildwall", "Shield wall", "-5 % erlittener Schaden, solange ein Mitspieler in der Nähe ist.", "-5% damage taken while a fellow player is nearby.", "Honey:20,Onion:10,WolfMeat:8,TrophyWolf:2", 0.05f),
            new DrinkSpec("Battlecry", true, "Schlachtruf-Met", "Battle cry mead", "Ein Horn für jeden, ein Schrei für alle.", "A horn for each, a roar for all.",
                "Schlachtruf", "Battle cry", "+5 % Schaden, solange ein Mitspieler in der Nähe ist.", "+5% damage while a fellow player is nearby.", "Honey:20,Bloodbag:8,Cloudberry:10,TrophyGoblin:1", 0.05f),
            new DrinkSpec("Skald", true, "Skaldenbräu", "Skald's brew", "Jede Geschichte wird besser mit jedem Becher.", "Every story gets better with every cup.",
                "Skaldenlied", "Skald's song", "Fertigkeiten steigen 10 % schneller.", "Skills rise 10% faster.", "Honey:20,Cloudberry:15,Barley:15,TrophyLox:1", 0.10f),
            new DrinkSpec("Rower", true, "Ruderer-Fass", "Rower's keg", "Je mehr Hände am Ruder, desto schneller das Boot.", "The more hands at the oars, the faster the boat.",
                "Rudertakt", "Oar rhythm", "+3 % Segelgeschwindigkeit pro Spieler an Bord (höchstens +12 %).", "+3% sailing speed per player on board (max +12%).", "Honey:20,SerpentMeat:4,Barley:12,Resin:8", 0.03f),
        };

        // Colour per drink
        private static readonly Dictionary<string, Color> DrinkColors = new Dictionary<string, Color>
        {
            { "Fisher", new Color(0.15f,0.55f,1f) },
            { "Cook", new Color(1f,0.55f,0.05f) },
            { "Hunter", new Color(0.25f,0.25f,1f) },
            { "Bog", new Color(0.45f,0.75f,0.05f) },
            { "Helmsman", new Color(0.85f,0.3f,0.05f) },
            { "Gardener", new Color(0.35f,0.95f,0.15f) },
            { "Galdr", new Color(0.7f,0.25f,1f) },
        };
        /// <summary>
        /// This holds only the four group drinks; the personal drinks have their colours in
        /// DrinkColors.
        /// </summary>
        private static readonly Dictionary<string, Color> KegColors = new Dictionary<string, Color>
        {
            { "Shieldbrothers", new Color(0.62f,0.66f,0.78f) },
            { "Battlecry", new Color(0.95f,0.12f,0.1f) },
            { "Skald", new Color(1f,0.8f,0.1f) },
            { "Rower", new Color(0.1f,0.5f,1f) },
        };

        /// <summary>
        /// These plain static fields are not readonly, so any code can change them after start. The
        /// values written here are only their starting values.
        /// </summary>
        internal static bool ShowFermentTime = true;
        /// <summary>
        /// Starts at 2, against eleven Drinks entries: seven personal brews that each cost Honey:10
        /// and four group brews that each cost Honey:20. The personal Strength values run from 0.10
        /// to 1.00. Bog's 1.00 goes with its tip of no wet effect at all, and Helmsman's and
        /// Gardener's 0.20 match their "20 %" tips.
        /// </summary>
        internal static int MaxActiveDrinks = 2;

        /// <summary>
        /// This equals the 0.05 Strength of the Shieldbrothers and Battlecry entries, but it is a
        /// separate value; nothing here ties them together.
        /// </summary>
        internal static float GroupBonus = 0.05f;

        /// <summary>
        /// Starts at 0.5, ten times GroupBonus's 0.05. No Drinks Strength or Secrets EffectValue
        /// holds +0.5; FrostWolfRoulade's -0.50 is the only table value of that size. Nothing in
        /// these tables is tied to this field, so changing it leaves every spec row as it is.
        /// </summary>
        internal static float RestBonus = 0.5f;

        // Rower's keg: up to this much faster when the whole boat pulls together
        internal static float RowerMax = 0.12f;

        /* == Secret recipes ==
         * You only ever learn them: a scroll from the world,
         * or from Haldor after the matching boss is defeated. */
        /// <summary>
        /// Each BossKey here also appears in Victories, so the same boss gates both the secret
        /// recipe and the feast. Loot lists several location names separated by commas, with no
        /// spaces. Trader is written in lower case in every entry.
        /// </summary>
        private static readonly SecretSpec[] Secrets = new[]
        {
            new SecretSpec{ Id="GraveShroom", De="Gefüllter Grabpilz", En="Stuffed grave shroom", Model="QueensJam",
                Hp=44f, Stamina=16f, Eitr=0f, Regen=3f, Level=1,
                Ingredients="MushroomYellow:4,Blueberries:5,DeerMeat:2,Dandelion:2",
                DescDe="Randvoll mit Beeren und Fleisch. Leise genießen.", DescEn="Stuffed to the brim with berries and meat. Enjoy quietly.",
                HintDe="Rolle aus Hügelgräbern und Trollhöhlen, oder von Haldor nach dem Sieg über den Ältesten",
                HintEn="Scroll from burial chambers and troll caves, or from Haldor after defeating The Elder",
                EffDe="Leisetreter", EffEn="Soft-footed", TipDe="Schleichen kostet 25 % weniger Ausdauer.", TipEn="Sneaking costs 25% less stamina.",
                BiomeDe="Schwarzwald", BiomeEn="Black Forest", Effect="sneak", EffectValue=-0.25f,
                Loot="forestcrypt,fcrypt,trollcave", Trader="haldor",
                BossKey="defeated_gdking", BossDe="dem Ältesten", BossEn="The Elder",
                Seal=new Color(0.25f,0.5f,0.25f) },
            new SecretSpec{ Id="BogBloodSausage", De="Moorhexen-Blutwurst", En="Bog witch blood sausage", Model="QueensJam",
                Hp=54f, Stamina=19f, Eitr=0f, Regen=3f, Level=2,
                Ingredients="Bloodbag:3,Entrails:3,Turnip:2,Thistle:2",
                DescDe="Die Moorhexe verrät das Rezept nicht. Du hast es trotzdem.", DescEn="The bog witch won't share the recipe. You have it anyway.",
                HintDe="Rolle aus versunkenen Krypten, oder von Haldor nach dem Sieg über Bonemass",
                HintEn="Scroll from sunken crypts, or from Haldor after defeating Bonemass",
                EffDe="Draugr-Schreck", EffEn="Draugr's dread", TipDe="+10 % Schaden gegen Untote.", TipEn="+10% damage against undead.",
                BiomeDe="Sumpf", BiomeEn="Swamp", Effect="undead", EffectValue=0.10f,
                Loot="sunkencrypt", Trader="haldor",
                BossKey="defeated_bonemass", BossDe="Bonemass", BossEn="Bonemass",
                Seal=new Color(0.36f,0.42f,0.2f) },
            new SecretSpec{ Id="FrostWolfRoulade", De="Frostwolf-Roulade", En="Frost wolf roulade", Model="QueensJam",
                Hp=22f, Stamina=64f, Eitr=0f, Regen=3f, Level=2,
                Ingredients="WolfMeat:4,Onion:3,FreezeGland:1,WolfClaw:1",
                DescDe="So kalt serviert, wie der Wolf war.", DescEn="Served as cold as the wolf was.",
                HintDe="Rolle aus Frosthöhlen, oder von Haldor nach dem Sieg über Moder",
                HintEn="Scroll from frost caves, or from Haldor after defeating Moder",
                EffDe="Trittsicher", EffEn="Sure-footed", TipDe="50 % weniger Sturzschaden.", TipEn="50% less fall damage.",
                BiomeDe="Berge", BiomeEn="Mountains", Effect="fall", EffectValue=-0.50f,
                Loot="mountaincave", Trader="haldor",
                BossKey="defeated_dragon", BossDe="Moder", BossEn="Moder",
                Seal=new Color(0.42f,0.55f,0.68f) },
            new SecretSpec{ Id="FulingFriedEgg", De="Fuling-Spiegelei", En="Fuling fried egg", Model="QueensJam",
                Hp=50f, Stamina=50f, Eitr=0f, Regen=4f, Level=2,
                Ingredients="ChickenEgg:3,LoxMeat:2,BarleyFlour:2,Cloudberry:2",
                DescDe="Die Fulinge wissen gar nicht, was sie verpassen.", DescEn="The fulings don't know what they're missing.",
                HintDe="Rolle aus Fuling-Dörfern, oder von Haldor nach dem Sieg über Yagluth",
                HintEn="Scroll from fuling villages, or from Haldor after defeating Yagluth",
                EffDe="Schildwall", EffEn="Shield wall", TipDe="Blocken kostet 15 % weniger Ausdauer.", TipEn="Blocking costs 15% less stamina.",
                BiomeDe="Ebenen", BiomeEn="Plains", Effect="block", EffectValue=-0.15f,
                Loot="heath", Trader="haldor",
                BossKey="defeated_goblinking", BossDe="Yagluth", BossEn="Yagluth",
                Seal=new Color(0.75f,0.58f,0.15f) },
            new SecretSpec{ Id="DvergrMushroomLoaf", De="Dvergr-Pilzlaib", En="Dvergr mushroom loaf", Model="QueensJam",
                Hp=30f, Stamina=22f, Eitr=75f, Regen=4f, Level=3,
                Ingredients="BarleyFlour:4,MushroomMagecap:3,Sap:2",
                DescDe="Die Dvergr backen im Dunkeln. Das Brot leuchtet von selbst.", DescEn="The dvergr bake in the dark. The bread glows on its own.",
                HintDe="Rolle aus Dvergr-Ruinen und befallenen Minen, oder von Haldor nach dem Sieg über die Königin",
                HintEn="Scroll from dvergr ruins and infested mines, or from Haldor after defeating The Queen",
                EffDe="Ausdauerläufer", EffEn="Long runner", TipDe="Sprinten kostet 15 % weniger Ausdauer.", TipEn="Sprinting costs 15% less stamina.",
                BiomeDe="Nebelland", BiomeEn="Mistlands", Effect="run", EffectValue=-0.15f,
                Loot="dvergrtower,dvergrtown,dvergr_loose", Trader="haldor",
                BossKey="defeated_queen", BossDe="der Königin", BossEn="The Queen",
                Seal=new Color(0.45f,0.25f,0.65f) },
            new SecretSpec{ Id="SulphurSkewer", De="Schwefelspieß", En="Sulphur skewer", Model="QueensJam",
                Hp=104f, Stamina=36f, Eitr=0f, Regen=6f, Level=3,
                Ingredients="AsksvinMeat:3,SulfurStone:2,Vineberry:3,Fiddleheadfern:2",
                DescDe="Riecht nach Vulkan. Schmeckt nach mehr.", DescEn="Smells like a volcano. Tastes like more.",
                HintDe="Rolle aus den Festungen im Aschland, oder von Haldor nach dem Sieg über Fader",
                HintEn="Scroll from the fortresses of the Ashlands, or from Haldor after defeating Fader",
                EffDe="Flinker Krieger", EffEn="Nimble warrior", TipDe="Ausweichrollen kosten 20 % weniger Ausdauer.", TipEn="Dodge rolls cost 20% less stamina.",
                BiomeDe="Aschland", BiomeEn="Ashlands", Effect="dodge", EffectValue=-0.20f,
                Loot="charredfortress,ashland_stone", Trader="haldor",
                BossKey="defeated_fader", BossDe="Fader", BossEn="Fader",
                Seal=new Color(0.7f,0.22f,0.15f) },
            new SecretSpec{ Id="YmirPancakeTower", De="Ymirs Pfannkuchenturm", En="Ymir's pancake tower", Model="QueensJam",
                Hp=40f, Stamina=88f, Eitr=32f, Regen=5f, Level=4,
                Ingredients="Oat:5,OatMilk:2,ChickenEgg:2,Lingonberry:4",
                DescDe="Ein Turm, so hoch wie Ymirs Hunger.", DescEn="A tower as tall as Ymir's hunger.",
                HintDe="Rolle aus Truhen im Hohen Norden, oder von Haldor nach dem Sieg über Kall Fimbulbringer",
                HintEn="Scroll from chests in the Deep North, or from Haldor after defeating Kall Fimbulbringer",
                EffDe="Fester Stand", EffEn="Firm stance", TipDe="Du taumelst 25 % seltener.", TipEn="You stagger 25% less.",
                BiomeDe="Hoher Norden", BiomeEn="Deep North", Effect="stagger", EffectValue=-0.25f,
                Loot="deepnorth,morkhalla", Trader="haldor",
                BossKey="defeated_frozenking", BossDe="Kall Fimbulbringer", BossEn="Kall Fimbulbringer",
                Seal=new Color(0.3f,0.55f,0.75f) },
        };
        /// <summary>
        /// Starts empty. The readonly modifier only fixes the reference, so entries can still be
        /// added and removed.
        /// </summary>
        internal static readonly Dictionary<string, string> ScrollToSecret = new Dictionary<string, string>();
        /// <summary>
        /// Starts empty. Only the list reference is fixed; its rows can change.
        /// </summary>
        internal static readonly List<SecretLoot> LootTable = new List<SecretLoot>();
        /// <summary>
        /// Starts empty. Only the list reference is fixed; its rows can change.
        /// </summary>
        internal static readonly List<SecretTrade> TradeTable = new List<SecretTrade>();

        // Undead damage bonus, scroll requirement and scroll chance
        internal static float UndeadBonus = 0.10f;
        /// <summary>
        /// Starts true. Every Secrets entry names two routes in its hints: a scroll from the
        /// locations in Loot, or the trader in Trader once its BossKey is set, as "defeated_gdking"
        /// for GraveShroom. UndeadBonus above holds 0.10, the same number as the EffectValue of
        /// BogBloodSausage, the only entry whose Effect is "undead". The two are separate fields,
        /// so changing one leaves the other at 0.10. Every Secrets entry uses Model "QueensJam",
        /// and their Level runs from 1 to 4.
        /// </summary>
        internal static bool NeedScroll = true;
        /// <summary>
        /// Written as a fraction, like the other bonus values in this file, so 0.12 stands for 12
        /// %.
        /// </summary>
        internal static float ScrollChanceValue = 0.12f;

        /* == Boss victory feasts ==
         * The boss's own trophy is the key ingredient, and every dish
         * takes the matching vanilla feast as its base. */

        /// <summary>
        /// The keys are the Boss names used in Victories ("Elder", "Queen", "Fimbul"), not trophy
        /// prefab names. Moder's array holds six values; the others hold five.
        /// </summary>
        private static readonly Dictionary<string, float[]> TrophyDefaults = new Dictionary<string, float[]>()
        {
            { "Eikthyr",     new float[] { 0f, 0f, 1.0f, 0f, 0.45f } },
            { "Elder",       new float[] { -90f, 0f, 0.7f, 0f, 0.55f } },
            { "Bonemass",    new float[] { 0f, 0f, 1.0f, 0f, 0.45f } },
            { "Moder",       new float[] { -90f, 0f, 0.85f, 0.05f, 0.1f, 0f } },
            { "Yagluth",     new float[] { 0f, 0f, 1.0f, 0f, 0.45f } },
            { "Queen",       new float[] { 0f, -70f, 1.0f, 0f, 0.3f } },
            { "Fader",       new float[] { 0f, 0f, 1.0f, -0.35f, 0.3f } },
            { "Fimbul",      new float[] { 0f, 0f, 1.0f, 0f, 0.45f } },
        };

        // One feast per boss
        internal static readonly VictorySpec[] Victories = new[]
        {
            new VictorySpec { Boss="Eikthyr", De="Hirschkönigs-Braten", En="Stag king's roast",
                DescDe="Ein Festmahl zu Ehren des Sieges über Eikthyr. Es knistert noch ein wenig.", DescEn="A feast to honour the victory over Eikthyr. It still crackles a little.",
                VanillaBase="FeastMeadows", Ingredients="TrophyEikthyr:1,DeerMeat:8,Honey:4,Raspberry:8", Trophy="TrophyEikthyr",
                BossKey="defeated_eikthyr", BossDe="Eikthyr", BossEn="Eikthyr",
                Hp=38f, Stamina=38f, Eitr=0f, Regen=2f, Level=1, Tint=new Color(0.8f,0.92f,1f),
                Effect="speed", EffDe="Hirschkönigs Schritt", EffEn="Stag king's stride",
                TipDe="Du läufst 10 % schneller.", TipEn="You move 10% faster." },
            new VictorySpec { Boss="Elder", De="Wurzelschmaus des Ältesten", En="Elder's root feast",
                DescDe="Wurzeln, Pilze und Beeren aus dem Wald des Ältesten. Riecht nach Moos und Sieg.", DescEn="Roots, mushrooms and berries from the Elder's forest. Smells of moss and victory.",
                VanillaBase="FeastBlackforest", Ingredients="TrophyTheElder:1,Carrot:10,MushroomYellow:8,Blueberries:8", Trophy="TrophyTheElder",
                BossKey="defeated_gdking", BossDe="den Ältesten", BossEn="the Elder",
                Hp=48f, Stamina=48f, Eitr=0f, Regen=3f, Level=1, Tint=new Color(0.82f,1f,0.75f),
                Effect="attackstamina", EffDe="Kraft des Ältesten", EffEn="Elder's strength",
                TipDe="Angriffe und Holzfällen kosten 15 % weniger Ausdauer.", TipEn="Attacks and chopping wood cost 15% less stamina." },
            new VictorySpec { Boss="Bonemass", De="Moorgelage", En="Bog banquet",
                DescDe="Ein Gelage auf dem Sieg über Knochenmasse. Nicht fragen, was im Eintopf schwimmt.", DescEn="A banquet for the victory over Bonemass. Don't ask what floats in the stew.",
                VanillaBase="FeastSwamps", Ingredients="TrophyBonemass:1,Bloodbag:6,Entrails:8,Turnip:10", Trophy="TrophyBonemass",
                BossKey="defeated_bonemass", BossDe="Knochenmasse", BossEn="Bonemass",
                Hp=58f, Stamina=58f, Eitr=0f, Regen=3f, Level=2, Tint=new Color(0.85f,1f,0.6f),
                Effect="poison", EffDe="Moorfestigkeit", EffEn="Bog resilience",
                TipDe="Weniger Giftschaden, Gesundheit regeneriert 25 % schneller.", TipEn="Less poison damage, health regenerates 25% faster." },
            new VictorySpec { Boss="Moder", De="Drachenfest", En="Dragon feast",
                DescDe="Wolfsbraten, Zwiebeln und Frost. Ein Fest für alle, die Moder bezwungen haben.", DescEn="Wolf roast, onions and frost. A feast for everyone who defeated Moder.",
                VanillaBase="FeastMountains", Ingredients="TrophyDragonQueen:1,WolfMeat:8,Onion:8,FreezeGland:4", Trophy="TrophyDragonQueen",
                BossKey="defeated_dragon", BossDe="Moder", BossEn="Moder",
                Hp=70f, Stamina=70f, Eitr=0f, Regen=4f, Level=2, Tint=new Color(0.88f,0.84f,1f),
                Effect="frostfall", EffDe="Drachenhaut", EffEn="Dragon hide",
                TipDe="Weniger Frostschaden, 50 % weniger Fallschaden.", TipEn="Less frost damage, 50% less fall damage." },
            new VictorySpec { Boss="Yagluth", De="Feuerkönigs-Tafel", En="Fire king's table",
                DescDe="Glühender Braten und frisches Brot. Yagluths Feuer brennt jetzt in deinem Bauch.", DescEn="Glowing roast and fresh bread. Yagluth's fire now burns in your belly.",
                VanillaBase="FeastPlains", Ingredients="TrophyGoblinKing:1,LoxMeat:8,BarleyFlour:10,Cloudberry:8", Trophy="TrophyGoblinKing",
                BossKey="defeated_goblinking", BossDe="Yagluth", BossEn="Yagluth",
                Hp=80f, Stamina=80f, Eitr=0f, Regen=4f, Level=2, Tint=new Color(1f,0.78f,0.62f),
                Effect="firedamage", EffDe="Feuer des Königs", EffEn="Fire of the king",
                TipDe="Deine Treffer verursachen zusätzlich 10 % Feuerschaden.", TipEn="Your hits deal an extra 10% fire damage." },
            new VictorySpec { Boss="Queen", De="Bankett der Königin", En="Queen's banquet",
                DescDe="Ein Bankett aus dem Reich der Königin. Die Pilze leuchten noch. Ein bisschen.", DescEn="A banquet from the Queen's realm. The mushrooms still glow. A little.",
                VanillaBase="FeastMistlands", Ingredients="TrophySeekerQueen:1,HareMeat:6,MushroomMagecap:8,RoyalJelly:6", Trophy="TrophySeekerQueen",
                BossKey="defeated_queen", BossDe="die Königin", BossEn="the Queen",
                Hp=90f, Stamina=90f, Eitr=45f, Regen=5f, Level=3, Tint=new Color(0.98f,0.8f,1f),
                Effect="carry", EffDe="Panzer der Königin", EffEn="Queen's carapace",
                TipDe="+100 Tragkraft, 15 % weniger Schaden von Suchern, Gjall und Zecken.", TipEn="+100 carry weight, 15% less damage from seekers, gjall and ticks." },
            new VictorySpec { Boss="Fader", De="Glutsieg-Mahl", En="Ember victory meal",
                DescDe="Aus der Glut des Aschlands, zu Ehren des Sieges über Fader. Vorsicht, heiß.", DescEn="From the embers of the Ashlands, in honour of the victory over Fader. Careful, hot.",
                VanillaBase="FeastAshlands", Ingredients="TrophyFader:1,AsksvinMeat:8,VoltureMeat:4,Vineberry:10", Trophy="TrophyFader",
                BossKey="defeated_fader", BossDe="Fader", BossEn="Fader",
                Hp=110f, Stamina=110f, Eitr=55f, Regen=6f, Level=3, Tint=new Color(1f,0.86f,0.62f),
                Effect="fire", EffDe="Glutsieg", EffEn="Ember victory",
                TipDe="Feuerschaden halbiert.", TipEn="Fire damage halved." },
            new VictorySpec { Boss="Fimbul", De="Fimbul-Festtafel", En="Fimbul banquet",
                DescDe="Elchbraten, Haferbrei und Beeren aus dem ewigen Eis. Der Fimbulwinter ist vorbei. Fürs Erste.", DescEn="Moose roast, oat porridge and berries from the eternal ice. Fimbulwinter is over. For now.",
                VanillaBase="FeastDeepNorth", Ingredients="FrozenKingDrop:1,MooseMeat:8,Lingonberry:10,Oat:8", Trophy="FrozenKingDrop",
                BossKey="defeated_frozenking", BossDe="Kall Fimbulbringer", BossEn="Kall Fimbulbringer",
                Hp=120f, Stamina=120f, Eitr=60f, Regen=7f, Level=4, Tint=new Color(0.82f,0.95f,1f),
                Effect="cold", EffDe="Fimbulwärme", EffEn="Fimbul warmth",
                TipDe="Weniger Frostschaden, Ausdauer regeneriert 15 % schneller.", TipEn="Less frost damage, stamina regenerates 15% faster." },
        };

        // Boss victory feast per eaten item
        internal static readonly Dictionary<string, VictorySpec> VictoryByEatItem = new Dictionary<string, VictorySpec>();

        /// <summary>
        /// Starts true. Victories run in boss order with rising food values: Hp goes 38, 48, 58,
        /// 70, 80, 90, 110, 120, and Stamina always equals Hp. Regen climbs from 2 to 7 without
        /// falling, and Eitr stays 0 until the Queen's 45. Each entry's Trophy is also its first
        /// ingredient with count 1, so every feast costs one trophy; Fimbul's is FrozenKingDrop
        /// rather than a Trophy-named prefab. Each VanillaBase names a different vanilla feast.
        /// </summary>
        internal static bool VictoryShowMessage = true;
        /// <summary>
        /// Starts true. Of the eight Victories BossKey values, seven also appear in Secrets, one
        /// per secret recipe; Eikthyr's "defeated_eikthyr" is the one key with no matching secret.
        /// The German boss names differ between the two tables for the same key, as "dem Ältesten"
        /// in Secrets against "den Ältesten" in Victories, and Bonemass against Knochenmasse, so
        /// each table keeps its own wording. VictoryByEatItem above starts empty, so no eaten item
        /// maps to a feast until it is filled.
        /// </summary>
        internal static bool VictoryNeedKill = true;

        // ID, German name, English name, model, HP, stamina, level, ingredients
        private static readonly FoodSpec[] Foods = new[] {
            new FoodSpec("BoarHerbRoast","Wildschwein-Kräuterbraten","Boar herb roast","CookedMeat",36f,13f,1,"TrophyBoar:1,Dandelion:5,Honey:3"),
            new FoodSpec("BerryMash","Waldbeerenmus","Forest berry mash","QueensJam",12f,40f,1,"Raspberry:8,Dandelion:4,Honey:3"),
            new FoodSpec("YellowMushroomSoup","Gelbe Pilzsuppe","Yellow mushroom soup","CarrotSoup",15f,48f,1,"MushroomYellow:8,Carrot:4,Blueberries:4"),
            new FoodSpec("DraugrStew","Draugr-Fleischtopf","Draugr meat stew","Sausages",66f,20f,2,"Entrails:5,Turnip:4,Thistle:5"),
            new FoodSpec("BloodThistleStew","Blut-Seetang-Eintopf","Blood seaweed stew","BlackSoup",64f,22f,2,"Bloodbag:4,Entrails:4,Thistle:5"),
            new FoodSpec("WolfHerbRoast","Wolfsbraten mit Kräutern","Wolf herb roast","CookedWolfMeat",68f,22f,2,"TrophyWolf:1,WolfMeat:4,Onion:4"),
            new FoodSpec("WolfThistleStew","Drachenbrühe","Dragon broth","WolfMeatSkewer",24f,70f,2,"PowderedDragonEgg:2,Onion:4,FreezeGland:2"),
            new FoodSpec("GoldenBarleyPorridge","Goldener Gerstenbrei","Golden barley porridge","Bread",25f,78f,2,"BarleyFlour:8,Cloudberry:6,Honey:4"),
            new FoodSpec("MagicMushroomCream","Magische Pilzcreme","Magic mushroom cream","Salad",28f,88f,3,"MushroomMagecap:6,MushroomJotunPuffs:6,RoyalJelly:4"),
            new FoodSpec("AsksvinFireRoast","Vulkangeierbraten","Volcanic vulture roast","CookedAsksvinMeat",100f,32f,3,"VoltureMeat:4,Vineberry:6,MushroomSmokePuff:4"),
            new FoodSpec("EmberHerbSoup","Glutkräuter-Suppe","Ember herb soup","MashedMeat",32f,96f,3,"Vineberry:7,MushroomSmokePuff:6,MushroomMagecap:4"),
            // Fish dishes
            new FoodSpec("HerbFish","Gebratener Kräuterfisch","Grilled herb fish","FishCooked",38f,15f,1,"FishRaw:2,Dandelion:3,Honey:2",0f,1200f, 2f),
            new FoodSpec("ForestFishPan","Waldpilz-Fischpfanne","Forest mushroom fish pan","FishWraps",42f,20f,1,"FishRaw:2,MushroomYellow:4,Thistle:3"),
            new FoodSpec("SwampFishStew","Sumpffisch-Eintopf","Swamp fish stew","SerpentStew",22f,60f,2,"Fish5:2,Thistle:4,Turnip:3"),
            new FoodSpec("FrostFishRoast","Frostfischbraten","Frost fish roast","FishCooked",71f,24f,2,"Fish10:2,Onion:4,FreezeGland:2",0f,1500f, 3f),
            new FoodSpec("PufferBarleyPan","Kugelfisch-Gerstenpfanne","Pufferfish barley pan","FishWraps",82f,28f,2,"Fish12:2,BarleyFlour:5,Cloudberry:4"),
            new FoodSpec("AnglerMistSoup","Anglerfisch-Nebelsuppe","Anglerfish mist soup","FishAndBread",32f,99f,3,"Fish9:2,MushroomMagecap:5,RoyalJelly:3"),
            new FoodSpec("RoyalMistRagout","Königliches Nebelragout","Royal mist ragout","MisthareSupreme",30f,15f,2,"RoyalJelly:4,MushroomMagecap:5,HareMeat:3", 85f, VictoryBuffDuration, 5f),
            new FoodSpec("AsksvinEmberFeast","Asksvin-Glutmahl","Asksvin ember feast","CookedAsksvinMeat",38f,20f,3,"CelestialFeather:3,ProustitePowder:5,AsksvinMeat:4", 100f, VictoryBuffDuration, 6f),
            new FoodSpec("EternalFrostEssence","Essenz des Ewigen Frosts","Essence of eternal frost","SerpentStew",38f,20f,4,"FrozenFuel:6,Kale:2,Lingonberry:5", 110f, VictoryBuffDuration, 7f),
            new FoodSpec("TickSud","Zecken-Sud","Tick broth","BlackSoup",70f,24f,3,"Bloodbag:4,SpiceForests:2,Sap:2",0f,VictoryBuffDuration,3f),
            new FoodSpec("HeartyFlatbread","Herzhaftes Fladenbrot","Hearty flatbread","Bread",35f,70f,2,"BarleyFlour:10,Onion:3,LoxMeat:2",0f,VictoryBuffDuration,3f),
            new FoodSpec("MooseBurger","Elchburger","Moose burger","CookedLoxMeat",110f,35f,4,"MooseMeat:2,BarleyFlour:4,Onion:2,Lingonberry:3",0f,VictoryBuffDuration,5f),
            new FoodSpec("NorthernOatPorridge","Nordlicht-Haferbrei","Northern lights oat porridge","QueensJam",35f,112f,4,"Oat:8,Lingonberry:5,OatMilk:4,Poteitr:3"),
            // Holiday food
            new FoodSpec("MidsummerCake","Mittsommer-Beerenkuchen","Midsummer berry cake","QueensJam",14f,45f,1,"Raspberry:6,Blueberries:6,Honey:4,Dandelion:3"),
            new FoodSpec("TurnipGhostSoup","Grinsende Rübenbrühe","Grinning turnip broth","TurnipStew",18f,54f,2,"Turnip:4,Ooze:2,MushroomYellow:2,SpiceForests:1"),
            new FoodSpec("YuleRoast","Julfest-Braten","Yule roast","CookedDeerMeat",45f,14f,1,"DeerMeat:3,Raspberry:4,Honey:2,Carrot:2"),
        };

        // Holiday dishes and the season keys they belong to
        private static readonly Dictionary<string, string[]> Seasons = new Dictionary<string, string[]>()
        {
            { "MidsummerCake", new[]{"maypole","midsummer"} },
            { "TurnipGhostSoup", new[]{"pointy","jack","halloween","pumpkin"} },
            { "YuleRoast", new[]{"xmas","yule","christmas","mistletoe","garland","gift"} },
        };
        // ID, German and English info lines
        private static readonly Dictionary<string, string[]> Descriptions = new Dictionary<string, string[]>() {
            {"BoarHerbRoast",new[]{"Ein ganzes Wildschwein. Na ja, fast.","A whole boar. Well, almost."}},
            {"BerryMash",new[]{"Süß, klebrig und schnell weg.","Sweet, sticky and gone in no time."}},
            {"YellowMushroomSoup",new[]{"Gelb. Warm. Hoffentlich die richtigen Pilze.","Yellow. Warm. Hopefully the right mushrooms."}},
            {"DraugrStew",new[]{"Kein Draugr wurde verletzt. Glaubt man.","No draugr were harmed. Probably."}},
            {"BloodThistleStew",new[]{"Dunkel, dick und ein bisschen lebendig.","Dark, thick and slightly alive."}},
            {"WolfHerbRoast",new[]{"Der Wolf hätte dich auch gegessen.","The wolf would have eaten you too."}},
            {"WolfThistleStew",new[]{"Kribbelt. Das soll so sein.","It tingles. That's normal."}},
            {"GoldenBarleyPorridge",new[]{"Wie ein Sonnenaufgang auf den Ebenen. Nur zum Löffeln.","Like sunrise on the Plains. With a spoon."}},
            {"MagicMushroomCream",new[]{"Schimmert leicht. Nicht zu lange hinsehen.","Shimmers faintly. Don't stare too long."}},
            {"AsksvinFireRoast",new[]{"Scharf. Sehr scharf.","Spicy. Very spicy."}},
            {"EmberHerbSoup",new[]{"Erst pusten. Dann nochmal pusten.","Blow on it first. Then blow again."}},
            {"HerbFish",new[]{"Einfach, ehrlich, fischig.","Simple, honest, fishy."}},
            {"ForestFishPan",new[]{"Duftet nach Wald und Lagerfeuer.","Smells of forest and campfire."}},
            {"SwampFishStew",new[]{"Riecht nach Moor. Schmeckt auch so.","Smells of the bog. Tastes like it too."}},
            {"FrostFishRoast",new[]{"Außen knusprig, innen eisig.","Crispy outside, icy inside."}},
            {"PufferBarleyPan",new[]{"Richtig zubereitet. Hoffentlich.","Prepared correctly. Hopefully."}},
            {"AnglerMistSoup",new[]{"Leuchtet in der Schale. Und danach im Bauch.","Glows in the bowl. And later in your belly."}},
            {"RoyalMistRagout",new[]{"Eines Jarls würdig. Oder eines hungrigen Wikingers.","Fit for a jarl. Or a hungry viking."}},
            {"AsksvinEmberFeast",new[]{"Ein Festmahl aus Asche und Feuer.","A feast of ash and fire."}},
            {"EternalFrostEssence",new[]{"So kalt, dass die Zähne klappern.","So cold your teeth chatter."}},
            {"TickSud",new[]{"Besser nicht fragen, was drin ist.","Better not ask what's in it."}},
            {"HeartyFlatbread",new[]{"Knusprig, herzhaft und gut für unterwegs.","Crispy, hearty and good for the road."}},
            {"MooseBurger",new[]{"Ein Elch zwischen zwei Broten.","A moose between two breads."}},
            {"MidsummerCake",new[]{"Schmeckt nach langen Tagen und kurzen Nächten.","Tastes of long days and short nights."}},
            {"TurnipGhostSoup",new[]{"Die Rübe grinst zurück.","The turnip grins back."}},
            {"YuleRoast",new[]{"Ein Festbraten für die längste Nacht des Jahres.","A feast roast for the longest night of the year."}},
            {"NorthernOatPorridge",new[]{"Wärmt von innen, wenn draußen alles friert.","Warms you inside when everything outside freezes."}},
        };
        // Extra buff per dish
        private static readonly Dictionary<string, BuffSpec> Buffs = new Dictionary<string,BuffSpec> {
            {"BloodThistleStew", new BuffSpec("poison","Poison",0f,0f,0f)},
            {"FrostFishRoast", new BuffSpec("frost","Frost",0f,0f,0f)},
            {"AnglerMistSoup", new BuffSpec("mind",null,0f,1.1f,0f)},
            {"EmberHerbSoup", new BuffSpec("fire","Fire",0f,0f,0f)},
            {"NorthernOatPorridge", new BuffSpec("north",null,1.1f,0f,0f)},
            {"MidsummerCake", new BuffSpec("summer",null,1.1f,0f,0f)},
            {"TurnipGhostSoup", new BuffSpec("ghost",null,0f,0f,1.1f)},
            {"YuleRoast", new BuffSpec("yule","Frost",0f,0f,0f)},
        };

        /// <summary>
        /// Feast ingredients name this mod's own dishes by their Foods Id with a "VFP_" prefix, as
        /// in "VFP_DraugrStew:4". Nothing links these strings to the Foods table, so renaming a
        /// Foods Id means editing these strings by hand. The same prefix appears in the
        /// DishModelTweaks key "VFP_Secret_FulingFriedEgg".
        /// </summary>
        private static readonly FeastSpec[] Feasts = new[] {
            new FeastSpec("FeastBog","Moorschmaus","Bog feast",
                "Riecht nach Moor. Alle essen trotzdem mit.","Smells of the bog. Everyone eats anyway.",
                "FeastSwamps","VFP_DraugrStew:4,VFP_SwampFishStew:2,Bloodbag:4,SpiceForests:1",
                40f,30f,0f,3f,2,new Color(0.7f,1f,0.6f)),
            new FeastSpec("FeastHarvest","Goldene Erntetafel","Golden harvest table",
                "Genug für ein ganzes Dorf. Oder drei hungrige Wikinger.","Enough for a whole village. Or three hungry vikings.",
                "FeastPlains","VFP_HeartyFlatbread:3,VFP_PufferBarleyPan:2,Cloudberry:5,SpicePlains:1",
                50f,60f,0f,4f,3,new Color(1f,0.85f,0.5f)),
            new FeastSpec("FeastNorthernLights","Nordlicht-Festtafel","Northern lights banquet",
                "Wärmt Bauch und Seele, wenn draußen alles gefriert.","Warms belly and soul when everything outside freezes.",
                "FeastDeepNorth","VFP_MooseBurger:3,VFP_NorthernOatPorridge:2,Lingonberry:5,SpiceDeepNorth:1",
                70f,60f,80f,7f,4,new Color(0.75f,0.9f,1f)),
        };
        /// <summary>
        /// This holds exactly the three Ids that are keys in Seasons, and each of them is also a
        /// Foods entry and a Buffs entry.
        /// </summary>
        private static readonly HashSet<string> DishModels = new HashSet<string>() { "MidsummerCake", "TurnipGhostSoup", "YuleRoast" };

        // Per-dish model tweaks, keyed by item name
        private static readonly Dictionary<string, float[]> DishModelTweaks = new Dictionary<string, float[]>
        {
            { "VFP_Secret_FulingFriedEgg", new[] { 0f, 0.01f, 0f } },
        };

        // Languages that are neither English nor German
        internal static readonly string[] ExtraLanguages = new[]
        {
            "Russian", "Spanish", "Portuguese_Brazilian", "French", "Polish", "Chinese"
        };

        // Languages that reuse an existing table rather than ship their own
        private static readonly Dictionary<string, string> NearLanguage = new Dictionary<string, string>
        {
            { "Portuguese_European", "Portuguese_Brazilian" },
            { "Chinese_Trad", "Chinese" },
        };
    }
}
