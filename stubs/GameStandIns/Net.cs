// Stand-in for the game's networking (ZPackage, ZRpc, ZNet, ZNetPeer, ZRoutedRpc, ZDO, ZDOMan, ZNetView,
// ZNetScene): only the members the mod calls. A server ZNet and client ZNets live in one process:
// ZNet.Connect joins two of them with a pair of ZRpcs, messages are queued and delivered on the next
// Unity.Tick, and while a side handles a message it is the current ZNet.instance / ZRoutedRpc.instance.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public static class StringExtensionMethods
{
    /// <summary>Deterministic string hash, the same on every side.</summary>
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            int hash1 = 5381, hash2 = hash1;
            for (int i = 0; i < str.Length && str[i] != '\0'; i += 2)
            {
                hash1 = ((hash1 << 5) + hash1) ^ str[i];
                if (i == str.Length - 1 || str[i + 1] == '\0') break;
                hash2 = ((hash2 << 5) + hash2) ^ str[i + 1];
            }
            return hash1 + hash2 * 1566083941;
        }
    }
}

public struct ZDOID
{
    public long UserID;
    public uint ID;
    public ZDOID(long userID, uint id) { UserID = userID; ID = id; }
    public static ZDOID None => default;
}

public class ZPackage
{
    public MemoryStream m_stream = new MemoryStream();
    public BinaryWriter m_writer;
    public BinaryReader m_reader;

    public ZPackage() { m_writer = new BinaryWriter(m_stream); m_reader = new BinaryReader(m_stream); }
    public ZPackage(byte[] data) : this() { m_writer.Write(data); m_stream.Position = 0; }

    public void Write(string value) => m_writer.Write(value ?? "");
    public void Write(int value) => m_writer.Write(value);
    public void Write(long value) => m_writer.Write(value);
    public void Write(float value) => m_writer.Write(value);
    public void Write(bool value) => m_writer.Write(value);
    public void Write(Vector3 value) { m_writer.Write(value.x); m_writer.Write(value.y); m_writer.Write(value.z); }
    public void Write(ZDOID id) { m_writer.Write(id.UserID); m_writer.Write(id.ID); }
    public void Write(ZPackage pkg) { var data = pkg.GetArray(); m_writer.Write(data.Length); m_writer.Write(data); }

    public string ReadString() => m_reader.ReadString();
    public int ReadInt() => m_reader.ReadInt32();
    public long ReadLong() => m_reader.ReadInt64();
    public float ReadSingle() => m_reader.ReadSingle();
    public bool ReadBool() => m_reader.ReadBoolean();
    public Vector3 ReadVector3() => new Vector3(m_reader.ReadSingle(), m_reader.ReadSingle(), m_reader.ReadSingle());
    public ZDOID ReadZDOID() => new ZDOID(m_reader.ReadInt64(), m_reader.ReadUInt32());
    public ZPackage ReadPackage() => new ZPackage(m_reader.ReadBytes(m_reader.ReadInt32()));

    public byte[] GetArray() { m_writer.Flush(); return m_stream.ToArray(); }
    public void SetPos(int pos) => m_stream.Position = pos;
    public void Clear() { m_writer.Flush(); m_stream.SetLength(0); }

    /// <summary>Writes each value by its runtime type, as Invoke sends parameters.</summary>
    internal static void WriteObjects(ZPackage pkg, object[] values)
    {
        foreach (var v in values)
        {
            switch (v)
            {
                case string s: pkg.Write(s); break;
                case int i: pkg.Write(i); break;
                case long l: pkg.Write(l); break;
                case float f: pkg.Write(f); break;
                case bool b: pkg.Write(b); break;
                case Vector3 p: pkg.Write(p); break;
                case ZDOID z: pkg.Write(z); break;
                case ZPackage z: pkg.Write(z); break;
                default: throw new ArgumentException("Cannot send a " + v?.GetType().Name);
            }
        }
    }

    internal static object ReadObject(ZPackage pkg, Type type)
    {
        if (type == typeof(string)) return pkg.ReadString();
        if (type == typeof(int)) return pkg.ReadInt();
        if (type == typeof(long)) return pkg.ReadLong();
        if (type == typeof(float)) return pkg.ReadSingle();
        if (type == typeof(bool)) return pkg.ReadBool();
        if (type == typeof(Vector3)) return pkg.ReadVector3();
        if (type == typeof(ZDOID)) return pkg.ReadZDOID();
        if (type == typeof(ZPackage)) return pkg.ReadPackage();
        throw new ArgumentException("Cannot read a " + type.Name);
    }

