// Replacement of the Jotunn library's helpers (safe event raising, requirement lookup), written for this project.
using System;
using System.Collections.Generic;
using Jotunn.Configs;
using Jotunn.Managers;
using UnityEngine;

namespace Jotunn.Extensions
{
    internal static class JotunnExtensions
    {
        // Each handler runs on its own, so one failing handler does not stop the others.
        internal static void SafeInvoke(this Action action, string name)
        {
            if (action == null) { return; }
            foreach (Delegate d in action.GetInvocationList())
            {
                try { ((Action)d)(); }
                catch (Exception e) { Debug.LogError("[Jotunn] " + name + ": " + e); }
            }
        }

        // The game's requirements; an item the game does not know is left out.
        internal static Piece.Requirement[] ToRequirements(this RequirementConfig[] configs, string owner)
        {
            List<Piece.Requirement> list = new List<Piece.Requirement>();
            foreach (RequirementConfig rc in configs ?? new RequirementConfig[0])
            {
                GameObject go = PrefabManager.Instance.GetPrefab(rc.Item);
                ItemDrop drop = go != null ? go.GetComponent<ItemDrop>() : null;
                if (drop == null) { Debug.LogWarning("[Jotunn] " + owner + ": requirement " + rc.Item + " not found"); continue; }
                list.Add(new Piece.Requirement { m_resItem = drop, m_amount = rc.Amount });
            }
            return list.ToArray();
        }
    }
}
