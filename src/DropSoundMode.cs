/*
 * Drop sound choices, stored in config as their integer values.
 */
namespace SpiritValeLootBeams;

internal enum DropSoundMode
{
    Default = 0,
    Custom = 1,
    MuteAll = 2,
}
