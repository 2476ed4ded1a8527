// Test-Host: startet das Plugin wie der Beispiel-Host (BepInEx-Ersatz, Spielstart, Frames), jedes Mal in einer frischen Welt.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VikingFoodPlus.Tests
{
    internal static class Host
    {
        internal static string ConfigFile { get { return Path.Combine(BepInEx.Paths.ConfigPath, "de.vikingfoodplus.mod.cfg"); } }

        // Laedt das Plugin in einem neuen Prozess-Zustand; config: Zeilen "Abschnitt|Schluessel|Wert", die vor dem Laden in der .cfg stehen.
        internal static VikingFoodPlus Load(string language = "English", params string[] config)
        {
            new HarmonyLib.Harmony("tests").UnpatchAll(VikingFoodPlus.Guid);
            ClearRegistrations();
            EngineLoop.Reset();
            BepInEx.Paths.BepInExRootPath = Path.Combine(Path.GetTempPath(), "vfp-tests", Guid.NewGuid().ToString("N"), "BepInEx");
            if (config.Length > 0)
            {
                Directory.CreateDirectory(BepInEx.Paths.ConfigPath);
                File.WriteAllLines(ConfigFile, config.Select(c => c.Split('|')).GroupBy(c => c[0])
                    .SelectMany(g => new[] { "[" + g.Key + "]" }.Concat(g.Select(c => c[1] + " = " + c[2]))));
            }
            var plugin = (VikingFoodPlus)BepInEx.Bootstrap.Chainloader.LoadPlugin(typeof(VikingFoodPlus));
            GameStart.Run(language);
            Frames(10);
            return plugin;
        }

        internal static void Frames(int n, float dt = 0.02f)
        {
            for (int i = 0; i < n; i++) EngineLoop.Frame(dt);
        }

        // Der Spieler hatte je ein Stueck jeder Zutat der Rezepte dieser Station schon im Inventar (aufgehoben und wieder abgelegt).
        internal static void HadMaterials(string station)
        {
            Inventory inv = Player.m_localPlayer.GetInventory();
            foreach (Piece.Requirement q in ObjectDB.instance.m_recipes.Where(r => r.m_craftingStation != null && r.m_craftingStation.name == station).SelectMany(r => r.m_resources))
                if (inv.AddItem(q.m_resItem.gameObject, 1) != null) inv.RemoveItem(q.m_resItem.m_itemData.m_shared.m_name, 1);
        }

        // Der Spieler baut ein Stueck aus dem genannten Baumenue bei (x, 0, z); fehlende Baukosten kommen vorher ins Inventar; Frames, damit es anlaeuft.
        internal static GameObject Place(string piece, float x, float z = 0f, string table = "_HammerPieceTable")
        {
            Inventory inv = Player.m_localPlayer.GetInventory();
            Piece pc = Prefab(table).GetComponent<PieceTable>().m_pieces.First(g => g.name == piece).GetComponent<Piece>();
            foreach (Piece.Requirement r in pc.m_resources)
            {
                int missing = r.m_amount - inv.CountItems(r.m_resItem.m_itemData.m_shared.m_name);
                if (missing > 0) inv.AddItem(r.m_resItem.gameObject, missing);
            }
            GameObject go = Player.m_localPlayer.PlacePiece(pc, new Vector3(x, 0f, z), Quaternion.identity);
            Frames(30);
            return go;
        }

        internal static GameObject Prefab(string name) { return ZNetScene.instance.GetPrefab(name); }

        internal static string[] Log { get { return BepInEx.Logging.Logger.History.ToArray(); } }

        // Ein neuer Prozess haette diese beim Registrieren gefuellten Tabellen leer.
        private static void ClearRegistrations()
        {
            Assembly asm = typeof(VikingFoodPlus).Assembly;
            string[] fields = { "VikingFoodPlus.ScrollToSecret", "VikingFoodPlus.LootTable", "VikingFoodPlus.TradeTable", "VikingFoodPlus.VictoryByEatItem",
                "FeedRules.ByName", "RecipeGroups.SecretItems", "RecipeGroups.VictoryItems" };
            foreach (string f in fields)
            {
                string[] p = f.Split('.');
                FieldInfo fi = asm.GetType("VikingFoodPlus." + p[0]).GetField(p[1], BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                ((IEnumerable)fi.GetValue(null)).GetType().GetMethod("Clear").Invoke(fi.GetValue(null), null);
            }
        }
    }
}
