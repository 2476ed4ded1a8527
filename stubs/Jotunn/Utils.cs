// Replacement of the Jotunn library's hooks into the game's start (Harmony postfixes), written for this project.
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;

namespace Jotunn.Utils
{
    // Installed once per process; the managers' state is cleared when the engine resets.
    internal static class GameHooks
    {
        private static bool s_installed;

        internal static void Install()
        {
            if (s_installed) { return; }
            s_installed = true;
            Harmony harmony = new Harmony(Main.ModGuid);
            harmony.Patch(AccessTools.Method(typeof(ZNetScene), "Awake"), postfix: new HarmonyMethod(typeof(GameHooks), nameof(AfterZNetSceneAwake)));
            harmony.Patch(AccessTools.Method(typeof(ObjectDB), "Awake"), postfix: new HarmonyMethod(typeof(GameHooks), nameof(AfterObjectDBAwake)));
            harmony.Patch(AccessTools.Method(typeof(Localization), "SetupLanguage"), postfix: new HarmonyMethod(typeof(GameHooks), nameof(AfterSetupLanguage)));
            EngineLoop.OnReset += Reset;
        }

        private static void AfterZNetSceneAwake(ZNetScene __instance) { PrefabManager.Instance.OnSceneAwake(__instance); }
        private static void AfterObjectDBAwake(ObjectDB __instance) { ItemManager.Instance.OnObjectDBAwake(__instance); }
        private static void AfterSetupLanguage(Localization __instance) { LocalizationManager.Instance.OnLanguageSetup(__instance); }

        private static void Reset()
        {
            PrefabManager.Reset();
            ItemManager.Reset();
            PieceManager.Reset();
            LocalizationManager.Reset();
        }
    }
}
