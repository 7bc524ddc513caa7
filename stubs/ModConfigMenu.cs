// Stand-in for the separate mod-config menu plug-in: it keeps the pages that other plug-ins
// register and what each page holds, and draws nothing.
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using BepInEx.Unity.IL2CPP.Configuration;

namespace SpiritVale.ModConfig
{
    public static class ModConfigMenu
    {
        /// <summary>The menu's API version; the host may set an older one.</summary>
        public static int Version { get; set; } = 2;

        /// <summary>Registered pages keyed by the owner's GUID.</summary>
        public static Dictionary<string, ModPage> Pages { get; } = new Dictionary<string, ModPage>();

        public static ModPage Register(string guid, string name, string description, string version) =>
            Pages[guid] = new ModPage();

        public static void Unregister(string guid) => Pages.Remove(guid);
    }

    public class ModPage
    {
        public List<string> Headers { get; } = new List<string>();
        public List<ConfigEntry<KeyboardShortcut>> Hotkeys { get; } = new List<ConfigEntry<KeyboardShortcut>>();

        public void AddHeader(string title, string description) => Headers.Add(title);

        public void BindHotkey(ConfigEntry<KeyboardShortcut> entry, string label, string description, Action onChanged) =>
            Hotkeys.Add(entry);
    }
}