    /// <summary>Calls a handler whose leading arguments are given and whose others are read from the package.</summary>
    internal static void Call(Delegate handler, ZPackage pkg, params object[] leading)
    {
        var types = handler.Method.GetParameters().Select(p => p.ParameterType).ToArray();
        var args = leading.Concat(types.Skip(leading.Length).Select(t => ReadObject(pkg, t))).ToArray();
        handler.DynamicInvoke(args);
    }
}

public interface ISocket
{
    string GetHostName();
}

internal class LocalSocket : ISocket
{
    private readonly string _host;
    public LocalSocket(string host) { _host = host; }
    public string GetHostName() => _host;
}

/// <summary>One end of a connection; Invoke queues the call on the other end, which runs it on the next tick.</summary>
public class ZRpc
{
    public ISocket m_socket;
    internal ZRpc Remote;
    internal ZNet Owner;
    internal readonly Queue<ZPackage> Inbox = new Queue<ZPackage>();
    private readonly Dictionary<int, Delegate> _functions = new Dictionary<int, Delegate>();

    public ZRpc(ISocket socket) { m_socket = socket; }

    public void Register(string name, Action<ZRpc> f) => _functions[name.GetStableHashCode()] = f;
    public void Register<T>(string name, Action<ZRpc, T> f) => _functions[name.GetStableHashCode()] = f;
    public void Register<T, U>(string name, Action<ZRpc, T, U> f) => _functions[name.GetStableHashCode()] = f;

    public void Invoke(string method, params object[] parameters)
    {
        var pkg = new ZPackage();
        pkg.Write(method.GetStableHashCode());
        ZPackage.WriteObjects(pkg, parameters);
        Remote?.Inbox.Enqueue(new ZPackage(pkg.GetArray()));
    }

    /// <summary>Runs every queued call whose handler is registered; the others are dropped, as the game does.</summary>
    internal void Update()
    {
        while (Inbox.Count > 0)
        {
            var pkg = Inbox.Dequeue();
            if (_functions.TryGetValue(pkg.ReadInt(), out var f))
                Owner.Run(() => ZPackage.Call(f, pkg, this));
        }
    }
}

public class ZNetPeer
{
    public ZRpc m_rpc;
    public ISocket m_socket;
    public long m_uid;
    public string m_playerName = "";

    public ZNetPeer(ISocket socket) { m_socket = socket; m_rpc = new ZRpc(socket); }
}

public class ZNet : MonoBehaviour
{
    public static ZNet instance;
    public static ConnectionStatus m_connectionStatus = ConnectionStatus.None;
    public enum ConnectionStatus { None, Connecting, Connected, ErrorVersion, ErrorDisconnected, ErrorConnectFailed, ErrorPassword, ErrorAlreadyConnected, ErrorBanned, ErrorFull, ErrorPlatformExcluded, ErrorCrossplayPrivilege, ErrorKicked }

    internal bool Server;
    internal bool Dedicated;
    internal long Uid;
    internal ZRoutedRpc RoutedRpc;
    internal ZDOMan ZdoMan;
    public readonly List<ZNetPeer> m_peers = new List<ZNetPeer>();
    private static long _nextUid = 1000;
    internal static readonly Dictionary<long, ZNet> Sides = new Dictionary<long, ZNet>();

    /// <summary>Makes this the server or a client of the process; call once after AddComponent.</summary>
    public void Setup(bool server, bool dedicated = true)
    {
        Server = server;
        Dedicated = server && dedicated;
        Uid = _nextUid++;
        Sides[Uid] = this;
        RoutedRpc = new ZRoutedRpc(server) { Net = this };
        RoutedRpc.SetUID(Uid);
        instance = this;
        ZRoutedRpc.instance = RoutedRpc;
        ZdoMan = new ZDOMan(0);
    }

    /// <summary>Makes this side the current ZNet.instance, ZRoutedRpc.instance and ZDOMan.instance.</summary>
    public void MakeCurrent()
    {
        instance = this;
        ZRoutedRpc.instance = RoutedRpc;
        ZDOMan.instance = ZdoMan;
    }

