using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;

namespace SpiritValeLootBeams;

/// <summary>
/// The custom drop sound: the 16-bit PCM WAV at CustomDropSoundPath, loaded at the volume's gain.
/// An MP3 is converted to WAV by ffmpeg off the game's thread, and Tick picks up the result.
/// </summary>
internal static class CustomDropSound
{
    private static AudioClip _clip;
    private static string _error;
    private static bool _previewFlag;
    private static Task<string> _conversion;
    private static string _converting;

    /// <summary>
    /// The clip no longer matches the saved file and volume. Starts set, so the saved file loads
    /// the first time Custom mode needs it.
    /// </summary>
    private static bool _stale = true;

    /// <summary>An MP3 becomes the WAV at the setting's default location, beside the plug-in.</summary>
    private static string ConvertedPath => (string)Plugin.CfgCustomDropSoundPath.DefaultValue;

    public static int VolumePercent
    {
        get => ClampVolume(Plugin.CfgCustomDropSoundVolume?.Value ?? 100f);
        set
        {
            if (Plugin.CfgCustomDropSoundVolume != null)
                Plugin.CfgCustomDropSoundVolume.Value = ClampVolume(value);
        }
    }

    public static string StatusText
    {
        get
        {
            if (_conversion != null)
                return "Converting " + Path.GetFileName(_converting) + "…";
            if (_error != null)
                return "Error: " + _error;
            if (_clip != null)
                return $"{Path.GetFileName(Plugin.CfgCustomDropSoundPath.Value)} at {VolumePercent}%";
            return "No custom file yet: choose an MP3 or WAV.";
        }
    }

    /// <summary>True once after Preview raised it, so the sound gate lets the preview through.</summary>
    public static bool ConsumePreviewFlag()
    {
        bool raised = _previewFlag;
        _previewFlag = false;
        return raised;
    }

    public static AudioClip Substitute(AudioClip clip) => _clip ?? clip;

    /// <summary>The slider moved; Tick loads the clip again at the new gain.</summary>
    public static void NotifyVolumeChanged() => _stale = true;

    public static void ImportUserFile(string path)
    {
        if (_conversion != null)
        {
            Fail("Still converting " + Path.GetFileName(_converting) + ".");
            return;
        }
        if (!File.Exists(path))
        {
            Fail("File not found: " + path);
            return;
        }

        string ext = Path.GetExtension(path).ToLowerInvariant();
        if (ext == ".wav")
        {
            TryUse(path);
        }
        else if (ext == ".mp3")
        {
            // ffmpeg writes beside the target first, so a failed conversion leaves the saved WAV
            // as it was.
            _converting = path;
            _conversion = Task.Run(() => Convert(path, ConvertedPath + ".part"));
            Plugin.Logger.LogInfo("Converting " + path + " to " + ConvertedPath);
        }
        else
        {
            Fail("Only MP3 and WAV files can be used: " + Path.GetFileName(path));
        }
    }

    /// <summary>Every camera frame: finishes what was started elsewhere.</summary>
    public static void Tick()
    {
        if (_conversion != null && _conversion.IsCompleted)
        {
            string error = _conversion.Result;
            _conversion = null;
            if (error != null)
            {
                Fail(error);
                return;
            }
            File.Move(ConvertedPath + ".part", ConvertedPath, true);
            TryUse(ConvertedPath);
        }

        if (_stale && _conversion == null && DropSoundModes.Current == DropSoundMode.Custom)
        {
            _stale = false;
            string path = Plugin.CfgCustomDropSoundPath?.Value;
            // No saved file yet is no error: the status asks for one.
            if (File.Exists(path))
                TryUse(path);
        }
    }

    public static void Preview()
    {
        if (_clip == null)
        {
            Fail("No custom sound loaded to preview.");
            return;
        }
        _previewFlag = true;
        try
        {
            AudioManager.Instance.PlaySFX(_clip, 1f);
        }
        finally
        {
            // Cleared even when no sound hook consumed it, so it cannot pass a later sound.
            _previewFlag = false;
        }
    }

    private static int ClampVolume(float percent) => Mathf.RoundToInt(Mathf.Clamp(percent, 0f, 500f));

    /// <summary>Loads path as the custom sound; on failure the previous clip stays.</summary>
    private static void TryUse(string path)
    {
        try
        {
            _clip = WavLoader.Load(path, VolumePercent / 100f);
        }
        catch (Exception ex)
        {
            Fail(Path.GetFileName(path) + ": " + ex.Message);
            return;
        }
        Plugin.CfgCustomDropSoundPath.Value = path;
        _error = null;
        _stale = false;
        Plugin.Logger.LogInfo("Custom drop sound: " + path + " at " + VolumePercent + "%");
    }

    /// <summary>Runs ffmpeg on a worker thread; returns why it failed, or null.</summary>
    private static string Convert(string source, string target)
    {
        try
        {
            var info = new ProcessStartInfo("ffmpeg")
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                CreateNoWindow = true,
            };
            foreach (string arg in new[] { "-nostdin", "-y", "-loglevel", "error", "-i", source, "-vn", "-acodec", "pcm_s16le", "-f", "wav", target })
                info.ArgumentList.Add(arg);
            using var process = Process.Start(info);
            string errors = process.StandardError.ReadToEnd();
            process.WaitForExit();
            return process.ExitCode == 0 ? null : "ffmpeg failed: " + errors.Trim();
        }
        catch (Exception ex)
        {
            return "ffmpeg could not run: " + ex.Message;
        }
    }

    private static void Fail(string message)
    {
        _error = message;
        Plugin.Logger.LogWarning("Custom drop sound: " + message);
    }
}
