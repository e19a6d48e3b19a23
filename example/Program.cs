// The host's part: the stand-in server, the plugin loaded as BepInEx loads it, each argument a joining
// player's host name (a ready player whose character has appeared), then 60 s of one-second frames.
using UnityEngine;

ZNet.instance = new ZNet(); ZDOMan.instance = new ZDOMan(); ZRoutedRpc.instance = new ZRoutedRpc();
FinallyWelcome plugin = new FinallyWelcome();
plugin.SendMessage("Awake");
for (int i = 0; i < args.Length; i++)
{
    ZDOID character = new ZDOID(i + 1, 1);
    ZDOMan.instance.m_objects[character] = new ZDO();
    ZNet.instance.m_peers.Add(new ZNetPeer { m_socket = new ZSocket { m_hostName = args[i] }, m_characterID = character, m_uid = i + 1, m_playerName = args[i] });
}
for (int second = 0; second <= 60; second++) { Time.realtimeSinceStartup = second; plugin.SendMessage("Update"); }
