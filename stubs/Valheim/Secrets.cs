// Plain stand-in of the game's undead creature, plain wooden chest and chest closing (for the secret recipes), written for this project.
using UnityEngine;

internal static partial class VanillaPrefabs
{
    // A draugr of the undead faction, and a player-built chest beside the crypt's treasure chest.
    private static void BuildSecrets()
    {
        GameObject draugr = New("Draugr");
        draugr.AddComponent<ZNetView>();
        Character c = draugr.AddComponent<Character>();
        c.m_name = "$enemy_draugr";
        Name(c.m_name, "Draugr");
        c.m_health = 100f;
        c.m_faction = Character.Faction.Undead;
        Collider(draugr, new Vector3(0.6f, 1.8f, 0.6f));

        GameObject chest = PieceGo("piece_chest_wood", "$piece_chestwood", "Wood:10", new Vector3(1f, 0.6f, 0.6f));
        chest.AddComponent<Container>();
    }
}

public partial class Container
{
    // Closing the chest frees it for the next opening.
    public void SetInUse(bool inUse) { m_inUse = inUse; }
}
