// Stand-in for BepInEx, the plugin loader that hosts this plugin (not served here): only what the plugin uses.
using System;
using System.IO;
using System.Reflection;

namespace BepInEx
{
    public sealed class BepInPlugin : Attribute { public readonly string Name; public BepInPlugin(string guid, string name, string version) { Name = name; } }
    public sealed class BepInProcess : Attribute { public BepInProcess(string processName) { } }
    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected Logging.ManualLogSource Logger { get; }
        protected BaseUnityPlugin() { Logger = new Logging.ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name); }
    }
    /// <summary>
    /// The real BepInEx sets ConfigPath to the game's BepInEx/config folder and does not let
    /// plugins assign it; here it is a public field based on the current directory, which the tests
    /// repoint.
    /// </summary>
    public static class Paths { public static string ConfigPath = Path.Combine(Environment.CurrentDirectory, "BepInEx", "config"); }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string source;
        public ManualLogSource(string sourceName) { source = sourceName; }
        public void LogInfo(object data) => Console.WriteLine("[Info   :" + source + "] " + data);
        public void LogError(object data) => Console.WriteLine("[Error  :" + source + "] " + data);
    }
}
