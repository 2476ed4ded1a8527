// Beispiel-Host: laedt das Plugin ueber den BepInEx-Ersatz, startet den Spiel-Ersatz, laesst einige Frames laufen
// und zeigt, was das Spiel danach enthaelt.
using System;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// Runs the plugin outside the game. It resets the engine loop, sets the BepInEx root to a
/// "BepInEx" folder in the working directory, loads the VikingFoodPlus plugin type, starts the game
/// in the chosen language and advances 60 frames. It then prints what the plugin added and how many
/// warnings and errors were logged.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        // Uses the first argument as the language, or "English" when none is given.
        string language = args.Length > 0 ? args[0] : "English";
        EngineLoop.Reset();
        BepInEx.Paths.BepInExRootPath = Path.Combine(Environment.CurrentDirectory, "BepInEx");
        BepInEx.Bootstrap.Chainloader.LoadPlugin(typeof(VikingFoodPlus.VikingFoodPlus));
        GameStart.Run(language);
        for (int i = 0; i < 60; i++) EngineLoop.Frame();

        ObjectDB db = ObjectDB.instance;
        // Plugin content is recognised by the "VFP_" name prefix; the status effect count below
        // matches "VFP" anywhere in the name instead.
        Func<string, bool> ours = name => name.StartsWith("VFP_");
        Console.WriteLine();
        Console.WriteLine("Items:          " + db.m_items.Count(g => ours(g.name)) + " vom Plugin, " + db.m_items.Count + " gesamt");
        // Recipes whose m_item is null count toward the total but never as plugin recipes.
        Console.WriteLine("Rezepte:        " + db.m_recipes.Count(r => r.m_item != null && ours(r.m_item.name)) + " vom Plugin, " + db.m_recipes.Count + " gesamt");
        int pieces = 0;
        foreach (string table in new[] { "_HammerPieceTable", "_FeasterPieceTable" })
        {
            var list = ZNetScene.instance.GetPrefab(table).GetComponent<PieceTable>().m_pieces.Where(p => ours(p.name)).ToList();
            pieces += list.Count;
            Console.WriteLine("  " + table + ": " + string.Join(", ", list.Select(p => p.name)));
        }
        Console.WriteLine("Bauteile:       " + pieces + " vom Plugin");
        Console.WriteLine("Statuseffekte:  " + db.m_StatusEffects.Count(s => s.name.Contains("VFP")) + " vom Plugin, " + db.m_StatusEffects.Count + " gesamt");
        Console.WriteLine("Sprache:        " + Localization.instance.GetSelectedLanguage() + " (" + Localization.instance.GetLanguages().Count + " Sprachen), "
            + Localization.instance.Localize("$vfp_station"));
        var log = BepInEx.Logging.Logger.History;
        Console.WriteLine("Log:            " + log.Count(l => l.StartsWith("[Warning")) + " Warnungen, " + log.Count(l => l.StartsWith("[Error")) + " Fehler");
    }
}
