/*
 * Adds a hotkey page to the mod config menu when that plugin is loaded, and removes the page on
 * unload. TryRegister first checks the chainloader for the menu's GUID, so Register, which calls
 * the menu API, runs only when the menu is present. Every failure is logged rather than thrown.
 */
using System;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Unity.IL2CPP;
using BepInEx.Unity.IL2CPP.Configuration;
using SpiritVale.ModConfig;

namespace SpiritValeLootBeams;

/// <summary>Registers LootBeams hotkeys on the shared MCM page.</summary>
internal static class McmIntegration
{
    internal const string McmGuid = "modder.spiritvale.modconfigmenu";

    /// <summary>
    /// True only once a page has been built; TryUnregister checks it before calling Unregister.
    /// </summary>
    private static bool _registered;

    internal static void TryRegister(ConfigEntry<KeyboardShortcut> toggleUi)
    {
        try
        {
            if (IL2CPPChainloader.Instance == null)
                return;
            if (!IL2CPPChainloader.Instance.Plugins.ContainsKey(McmGuid))
                return;

            Register(toggleUi);
        }
        catch (Exception ex)
        {
            Plugin.Logger.LogWarning("MCM integration failed: " + ex.Message);
        }
    }

    private static void Register(ConfigEntry<KeyboardShortcut> toggleUi)
    {
        // Older API versions are skipped entirely, which leaves _registered false so TryUnregister
        // does nothing.
        if (ModConfigMenu.Version < 2)
        {
            Plugin.Logger.LogWarning("MCM API version < 2; hotkey page skipped.");
            return;
        }

        ModPage page = ModConfigMenu.Register(
            Plugin.GUID,
            "SpiritVale Loot Beams",
            "Configure Loot Beams hotkeys.",
            Plugin.VERSION);

        page.AddHeader("HOTKEYS", "Hold modifiers, press the main key last, then release. Changes save immediately.");
        page.BindHotkey(
            toggleUi,
            "Toggle category panel",
            "Show or hide the loot beam category panel. Set to None to disable.",
            null);

        _registered = true;
        Plugin.Logger.LogInfo("MCM hotkey page registered.");
    }

    internal static void TryUnregister()
    {
        // If Unregister throws, _registered stays true and a later call tries again.
        if (!_registered)
            return;
        try
        {
            ModConfigMenu.Unregister(Plugin.GUID);
            _registered = false;
        }
        catch (Exception ex)
        {
            Plugin.Logger.LogWarning("MCM unregister failed: " + ex.Message);
        }
    }
}
