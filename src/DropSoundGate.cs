using UnityEngine;

namespace SpiritValeLootBeams;

/// <summary>
/// The drop window: open while the game's client Dto_OnChange runs, so PlaySFX can tell a drop's
/// sound from every other sound and knows the drop's category.
/// </summary>
internal static class DropSoundGate
{
    private static ItemType _windowType;

    public static bool PlayWindowActive { get; private set; }

    public static void BeginDto(ItemType type, bool asServer)
    {
        if (asServer)
            return;
        _windowType = type;
        PlayWindowActive = true;
    }

    public static void EndDto(bool asServer)
    {
        if (!asServer)
            PlayWindowActive = false;
    }

    public static bool ShouldBlock(AudioClip clip)
    {
        if (DropSoundModes.Current == DropSoundMode.MuteAll)
            return true;
        bool muteFiltered = Plugin.CfgMuteFilteredSounds != null && Plugin.CfgMuteFilteredSounds.Value;
        return PlayWindowActive && muteFiltered && !BeamFilter.GetCategory(_windowType);
    }
}
