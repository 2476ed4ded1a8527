// Plain stand-in of the Unity engine written for this project: meshes, materials, textures, sprites, renderers, lights, particles.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0], m_Normals = new Vector3[0];
        Vector2[] m_UV = new Vector2[0];
        List<int[]> m_SubMeshes = new List<int[]> { new int[0] };
        Bounds m_Bounds;

        public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = (Vector3[])(value ?? new Vector3[0]).Clone(); RecalculateBounds(); } }
        public int vertexCount { get { return m_Vertices.Length; } }
        public Vector3[] normals { get { return (Vector3[])m_Normals.Clone(); } set { m_Normals = (Vector3[])(value ?? new Vector3[0]).Clone(); } }
        public Vector2[] uv { get { return (Vector2[])m_UV.Clone(); } set { m_UV = (Vector2[])(value ?? new Vector2[0]).Clone(); } }
        public int[] triangles
        {
            get { var all = new List<int>(); foreach (var s in m_SubMeshes) all.AddRange(s); return all.ToArray(); }
            set { m_SubMeshes = new List<int[]> { Check(value) }; }
        }
        public int subMeshCount
        {
            get { return m_SubMeshes.Count; }
            set { while (m_SubMeshes.Count < value) m_SubMeshes.Add(new int[0]); if (value >= 0 && m_SubMeshes.Count > value) m_SubMeshes.RemoveRange(value, m_SubMeshes.Count - value); }
        }
        public Bounds bounds { get { return m_Bounds; } set { m_Bounds = value; } }

        int[] Check(IList<int> tris)
        {
            var a = new int[tris == null ? 0 : tris.Count];
            if (tris != null) tris.CopyTo(a, 0);
            if (a.Length % 3 != 0) throw new ArgumentException("Mesh: triangle index count must be a multiple of 3");
            foreach (var i in a) if (i < 0 || i >= m_Vertices.Length) throw new ArgumentException("Mesh: triangle index " + i + " out of range");
            return a;
        }
        public void SetVertices(List<Vector3> inVertices) { vertices = inVertices.ToArray(); }
        public void SetNormals(List<Vector3> inNormals) { normals = inNormals.ToArray(); }
        public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) uv = uvs.ToArray(); }
        public void SetTriangles(int[] tris, int submesh) { SetTriangles((IList<int>)tris, submesh); }
        public void SetTriangles(List<int> tris, int submesh) { SetTriangles((IList<int>)tris, submesh); }
        void SetTriangles(IList<int> tris, int submesh)
        {
            if (submesh < 0 || submesh >= m_SubMeshes.Count) throw new ArgumentException("Mesh: submesh " + submesh + " out of range");
            m_SubMeshes[submesh] = Check(tris);
        }
        public int[] GetTriangles(int submesh) { return (int[])m_SubMeshes[submesh].Clone(); }
        public void Clear() { m_Vertices = new Vector3[0]; m_Normals = new Vector3[0]; m_UV = new Vector2[0]; m_SubMeshes = new List<int[]> { new int[0] }; m_Bounds = default(Bounds); }
        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { m_Bounds = default(Bounds); return; }
            var b = new Bounds(m_Vertices[0], Vector3.zero);
            foreach (var v in m_Vertices) b.Encapsulate(v);
            m_Bounds = b;
        }
        public void RecalculateNormals()
        {
            var n = new Vector3[m_Vertices.Length];
            foreach (var s in m_SubMeshes)
                for (int i = 0; i + 2 < s.Length; i += 3)
                {
                    var f = Vector3.Cross(m_Vertices[s[i + 1]] - m_Vertices[s[i]], m_Vertices[s[i + 2]] - m_Vertices[s[i]]);
                    n[s[i]] += f; n[s[i + 1]] += f; n[s[i + 2]] += f;
                }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            m_Normals = n;
        }
        public void RecalculateTangents() { }
        internal override Object CloneObject()
        {
            var m = new Mesh { m_Vertices = m_Vertices, m_Normals = m_Normals, m_UV = m_UV, m_Bounds = m_Bounds };
            m.m_SubMeshes = new List<int[]>(m_SubMeshes);
            return m;
        }
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        string[] m_Properties;

        // A shader is known by name; its property names follow its family (sprites/UI, particles, lit surfaces).
        public static Shader Find(string name)
        {
            if (name == null) return null;
            if (s_Shaders.TryGetValue(name, out var s) && s != null) return s;
            string[] props = name.StartsWith("Sprites/") || name.StartsWith("UI/") ? new[] { "_MainTex", "_Color" }
                : name.Contains("Particle") ? new[] { "_MainTex", "_TintColor", "_Color" }
                : new[] { "_Color", "_MainTex", "_BumpMap", "_MetallicGlossMap", "_Metallic", "_Glossiness", "_EmissionColor", "_EmissionMap" };
            s = new Shader { name = name, m_Properties = props };
            s_Shaders[name] = s;
            return s;
        }
        public int renderQueue { get { return 2000; } }
        public bool isSupported { get { return true; } }
        public int GetPropertyCount() { return m_Properties.Length; }
        public string GetPropertyName(int propertyIndex) { return m_Properties[propertyIndex]; }
        public int FindPropertyIndex(string propertyName) { return Array.IndexOf(m_Properties, propertyName); }
    }

    public class Material : Object
    {
        Shader m_Shader;
        readonly Dictionary<string, object> m_Props = new Dictionary<string, object>();
        readonly HashSet<string> m_Keywords = new HashSet<string>();
        int m_RenderQueue = -1;

        public Material(Shader shader)
        {
            m_Shader = shader;
            if (HasProperty("_Color")) m_Props["_Color"] = Color.white;
        }
        public Material(Material source)
        {
            m_Shader = source.m_Shader;
            name = source.name;
            CopyPropertiesFromMaterial(source);
        }
        public Shader shader { get { return m_Shader; } set { m_Shader = value; } }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public int renderQueue { get { return m_RenderQueue >= 0 ? m_RenderQueue : m_Shader != null ? m_Shader.renderQueue : 2000; } set { m_RenderQueue = value; } }
        public string[] shaderKeywords
        {
            get { return new List<string>(m_Keywords).ToArray(); }
            set { m_Keywords.Clear(); if (value != null) foreach (var k in value) m_Keywords.Add(k); }
        }
        public bool HasProperty(string name) { return m_Shader != null && m_Shader.FindPropertyIndex(name) >= 0; }
        T Get<T>(string n) { return m_Props.TryGetValue(n, out var v) && v is T t ? t : default(T); }
        public void SetColor(string name, Color value) { m_Props[name] = value; }
        public Color GetColor(string name) { return Get<Color>(name); }
        public void SetVector(string name, Vector4 value) { m_Props[name] = value; }
        public Vector4 GetVector(string name) { return Get<Vector4>(name); }
        public void SetFloat(string name, float value) { m_Props[name] = value; }
        public float GetFloat(string name) { return Get<float>(name); }
        public void SetInt(string name, int value) { m_Props[name] = (float)value; }
        public int GetInt(string name) { return (int)Get<float>(name); }
        public void SetTexture(string name, Texture value) { m_Props[name] = value; }
        public Texture GetTexture(string name) { return Get<Texture>(name); }
        public void EnableKeyword(string keyword) { m_Keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { m_Keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return m_Keywords.Contains(keyword); }
        public void CopyPropertiesFromMaterial(Material mat)
        {
            m_Props.Clear();
            foreach (var kv in mat.m_Props) m_Props[kv.Key] = kv.Value;
            shaderKeywords = mat.shaderKeywords;
            m_RenderQueue = mat.m_RenderQueue;
        }
        internal override Object CloneObject() { return new Material(this); }
    }

    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, DXT1 = 10, DXT5 = 12 }

    public class Texture : Object
    {
        [SerializeField] internal int m_Width, m_Height;
        public virtual int width { get { return m_Width; } set { m_Width = value; } }
        public virtual int height { get { return m_Height; } set { m_Height = value; } }
    }

    public sealed class Texture2D : Texture
    {
        static Texture2D s_White, s_Black;
        [SerializeField] TextureFormat m_Format = TextureFormat.RGBA32;
        [SerializeField] internal byte[] m_Data;

        public Texture2D(int width, int height) { m_Width = width; m_Height = height; }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) { m_Format = textureFormat; }
        public TextureFormat format { get { return m_Format; } }
        public static Texture2D whiteTexture { get { if (s_White == null) s_White = new Texture2D(4, 4) { name = "UnityWhite" }; return s_White; } }
        public static Texture2D blackTexture { get { if (s_Black == null) s_Black = new Texture2D(4, 4) { name = "UnityBlack" }; return s_Black; } }
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
    }

    public static class ImageConversion
    {
        static readonly byte[] Png = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

        // Reads the size from the PNG header (IHDR); bytes that are no PNG leave the texture as it is.
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            if (tex == null || data == null || data.Length < 24) return false;
            for (int i = 0; i < Png.Length; i++) if (data[i] != Png[i]) return false;
            if (data[12] != 'I' || data[13] != 'H' || data[14] != 'D' || data[15] != 'R') return false;
            int w = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
            int h = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
            if (w <= 0 || h <= 0) return false;
            tex.m_Width = w;
            tex.m_Height = h;
            tex.m_Data = (byte[])data.Clone();
            return true;
        }
        public static bool LoadImage(this Texture2D tex, byte[] data) { return LoadImage(tex, data, false); }
    }

    public sealed class Sprite : Object
    {
        [SerializeField] Texture2D m_Texture;
        [SerializeField] Rect m_Rect;
        [SerializeField] Vector2 m_Pivot;
        [SerializeField] float m_PixelsPerUnit = 100f;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            if (texture == null) throw new ArgumentNullException(nameof(texture));
            return new Sprite { m_Texture = texture, m_Rect = rect, m_Pivot = Vector2.Scale(pivot, rect.size), m_PixelsPerUnit = pixelsPerUnit };
        }
        public Texture2D texture { get { return m_Texture; } }
        public Rect rect { get { return m_Rect; } }
        public Vector2 pivot { get { return m_Pivot; } }
        public float pixelsPerUnit { get { return m_PixelsPerUnit; } }
    }

    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material[] m_Materials = new Material[0];
        [SerializeField] ShadowCastingMode m_CastShadows = ShadowCastingMode.On;
        [SerializeField] bool m_ReceiveShadows = true;
        bool m_Instanced;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public bool isVisible { get { return m_Enabled && gameObject.activeInHierarchy; } }
        public ShadowCastingMode shadowCastingMode { get { return m_CastShadows; } set { m_CastShadows = value; } }
        public bool receiveShadows { get { return m_ReceiveShadows; } set { m_ReceiveShadows = value; } }
        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set { var a = m_Materials.Length > 0 ? (Material[])m_Materials.Clone() : new Material[1]; a[0] = value; m_Materials = a; }
        }
        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }
        // The per-renderer copies the engine makes on first use of .material / .materials.
        public Material[] materials
        {
            get
            {
                if (!m_Instanced)
                {
                    m_Instanced = true;
                    for (int i = 0; i < m_Materials.Length; i++)
                        if (m_Materials[i] != null) m_Materials[i] = new Material(m_Materials[i]) { name = m_Materials[i].name + " (Instance)" };
                }
                return (Material[])m_Materials.Clone();
            }
            set { sharedMaterials = value; m_Instanced = true; }
        }
        public Material material
        {
            get { var a = materials; return a.Length > 0 ? a[0] : null; }
            set { sharedMaterial = value; m_Instanced = true; }
        }
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

        internal static Bounds WorldBounds(Transform t, Bounds local)
        {
            Vector3 lo = local.min, hi = local.max;
            var b = new Bounds(t.TransformPoint(lo), Vector3.zero);
            for (int i = 1; i < 8; i++)
                b.Encapsulate(t.TransformPoint(new Vector3((i & 1) != 0 ? hi.x : lo.x, (i & 2) != 0 ? hi.y : lo.y, (i & 4) != 0 ? hi.z : lo.z)));
            return b;
        }
    }

    public class MeshRenderer : Renderer
    {
        public override Bounds bounds
        {
            get { var mf = GetComponent<MeshFilter>(); return mf != null && mf.sharedMesh != null ? WorldBounds(transform, mf.sharedMesh.bounds) : base.bounds; }
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        [SerializeField] Mesh m_Mesh;
        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }
        public override Bounds bounds { get { return m_Mesh != null ? WorldBounds(transform, m_Mesh.bounds) : base.bounds; } }
    }

    public sealed class SpriteRenderer : Renderer
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] Color m_Color = Color.white;
        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
        public Color color { get { return m_Color; } set { m_Color = value; } }
    }

    public enum ParticleSystemRenderMode { Billboard, Stretch, HorizontalBillboard, VerticalBillboard, Mesh, None }

    public sealed class ParticleSystemRenderer : Renderer
    {
        [SerializeField] ParticleSystemRenderMode m_RenderMode;
        public ParticleSystemRenderMode renderMode { get { return m_RenderMode; } set { m_RenderMode = value; } }
    }

    public sealed class MeshFilter : Component
    {
        [SerializeField] Mesh m_Mesh;
        bool m_Instanced;
        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; m_Instanced = false; } }
        public Mesh mesh
        {
            get
            {
                if (m_Mesh != null && !m_Instanced)
                {
                    var copy = (Mesh)Instantiate(m_Mesh);
                    copy.name = m_Mesh.name + " Instance";
                    m_Mesh = copy;
                    m_Instanced = true;
                }
                return m_Mesh;
            }
            set { m_Mesh = value; m_Instanced = true; }
        }
    }

    public enum LightType { Spot, Directional, Point, Area }
    public enum LightShadows { None, Hard, Soft }

    public sealed class Light : Behaviour
    {
        [SerializeField] LightType m_Type = LightType.Point;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] float m_Intensity = 1f, m_Range = 10f, m_SpotAngle = 30f;
        [SerializeField] LightShadows m_Shadows;
        public LightType type { get { return m_Type; } set { m_Type = value; } }
        public Color color { get { return m_Color; } set { m_Color = value; } }
        public float intensity { get { return m_Intensity; } set { m_Intensity = value; } }
        public float range { get { return m_Range; } set { m_Range = value; } }
        public float spotAngle { get { return m_SpotAngle; } set { m_SpotAngle = value; } }
        public LightShadows shadows { get { return m_Shadows; } set { m_Shadows = value; } }
    }

    [Serializable]
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
    }

    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] Keyframe[] m_Keys;
        public AnimationCurve(params Keyframe[] keys) { m_Keys = keys == null ? new Keyframe[0] : (Keyframe[])keys.Clone(); }
        public AnimationCurve() : this(new Keyframe[0]) { }
        public Keyframe[] keys { get { return (Keyframe[])m_Keys.Clone(); } set { m_Keys = (Keyframe[])value.Clone(); } }
        public int length { get { return m_Keys.Length; } }
        public Keyframe this[int index] { get { return m_Keys[index]; } }
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float slope = timeEnd == timeStart ? 0f : (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
        }
        // Hermite interpolation between the keys, held constant outside them.
        public float Evaluate(float time)
        {
            if (m_Keys.Length == 0) return 0f;
            if (time <= m_Keys[0].time) return m_Keys[0].value;
            for (int i = 1; i < m_Keys.Length; i++)
            {
                Keyframe k0 = m_Keys[i - 1], k1 = m_Keys[i];
                if (time > k1.time) continue;
                float dt = k1.time - k0.time, s = dt <= 0f ? 1f : (time - k0.time) / dt, s2 = s * s, s3 = s2 * s;
                return (2 * s3 - 3 * s2 + 1) * k0.value + (s3 - 2 * s2 + s) * k0.outTangent * dt + (-2 * s3 + 3 * s2) * k1.value + (s3 - s2) * k1.inTangent * dt;
            }
            return m_Keys[m_Keys.Length - 1].value;
        }
    }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha, time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient
    {
        [SerializeField] GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        [SerializeField] GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
        public GradientColorKey[] colorKeys { get { return (GradientColorKey[])m_ColorKeys.Clone(); } set { m_ColorKeys = (GradientColorKey[])value.Clone(); } }
        public GradientAlphaKey[] alphaKeys { get { return (GradientAlphaKey[])m_AlphaKeys.Clone(); } set { m_AlphaKeys = (GradientAlphaKey[])value.Clone(); } }
        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) { this.colorKeys = colorKeys; this.alphaKeys = alphaKeys; }
        public Color Evaluate(float time)
        {
            var c = Blend(m_ColorKeys.Length, i => m_ColorKeys[i].time, i => (Vector4)m_ColorKeys[i].color, time);
            var a = Blend(m_AlphaKeys.Length, i => m_AlphaKeys[i].time, i => new Vector4(m_AlphaKeys[i].alpha, 0f, 0f, 0f), time);
            return new Color(c.x, c.y, c.z, a.x);
        }
        static Vector4 Blend(int n, Func<int, float> t, Func<int, Vector4> v, float time)
        {
            if (n == 0) return Vector4.one;
            if (time <= t(0)) return v(0);
            for (int i = 1; i < n; i++)
            {
                if (time > t(i)) continue;
                float f = Mathf.InverseLerp(t(i - 1), t(i), time);
                Vector4 a = v(i - 1), b = v(i);
                return new Vector4(a.x + (b.x - a.x) * f, a.y + (b.y - a.y) * f, a.z + (b.z - a.z) * f, a.w + (b.w - a.w) * f);
            }
            return v(n - 1);
        }
    }

    public enum ParticleSystemSimulationSpace { Local, World, Custom }
    public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Mesh = 6, Circle = 10, Edge = 12, Rectangle = 18 }
    public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }
    public enum ParticleSystemGradientMode { Color, Gradient, TwoColors, TwoGradients, RandomColor }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    // Modules are views: every property reads and writes the data held by the system.
    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Component
    {
        [Serializable] internal class MainData
        {
            public float duration = 5f, simulationSpeed = 1f;
            public bool loop = true, playOnAwake = true;
            public MinMaxCurve startLifetime = 5f, startSpeed = 5f, startSize = 1f, startRotation = 0f, startDelay = 0f, gravityModifier = 0f;
            public MinMaxGradient startColor = Color.white;
            public int maxParticles = 1000;
            public ParticleSystemSimulationSpace simulationSpace;
        }
        [Serializable] internal class EmissionData { public bool enabled = true; public MinMaxCurve rateOverTime = 10f, rateOverDistance = 0f; }
        [Serializable] internal class ShapeData
        {
            public bool enabled = true;
            public ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
            public float radius = 1f, angle = 25f, arc = 360f;
            public Vector3 position, rotation, scale = Vector3.one;
        }
        [Serializable] internal class ColorData { public bool enabled; public MinMaxGradient color = new Gradient(); }
        [Serializable] internal class SizeData { public bool enabled; public MinMaxCurve size = 1f; }

        [SerializeField] internal MainData m_Main = new MainData();
        [SerializeField] internal EmissionData m_Emission = new EmissionData();
        [SerializeField] internal ShapeData m_Shape = new ShapeData();
        [SerializeField] internal ColorData m_ColorOverLifetime = new ColorData();
        [SerializeField] internal SizeData m_SizeOverLifetime = new SizeData();
        bool m_Playing;

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        public ShapeModule shape { get { return new ShapeModule(this); } }
        public ColorOverLifetimeModule colorOverLifetime { get { return new ColorOverLifetimeModule(this); } }
        public SizeOverLifetimeModule sizeOverLifetime { get { return new SizeOverLifetimeModule(this); } }
        public bool isPlaying { get { return m_Playing; } }
        public bool isEmitting { get { return m_Playing && m_Emission.enabled; } }
        public bool isStopped { get { return !m_Playing; } }

        ParticleSystem[] Systems(bool withChildren) { return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this }; }
        public void Play() { Play(true); }
        public void Play(bool withChildren) { foreach (var ps in Systems(withChildren)) if (ps.gameObject.activeInHierarchy) ps.m_Playing = true; }
        public void Stop() { Stop(true); }
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting) { foreach (var ps in Systems(withChildren)) ps.m_Playing = false; }
        public void Clear() { Clear(true); }
        public void Clear(bool withChildren) { }
        internal override void OnEngineActive(bool active) { m_Playing = active && m_Main.playOnAwake; }

        public struct MainModule
        {
            readonly ParticleSystem m_PS;
            internal MainModule(ParticleSystem ps) { m_PS = ps; }
            MainData D { get { return m_PS.m_Main; } }
            public float duration { get { return D.duration; } set { D.duration = value; } }
            public bool loop { get { return D.loop; } set { D.loop = value; } }
            public bool playOnAwake { get { return D.playOnAwake; } set { D.playOnAwake = value; } }
            public MinMaxCurve startLifetime { get { return D.startLifetime; } set { D.startLifetime = value; } }
            public MinMaxCurve startSpeed { get { return D.startSpeed; } set { D.startSpeed = value; } }
            public MinMaxCurve startSize { get { return D.startSize; } set { D.startSize = value; } }
            public MinMaxCurve startRotation { get { return D.startRotation; } set { D.startRotation = value; } }
            public MinMaxCurve startDelay { get { return D.startDelay; } set { D.startDelay = value; } }
            public MinMaxCurve gravityModifier { get { return D.gravityModifier; } set { D.gravityModifier = value; } }
            public MinMaxGradient startColor { get { return D.startColor; } set { D.startColor = value; } }
            public int maxParticles { get { return D.maxParticles; } set { D.maxParticles = value; } }
            public ParticleSystemSimulationSpace simulationSpace { get { return D.simulationSpace; } set { D.simulationSpace = value; } }
            public float simulationSpeed { get { return D.simulationSpeed; } set { D.simulationSpeed = value; } }
        }
        public struct EmissionModule
        {
            readonly ParticleSystem m_PS;
            internal EmissionModule(ParticleSystem ps) { m_PS = ps; }
            public bool enabled { get { return m_PS.m_Emission.enabled; } set { m_PS.m_Emission.enabled = value; } }
            public MinMaxCurve rateOverTime { get { return m_PS.m_Emission.rateOverTime; } set { m_PS.m_Emission.rateOverTime = value; } }
            public MinMaxCurve rateOverDistance { get { return m_PS.m_Emission.rateOverDistance; } set { m_PS.m_Emission.rateOverDistance = value; } }
        }
        public struct ShapeModule
        {
            readonly ParticleSystem m_PS;
            internal ShapeModule(ParticleSystem ps) { m_PS = ps; }
            ShapeData D { get { return m_PS.m_Shape; } }
            public bool enabled { get { return D.enabled; } set { D.enabled = value; } }
            public ParticleSystemShapeType shapeType { get { return D.shapeType; } set { D.shapeType = value; } }
            public float radius { get { return D.radius; } set { D.radius = value; } }
            public float angle { get { return D.angle; } set { D.angle = value; } }
            public float arc { get { return D.arc; } set { D.arc = value; } }
            public Vector3 position { get { return D.position; } set { D.position = value; } }
            public Vector3 rotation { get { return D.rotation; } set { D.rotation = value; } }
            public Vector3 scale { get { return D.scale; } set { D.scale = value; } }
        }
        public struct ColorOverLifetimeModule
        {
            readonly ParticleSystem m_PS;
            internal ColorOverLifetimeModule(ParticleSystem ps) { m_PS = ps; }
            public bool enabled { get { return m_PS.m_ColorOverLifetime.enabled; } set { m_PS.m_ColorOverLifetime.enabled = value; } }
            public MinMaxGradient color { get { return m_PS.m_ColorOverLifetime.color; } set { m_PS.m_ColorOverLifetime.color = value; } }
        }
        public struct SizeOverLifetimeModule
        {
            readonly ParticleSystem m_PS;
            internal SizeOverLifetimeModule(ParticleSystem ps) { m_PS = ps; }
            public bool enabled { get { return m_PS.m_SizeOverLifetime.enabled; } set { m_PS.m_SizeOverLifetime.enabled = value; } }
            public MinMaxCurve size { get { return m_PS.m_SizeOverLifetime.size; } set { m_PS.m_SizeOverLifetime.size = value; } }
        }

        [Serializable]
        public struct MinMaxCurve
        {
            [SerializeField] ParticleSystemCurveMode m_Mode;
            [SerializeField] float m_CurveMultiplier, m_ConstantMin, m_ConstantMax;
            [SerializeField] AnimationCurve m_CurveMin, m_CurveMax;
            public MinMaxCurve(float constant) : this() { m_Mode = ParticleSystemCurveMode.Constant; m_ConstantMin = m_ConstantMax = constant; }
            public MinMaxCurve(float min, float max) : this() { m_Mode = ParticleSystemCurveMode.TwoConstants; m_ConstantMin = min; m_ConstantMax = max; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) : this() { m_Mode = ParticleSystemCurveMode.Curve; m_CurveMultiplier = multiplier; m_CurveMax = curve; }
            public MinMaxCurve(float multiplier, AnimationCurve min, AnimationCurve max) : this(multiplier, max) { m_Mode = ParticleSystemCurveMode.TwoCurves; m_CurveMin = min; }
            public ParticleSystemCurveMode mode { get { return m_Mode; } set { m_Mode = value; } }
            public float constant { get { return m_ConstantMax; } set { m_ConstantMax = value; } }
            public float constantMin { get { return m_ConstantMin; } set { m_ConstantMin = value; } }
            public float constantMax { get { return m_ConstantMax; } set { m_ConstantMax = value; } }
            public float curveMultiplier { get { return m_CurveMultiplier; } set { m_CurveMultiplier = value; } }
            public AnimationCurve curve { get { return m_CurveMax; } set { m_CurveMax = value; } }
            public AnimationCurve curveMin { get { return m_CurveMin; } set { m_CurveMin = value; } }
            public AnimationCurve curveMax { get { return m_CurveMax; } set { m_CurveMax = value; } }
            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        [Serializable]
        public struct MinMaxGradient
        {
            [SerializeField] ParticleSystemGradientMode m_Mode;
            [SerializeField] Color m_ColorMin, m_ColorMax;
            [SerializeField] Gradient m_GradientMin, m_GradientMax;
            public MinMaxGradient(Color color) : this() { m_Mode = ParticleSystemGradientMode.Color; m_ColorMax = color; }
            public MinMaxGradient(Color min, Color max) : this() { m_Mode = ParticleSystemGradientMode.TwoColors; m_ColorMin = min; m_ColorMax = max; }
            public MinMaxGradient(Gradient gradient) : this() { m_Mode = ParticleSystemGradientMode.Gradient; m_GradientMax = gradient; }
            public MinMaxGradient(Gradient min, Gradient max) : this() { m_Mode = ParticleSystemGradientMode.TwoGradients; m_GradientMin = min; m_GradientMax = max; }
            public ParticleSystemGradientMode mode { get { return m_Mode; } set { m_Mode = value; } }
            public Color color { get { return m_ColorMax; } set { m_ColorMax = value; } }
            public Color colorMin { get { return m_ColorMin; } set { m_ColorMin = value; } }
            public Color colorMax { get { return m_ColorMax; } set { m_ColorMax = value; } }
            public Gradient gradient { get { return m_GradientMax; } set { m_GradientMax = value; } }
            public Gradient gradientMin { get { return m_GradientMin; } set { m_GradientMin = value; } }
            public Gradient gradientMax { get { return m_GradientMax; } set { m_GradientMax = value; } }
            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
            public static implicit operator MinMaxGradient(Gradient gradient) { return new MinMaxGradient(gradient); }
        }
    }
}
