using System;
using BepInEx.Configuration;
using UnityEngine;

namespace SpiritValeLootBeams;

/// <summary>
/// Decides which ground drops show a rarity beam, from the category entries that Plugin binds.
/// Drops and their icons always stay; only beams hide.
/// </summary>
internal static class BeamFilter
{
    private static readonly ItemType[] Categories =
    {
        ItemType.Equipment,
        ItemType.Artifact,
        ItemType.Card,
        ItemType.Gem,
        ItemType.Junk,
        ItemType.Consumable,
        ItemType.Cosmetic,
    };

    /// <summary>Raised by SetAll so Plugin's per-entry handler skips the refresh of each entry.</summary>
    internal static bool SuppressRefresh;

    internal static bool AnyHidden { get; private set; }

    /// <summary>The prefab taken away for one hidden drop, until the patch puts it back.</summary>
    private static GameObject _suppressedPrefab;

    private static ConfigEntry<bool> Entry(ItemType type) => type switch
    {
        ItemType.Equipment => Plugin.CfgEquip,
        ItemType.Artifact => Plugin.CfgArtifact,
        ItemType.Card => Plugin.CfgCard,
        ItemType.Gem => Plugin.CfgGem,
        ItemType.Junk => Plugin.CfgJunk,
        ItemType.Consumable => Plugin.CfgConsumable,
        ItemType.Cosmetic => Plugin.CfgCosmetic,
        _ => null,
    };

    /// <summary>True when the category shows beams; a category without an entry always does.</summary>
    public static bool GetCategory(ItemType type) => Entry(type)?.Value ?? true;

    /// <summary>Writing the entry fires Plugin's SettingChanged handler, which refreshes.</summary>
    public static void SetCategory(ItemType type, bool on)
    {
        var entry = Entry(type);
        if (entry != null)
            entry.Value = on;
    }

    public static void SetAll(bool on)
    {
        SuppressRefresh = true;
        try
        {
            foreach (var type in Categories)
                SetCategory(type, on);
        }
        finally
        {
            SuppressRefresh = false;
        }
        RecalcAnyHidden();
        RefreshAll();
        HookState.Refresh();
    }

    public static void RecalcAnyHidden() => AnyHidden = Array.Exists(Categories, type => !GetCategory(type));

    /// <summary>
    /// Takes the beam prefab away while the game's client Dto_OnChange runs for a hidden drop, so
    /// no beam is spawned at all. True when it did.
    /// </summary>
    public static bool TrySuppressBeamPrefabs(LootDropDto next, bool asServer)
    {
        if (asServer || next == null || GetCategory(next.LootType) || LootDrop.BeamPrefab == null)
            return false;
        _suppressedPrefab = LootDrop.BeamPrefab;
        LootDrop.BeamPrefab = null;
        return true;
    }

    public static void RestoreBeamPrefabs()
    {
        if (_suppressedPrefab == null)
            return;
        LootDrop.BeamPrefab = _suppressedPrefab;
        _suppressedPrefab = null;
    }

    /// <summary>Hides a beam that was spawned anyway, such as one the drop already had.</summary>
    public static void ApplyAfterSpawn(LootDrop drop, ItemType type)
    {
        if (drop != null && drop.Beam != null && !GetCategory(type))
            drop.Beam.SetActive(false);
    }

    /// <summary>Applies the current settings to the beams of drops already on the ground.</summary>
    public static void RefreshAll()
    {
        foreach (var drop in UnityEngine.Object.FindObjectsOfType<LootDrop>())
        {
            if (drop.Dto != null && drop.Beam != null)
                drop.Beam.SetActive(GetCategory(drop.Dto.LootType));
        }
    }
}
