// Plain stand-in of the game's network and world classes (ZNet, ZNetView, ZDO, ZNetScene, ZoneSystem), written for this project.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

// Single player: the local peer owns every ZNetView, the world time runs with the frames.
public partial class ZNet : MonoBehaviour
{
    public static ZNet instance { get; internal set; }
    public double m_netTime;
    /// <summary>
    /// Every run has the fixed peer id 1 in this stub, where the game uses an id drawn for each
    /// session.
    /// </summary>
    private readonly long m_uid = 1L;

    private void Awake() { instance = this; }
    private void Update() { m_netTime += Time.deltaTime; }
    public long GetUID() { return m_uid; }
    public double GetTimeSeconds() { return m_netTime; }
    public DateTime GetTime() { return new DateTime(2000, 1, 1).AddSeconds(m_netTime); }
    internal static long LocalUID() { return instance != null ? instance.GetUID() : 0L; }
}

public partial struct ZDOID
{
}

public partial class ZDO
{
    private long m_owner;
    /// <summary>
    /// Values are kept under their plain string names, where the game's ZDO keys them by the stable
    /// hashes of those names.
    /// </summary>
    private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

    public ZDO(long owner) { m_owner = owner; }
    public bool IsOwner() { return m_owner == ZNet.LocalUID(); }
    public long GetOwner() { return m_owner; }

    private T Get<T>(string name, T defaultValue) { object o; return m_values.TryGetValue(name, out o) && o is T ? (T)o : defaultValue; }
    public string GetString(string name, string defaultValue = "") { return Get(name, defaultValue); }
    public float GetFloat(string name, float defaultValue = 0f) { return Get(name, defaultValue); }
    public int GetInt(string name, int defaultValue = 0) { return Get(name, defaultValue); }
    public long GetLong(string name, long defaultValue = 0L) { return Get(name, defaultValue); }
    public bool GetBool(string name, bool defaultValue = false) { return Get(name, defaultValue); }
    public void Set(string name, string value) { m_values[name] = value; }
    public void Set(string name, float value) { m_values[name] = value; }
    public void Set(string name, int value) { m_values[name] = value; }
    public void Set(string name, long value) { m_values[name] = value; }
    public void Set(string name, bool value) { m_values[name] = value; }
}

// Live instances get a ZDO in Awake; prefabs (inert) hold none. RPCs run on the owner, which is the local peer.
public partial class ZNetView : MonoBehaviour
{
    private ZDO m_zdo;
    private Dictionary<string, Delegate> m_functions;

    private void Awake()
    {
        m_zdo = new ZDO(ZNet.LocalUID());
        m_functions = new Dictionary<string, Delegate>();
    }

    private void OnDestroy() { m_zdo = null; }
    public ZDO GetZDO() { return m_zdo; }
    public bool IsValid() { return m_zdo != null; }
    public bool IsOwner() { return m_zdo != null && m_zdo.IsOwner(); }
    public void Register(string name, Action<long> f) { Add(name, f); }
    public void Register<T>(string name, Action<long, T> f) { Add(name, f); }
    private void Add(string name, Delegate f) { if (m_functions != null) { m_functions[name] = f; } }

    public void InvokeRPC(string method, params object[] parameters)
    {
        InvokeRPC(m_zdo != null ? m_zdo.GetOwner() : 0L, method, parameters);
    }

    /// <summary>
    /// The target peer is ignored and the handler runs at once on this object, where the game
    /// routes the call over the network to that peer.
    /// </summary>
    public void InvokeRPC(long targetPeerID, string method, params object[] parameters)
    {
        Delegate f;
        if (m_zdo == null || m_functions == null || !m_functions.TryGetValue(method, out f)) { return; }
        object[] args = new object[parameters.Length + 1];
        args[0] = ZNet.LocalUID();
        Array.Copy(parameters, 0, args, 1, parameters.Length);
        f.DynamicInvoke(args);
    }
}

public partial class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance { get; internal set; }
    public List<GameObject> m_prefabs = new List<GameObject>();
    public List<GameObject> m_nonNetViewPrefabs = new List<GameObject>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake() { instance = this; }

    public GameObject GetPrefab(string name)
    {
        foreach (List<GameObject> list in new[] { m_prefabs, m_nonNetViewPrefabs })
        {
            foreach (GameObject go in list) { if (go != null && go.name == name) { return go; } }
        }
        return null;
    }
}

public partial class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance { get; internal set; }
    private readonly HashSet<string> m_globalKeys = new HashSet<string>();

    private void Awake() { instance = this; }
    public bool GetGlobalKey(string name) { return m_globalKeys.Contains(name); }
    public void SetGlobalKey(string name) { m_globalKeys.Add(name); }
}

public static partial class Utils
{
    public static string GetPrefabName(GameObject go) { return go == null ? "" : GetPrefabName(go.name); }

    public static string GetPrefabName(string name)
    {
        int i = name.IndexOf("(Clone)", StringComparison.Ordinal);
        return (i >= 0 ? name.Substring(0, i) : name).Trim();
    }
}

public static partial class StringExtensionMethods
{
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            int h = 5381;
            foreach (char c in str) { h = ((h << 5) + h) ^ c; }
            return h;
        }
    }
}
