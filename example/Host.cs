// The host's part, which BepInEx's chainloader and the game do in the real game: load the
// plug-in, run frames, drop items, click the panel. Used by Program.cs and by the tests.
using System.Runtime.InteropServices;
using System.Threading;
using BepInEx;
using BepInEx.Unity.IL2CPP;
using SpiritVale.ModConfig;
using SpiritValeLootBeams;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Host
{
    private const string MenuGuid = "modder.spiritvale.modconfigmenu";

    private static readonly CameraController Camera = new GameObject("Main Camera").AddComponent<CameraController>();

    /// <summary>The panel's window, or null while it is closed.</summary>
    public static Transform Panel => GameObject.Find("SVLB_LootBeams")?.transform.Find("Border/Panel");

    /// <summary>Loads the plug-in as the chainloader does, its config in configDir.</summary>
    public static Plugin LoadPlugin(string configDir, bool withMenu = true)
    {
        Paths.ConfigPath = configDir;
        IL2CPPChainloader.Instance = new IL2CPPChainloader();
        if (withMenu)
            IL2CPPChainloader.Instance.Plugins[MenuGuid] = typeof(ModConfigMenu);
        var plugin = new Plugin();
        plugin.Load();
        return plugin;
    }

    public static void Frame()
    {
        Camera.Update();
        Input.NextFrame();
    }

    public static void PressKey(KeyCode key)
    {
        Input.SetKey(key, true);
        Frame();
        Input.SetKey(key, false);
    }

    /// <summary>An item falls to the ground: the game's client update of a new drop.</summary>
    public static LootDrop Drop(ItemType type)
    {
        var drop = new GameObject("Drop " + type).AddComponent<LootDrop>();
        drop.Dto_OnChange(new LootDropDto { LootType = type }, false);
        return drop;
    }

    public static void Click(string path) => Panel.Find(path).GetComponent<Button>().onClick.Invoke();

    public static string Text(string path) => Panel.Find(path).GetComponent<TextMeshProUGUI>().text;

    /// <summary>What the file dialog stand-in answers next.</summary>
    public static void AnswerFileDialog(string path) => setenv("LOOTBEAMS_OPEN_FILE", path, 1);

    /// <summary>Plays frames while the panel says an MP3 is converting, for ten seconds at most.</summary>
    public static void FramesWhileConverting()
    {
        for (int i = 0; i < 200 && Text("PageSound/Status").StartsWith("Converting"); i++)
        {
            Thread.Sleep(50);
            Frame();
        }
    }

    // The native dialog reads the process environment, which Environment.SetEnvironmentVariable
    // does not change on Linux.
    [DllImport("libc")]
    private static extern int setenv(string name, string value, int overwrite);
}
