using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using BepInEx;
using UnityEngine;
using Xunit;

// One class: the stand-ins are static singletons, so the tests run one at a time.
public class FinallyWelcomeTests : IDisposable
{
    const string Steam = "76561198000000001";
    static readonly string Long = string.Join(" ", Enumerable.Repeat("word", 20));
    /// <summary>
    /// Seven lines with one blank give six rules: the fourth holds a 99-character text (20
    /// four-letter words and 19 spaces), and the fifth is numbered 4.
    /// </summary>
    static readonly string[] Rules = { "1. Be kind.", "", "2. No griefing.", "3. Ask first.", "4. " + Long, "4. Five.", "6. Six." };
    readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    string SeenPath => Path.Combine(dir, "FinallyWelcome", "seen-players.txt");
    FinallyWelcome plugin;
    float now;

    /// <summary>
    /// A second call within a test acts as a server restart: the folder and its seen file stay,
    /// while the singletons and the clock start over.
    /// </summary>
    void Load(params string[] rules)
    {
        Paths.ConfigPath = dir;
        Directory.CreateDirectory(Path.Combine(dir, "FinallyWelcome"));
        File.WriteAllLines(Path.Combine(dir, "FinallyWelcome", "rules.txt"), rules);
        ZNet.instance = new ZNet(); ZDOMan.instance = new ZDOMan(); ZRoutedRpc.instance = new ZRoutedRpc();
        now = 0;
        plugin = new FinallyWelcome();
        plugin.SendMessage("Awake");
    }

    ZNetPeer Join(long uid, string host)
    {
        ZNetPeer peer = new ZNetPeer { m_socket = new ZSocket { m_hostName = host }, m_characterID = new ZDOID(uid, 1), m_uid = uid, m_playerName = host };
        ZDOMan.instance.m_objects[peer.m_characterID] = new ZDO();
        ZNet.instance.m_peers.Add(peer);
        return peer;
    }

    /// <summary>
    /// Runs frames from now through end inclusive and leaves now one past end, so the next call
    /// never repeats a frame.
    /// </summary>
    void RunTo(float end) { for (; now <= end; now++) { Time.realtimeSinceStartup = now; plugin.SendMessage("Update"); } }

    static string[] Messages => ZRoutedRpc.instance.m_calls.Select(call => (string)call.Parameters[1]).ToArray();

    static string Rule(int n, string text) => "<color=#FFD700>Rule #" + n + "</color>\n<size=24>" + text + "</size>";

    public void Dispose() => Directory.Delete(dir, true);

    [Fact]
    public void LoadsSixNonBlankRulesAndRefusesFiveOrSeven()
    {
        Load(Rules);
        // Dropping the first line leaves five non-blank rules, and appending a line makes seven.
        Assert.Throws<InvalidDataException>(() => Load(Rules.Skip(1).ToArray()));
        Assert.Throws<InvalidDataException>(() => Load(Rules.Append("7. Seven.").ToArray()));
    }

    [Fact]
    public void WelcomesANewPlayerPrivatelyWithTheSixRulesAndSkipsABlankHostName()
    {
        Load(Rules); Join(7, Steam); Join(8, " ");
        RunTo(14);
        Assert.Empty(Messages);
        RunTo(60);
        Assert.Equal(new[] { "<color=#FFD700>Welcome</color>", Rule(1, "Be kind."), Rule(2, "No griefing."), Rule(3, "Ask first."),
            Rule(4, Long[..69] + "\n" + Long[70..]), Rule(5, "4. Five."), Rule(6, "Six.") }, Messages);
        Assert.All(ZRoutedRpc.instance.m_calls.Select((call, i) => (call.Time, call.Target, call.Method, call.Parameters[0])),
            (call, i) => Assert.Equal((15f + 5 * i, 7L, "ShowMessage", (object)2), call));
    }

    [Fact]
    public void RemembersAWelcomedPlayerAcrossARestart()
    {
        Load(Rules); Join(7, Steam);
        RunTo(49);
        Assert.False(File.Exists(SeenPath));
        // The file appears at 50, five seconds after the last message at 45. It holds the
        // uppercase hex SHA-256 of the host name with a Steam_ prefix.
        RunTo(50);
        Assert.Equal(new[] { Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes("Steam_" + Steam))) }, File.ReadAllLines(SeenPath));
        Load(Rules); Join(7, Steam);
        RunTo(60);
        Assert.Empty(Messages);
    }

    [Fact]
    public void HoldsTheNextMessageUntil15SecondsAfterTheIntroClears()
    {
        Load(Rules);
        ZDO character = ZDOMan.instance.m_objects[Join(7, Steam).m_characterID];
        int intro = 438569 + ZSyncAnimation.GetHash("intro");
        character.Set(intro, 1);
        RunTo(30);
        // The last frame that saw the flag at 1 was 30, so nothing is sent until 45.
        character.Set(intro, 0);
        RunTo(44);
        Assert.Empty(Messages);
        RunTo(45);
        Assert.Single(Messages);
    }

    [Fact]
    public void APlayerWhoLeavesMidwayIsNotSavedAndStartsOverOnRejoining()
    {
        Load(Rules); ZNetPeer peer = Join(7, Steam);
        RunTo(25);
        ZNet.instance.m_peers.Remove(peer);
        RunTo(60);
        Assert.False(File.Exists(SeenPath));
        // The peer is missing from frame 26 and back at frame 61, so the welcome starts again at
        // 76, 15 seconds later.
        ZNet.instance.m_peers.Add(peer);
        RunTo(76);
        Assert.Equal(new[] { 15f, 20, 25, 76 }, ZRoutedRpc.instance.m_calls.Select(call => call.Time));
        Assert.Equal("<color=#FFD700>Welcome</color>", Messages.Last());
    }

    [Fact]
    public void AFailingTickIsLoggedAndThePollWaits30Seconds()
    {
        Load(Rules); ZNetPeer peer = Join(7, Steam);
        peer.m_socket = null;
        TextWriter console = Console.Out; StringWriter log = new StringWriter();
        Console.SetOut(log); RunTo(0); Console.SetOut(console);
        Assert.Contains("[Error  :Finally Welcome] System.NullReferenceException", log.ToString());
        // Frame 0 failed. A first message at 45 rather than 15 fits a 30-second pause plus the
        // usual 15 seconds.
        peer.m_socket = new ZSocket { m_hostName = Steam };
        RunTo(44);
        Assert.Empty(Messages);
        RunTo(45);
        Assert.Single(Messages);
    }
}
