/*
 * Sends every newly seen player on a dedicated server a private, paced sequence of on-screen
 * messages: a welcome banner followed by six rules read from a config file. Awake loads the rules
 * and the identities already welcomed. Update polls once a second and calls Tick, which tracks
 * each connected player's progress in a Delivery keyed by peer uid. A player is recorded as seen,
 * in memory and in the file, only after the whole sequence has gone out, so leaving partway means
 * starting over on the next join.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using BepInEx;
using BepInEx.Logging;
using UnityEngine;

[BepInPlugin("local.finally.welcome", "Finally Welcome", "1.0.2")]
[BepInProcess("valheim_server.exe")]
public sealed class FinallyWelcome : BaseUnityPlugin
{
    /// <summary>
    /// Step 0 is the banner and steps 1 to 6 show rules[Step - 1]. Due is the realtime second when
    /// the next message may be sent.
    /// </summary>
    private sealed class Delivery
    {
        public ZNetPeer Peer;
        public string Key;
        public int Step;
        public float Due;
    }

    private readonly HashSet<string> seen = new HashSet<string>(StringComparer.Ordinal);
    private readonly Dictionary<long, Delivery> pending = new Dictionary<long, Delivery>();
    private string seenPath;
    private string[] rules;
    private float nextPoll;
    private int introKey;

    private void Awake()
    {
        string dir = System.IO.Path.Combine(Paths.ConfigPath, "FinallyWelcome");
        System.IO.Directory.CreateDirectory(dir);
        seenPath = System.IO.Path.Combine(dir, "seen-players.txt");
        rules = System.IO.File.ReadAllLines(System.IO.Path.Combine(dir, "rules.txt")).Where(line => !string.IsNullOrWhiteSpace(line)).ToArray();
        // Blank lines are removed first, so the file needs exactly six non-blank lines or the
        // plugin fails to load.
        if (rules.Length != 6) throw new System.IO.InvalidDataException("Expected the six server rules in rules.txt.");
        if (System.IO.File.Exists(seenPath))
            foreach (string key in System.IO.File.ReadAllLines(seenPath))
                if (!string.IsNullOrWhiteSpace(key)) seen.Add(key.Trim());
        // Key of the character ZDO integer that Tick checks before sending; a nonzero value
        // postpones messages.
        introKey = 438569 + ZSyncAnimation.GetHash("intro");
        Logger.LogInfo("Ready: six rules, private first-join messages, no client mod required. Previously welcomed: " + seen.Count);
    }

    /// <summary>
    /// Returns null when the socket has no host name, which makes Tick skip that peer. The seen
    /// file stores only these uppercase hex SHA-256 digests.
    /// </summary>
    private static string Identity(ZNetPeer peer)
    {
        string host = peer.m_socket.GetHostName();
        if (string.IsNullOrWhiteSpace(host)) return null;
        if (ulong.TryParse(host, out ulong _)) host = "Steam_" + host;
        using (SHA256 sha = SHA256.Create()) return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(host))).Replace("-", "");
    }

    /// <summary>
    /// Greedy wrap at 72 characters. For two 40-character words, 40 + 40 + 1 = 81 exceeds 72, so
    /// the second word starts a new line. A single word longer than 72 characters is never split.
    /// </summary>
    private static string Wrap(string text)
    {
        StringBuilder wrapped = new StringBuilder();
        int length = 0;
        foreach (string word in text.Split(' '))
        {
            if (length > 0 && length + word.Length + 1 > 72) { wrapped.Append('\n'); length = 0; }
            if (length > 0) { wrapped.Append(' '); length++; }
            wrapped.Append(word);
            length += word.Length;
        }
        return wrapped.ToString();
    }

    private void Update()
    {
        float now = Time.realtimeSinceStartup;
        if (now < nextPoll) return;
        nextPoll = now + 1f;
        if (ZNet.instance == null || !ZNet.instance.IsServer() || ZRoutedRpc.instance == null) return;
        // After an exception, polling backs off for 30 seconds instead of 1.
        try { Tick(now); } catch (Exception error) { Logger.LogError(error); nextPoll = now + 30f; }
    }

    private void Tick(float now)
    {
        ZNetPeer[] peers = ZNet.instance.GetPeers().ToArray();
        // Drops deliveries whose peer object has disconnected, so their progress is lost.
        foreach (long uid in pending.Keys.ToArray()) if (!peers.Contains(pending[uid].Peer)) pending.Remove(uid);
        foreach (ZNetPeer peer in peers)
        {
            if (peer.m_server || !peer.IsReady() || peer.m_characterID == ZDOID.None) continue;
            ZDO zdo = ZDOMan.instance?.GetZDO(peer.m_characterID);
            if (zdo == null) continue;
            if (!pending.TryGetValue(peer.m_uid, out Delivery delivery))
            {
                string key = Identity(peer);
                if (key == null || seen.Contains(key)) continue;
                // The first message waits 15 seconds after the character exists.
                delivery = new Delivery { Peer = peer, Key = key, Due = now + 15f };
                pending.Add(peer.m_uid, delivery);
                Logger.LogInfo("Welcome queued for " + peer.m_playerName);
            }
            // Optional-intro selection can arrive after the peer is ready. Never interrupt it.
            if (zdo.GetInt(introKey, 0) != 0) { delivery.Due = now + 15f; continue; }
            if (now < delivery.Due) continue;
            // Step reaches 7 only after the sixth rule, so completion is recorded at the next due
            // time, 5 seconds later.
            if (delivery.Step > rules.Length) { System.IO.File.AppendAllText(seenPath, delivery.Key + Environment.NewLine); seen.Add(delivery.Key); pending.Remove(peer.m_uid); Logger.LogInfo("All six welcome rules sent to " + peer.m_playerName); continue; }
            string message;
            if (delivery.Step == 0) message = "<color=#FFD700>Welcome</color>";
            else
            {
                string text = rules[delivery.Step - 1]; string prefix = delivery.Step + ". ";
                // Strips numbering such as "3. " when it matches the step, so the number is not
                // repeated under the heading.
                if (text.StartsWith(prefix, StringComparison.Ordinal)) text = text.Substring(prefix.Length);
                message = "<color=#FFD700>Rule #" + delivery.Step + "</color>\n<size=24>" + Wrap(text) + "</size>";
            }
            ZRoutedRpc.instance.InvokeRoutedRPC(peer.m_uid, "ShowMessage", 2, message);
            // Messages go out 5 seconds apart.
            delivery.Step++; delivery.Due = now + 5f;
        }
    }
}
