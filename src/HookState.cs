/*
 * Switches Harmony hooks on and off so the game runs unpatched when no feature needs them. Init
 * must run first: it stores the Harmony instance and looks up the three target methods, and
 * PatchHotkey and Refresh do nothing while no instance is stored. Refresh turns the beam filter
 * state, drop sound mode and mute setting into two wanted states. SetDtoPatched and SetSfxPatched
 * then patch or unpatch only when the wanted state differs from the recorded flag. A flag changes
 * only after Harmony succeeds, so a failed toggle is tried again on the next Refresh.
 */
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace SpiritValeLootBeams;

internal static class HookState
{
    private static Harmony _harmony;
    private static bool _dtoPatched;
    private static bool _sfxPatched;
    private static bool _hotkeyPatched;

    private static MethodBase _dtoMethod;
    private static MethodBase _sfxMethod;
    private static MethodBase _hotkeyMethod;

    public static void Init(Harmony harmony)
    {
        _harmony = harmony;
        _dtoMethod = AccessTools.Method(typeof(LootDrop), "Dto_OnChange");
        _sfxMethod = AccessTools.Method(typeof(AudioManager), "PlaySFX");
        _hotkeyMethod = AccessTools.Method(typeof(CameraController), "Update");
    }

    public static void PatchHotkey()
    {
        // Patched at most once and never removed; if CameraController.Update was not found, the
        // hotkey stays inert.
        if (_hotkeyPatched || _harmony == null || _hotkeyMethod == null)
            return;
        try
        {
            _harmony.Patch(
                _hotkeyMethod,
                postfix: new HarmonyMethod(typeof(Patches), nameof(Patches.CameraUpdate_Postfix))
            );
            _hotkeyPatched = true;
            Plugin.Logger.LogInfo("[Hotkey] patched.");
        }
        catch (System.Exception ex)
        {
            Plugin.Logger.LogWarning("[Hotkey] patch failed: " + ex.Message);
        }
    }

    public static void Refresh()
    {
        if (_harmony == null)
            return;

        // Recalculated before AnyHidden is read, so the decision uses the current category
        // settings rather than a stale value.
        BeamFilter.RecalcAnyHidden();
        bool anyHiddenNow = BeamFilter.AnyHidden;
        DropSoundMode mode = DropSoundModes.Current;
        bool muteFiltered = Plugin.CfgMuteFilteredSounds != null && Plugin.CfgMuteFilteredSounds.Value;

        // Game default + all beams on = no DTO/SFX work, no hitching.
        bool wantDto = anyHiddenNow || mode == DropSoundMode.Custom || mode == DropSoundMode.MuteAll;
        // Example: mode Default with one category hidden and muting off gives Dto on and SFX off;
        // turning muting on also enables SFX.
        bool wantSfx =
            mode == DropSoundMode.Custom
            || mode == DropSoundMode.MuteAll
            || (anyHiddenNow && muteFiltered);

        SetDtoPatched(wantDto);
        SetSfxPatched(wantSfx);

        Plugin.Logger.LogInfo(
            $"Hooks: Dto={(_dtoPatched ? "ON" : "off")} SFX={(_sfxPatched ? "ON" : "off")}"
            + $" mode={mode} anyHidden={anyHiddenNow}"
        );
    }

    private static void SetDtoPatched(bool want)
    {
        // Repeated calls with the same wish do nothing, which keeps Patch from stacking duplicate
        // hooks on the method.
        if (want == _dtoPatched)
            return;

        if (_dtoMethod == null)
        {
            Plugin.Logger.LogWarning("[LootDrop.Dto_OnChange] method missing.");
            return;
        }

        try
        {
            if (want)
            {
                _harmony.Patch(
                    _dtoMethod,
                    prefix: new HarmonyMethod(typeof(Patches), nameof(Patches.Dto_OnChange_Prefix)),
                    postfix: new HarmonyMethod(typeof(Patches), nameof(Patches.Dto_OnChange_Postfix)),
                    finalizer: new HarmonyMethod(typeof(Patches), nameof(Patches.Dto_OnChange_Finalizer))
                );
                _dtoPatched = true;
                Plugin.Logger.LogInfo("[LootDrop.Dto_OnChange] patched (filtering active).");
            }
            else
            {
                // Unpatching with this instance's Id removes only this plugin's hooks on the
                // method and leaves other patches in place.
                _harmony.Unpatch(_dtoMethod, HarmonyPatchType.All, _harmony.Id);
                _dtoPatched = false;
                Plugin.Logger.LogInfo("[LootDrop.Dto_OnChange] unpatched (all beams on).");
            }
        }
        catch (System.Exception ex)
        {
            Plugin.Logger.LogWarning("[LootDrop.Dto_OnChange] toggle failed: " + ex.Message);
        }
    }

    private static void SetSfxPatched(bool want)
    {
        if (want == _sfxPatched)
            return;

        // A missing method leaves the flag false, so every Refresh that wants SFX logs this
        // warning again.
        if (_sfxMethod == null)
        {
            Plugin.Logger.LogWarning("[AudioManager.PlaySFX] method missing.");
            return;
        }

        try
        {
            if (want)
            {
                _harmony.Patch(
                    _sfxMethod,
                    prefix: new HarmonyMethod(typeof(Patches), nameof(Patches.PlaySFX_Prefix))
                );
                _sfxPatched = true;
                Plugin.Logger.LogInfo("[AudioManager.PlaySFX] patched (sound features active).");
            }
            else
            {
                _harmony.Unpatch(_sfxMethod, HarmonyPatchType.All, _harmony.Id);
                _sfxPatched = false;
                Plugin.Logger.LogInfo("[AudioManager.PlaySFX] unpatched (game default sound).");
            }
        }
        catch (System.Exception ex)
        {
            Plugin.Logger.LogWarning("[AudioManager.PlaySFX] toggle failed: " + ex.Message);
        }
    }
}
