using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The plug-in and the stand-ins keep static state, as in the game: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A fresh config folder a test, and what the game has played since a point.</summary>
internal static class Game
{
    public static SpiritValeLootBeams.Plugin Plugin { get; private set; }

    public static string Start(string config = null, bool withMenu = true)
    {
        string dir = Path.Combine(Path.GetTempPath(), "lootbeams-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        if (config != null)
            File.WriteAllText(ConfigPath(dir), config);
        Plugin = Host.LoadPlugin(dir, withMenu);
        return dir;
    }

    public static string ConfigPath(string dir) => Path.Combine(dir, SpiritValeLootBeams.Plugin.GUID + ".cfg");

    public static AudioClip[] PlayedSince(int count) =>
        AudioManager.Instance.Played.Skip(count).Select(p => p.Clip).ToArray();

    public static void OpenPanel(string tab)
    {
        if (Host.Panel == null)
            Host.PressKey(KeyCode.F5);
        Host.Click(tab);
    }
}