    internal void Run(Action action)
    {
        var (net, routed, zdoman) = (instance, ZRoutedRpc.instance, ZDOMan.instance);
        MakeCurrent();
        try { action(); }
        finally { instance = net; ZRoutedRpc.instance = routed; ZDOMan.instance = zdoman; }
    }

    /// <summary>Connects a client ZNet to a server ZNet: both sides see a new connection.</summary>
    public static void Connect(ZNet server, ZNet client, string clientHost = "127.0.0.1")
    {
        var serverSide = new ZNetPeer(new LocalSocket(clientHost));
        var clientSide = new ZNetPeer(new LocalSocket("server"));
        serverSide.m_rpc.Remote = clientSide.m_rpc;
        clientSide.m_rpc.Remote = serverSide.m_rpc;
        serverSide.m_rpc.Owner = server;
        clientSide.m_rpc.Owner = client;
        server.Run(() => server.OnNewConnection(serverSide));
        client.Run(() => client.OnNewConnection(clientSide));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnNewConnection(ZNetPeer peer)
    {
        m_peers.Add(peer);
        peer.m_rpc.Register<ZPackage>("PeerInfo", RPC_PeerInfo);
        peer.m_rpc.Register<int>("Error", RPC_Error);
        if (Server) peer.m_rpc.Invoke("ClientHandshake");
        else peer.m_rpc.Register("ClientHandshake", RPC_ClientHandshake);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC_ClientHandshake(ZRpc rpc)
    {
        var pkg = new ZPackage();
        // Only the uid and the player name go into PeerInfo. The game's handshake also carries
        // version and password data.
        pkg.Write(Uid);
        pkg.Write(Game.instance?.GetPlayerProfile()?.GetName() ?? "");
        rpc.Invoke("PeerInfo", pkg);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC_PeerInfo(ZRpc rpc, ZPackage pkg)
    {
        // Every peer is accepted. The game's server first checks version, password and bans and
        // answers a mismatch with an Error call. Its reply also holds world data, where this one
        // sends an empty name.
        var peer = m_peers.First(p => p.m_rpc == rpc);
        peer.m_uid = pkg.ReadLong();
        peer.m_playerName = pkg.ReadString();
        RoutedRpc.AddPeer(peer);
        if (Server)
        {
            var reply = new ZPackage();
            reply.Write(Uid);
            reply.Write("");
            rpc.Invoke("PeerInfo", reply);
        }
        else m_connectionStatus = ConnectionStatus.Connected;
    }

    private void RPC_Error(ZRpc rpc, int error)
    {
        m_connectionStatus = (ConnectionStatus)error;
        Disconnect(m_peers.First(p => p.m_rpc == rpc));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Disconnect(ZNetPeer peer)
    {
        m_peers.Remove(peer);
        RoutedRpc.m_peers.Remove(peer);
        peer.m_rpc.Remote = null;
    }

    public void Update()
    {
        foreach (var peer in m_peers.ToList()) peer.m_rpc.Update();
    }

    public bool IsServer() => Server;
    public bool IsDedicated() => Dedicated;
    public ZNetPeer GetPeer(long uid) => m_peers.FirstOrDefault(p => p.m_uid == uid);
    public ZNetPeer GetServerPeer() => Server ? null : m_peers.FirstOrDefault();
    public long GetUID() => Uid;
}

public class ZRoutedRpc
{
    public static ZRoutedRpc instance;
    public static long Everybody = 0L;
    public Dictionary<int, RoutedMethodBase> m_functions = new Dictionary<int, RoutedMethodBase>();
    public readonly List<ZNetPeer> m_peers = new List<ZNetPeer>();
    internal ZNet Net;
    private readonly bool _server;
    private long _id;
    private long _nextMsgId;

    public ZRoutedRpc(bool server) { _server = server; instance = this; }

    public class RoutedMethodBase
    {
        internal Delegate Handler;
        public void Invoke(long sender, ZPackage pkg) => ZPackage.Call(Handler, pkg, sender);
    }

    public class RoutedRPCData
    {
        public long m_msgID;
        public long m_senderPeerID;
        public long m_targetPeerID;
        public ZDOID m_targetZDO;
        public int m_methodHash;
        public ZPackage m_parameters = new ZPackage();

        public void Serialize(ZPackage pkg)
        {
            pkg.Write(m_msgID);
            pkg.Write(m_senderPeerID);
            pkg.Write(m_targetPeerID);
            pkg.Write(m_targetZDO);
            pkg.Write(m_methodHash);
            pkg.Write(m_parameters);
        }

        public void Deserialize(ZPackage pkg)
        {
            m_msgID = pkg.ReadLong();
            m_senderPeerID = pkg.ReadLong();
            m_targetPeerID = pkg.ReadLong();
            m_targetZDO = pkg.ReadZDOID();
            m_methodHash = pkg.ReadInt();
            m_parameters = pkg.ReadPackage();
        }
    }

    public void SetUID(long uid) => _id = uid;
    public long GetServerPeerID() => _server ? _id : m_peers.FirstOrDefault()?.m_uid ?? 0L;

    internal void AddPeer(ZNetPeer peer)
    {
        m_peers.Add(peer);
        peer.m_rpc.Register<ZPackage>("RoutedRPC", RPC_RoutedRPC);
    }

    public void Register(string name, Action<long> f) => Add(name, f);
    public void Register<T>(string name, Action<long, T> f) => Add(name, f);
    public void Register<T, U>(string name, Action<long, T, U> f) => Add(name, f);
    public void Register<T, U, V>(string name, Action<long, T, U, V> f) => Add(name, f);
    public void Register<T, U, V, B>(string name, Action<long, T, U, V, B> f) => Add(name, f);
    private void Add(string name, Delegate f) => m_functions.Add(name.GetStableHashCode(), new RoutedMethodBase { Handler = f });

    public void InvokeRoutedRPC(string methodName, params object[] parameters) => InvokeRoutedRPC(Everybody, methodName, parameters);

    public void InvokeRoutedRPC(long targetPeerID, string methodName, params object[] parameters)
    {
        var data = new RoutedRPCData
        {
            m_msgID = _id + _nextMsgId++,
            m_senderPeerID = _id,
            m_targetPeerID = targetPeerID,
            m_methodHash = methodName.GetStableHashCode()
        };
        ZPackage.WriteObjects(data.m_parameters, parameters);
        if (targetPeerID == _id || targetPeerID == Everybody) HandleLocal(data);
        if (targetPeerID != _id) Route(data);
    }

    /// <summary>A client sends everything to the server; the server sends to the target peer, or to all but the sender.</summary>
    private void Route(RoutedRPCData data)
    {
        var pkg = new ZPackage();
        data.Serialize(pkg);
        foreach (var peer in m_peers)
        {
            if (!_server || data.m_targetPeerID == peer.m_uid || (data.m_targetPeerID == Everybody && peer.m_uid != data.m_senderPeerID))
                peer.m_rpc.Invoke("RoutedRPC", pkg);
        }
    }

    private void RPC_RoutedRPC(ZRpc rpc, ZPackage pkg)
    {
        var data = new RoutedRPCData();
        data.Deserialize(pkg);
        if (data.m_targetPeerID == _id || data.m_targetPeerID == Everybody) HandleLocal(data);
        if (_server && data.m_targetPeerID != _id) Route(data);
    }

    private void HandleLocal(RoutedRPCData data)
    {
        // m_targetZDO is carried but never read, so only methods registered on this ZRoutedRpc
        // run. The game hands a call aimed at a ZDO to that object's ZNetView.
        data.m_parameters.SetPos(0);
        if (m_functions.TryGetValue(data.m_methodHash, out var method))
            method.Invoke(data.m_senderPeerID, data.m_parameters);
    }
}

public static class ZDOVars
{
    public static readonly int s_enabled = "enabled".GetStableHashCode();
}

/// <summary>A networked object's stored values, keyed by the stable hash of their names.</summary>
public class ZDO
{
    private static uint _nextId = 1;
    public ZDOID m_uid = new ZDOID(1, _nextId++);
    private readonly Dictionary<int, object> _values = new Dictionary<int, object>();
    private Vector3 _position;
    private long _owner;

    public bool IsValid() => true;
    /// <summary>0 (the default) stands for an object that every side owns.</summary>
    public void SetOwner(long uid) => _owner = uid;
    public long GetOwner() => _owner;
    public Vector3 GetPosition() => _position;
    public void SetPosition(Vector3 pos) => _position = pos;

    public void Set(string name, string value) => _values[name.GetStableHashCode()] = value;
    public void Set(string name, int value) => _values[name.GetStableHashCode()] = value;
    public void Set(string name, long value) => _values[name.GetStableHashCode()] = value;
    public void Set(string name, float value) => _values[name.GetStableHashCode()] = value;
    public void Set(string name, bool value) => _values[name.GetStableHashCode()] = value;
    public void Set(int hash, bool value) => _values[hash] = value;
    public void Set(int hash, float value) => _values[hash] = value;
    public void Set(int hash, long value) => _values[hash] = value;
    public void Set(int hash, string value) => _values[hash] = value;

    private T Get<T>(int hash, T defaultValue) => _values.TryGetValue(hash, out var v) && v is T t ? t : defaultValue;
    public string GetString(string name, string defaultValue = "") => Get(name.GetStableHashCode(), defaultValue);
    public string GetString(int hash, string defaultValue = "") => Get(hash, defaultValue);
    public int GetInt(string name, int defaultValue = 0) => Get(name.GetStableHashCode(), defaultValue);
    public long GetLong(string name, long defaultValue = 0L) => Get(name.GetStableHashCode(), defaultValue);
    public long GetLong(int hash, long defaultValue = 0L) => Get(hash, defaultValue);
    public float GetFloat(string name, float defaultValue = 0f) => Get(name.GetStableHashCode(), defaultValue);
    public float GetFloat(int hash, float defaultValue = 0f) => Get(hash, defaultValue);
    public bool GetBool(string name, bool defaultValue = false) => Get(name.GetStableHashCode(), defaultValue);
    public bool GetBool(int hash, bool defaultValue = false) => Get(hash, defaultValue);
}

public class ZDOMan
{
    public static ZDOMan instance;
    /// <summary>
    /// The width is ignored and no objects are kept. The game's ZDOMan uses it for its grid of
    /// sectors.
    /// </summary>
    public ZDOMan(int w) { instance = this; }
}

/// <summary>Network view of one object: its ZDO and its object RPCs, which run on this object in-process.</summary>
public class ZNetView : MonoBehaviour
{
    public static long Everybody = 0L;
    internal ZDO m_zdo;
    private readonly Dictionary<int, Delegate> _functions = new Dictionary<int, Delegate>();

    public void Awake() { m_zdo = new ZDO(); m_zdo.SetPosition(transform.position); }
    public ZDO GetZDO() => m_zdo;
    public bool IsValid() => m_zdo != null;
    /// <summary>
    /// Unlike the game, where a ZDO with owner 0 is owned by nobody, here such a ZDO counts as
    /// owned by every side.
    /// </summary>
    public bool IsOwner() => m_zdo.GetOwner() == 0L || m_zdo.GetOwner() == ZNet.instance?.GetUID();

    public void Register(string name, Action<long> f) => _functions[name.GetStableHashCode()] = f;
    public void Register<T>(string name, Action<long, T> f) => _functions[name.GetStableHashCode()] = f;
    public void Register<T, U>(string name, Action<long, T, U> f) => _functions[name.GetStableHashCode()] = f;
    public void Unregister(string name) => _functions.Remove(name.GetStableHashCode());

    public void InvokeRPC(string method, params object[] parameters) => InvokeRPC(m_zdo.GetOwner(), method, parameters);

    /// <summary>A call to one side (the owner, when no target is given) runs as that side.</summary>
    public void InvokeRPC(long target, string method, params object[] parameters)
    {
        if (!_functions.TryGetValue(method.GetStableHashCode(), out var f)) return;
        var pkg = new ZPackage();
        ZPackage.WriteObjects(pkg, parameters);
        pkg.SetPos(0);
        long sender = ZNet.instance?.GetUID() ?? 0L;
        // A target that is not a known side, Everybody included, runs the handler once in the
        // current context. In the game, a call to Everybody is routed to the object on every
        // connected peer.
        if (ZNet.Sides.TryGetValue(target, out var side)) side.Run(() => ZPackage.Call(f, pkg, sender));
        else ZPackage.Call(f, pkg, sender);
    }
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();
    public void Awake() => instance = this;
    /// <summary>
    /// This searches m_prefabs on every call, so a prefab added to the list later is found at once.
    /// The game looks names up in a table it fills in Awake.
    /// </summary>
    public GameObject GetPrefab(string name) => m_prefabs.FirstOrDefault(p => p.name == name);
    public GameObject GetPrefab(int hash) => m_prefabs.FirstOrDefault(p => p.name.GetStableHashCode() == hash);
}
