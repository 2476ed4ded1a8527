using UnityEngine;

namespace VikingFoodPlus
{
    // Markiert die Faesser dieses Mods: nur sie zeigen die Restgaerzeit und brauchen kein Dach.
    public class VFPBarrelMarker : MonoBehaviour
    {
    }
}
