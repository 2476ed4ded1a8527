/*
 * Loads embedded OBJ and MTL text into Unity meshes under a child named "VFP_CustomGeometry",
 * making one child object per "o" group, each with a material cloned from a base material and
 * tinted with the MTL diffuse and emission colours. StageSwitcher subclasses find that child in
 * Awake and then, every half second, keep active only the children named "S<digit>_..." whose
 * digit matches the current stage. The cauldron reads its stage from the crafting station's
 * GetLevel by reflection and stays in a static list while enabled. Extensions take the level of
 * the nearest valid cauldron in that list within 40 units. Build must run before the switcher's
 * Awake, because Awake scans the children only once.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.Rendering;

namespace VikingFoodPlus {
  /// <summary>
  /// Baut aus einer dateibasierten Ressource (obj + mtl, im Assembly eingebettet) ein
  /// Mesh auf ein Valheim-Objekt.
  /// </summary>
  public static class ModelLoader {
    /// <summary>
    /// Names get the "VikingFoodPlus.Models." prefix, so "Pot.obj" is read as
    /// "VikingFoodPlus.Models.Pot.obj". A missing resource throws instead of returning null.
    /// </summary>
    static string ReadResource(string name) {
      using (var s = typeof(ModelLoader).Assembly.GetManifestResourceStream("VikingFoodPlus.Models." + name)) {
        if (s == null) throw new Exception("Modell-Ressource fehlt: " + name);
        using (var r = new StreamReader(s)) return r.ReadToEnd();
      }
    }

    /// <summary>
    /// Returns true only when both the .obj and the .mtl resources exist, since Build reads both.
    /// </summary>
    public static bool Has(string model) {
      var a = typeof(ModelLoader).Assembly;
      return a.GetManifestResourceInfo("VikingFoodPlus.Models." + model + ".obj") != null
        && a.GetManifestResourceInfo("VikingFoodPlus.Models." + model + ".mtl") != null;
    }

    /// <summary>
    /// The invariant culture keeps "0.5" parsing as one half under locales that use a comma decimal
    /// separator; malformed text throws.
    /// </summary>
    static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

    /// <summary>
    /// Keeps one MatDef per "newmtl" name, storing the previous one when the next begins and the
    /// last one after the loop. Kd or Ke lines before any newmtl go into a MatDef that is dropped,
    /// and a repeated name overwrites the earlier entry.
    /// </summary>
    static Dictionary<string, MatDef> ParseMtl(string text) {
      var mats = new Dictionary<string, MatDef>();
      string current = null;
      var cur = new MatDef();
      foreach (var raw in text.Split('\n')) {
        var t = raw.Trim();
        // Splitting on single spaces turns runs of spaces into empty tokens, so values must be
        // separated by exactly one space.
        var p = t.Split(' ');
        switch (p[0]) {
          case "newmtl":
            if (current != null) mats[current] = cur;
            current = p[1];
            cur = new MatDef();
            break;
          case "Kd":
            cur.Kd = new Color(F(p[1]), F(p[2]), F(p[3]));
            break;
          case "Ke":
            cur.Ke = new Color(F(p[1]), F(p[2]), F(p[3]));
            break;
        }
      }
      if (current != null) mats[current] = cur;
      return mats;
    }

    /// <summary>
    /// "v" positions build up across the whole file under global 1-based indices, while each "o"
    /// starts a fresh local vertex list. The remap dictionary gives each object's mesh only the
    /// vertices it uses. flush is called at every "o" and once at the end, so the last object is
    /// emitted too.
    /// </summary>
    public static GameObject Build(GameObject parent, string model, Material baseMat) {
      var mats = ParseMtl(ReadResource(model + ".mtl"));
      var root = new GameObject("VFP_CustomGeometry");
      root.transform.SetParent(parent.transform, false);

      var vs = new List<Vector3>();
      string name = null, mat = null;
      var tris = new List<int>();
      var remap = new Dictionary<int, int>();
      var verts = new List<Vector3>();

      // Skips faces before the first "o" and objects with no faces. The UVs are all zero because
      // MakeMaterial swaps in a white texture. mat is not reset per object, so an object without
      // its own usemtl inherits the previous one; an unknown name falls back to gray.
      void flush() {
        if (name == null || tris.Count == 0) return;
        var mesh = new Mesh { name = model + "_" + name };
        mesh.SetVertices(verts);
        mesh.SetTriangles(tris, 0);
        mesh.SetUVs(0, new List<Vector2>(new Vector2[verts.Count]));
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        var go = new GameObject(name);
        go.transform.SetParent(root.transform, false);
        go.AddComponent<MeshFilter>().sharedMesh = mesh;
        var r = go.AddComponent<MeshRenderer>();
        r.sharedMaterial = MakeMaterial(baseMat, mat != null && mats.ContainsKey(mat) ? mats[mat] : new MatDef { Kd = Color.gray });
        r.shadowCastingMode = ShadowCastingMode.On;
        r.receiveShadows = true;
      }

      foreach (var raw in ReadResource(model + ".obj").Split('\n')) {
        var line = raw.Trim();
        if (line.Length < 2) continue;
        var p = line.Split(' ');
        switch (p[0]) {
          case "v":
            // X is negated to mirror the OBJ's right-handed coordinates into Unity's left-handed
            // ones, and that mirror is why the winding is swapped below.
            vs.Add(new Vector3(-F(p[1]), F(p[2]), F(p[3])));
            break;
          case "o":
            flush();
            name = p[1];
            // Clears per-object state only after flush has consumed it.
            tris.Clear(); remap.Clear(); verts.Clear();
            break;
          case "usemtl":
            mat = p[1];
            break;
          case "f": {
            // face a/b/c → a, c, b (Spiegelung dreht die Windung; Dreieck bleibt gleich,
            // die Fläche zeigt aber dann nach außen)
            var idx = new int[3];
            for (int k = 0; k < 3; k++) {
              // Only the position index before the first slash is used, so "5/2/7" gives global
              // vertex 4 after the 1-based shift. Only the first three corners are read.
              int vi = int.Parse(p[k + 1].Split('/')[0], CultureInfo.InvariantCulture) - 1;
              // The first use of a global vertex in this object appends a copy. For example, faces
              // 4 5 6 then 6 5 7 give local 0,1,2 then 2,1,3.
              if (!remap.TryGetValue(vi, out var m)) {
                m = verts.Count;
                remap[vi] = m;
                verts.Add(vs[vi]);
              }
              idx[k] = m;
            }
            tris.Add(idx[0]); tris.Add(idx[2]); tris.Add(idx[1]);
            break;
          }
        }
      }
      flush();
      return root;
    }

    /// <summary>
    /// Clones the base so each object can be tinted on its own, clears the listed texture slots,
    /// and sets Kd as the colour with no metalness and low gloss. Properties the base shader lacks
    /// are skipped.
    /// </summary>
    static Material MakeMaterial(Material baseMat, MatDef def) {
      var m = new Material(baseMat);
      if (m.HasProperty("_MainTex")) m.SetTexture("_MainTex", Texture2D.whiteTexture);
      foreach (var tex in new[] { "_BumpMap", "_MetallicGlossMap", "_EmissionMap", "_ChitinTex", "_TerrainColorTex" })
        if (m.HasProperty(tex)) m.SetTexture(tex, null);
      if (m.HasProperty("_Color")) m.SetColor("_Color", def.Kd);
      if (m.HasProperty("_BaseColor")) m.SetColor("_BaseColor", def.Kd);
      if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", 0f);
      if (m.HasProperty("_Glossiness")) m.SetFloat("_Glossiness", 0.12f);
      // Emission nur, wenn sie WIRKLICH hell ist.
      bool glows = def.Ke.r + def.Ke.g + def.Ke.b > 0.35f;
      if (m.HasProperty("_EmissionColor")) {
        m.SetColor("_EmissionColor", glows ? def.Ke * 1.6f : Color.black);
        if (glows) m.EnableKeyword("_EMISSION");
      }
      return m;
    }

    /// <summary>
    /// Colours default to transparent black, so a material without Ke never glows.
    /// </summary>
    struct MatDef {
      public Color Kd;
      public Color Ke;
    }
  }

  /// <summary>
  /// Zeigt von den Kindern "S&lt;n&gt;_..." der eingebauten Geometrie nur die der aktuellen Stufe.
  /// </summary>
  public abstract class StageSwitcher : MonoBehaviour {
    /// <summary>
    /// Starts at zero, so the first Update polls at once.
    /// </summary>
    float timer;
    readonly List<KeyValuePair<int, GameObject>> stageParts = new List<KeyValuePair<int, GameObject>>();
    /// <summary>
    /// -1 makes the first Apply with a nonnegative stage set every part.
    /// </summary>
    int shown = -1;

    protected abstract int DefaultStage { get; }

    protected abstract int CurrentStage();

    protected virtual void Awake() {
      var geo = transform.Find("VFP_CustomGeometry");
      if (geo == null) return;
      foreach (Transform child in geo) {
        var n = child.name;
        // Only one digit is read: "S3_Lid" gives stage 3, while "S12_Lid" fails the underscore
        // test and is never switched.
        if (n.Length > 3 && n[0] == 'S' && char.IsDigit(n[1]) && n[2] == '_')
          stageParts.Add(new KeyValuePair<int, GameObject>(n[1] - '0', child.gameObject));
      }
      // Shows the default stage right away, so all stages are not visible before the first poll.
      Apply(DefaultStage);
    }

    void Update() {
      timer -= Time.deltaTime;
      if (timer > 0f) return;
      timer = 0.5f;
      int stage;
      // An exception from CurrentStage, such as a failed reflection call, falls back to
      // DefaultStage.
      try { stage = CurrentStage(); } catch (Exception) { stage = DefaultStage; }
      Apply(stage);
    }

    void Apply(int stage) {
      // SetActive runs only when the stage changes. A stage with no matching parts hides every
      // staged part.
      if (stage == shown) return;
      shown = stage;
      foreach (var part in stageParts) part.Value.SetActive(part.Key == stage);
    }
  }

  /// <summary>
  /// Mehrstufiges Rührgefäß: blendet die Stufen-Hüllen des Kessel-Prefabs je nach
  /// Werkbank-Level (1..4) um.
  /// </summary>
  public class CauldronStageVisuals : StageSwitcher {
    // Registry der lebenden Stufenkessel – ExtensionStageVisuals sucht darin den nächsten Kessel.
    public static readonly List<CauldronStageVisuals> All = new List<CauldronStageVisuals>();

    protected override int DefaultStage { get { return 1; } }

    CraftingStation station;
    MethodInfo getLevel;

    /// <summary>
    /// With no CraftingStation on this object, getLevel stays null and the stage stays 1. A lookup
    /// that throws, such as an ambiguous overload, is caught the same way.
    /// </summary>
    protected override void Awake() {
      station = GetComponent<CraftingStation>();
      try {
        if (station != null)
          getLevel = typeof(CraftingStation).GetMethod("GetLevel");
      } catch (Exception) { getLevel = null; }
      base.Awake();
    }

    /// <summary>
    /// Membership follows the enabled state, and the Contains check prevents duplicate entries.
    /// </summary>
    void OnEnable() { if (!All.Contains(this)) All.Add(this); }
    void OnDisable() { All.Remove(this); }

    // true, sobald die Stufe bei der letzten Abfrage gelesen werden konnte
    public bool Valid;

    // zuletzt gelesene Stufe des Kessels
    public int Level = 1;

    /// <summary>
    /// Valid is cleared first, so an Invoke that throws leaves it false and extensions skip this
    /// cauldron. The call passes true when GetLevel takes a parameter. Level 6 clamps to 4 and
    /// level 0 to 1.
    /// </summary>
    protected override int CurrentStage() {
      Valid = false;
      if (getLevel == null || station == null) return 1;
      var par = getLevel.GetParameters().Length == 0 ? new object[0] : new object[] { true };
      int lvl = Mathf.Clamp((int)getLevel.Invoke(station, par), 1, 4);
      Level = lvl;
      Valid = true;
      return lvl;
    }
  }

  /// <summary>
  /// Blendet die Stufen einer Erweiterung um: wirksame Stufe = Stufe des nächsten gültigen
  /// Stufenkessels in 40 m (2..4), sonst die eigene Stufe.
  /// </summary>
  public class ExtensionStageVisuals : StageSwitcher {
    const float SearchRadius = 40f;

    protected override int DefaultStage { get { return OwnTier; } }

    // Stufe ohne Kessel in Reichweite
    public int OwnTier = 2;

    /// <summary>
    /// Picks the closest valid cauldron strictly nearer than 40 units, so one exactly 40 away is
    /// ignored. Its level is clamped to 2..4, so a level-1 cauldron still shows stage 2.
    /// </summary>
    protected override int CurrentStage() {
      CauldronStageVisuals best = null;
      float bestDist = SearchRadius;
      foreach (var c in CauldronStageVisuals.All) {
        if (c == null || !c.Valid) continue;
        float d = Vector3.Distance(transform.position, c.transform.position);
        if (d < bestDist) { bestDist = d; best = c; }
      }
      return best == null ? OwnTier : Mathf.Clamp(best.Level, 2, 4);
    }
  }
}
