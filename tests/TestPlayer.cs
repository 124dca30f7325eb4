// Starts the stand-in player afresh for a test, in a new temporary folder; the tests run one at a time.
using System.IO;
using System.Net.Http;
using Evrerel.StarWalk;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class TestPlayer
{
    public static string Start()
    {
        string folder = Path.Combine(Path.GetTempPath(), "skymap-tests", Path.GetRandomFileName());
        Player.EchoLog = false;
        Player.Reset(folder);
        Player.LevelLoader = Program.LoadLevel;
        HttpClient.DefaultProxy = LocalServer.Proxy;
        // As in a new process, the last test's panels no longer listen for the Back key.
        typeof(Evrerel.Interface.HardwareInputManager).GetField("BackPressed", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
        // The view is out of the info mode and not faded.
        States.isInfoMode = false;
        States.infoFade = SolarScript.infoFade = 1;
        // And no search row of the last scene is reused.
        ((System.Collections.Generic.List<GameObject>)typeof(Evrerel.Interface.SearchList).GetField("cacheItems", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Clear();
        return folder;
    }
}
