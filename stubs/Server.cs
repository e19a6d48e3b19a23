// Stand-in for the game's dedicated server (not served here): the server types the plugin calls, holding a scene that the host sets.
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// IsServer always gives true here, whereas the game's answers whether this instance is the server.
/// </summary>
public class ZNet { public static ZNet instance; public readonly List<ZNetPeer> m_peers = new List<ZNetPeer>(); public bool IsServer() => true; public List<ZNetPeer> GetPeers() => m_peers; }
public class ZSocket { public string m_hostName; public string GetHostName() => m_hostName; }
public class ZNetPeer { public ZSocket m_socket; public bool m_server, m_ready = true; public ZDOID m_characterID = ZDOID.None; public long m_uid; public string m_playerName; public bool IsReady() => m_ready; }
public readonly record struct ZDOID(long UserID, uint ID) { public static readonly ZDOID None = default; }
public class ZDOMan { public static ZDOMan instance; public readonly Dictionary<ZDOID, ZDO> m_objects = new Dictionary<ZDOID, ZDO>(); public ZDO GetZDO(ZDOID id) => m_objects.GetValueOrDefault(id); }
public class ZDO
{
    private readonly Dictionary<int, int> ints = new Dictionary<int, int>();
    public int GetInt(int hash, int defaultValue = 0) => ints.TryGetValue(hash, out int value) ? value : defaultValue;
    public void Set(int hash, int value) => ints[hash] = value;
}
public static class ZSyncAnimation { public static int GetHash(string name) => name.Aggregate(17, (hash, c) => hash * 31 + c); }
public class ZRoutedRpc
{
    public static ZRoutedRpc instance;
    public readonly List<(float Time, long Target, string Method, object[] Parameters)> m_calls = new List<(float, long, string, object[])>();
    /// <summary>
    /// The game sends the call across the network; this stub only records it with the current clock
    /// and prints it.
    /// </summary>
    public void InvokeRoutedRPC(long targetPeerID, string methodName, params object[] parameters)
    {
        m_calls.Add((UnityEngine.Time.realtimeSinceStartup, targetPeerID, methodName, parameters));
        Console.WriteLine(UnityEngine.Time.realtimeSinceStartup + "s " + methodName + " to " + targetPeerID + ": " + string.Join(", ", parameters));
    }
}
