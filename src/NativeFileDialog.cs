/*
 * Shows the Windows open-file dialog for choosing a drop sound and returns the chosen path, or
 * null on cancel or error. OpenAudioFile fills an OPENFILENAME structure and starts in the folder
 * of the current custom sound path, or in the user's Music folder if that folder is not available.
 * It then calls GetOpenFileName directly through P/Invoke.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace SpiritValeLootBeams;

/// <summary>Windows common file dialog: native .NET 6 marshaling (no Il2Cpp interop).</summary>
internal static class NativeFileDialog
{
    /// <summary>
    /// Field order and types mirror the Win32 OPENFILENAMEW layout; reordering or retyping a field
    /// would shift every later field the native side reads.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct OpenFileName
    {
        public int lStructSize;
        public nint hwndOwner;
        public nint hInstance;
        public string lpstrFilter;
        public string lpstrCustomFilter;
        public int nMaxCustFilter;
        public int nFilterIndex;
        public string lpstrFile;
        public int nMaxFile;
        public string lpstrFileTitle;
        public int nMaxFileTitle;
        public string lpstrInitialDir;
        public string lpstrTitle;
        public int Flags;
        public short nFileOffset;
        public short nFileExtension;
        public string lpstrDefExt;
        public nint lCustData;
        public nint lpfnHook;
        public string lpTemplateName;
        public nint pvReserved;
        public int dwReserved;
        public int FlagsEx;
    }

    /// <summary>
    /// Standard Win32 flags: the chosen file and its folder must exist, the process working
    /// directory is left unchanged, and the Explorer-style dialog is used.
    /// </summary>
    private const int OFN_FILEMUSTEXIST = 0x00001000;
    private const int OFN_PATHMUSTEXIST = 0x00000800;
    private const int OFN_NOCHANGEDIR = 0x00000008;
    private const int OFN_EXPLORER = 0x00080000;

    [DllImport("comdlg32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool GetOpenFileName(ref OpenFileName ofn);

    public static string OpenAudioFile()
    {
        var ofn = new OpenFileName();
        // The dialog uses lStructSize to recognise the structure, so it must equal the marshaled
        // size.
        ofn.lStructSize = Marshal.SizeOf(typeof(OpenFileName));
        // Each filter is a display text followed by a pattern, each ended by a NUL, and a double
        // NUL closes the list.
        ofn.lpstrFilter = "Audio (*.mp3;*.wav)\0*.mp3;*.wav\0MP3 (*.mp3)\0*.mp3\0WAV (*.wav)\0*.wav\0All\0*.*\0\0";
        // Pre-filled with 1024 NULs so the dialog has a buffer to write into, and nMaxFile gives
        // it that length in characters.
        ofn.lpstrFile = new string('\0', 1024);
        ofn.nMaxFile = ofn.lpstrFile.Length;
        ofn.lpstrFileTitle = new string('\0', 256);
        ofn.nMaxFileTitle = ofn.lpstrFileTitle.Length;
        ofn.lpstrTitle = "Choose drop sound (MP3 or WAV)";
        ofn.Flags = OFN_FILEMUSTEXIST | OFN_PATHMUSTEXIST | OFN_NOCHANGEDIR | OFN_EXPLORER;
        ofn.lpstrDefExt = "mp3";

        try
        {
            string initialDir = null;
            if (Plugin.CfgCustomDropSoundPath != null && !string.IsNullOrWhiteSpace(Plugin.CfgCustomDropSoundPath.Value))
            {
                try
                {
                    initialDir = Path.GetDirectoryName(Plugin.CfgCustomDropSoundPath.Value);
                }
                catch
                {
                    // ignore
                }
            }

            if (string.IsNullOrEmpty(initialDir) || !Directory.Exists(initialDir))
            {
                initialDir = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
            }

            ofn.lpstrInitialDir = initialDir;

            // False means the user cancelled or the dialog failed; both return null.
            if (!GetOpenFileName(ref ofn))
                return null;

            string path = ofn.lpstrFile;
            if (string.IsNullOrWhiteSpace(path))
                return null;
            return path.TrimEnd('\0');
        }
        catch (Exception ex)
        {
            Plugin.Logger.LogWarning("File dialog failed: " + ex.Message);
            return null;
        }
    }
}
