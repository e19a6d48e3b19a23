// Stand-in for the Unity engine (not served here): the engine's calls into a behaviour, and its clock, which the host advances.
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour
    {
        public void SendMessage(string methodName) => GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
    }
    public static class Time { public static float realtimeSinceStartup; }
}
