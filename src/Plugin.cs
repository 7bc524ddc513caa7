/*
 * BepInEx entry point for the loot beam mod. Load binds every setting, clamps the custom volume
 * and registers the optional config menu page. It then subscribes change handlers and creates the
 * Harmony instance, so HookState can patch only what the current settings need. Category toggles
 * recompute beam visibility and re-evaluate hooks, while the mute and sound-mode settings only
 * re-evaluate hooks. Unload removes the config menu page.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using BepInEx.Unity.IL2CPP.Configuration;
using HarmonyLib;
using UnityEngine;

namespace SpiritValeLootBeams;

/// <summary>
/// Soft dependency: the menu plugin loads first when present, but the mod still loads without it.
/// </summary>
[BepInPlugin(GUID, NAME, VERSION)]
[BepInDependency(McmIntegration.McmGuid, BepInDependency.DependencyFlags.SoftDependency)]
public class Plugin : BasePlugin
{
    public const string GUID = "local.spiritvale.lootbeams";
    public const string NAME = "SpiritVale Loot Beams";
    public const string VERSION = "1.2.5";

    internal static ManualLogSource Logger;
    internal static ConfigEntry<bool> CfgEquip;
    internal static ConfigEntry<bool> CfgArtifact;
    internal static ConfigEntry<bool> CfgCard;
    internal static ConfigEntry<bool> CfgGem;
    internal static ConfigEntry<bool> CfgJunk;
    internal static ConfigEntry<bool> CfgConsumable;
    internal static ConfigEntry<bool> CfgCosmetic;
    internal static ConfigEntry<bool> CfgMuteFilteredSounds;
    internal static ConfigEntry<int> CfgDropSoundMode;
    internal static ConfigEntry<string> CfgCustomDropSoundPath;
    internal static ConfigEntry<float> CfgCustomDropSoundVolume;
    internal static ConfigEntry<KeyboardShortcut> CfgToggleUiHotkey;
    internal static ConfigEntry<float> CfgWindowPosX;
    internal static ConfigEntry<float> CfgWindowPosY;

    public override void Load()
    {
        // Logger is static so patches and helpers can log, and it must be set before anything
        // below logs.
        Logger = this.Log;

        CfgEquip = Config.Bind("1.Categories", "Equip", true, "Show rarity beams on equipment drops.");
        CfgArtifact = Config.Bind("1.Categories", "Artifact", true, "Show rarity beams on artifact drops.");
        CfgCard = Config.Bind("1.Categories", "Card", true, "Show rarity beams on card drops.");
        CfgGem = Config.Bind("1.Categories", "Gem", true, "Show rarity beams on gem drops.");
        CfgJunk = Config.Bind("1.Categories", "Junk", true, "Show rarity beams on junk/material drops.");
        CfgConsumable = Config.Bind("1.Categories", "Consumable", true, "Show rarity beams on consumable drops.");
        CfgCosmetic = Config.Bind("1.Categories", "Cosmetic", true, "Show rarity beams on cosmetic drops.");
        CfgMuteFilteredSounds = Config.Bind(
            "1.Categories",
            "MuteFilteredDropSounds",
            true,
            "Also mute drop SFX when that category's beam is turned off (ignored if Drop Sound = Mute all)."
        );

        // Defaults to custom_drop.wav next to the plugin DLL, or in the current directory if the
        // assembly location gives no folder.
        string defaultCustomSound = System.IO.Path.Combine(
            System.IO.Path.GetDirectoryName(typeof(Plugin).Assembly.Location) ?? ".",
            "custom_drop.wav");
        // Stored as an int that matches the DropSoundMode values.
        CfgDropSoundMode = Config.Bind(
            "1.Categories",
            "DropSoundMode",
            (int)DropSoundMode.Default,
            "0 = Game default, 1 = Custom file, 2 = Mute all drop sounds."
        );
        CfgCustomDropSoundPath = Config.Bind(
            "1.Categories",
            "CustomDropSoundPath",
            defaultCustomSound,
            "Path to custom drop SFX WAV (MP3 is converted on import from the F5 UI)."
        );
        CfgCustomDropSoundVolume = Config.Bind(
            "1.Categories",
            "CustomDropSoundVolume",
            100f,
            "Custom drop volume percent (0-500). 100 = file level, 500 = 5x."
        );
        // Clamped to 0–500 and written back, so a file value such as 800 is saved as 500.
        if (CfgCustomDropSoundVolume.Value > 500f)
            CfgCustomDropSoundVolume.Value = 500f;
        if (CfgCustomDropSoundVolume.Value < 0f)
            CfgCustomDropSoundVolume.Value = 0f;

        CfgToggleUiHotkey = Config.Bind(
            "2.Hotkeys",
            "ToggleUi",
            new KeyboardShortcut(KeyCode.F5),
            "Show/hide the loot beam category panel. Supports combos (e.g. LeftControl + F5). Set to None to disable."
        );

        CfgWindowPosX = Config.Bind("3.UI", "WindowPosX", 420f, "Panel X (canvas center space).");
        CfgWindowPosY = Config.Bind("3.UI", "WindowPosY", 40f, "Panel Y (canvas center space).");

        // Registered before handlers and hooks are set up; TryRegister logs its own failures, so
        // they never stop loading.
        McmIntegration.TryRegister(CfgToggleUiHotkey);

        BeamFilter.RecalcAnyHidden();

        HookConfig(CfgEquip);
        HookConfig(CfgArtifact);
        HookConfig(CfgCard);
        HookConfig(CfgGem);
        HookConfig(CfgJunk);
        HookConfig(CfgConsumable);
        HookConfig(CfgCosmetic);
        if (CfgMuteFilteredSounds != null)
            CfgMuteFilteredSounds.SettingChanged += OnHookRelevantSettingChanged;
        if (CfgDropSoundMode != null)
            CfgDropSoundMode.SettingChanged += OnHookRelevantSettingChanged;

        // Init must come before PatchHotkey and Refresh, which return early while no Harmony
        // instance is stored.
        HookState.Init(new Harmony(GUID));
        HookState.PatchHotkey();
        HookState.Refresh();

        Logger.LogInfo($"{NAME} v{VERSION} loaded. Press {CfgToggleUiHotkey.Value} for beam categories.");
    }

    public override bool Unload()
    {
        McmIntegration.TryUnregister();
        return base.Unload();
    }

    /// <summary>
    /// Handles settings that change which hooks are needed but not beam visibility.
    /// </summary>
    private static void OnHookRelevantSettingChanged(object sender, EventArgs args)
    {
        try
        {
            HookState.Refresh();
        }
        catch (Exception ex)
        {
            Logger.LogWarning("HookState.Refresh: " + ex.Message);
        }
    }

    private static void HookConfig(ConfigEntry<bool> entry)
    {
        if (entry == null)
            return;
        entry.SettingChanged += OnCategorySettingChanged;
    }

    private static void OnCategorySettingChanged(object sender, EventArgs args)
    {
        // While SuppressRefresh is set, category changes neither recompute visibility nor touch
        // hooks.
        if (BeamFilter.SuppressRefresh)
            return;
        try
        {
            // Order matters: AnyHidden is recomputed before existing drops are refreshed and
            // before HookState decides which hooks to keep.
            BeamFilter.RecalcAnyHidden();
            BeamFilter.RefreshAll();
            HookState.Refresh();
        }
        catch (Exception ex)
        {
            Logger.LogWarning("RefreshAll: " + ex.Message);
        }
    }
}
