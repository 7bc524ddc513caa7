// Stand-in for the game's own types that the plug-in patches and reads: a drop's dto and
// category, the drop that spawns its rarity beam and plays its sound, the audio manager and the
// camera whose Update runs every frame. No filtering or muting here: that is the plug-in's.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public enum ItemType
{
    Equipment,
    Artifact,
    Card,
    Gem,
    Junk,
    Consumable,
    Cosmetic,
}

public class LootDropDto
{
    public ItemType LootType;
}

public class LootDrop : MonoBehaviour
{
    /// <summary>The prefab that every rarity beam is spawned from.</summary>
    public static GameObject BeamPrefab = new GameObject("RarityBeam");
    public static readonly AudioClip DropSound = AudioClip.Create("loot_drop", 4410, 1, 44100, false);

    public LootDropDto Dto { get; private set; }
    public GameObject Beam { get; private set; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Dto_OnChange(LootDropDto next, bool asServer)
    {
        if (asServer)
            return;
        Dto = next;
        if (Beam == null && BeamPrefab != null)
        {
            Beam = new GameObject(BeamPrefab.name + "(Clone)");
            Beam.transform.SetParent(transform, false);
        }
        AudioManager.Instance.PlaySFX(DropSound, 1f);
    }
}

public class AudioManager : MonoBehaviour
{
    public static readonly AudioManager Instance = new GameObject("AudioManager").AddComponent<AudioManager>();

    /// <summary>Every clip that reached the speakers, in order.</summary>
    public readonly List<(AudioClip Clip, float Volume)> Played = new List<(AudioClip, float)>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public AudioSource PlaySFX(AudioClip clip, float volume)
    {
        Played.Add((clip, volume));
        return new AudioSource();
    }
}

public class CameraController : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update() { }
}
