/*
 * Harmony patch bodies installed by HookState. The Dto_OnChange prefix, postfix and finalizer wrap
 * a client-side loot drop update: the prefix opens the sound gate and may suppress beam prefabs,
 * and the postfix or finalizer restores them. The PlaySFX prefix can swap or block a sound, and
 * the camera postfix polls the hotkey each frame. Every body swallows its own exceptions so the
 * game's method keeps running.
 */
using HarmonyLib;
using UnityEngine;

namespace SpiritValeLootBeams;

internal static class Patches
{
    public static void Dto_OnChange_Prefix(LootDropDto next, bool asServer, ref bool __state)
    {
        __state = false;
        // Server-side updates are left alone and __state stays false.
        if (asServer)
            return;

        try
        {
            DropSoundGate.BeginDto(next.LootType, asServer);
            __state = BeamFilter.TrySuppressBeamPrefabs(next, asServer);
        }
        catch
        {
            // ignore
        }
    }

    public static void Dto_OnChange_Postfix(LootDrop __instance, LootDropDto next, bool asServer, bool __state)
    {
        try
        {
            // Restored even for server-side calls or failed suppression, so no prefab stays
            // altered after the update.
            BeamFilter.RestoreBeamPrefabs();
        }
        catch
        {
            // ignore
        }

        try
        {
            DropSoundGate.EndDto(asServer);
        }
        catch
        {
            // ignore
        }

        if (asServer)
            return;
        if (!BeamFilter.AnyHidden)
            return;

        try
        {
            BeamFilter.ApplyAfterSpawn(__instance, next.LootType);
        }
        catch
        {
            // ignore
        }
    }

    public static System.Exception Dto_OnChange_Finalizer(System.Exception __exception)
    {
        try
        {
            BeamFilter.RestoreBeamPrefabs();
        }
        catch
        {
            // ignore
        }
        // Returning the exception unchanged lets Harmony rethrow it; this finalizer only makes
        // sure the restore happens.
        return __exception;
    }

    public static bool PlaySFX_Prefix(ref AudioClip clip, ref float volume, ref AudioSource __result)
    {
        try
        {
            // A preview is let through before any gating or substitution.
            if (CustomDropSound.ConsumePreviewFlag())
                return true;

            if (!DropSoundGate.PlayWindowActive)
                return true;

            if (DropSoundModes.Current == DropSoundMode.Custom)
                clip = CustomDropSound.Substitute(clip);
            // Blocking is checked after substitution, so it sees the custom clip; returning false
            // skips PlaySFX, and the caller receives null.
            if (DropSoundGate.ShouldBlock(clip))
            {
                __result = null;
                return false;
            }
        }
        catch
        {
            // ignore
        }
        return true;
    }

    public static void CameraUpdate_Postfix()
    {
        try
        {
            var key = Plugin.CfgToggleUiHotkey?.Value ?? default;
            // With no config entry the default shortcut is used; its MainKey is None, so the
            // toggle never fires.
            if (key.MainKey != KeyCode.None && key.IsDown())
                LootBeamsUi.Toggle();

            CustomDropSound.Tick();

            if (LootBeamsUi.Visible)
                LootBeamsUi.Tick();
        }
        catch
        {
            // ignore
        }
    }
}
