/*
 * Toggles a label's active state on pointer enter and exit through Unity's event system; a null
 * Label makes both handlers do nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace VikingFoodPlus
{
    // Zeigt die Beschriftung eines Sortier-Knopfs, solange der Zeiger darueber liegt.
    public class SortHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public GameObject Label;

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (Label != null) Label.SetActive(true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (Label != null) Label.SetActive(false);
        }
    }
}
