/*
 * Drives the loot-beam plug-in through the test host and checks how category settings,
 * DropSoundMode and MuteFilteredDropSounds decide beams, drop sounds and whether the Harmony hooks
 * are installed. Each test starts from a fresh config and reads sounds played after a recorded
 * index in the audio manager's list.
 */
using HarmonyLib;
using SpiritValeLootBeams;
using UnityEngine;
using Xunit;

public class BeamAndSoundTests
{
    [Fact]
    public void HiddenCategoryDropsWithoutBeamAndSoundWhileMuteFilteredIsOn()
    {
        Game.Start("[1.Categories]\nJunk = False\n");
        // Record the play count so PlayedSince sees only sounds from the drops below.
        int played = AudioManager.Instance.Played.Count;
        Assert.Null(Host.Drop(ItemType.Junk).Beam);
        Assert.Empty(Game.PlayedSince(played));

        var card = Host.Drop(ItemType.Card);
        Assert.True(card.Beam.activeSelf);
        Assert.Equal(LootDrop.DropSound, Assert.Single(Game.PlayedSince(played)));

        // The beam prefab is back for the next drop after a hidden one.
        Assert.NotNull(LootDrop.BeamPrefab);

        // In Custom mode the sound hook stays on, and only the setting decides.
        Game.Start("[1.Categories]\nJunk = False\nMuteFilteredDropSounds = False\nDropSoundMode = 1\n");
        played = AudioManager.Instance.Played.Count;
        Assert.Null(Host.Drop(ItemType.Junk).Beam);
        Assert.Single(Game.PlayedSince(played));
    }

    [Fact]
    public void BeamOnTheGroundHidesWithItsCategoryAndShowsOnAllOn()
    {
        Game.Start();
        var gem = Host.Drop(ItemType.Gem);
        var card = Host.Drop(ItemType.Card);
        Game.OpenPanel("TabCats");

        // Turning Gem off must reach a beam already on the ground, not only later drops, while the
        // Card beam stays lit.
        Host.Click("PageCats/Toggle_Gem");
        Assert.False(gem.Beam.activeSelf);
        Assert.True(card.Beam.activeSelf);

        Host.Click("PageCats/AllOn");
        Assert.True(gem.Beam.activeSelf);
    }

    [Fact]
    public void MuteAllSilencesDropSoundsOnly()
    {
        Game.Start("[1.Categories]\nDropSoundMode = 2\n");
        int played = AudioManager.Instance.Played.Count;
        Assert.True(Host.Drop(ItemType.Equipment).Beam.activeSelf);
        Assert.Empty(Game.PlayedSince(played));

        // A clip that does not come from a drop must pass through the PlaySFX hook unchanged.
        var click = AudioClip.Create("click", 1, 1, 44100, false);
        AudioManager.Instance.PlaySFX(click, 1f);
        Assert.Equal(click, Assert.Single(Game.PlayedSince(played)));
    }

    [Theory]
    [InlineData("", false, false)]
    [InlineData("DropSoundMode = 7\n", false, false)]
    [InlineData("DropSoundMode = 1\n", true, true)]
    [InlineData("DropSoundMode = 2\n", true, true)]
    [InlineData("Gem = False\n", true, true)]
    [InlineData("Gem = False\nMuteFilteredDropSounds = False\n", true, false)]
    public void HooksAreOnOnlyWhileAFeatureNeedsThem(string config, bool dto, bool sfx)
    {
        Game.Start("[1.Categories]\n" + config);
        Assert.Equal(dto, Patched(typeof(LootDrop), "Dto_OnChange"));
        Assert.Equal(sfx, Patched(typeof(AudioManager), "PlaySFX"));
    }

    /// <summary>
    /// GetPatchInfo gives null for a method never patched, and the lifted comparison null &gt; 0 is
    /// false, so an unpatched method counts as off.
    /// </summary>
    private static bool Patched(System.Type type, string method) =>
        Harmony.GetPatchInfo(AccessTools.Method(type, method))?.Prefixes.Count > 0;
}
