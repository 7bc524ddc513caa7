/*
 * Tests the custom drop sound in DropSoundMode 1: choosing a WAV or MP3 through the sound page's
 * file dialog, converting MP3 with ffmpeg, scaling by the volume setting, keeping the earlier clip
 * when a file fails, and previewing. The helpers write a WAV with known samples and read back the
 * first sample of the clip a drop plays, so the gain shows up as a number.
 */
using System.Diagnostics;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CustomSoundTests
{
    private const string CustomMode = "[1.Categories]\nDropSoundMode = 1\n";

    [Fact]
    public void ChosenWavReplacesTheDropSoundAtTheVolumesGain()
    {
        string dir = Game.Start(CustomMode + "CustomDropSoundVolume = 200\n");
        Choose(WriteWav(Path.Combine(dir, "ping.wav")));
        Assert.Equal("ping.wav at 200%", Host.Text("PageSound/Status"));
        // The samples are a quarter of full scale, so 200% gives 0.25 × 2 = 0.5, and the 300%
        // below gives 0.75.
        Assert.Equal(0.5f, DropSample("ping"));

        // The slider's new volume reaches the clip on the next frame.
        Host.Panel.Find("PageSound/VolumeRow/Track").GetComponent<Slider>().value = 300f;
        Host.Frame();
        Assert.Equal(0.75f, DropSample("ping"));
    }

    [Fact]
    public void ChosenMp3IsConvertedThenUsed()
    {
        string dir = Game.Start(CustomMode);
        string mp3 = Path.Combine(dir, "tone.mp3");
        // The lavfi sine source writes a 0.2-second tone, so this test needs ffmpeg on the PATH.
        Process.Start("ffmpeg", $"-nostdin -loglevel error -f lavfi -i sine=duration=0.2 {mp3}").WaitForExit();
        // The converted WAV goes beside the plug-in; one from an earlier run must not stand in.
        File.Delete(Path.Combine(Path.GetDirectoryName(typeof(SpiritValeLootBeams.Plugin).Assembly.Location), "custom_drop.wav"));

        Choose(mp3);
        Assert.Equal("Converting tone.mp3…", Host.Text("PageSound/Status"));
        // Pump frames until the conversion finishes, after which the converted file is the active
        // clip.
        Host.FramesWhileConverting();
        Assert.Equal("custom_drop.wav at 100%", Host.Text("PageSound/Status"));
        DropSample("custom_drop");
    }

    [Fact]
    public void UnusableFilesLeaveThePreviousSoundAndSayWhy()
    {
        string dir = Game.Start(CustomMode);
        Choose(WriteWav(Path.Combine(dir, "good.wav")));

        // 64 zero bytes lack the RIFF tag, so the file is rejected with a status message and
        // good.wav stays in use.
        File.WriteAllBytes(Path.Combine(dir, "bad.wav"), new byte[64]);
        Choose(Path.Combine(dir, "bad.wav"));
        Assert.Equal("Error: bad.wav: Not a RIFF WAV.", Host.Text("PageSound/Status"));

        File.WriteAllText(Path.Combine(dir, "bad.mp3"), "not audio");
        Choose(Path.Combine(dir, "bad.mp3"));
        Host.FramesWhileConverting();
        Assert.StartsWith("Error: ffmpeg failed", Host.Text("PageSound/Status"));
        DropSample("good");
    }

    [Fact]
    public void PreviewPlaysTheCustomClipOnce()
    {
        string dir = Game.Start(CustomMode);
        Choose(WriteWav(Path.Combine(dir, "bell.wav")));
        int played = AudioManager.Instance.Played.Count;
        Host.Click("PageSound/Preview");
        Assert.Equal("bell", Assert.Single(Game.PlayedSince(played)).name);
    }

    private static void Choose(string path)
    {
        Game.OpenPanel("TabSound");
        // The answer must be queued before the click that opens the dialog.
        Host.AnswerFileDialog(path);
        Host.Click("PageSound/ChooseFile");
    }

    /// <summary>Drops an item and returns the first sample of the one clip that played.</summary>
    private static float DropSample(string clipName)
    {
        int played = AudioManager.Instance.Played.Count;
        Host.Drop(ItemType.Equipment);
        // Single also proves that a drop plays exactly one clip, not the default sound as well as
        // the custom one.
        var clip = Assert.Single(Game.PlayedSince(played));
        Assert.Equal(clipName, clip.name);
        var data = new float[1];
        clip.GetData(data, 0);
        return data[0];
    }

    /// <summary>A mono 16-bit PCM WAV whose samples are all a quarter of full scale.</summary>
    private static string WriteWav(string path)
    {
        using var w = new BinaryWriter(File.Create(path));
        // Standard RIFF header: the size field counts the 36 header bytes after it plus the 200
        // data bytes.
        w.Write("RIFF"u8);
        w.Write(36 + 200);
        w.Write("WAVEfmt "u8);
        // The fmt chunk is 16 bytes: PCM format 1, one channel, 44100 Hz, a byte rate of 44100 × 2
        // = 88200, a block align of 2 and 16 bits.
        w.Write(16);
        w.Write((short)1);
        w.Write((short)1);
        w.Write(44100);
        w.Write(88200);
        w.Write((short)2);
        w.Write((short)16);
        w.Write("data"u8);
        w.Write(200);
        for (int i = 0; i < 100; i++)
            w.Write((short)8192);
        return path;
    }
}
