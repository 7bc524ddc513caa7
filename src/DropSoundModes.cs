using System;

namespace SpiritValeLootBeams;

/// <summary>The drop sound mode, kept as an int in Plugin.CfgDropSoundMode.</summary>
internal static class DropSoundModes
{
    /// <summary>A hand-edited number outside the enum reads as Default.</summary>
    public static DropSoundMode Current
    {
        get
        {
            int value = Plugin.CfgDropSoundMode?.Value ?? 0;
            return Enum.IsDefined(typeof(DropSoundMode), value) ? (DropSoundMode)value : DropSoundMode.Default;
        }
    }

    /// <summary>The entry's SettingChanged re-evaluates the hooks.</summary>
    public static void Set(DropSoundMode mode)
    {
        if (Plugin.CfgDropSoundMode != null)
            Plugin.CfgDropSoundMode.Value = (int)mode;
    }
}
