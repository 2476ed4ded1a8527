/*
 * Shows a steam particle effect above the cauldron while it cooks, and tints it by the stage that
 * a CauldronStageVisuals on the same object reports. Awake looks up the child object, caches its
 * ParticleSystem and hides it. SetCooking, called from outside, either turns the steam on at once
 * or arms a trail-off timer, and Update counts that timer down and then deactivates the object.
 * Both paths call ApplyTint, which writes startColor only when the resolved stage differs from the
 * last one it wrote.
 */
using UnityEngine;

namespace VikingFoodPlus
{
    // Dampfsaeule ueber dem Kessel waehrend des Kochens; die Farbe richtet sich nach der Kessel-Stufe.
    public class CauldronCookSteam : MonoBehaviour
    {
        /// <summary>
        /// Set in the inspector, or replaced in Awake by the child found by name; when neither
        /// exists, every method returns early and no steam shows.
        /// </summary>
        public GameObject SteamRoot;

        private ParticleSystem steam;
        /// <summary>
        /// Seconds of trailing steam left after cooking stops; zero or less means no shutdown is
        /// pending, so Update keeps the steam on.
        /// </summary>
        private float offTimer;
        private CauldronStageVisuals stageVisuals;
        /// <summary>
        /// Starts at -1 so the first ApplyTint call writes a colour, unless the resolved stage is
        /// itself -1.
        /// </summary>
        private int tintedStage = -1;

        // Dampf-Farbe in Stufe 2-4 (Stufe 1 und ohne Stufe: Vanilla-Weiss).
        private static Color StageTint(int stage)
        {
            switch (stage)
            {
                case 2: return new Color(0.45f, 1f, 0.30f, 0.80f);   // kraeftiges Gruen
                case 3: return new Color(0.75f, 0.35f, 1f, 0.80f);   // kraeftiges Lila
                case 4: return new Color(0.70f, 0.88f, 1f, 0.80f);   // Eis-Blau
                default: return new Color(1f, 1f, 1f, 0.70f);        // Vanilla
            }
        }

        private void Awake()
        {
            var t = transform.Find("VFP_CookSteam");      // Kind-Objekt im Prefab
            if (t != null)
            {
                SteamRoot = t.gameObject;
            }
            if (SteamRoot != null)
            {
                steam = SteamRoot.GetComponent<ParticleSystem>();
                SteamRoot.SetActive(false);
            }
            stageVisuals = GetComponent<CauldronStageVisuals>();
        }

        public void SetCooking(bool cooking)
        {
            if (SteamRoot == null)
            {
                return;
            }
            if (cooking)
            {
                // Cooking cancels any pending trail-off, so a restart within the two seconds keeps
                // the steam running without hiding and reshowing it.
                offTimer = 0f;
                ApplyTint();        // Farbwechsel per Stufe greift sofort
                if (!SteamRoot.activeSelf)
                {
                    SteamRoot.SetActive(true);
                }
            }
            else if (SteamRoot.activeSelf)
            {
                offTimer = 2f;      // 2 s nachlaufen
            }
        }

        private void Update()
        {
            if (SteamRoot == null || !SteamRoot.activeSelf)
            {
                return;
            }
            ApplyTint();            // folgt Stufen-Wechseln sofort
            if (offTimer <= 0f)
            {
                return;
            }
            // Counts down only while a trail-off is pending; at 60 fps, about 120 frames pass
            // before the object is deactivated.
            offTimer -= Time.deltaTime;
            if (offTimer <= 0f)
            {
                SteamRoot.SetActive(false);
            }
        }

        private void ApplyTint()
        {
            if (steam == null)
            {
                return;
            }
            // Missing or invalid stage visuals fall back to stage 1, which StageTint maps to the
            // default white.
            int stage = stageVisuals != null && stageVisuals.Valid ? stageVisuals.Level : 1;
            if (stage == tintedStage)
            {
                return;
            }
            tintedStage = stage;
            ParticleSystem.MainModule main = steam.main;
            main.startColor = StageTint(stage);
        }
    }
}
