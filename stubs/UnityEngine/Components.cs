// Plain stand-in of the Unity engine written for this project: colliders, physics queries, layers, audio.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] bool m_IsTrigger;
        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }
        // World-space box around the collider, from its shape, position, rotation and scale.
        public Bounds bounds { get { return Renderer.WorldBounds(transform, LocalBounds()); } }
        internal virtual Bounds LocalBounds() { return new Bounds(Vector3.zero, Vector3.zero); }
    }

    public sealed class BoxCollider : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] Vector3 m_Size = Vector3.one;
        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public Vector3 size { get { return m_Size; } set { m_Size = value; } }
        internal override Bounds LocalBounds() { return new Bounds(m_Center, m_Size); }
    }

    public sealed class SphereCollider : Collider
    {
        [SerializeField] float m_Radius = 0.5f;
        public float radius { get { return m_Radius; } set { m_Radius = value; } }
        internal override Bounds LocalBounds() { return new Bounds(Vector3.zero, Vector3.one * (2f * m_Radius)); }
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public static class Physics
    {
        /// <summary>
        /// OverlapSphere in this stub defaults to this mask, unlike Unity, where the OverlapSphere
        /// default is all layers.
        /// </summary>
        public const int DefaultRaycastLayers = -5;
        public static bool queriesHitTriggers { get; set; } = true;

        // Colliders of live, active objects whose world bounds touch the sphere and whose layer is in the mask.
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            bool triggers = queryTriggerInteraction == QueryTriggerInteraction.Collide
                || queryTriggerInteraction == QueryTriggerInteraction.UseGlobal && queriesHitTriggers;
            var res = new List<Collider>();
            foreach (var o in Object.s_All.ToArray())
            {
                if (!(o is Collider c) || c.m_Destroyed || !c.enabled || !c.gameObject.activeInHierarchy) continue;
                if ((layerMask & (1 << c.gameObject.layer)) == 0 || c.isTrigger && !triggers) continue;
                // A collider counts when its axis-aligned world bounds come within the radius, so
                // a rotated box or the corners of a sphere's bounding box can be hit when the real
                // shape is missed, unlike Unity, which tests the collider's actual shape.
                if (c.bounds.SqrDistance(position) <= radius * radius) res.Add(c);
            }
            return res.ToArray();
        }
    }

    [Serializable]
    public struct LayerMask
    {
        // The layers of the game (fixed numbers; 0-7 are the engine's own).
        static readonly string[] s_Names =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "effect", "character", "piece", "terrain", "item", "ghost", "character_trigger", "static_solid",
            "piece_nonsolid", "character_ghost", "hitbox", "skybox", "Default_small", "WaterVolume", "weapon", "blocker",
            "pathblocker", "viewblock", "character_net", "character_noenv", "vehicle", "effect_area", "smoke", ""
        };
        public static int NameToLayer(string layerName) { return string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(s_Names, layerName); }
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var n in layerNames) { int l = NameToLayer(n); if (l >= 0) mask |= 1 << l; }
            return mask;
        }
    }

    public sealed class AudioClip : Object
    {
        [SerializeField] int m_Samples, m_Channels, m_Frequency;
        [SerializeField] float[] m_Data = new float[0];

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples <= 0 || channels <= 0 || frequency <= 0) throw new ArgumentException("AudioClip.Create: length, channels and frequency must be positive");
            return new AudioClip { name = name, m_Samples = lengthSamples, m_Channels = channels, m_Frequency = frequency, m_Data = new float[lengthSamples * channels] };
        }
        public float length { get { return m_Frequency > 0 ? (float)m_Samples / m_Frequency : 0f; } }
        // offsetSamples counts sample frames; data holds interleaved channels.
        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null || offsetSamples < 0 || offsetSamples >= Math.Max(1, m_Samples)) return false;
            int start = offsetSamples * m_Channels;
            Array.Copy(data, 0, m_Data, start, Math.Min(data.Length, m_Data.Length - start));
            return true;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        [SerializeField] AudioClip m_Clip;
        [SerializeField] bool m_PlayOnAwake = true;
        [SerializeField] float m_SpatialBlend, m_MaxDistance = 500f;

        public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
        public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }
        public float spatialBlend { get { return m_SpatialBlend; } set { m_SpatialBlend = Mathf.Clamp01(value); } }
        public float maxDistance { get { return m_MaxDistance; } set { m_MaxDistance = value; } }
    }
}
