// Starts the plug-in as the game would and plays a few frames, printing what a player would see
// and hear. An optional argument names an MP3 or WAV to choose as the custom drop sound.
using System;
using System.IO;
using System.Linq;
using UnityEngine;

// A fresh folder each run, so the plug-in binds every setting at its default instead of reading
// values saved by an earlier run.
string configDir = Path.Combine(Path.GetTempPath(), "lootbeams-example");
if (Directory.Exists(configDir))
    Directory.Delete(configDir, true);

Host.LoadPlugin(configDir);
Host.Frame();

Step("Press F5");
// PressKey holds F5 for one frame and releases it, so the key counts as newly pressed on exactly
// one frame.
Host.PressKey(KeyCode.F5);
Console.WriteLine("Panel " + (Host.Panel != null ? "open" : "closed"));

Step("Drop an equipment, a junk and a card item");
Drops(ItemType.Equipment, ItemType.Junk, ItemType.Card);

Step("Click the Junk toggle");
Host.Click("PageCats/Toggle_Junk");
Console.WriteLine("Junk toggle shows " + Host.Text("PageCats/Toggle_Junk/L"));
Console.WriteLine("On the ground: " + string.Join(", ", UnityEngine.Object.FindObjectsOfType<LootDrop>()
    .Select(d => d.Dto.LootType + (d.Beam.activeSelf ? " beam" : " no beam"))));
Drops(ItemType.Equipment, ItemType.Junk);

Step("Drop Sound tab, C. Mute all drops");
Host.Click("TabSound");
Host.Click("PageSound/ModeMute");
Drops(ItemType.Equipment);
var before = AudioManager.Instance.Played.Count;
// Played straight through the audio manager rather than from a drop, to show whether the current
// mode also reaches a sound outside a drop.
AudioManager.Instance.PlaySFX(AudioClip.Create("menu_click", 441, 1, 44100, false), 1f);
Console.WriteLine("A sound outside a drop: " + Heard(before));

if (args.Length > 0)
{
    Step("B. Custom file, Choose MP3 / WAV…: " + args[0]);
    Host.Click("PageSound/ModeCustom");
    // Set before the click, because the dialog reads its answer from the process environment when
    // it opens.
    Host.AnswerFileDialog(Path.GetFullPath(args[0]));
    Host.Click("PageSound/ChooseFile");
    // Frames let CustomDropSound.Tick pick up a finished conversion; FramesWhileConverting keeps
    // going while the status starts with Converting, at most 200 frames 50 ms apart.
    Host.Frame();
    Host.FramesWhileConverting();
    Console.WriteLine("Status: " + Host.Text("PageSound/Status"));
    Drops(ItemType.Equipment);
    before = AudioManager.Instance.Played.Count;
    Host.Click("PageSound/Preview");
    Console.WriteLine("Preview: " + Heard(before));
}

Step("Press F5");
Host.PressKey(KeyCode.F5);
Console.WriteLine("Panel " + (Host.Panel != null ? "open" : "closed"));

static void Step(string what) => Console.WriteLine("\n> " + what);

static void Drops(params ItemType[] types)
{
    foreach (var type in types)
    {
        int before = AudioManager.Instance.Played.Count;
        var drop = Host.Drop(type);
        bool beam = drop.Beam != null && drop.Beam.activeSelf;
        Console.WriteLine($"{type} drop: {(beam ? "beam" : "no beam")}, sound: {Heard(before)}");
    }
}

static string Heard(int before)
{
    // Skip(before) keeps only what was played after the count was taken: with before at 3 and five
    // entries, the last two names.
    var played = AudioManager.Instance.Played.Skip(before).Select(p => p.Clip.name).ToArray();
    return played.Length == 0 ? "silent" : string.Join(", ", played);
}
