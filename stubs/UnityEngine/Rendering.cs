// Plain stand-in of the Unity engine written for this project: meshes, materials, textures, sprites, renderers, lights, particles.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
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
        public Vector2[] uv { get { return (Vector2[])m_UV.Clone(); } set { m_UV = (Vector2[])(value ?? new Vector2[0]).Clone(); } }
        public int[] triangles
        {
            get { var all = new List<int>(); foreach (var s in m_SubMeshes) all.AddRange(s); return all.ToArray(); }
            set { m_SubMeshes = new List<int[]> { Check(value) }; }
        }
        public Bounds bounds { get { return m_Bounds; } set { m_Bounds = value; } }

        int[] Check(IList<int> tris)
        {
            var a = new int[tris == null ? 0 : tris.Count];
            if (tris != null) tris.CopyTo(a, 0);
            // Throws here on a bad triangle list or index, unlike Unity, which logs an error and
            // leaves the triangles unchanged.
            if (a.Length % 3 != 0) throw new ArgumentException("Mesh: triangle index count must be a multiple of 3");
            foreach (var i in a) if (i < 0 || i >= m_Vertices.Length) throw new ArgumentException("Mesh: triangle index " + i + " out of range");
            return a;
        }
        public void SetVertices(List<Vector3> inVertices) { vertices = inVertices.ToArray(); }
        /// <summary>
        /// Channels other than 0 are ignored in this stub, unlike Unity, which fills uv2 and the
        /// further UV channels from them.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) uv = uvs.ToArray(); }
        public void SetTriangles(List<int> tris, int submesh) { SetTriangles((IList<int>)tris, submesh); }
        void SetTriangles(IList<int> tris, int submesh)
        {
            // Throws here for a submesh index outside the list, unlike Unity, which logs an error
            // instead.
            if (submesh < 0 || submesh >= m_SubMeshes.Count) throw new ArgumentException("Mesh: submesh " + submesh + " out of range");
            m_SubMeshes[submesh] = Check(tris);
        }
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
            // Any name yields a shader here, unlike Unity, whose Shader.Find returns null for a
            // shader it cannot find. The property list is picked only from the name's prefix or
            // text.
            string[] props = name.StartsWith("Sprites/") || name.StartsWith("UI/") ? new[] { "_MainTex", "_Color" }
                : name.Contains("Particle") ? new[] { "_MainTex", "_TintColor", "_Color" }
                : new[] { "_Color", "_MainTex", "_BumpMap", "_MetallicGlossMap", "_Metallic", "_Glossiness", "_EmissionColor", "_EmissionMap" };
            s = new Shader { name = name, m_Properties = props };
            s_Shaders[name] = s;
            return s;
        }
        public int FindPropertyIndex(string propertyName) { return Array.IndexOf(m_Properties, propertyName); }
    }

    public class Material : Object
    {
        Shader m_Shader;
        readonly Dictionary<string, object> m_Props = new Dictionary<string, object>();
        readonly HashSet<string> m_Keywords = new HashSet<string>();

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
        public string[] shaderKeywords
        {
            get { return new List<string>(m_Keywords).ToArray(); }
            set { m_Keywords.Clear(); if (value != null) foreach (var k in value) m_Keywords.Add(k); }
        }
        public bool HasProperty(string name) { return m_Shader != null && m_Shader.FindPropertyIndex(name) >= 0; }
        T Get<T>(string n) { return m_Props.TryGetValue(n, out var v) && v is T t ? t : default(T); }
        public void SetColor(string name, Color value) { m_Props[name] = value; }
        public Color GetColor(string name) { return Get<Color>(name); }
        public void SetFloat(string name, float value) { m_Props[name] = value; }
        public void SetTexture(string name, Texture value) { m_Props[name] = value; }
        public void EnableKeyword(string keyword) { m_Keywords.Add(keyword); }
        public void CopyPropertiesFromMaterial(Material mat)
        {
            m_Props.Clear();
            foreach (var kv in mat.m_Props) m_Props[kv.Key] = kv.Value;
            shaderKeywords = mat.shaderKeywords;
        }
        internal override Object CloneObject() { return new Material(this); }
    }

    public enum TextureFormat { RGBA32 = 4 }

    public class Texture : Object
    {
        [SerializeField] internal int m_Width, m_Height;
        public virtual int width { get { return m_Width; } set { m_Width = value; } }
        public virtual int height { get { return m_Height; } set { m_Height = value; } }
    }

    public sealed class Texture2D : Texture
    {
        static Texture2D s_White;
        [SerializeField] TextureFormat m_Format = TextureFormat.RGBA32;
        [SerializeField] internal byte[] m_Data;

        public Texture2D(int width, int height) { m_Width = width; m_Height = height; }
        /// <summary>
        /// mipChain is ignored in this stub, unlike Unity, which builds a mip chain when it is
        /// true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) { m_Format = textureFormat; }
        public static Texture2D whiteTexture { get { if (s_White == null) s_White = new Texture2D(4, 4) { name = "UnityWhite" }; return s_White; } }
    }

    public static class ImageConversion
    {
        static readonly byte[] Png = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

        // Reads the size from the PNG header (IHDR); bytes that are no PNG leave the texture as it is.
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            // Only PNG bytes are accepted, and only the width and height are read while the raw
            // bytes are kept undecoded. Unity also decodes JPG data and marks the texture
            // non-readable when markNonReadable is true, which this stub ignores.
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
        [SerializeField] Rect m_Rect;
        [SerializeField] float m_PixelsPerUnit = 100f;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            if (texture == null) throw new ArgumentNullException(nameof(texture));
            // The texture and the pivot are not kept in this stub, unlike Unity, where the sprite
            // holds both.
            return new Sprite { m_Rect = rect, m_PixelsPerUnit = pixelsPerUnit };
        }
        public Rect rect { get { return m_Rect; } }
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
    }

    public class SkinnedMeshRenderer : Renderer
    {
        [SerializeField] Mesh m_Mesh;
        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }
    }

    public sealed class SpriteRenderer : Renderer
    {
        [SerializeField] Sprite m_Sprite;
        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
    }

    public enum ParticleSystemRenderMode { Billboard }

    public sealed class ParticleSystemRenderer : Renderer
    {
        [SerializeField] ParticleSystemRenderMode m_RenderMode;
        public ParticleSystemRenderMode renderMode { get { return m_RenderMode; } set { m_RenderMode = value; } }
    }

    public sealed class MeshFilter : Component
    {
        [SerializeField] Mesh m_Mesh;
        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }
    }

    public enum LightType { Spot, Directional, Point }
    public enum LightShadows { None }

    public sealed class Light : Behaviour
    {
        [SerializeField] LightType m_Type = LightType.Point;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] float m_Intensity = 1f, m_Range = 10f;
        [SerializeField] LightShadows m_Shadows;
        public LightType type { get { return m_Type; } set { m_Type = value; } }
        public Color color { get { return m_Color; } set { m_Color = value; } }
        public float intensity { get { return m_Intensity; } set { m_Intensity = value; } }
        public float range { get { return m_Range; } set { m_Range = value; } }
        public LightShadows shadows { get { return m_Shadows; } set { m_Shadows = value; } }
    }

    [Serializable]
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
    }

    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] Keyframe[] m_Keys;
        public AnimationCurve(params Keyframe[] keys) { m_Keys = keys == null ? new Keyframe[0] : (Keyframe[])keys.Clone(); }
        public AnimationCurve() : this(new Keyframe[0]) { }
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            // When the two times are equal, this stub still builds two keys with slope 0, unlike
            // Unity, which returns a curve with a single key at timeStart.
            float slope = timeEnd == timeStart ? 0f : (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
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
    }

    public enum ParticleSystemSimulationSpace { Local, World }
    public enum ParticleSystemShapeType { Cone = 4, Circle = 10 }

    // Modules are views: every property reads and writes the data held by the system.
    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Component
    {
        [Serializable] internal class MainData
        {
            public bool loop = true, playOnAwake = true;
            public MinMaxCurve startLifetime = 5f, startSpeed = 5f, startSize = 1f, startRotation = 0f, gravityModifier = 0f;
            public MinMaxGradient startColor = Color.white;
            public int maxParticles = 1000;
            public ParticleSystemSimulationSpace simulationSpace;
        }
        [Serializable] internal class EmissionData { public MinMaxCurve rateOverTime = 10f; }
        [Serializable] internal class ShapeData
        {
            public ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
            public float radius = 1f;
            public Vector3 rotation;
        }
        [Serializable] internal class ColorData { public bool enabled; public MinMaxGradient color = new Gradient(); }
        [Serializable] internal class SizeData { public bool enabled; public MinMaxCurve size = 1f; }

        [SerializeField] internal MainData m_Main = new MainData();
        [SerializeField] internal EmissionData m_Emission = new EmissionData();
        [SerializeField] internal ShapeData m_Shape = new ShapeData();
        [SerializeField] internal ColorData m_ColorOverLifetime = new ColorData();
        [SerializeField] internal SizeData m_SizeOverLifetime = new SizeData();

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        public ShapeModule shape { get { return new ShapeModule(this); } }
        public ColorOverLifetimeModule colorOverLifetime { get { return new ColorOverLifetimeModule(this); } }
        public SizeOverLifetimeModule sizeOverLifetime { get { return new SizeOverLifetimeModule(this); } }

        public struct MainModule
        {
            readonly ParticleSystem m_PS;
            internal MainModule(ParticleSystem ps) { m_PS = ps; }
            MainData D { get { return m_PS.m_Main; } }
            public bool loop { get { return D.loop; } set { D.loop = value; } }
            public bool playOnAwake { get { return D.playOnAwake; } set { D.playOnAwake = value; } }
            public MinMaxCurve startLifetime { get { return D.startLifetime; } set { D.startLifetime = value; } }
            public MinMaxCurve startSpeed { get { return D.startSpeed; } set { D.startSpeed = value; } }
            public MinMaxCurve startSize { get { return D.startSize; } set { D.startSize = value; } }
            public MinMaxCurve startRotation { get { return D.startRotation; } set { D.startRotation = value; } }
            public MinMaxCurve gravityModifier { get { return D.gravityModifier; } set { D.gravityModifier = value; } }
            public MinMaxGradient startColor { get { return D.startColor; } set { D.startColor = value; } }
            public int maxParticles { get { return D.maxParticles; } set { D.maxParticles = value; } }
            public ParticleSystemSimulationSpace simulationSpace { get { return D.simulationSpace; } set { D.simulationSpace = value; } }
        }
        public struct EmissionModule
        {
            readonly ParticleSystem m_PS;
            internal EmissionModule(ParticleSystem ps) { m_PS = ps; }
            public MinMaxCurve rateOverTime { get { return m_PS.m_Emission.rateOverTime; } set { m_PS.m_Emission.rateOverTime = value; } }
        }
        public struct ShapeModule
        {
            readonly ParticleSystem m_PS;
            internal ShapeModule(ParticleSystem ps) { m_PS = ps; }
            ShapeData D { get { return m_PS.m_Shape; } }
            public ParticleSystemShapeType shapeType { get { return D.shapeType; } set { D.shapeType = value; } }
            public float radius { get { return D.radius; } set { D.radius = value; } }
            public Vector3 rotation { get { return D.rotation; } set { D.rotation = value; } }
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
            [SerializeField] float m_CurveMultiplier, m_ConstantMin, m_ConstantMax;
            [SerializeField] AnimationCurve m_CurveMax;
            public MinMaxCurve(float constant) : this() { m_ConstantMin = m_ConstantMax = constant; }
            public MinMaxCurve(float min, float max) : this() { m_ConstantMin = min; m_ConstantMax = max; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) : this() { m_CurveMultiplier = multiplier; m_CurveMax = curve; }
            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        [Serializable]
        public struct MinMaxGradient
        {
            [SerializeField] Color m_ColorMax;
            [SerializeField] Gradient m_GradientMax;
            public MinMaxGradient(Color color) : this() { m_ColorMax = color; }
            public MinMaxGradient(Gradient gradient) : this() { m_GradientMax = gradient; }
            public Color color { get { return m_ColorMax; } set { m_ColorMax = value; } }
            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
            public static implicit operator MinMaxGradient(Gradient gradient) { return new MinMaxGradient(gradient); }
        }
    }
}
