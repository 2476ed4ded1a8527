// Plain stand-in of the game's taming condition (a player near, the animal not alerted), written for this project.
using System.Collections.Generic;
using UnityEngine;

public partial class Tameable
{
    // Taming runs only while a player is near and the animal is not frightened (alerted).
    private bool CanProgressTaming()
    {
        MonsterAI ai = GetComponent<MonsterAI>();
        if (ai != null && ai.IsAlerted()) { return false; }
        List<Player> near = new List<Player>();
        Player.GetPlayersInRange(transform.position, 30f, near);
        return near.Count > 0;
    }
}
