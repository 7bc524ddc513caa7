/*
 * Builds a Unity AudioClip from a 16-bit PCM WAV file and applies a gain. Load walks the RIFF
 * chunks to read the format and find the sample data. It converts each little-endian sample to a
 * float, scales it by the gain, clamps it to -1..1 and logs the resulting peak. Unsupported or
 * malformed files raise InvalidDataException, and read errors from File.ReadAllBytes pass through
 * to the caller.
 */
using System;
using System.IO;
using System.Text;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using UnityEngine;

namespace SpiritValeLootBeams;

internal static class WavLoader
{
    public static AudioClip Load(string path, float gain)
    {
        if (gain < 0f)
            gain = 0f;

        byte[] bytes = File.ReadAllBytes(path);
        // 44 bytes is the size of a minimal header with one fmt chunk and one data chunk.
        if (bytes.Length < 44)
            throw new InvalidDataException("WAV too small.");
        if (bytes[0] != 'R' || bytes[1] != 'I' || bytes[2] != 'F' || bytes[3] != 'F')
            throw new InvalidDataException("Not a RIFF WAV.");

        int sampleRate = 0;
        int channels = 0;
        int bitsPerSample = 0;
        int dataOffset = -1;
        int dataSize = 0;

        // Chunks start after the 12-byte RIFF header of tag, size and form type.
        int pos = 12;
        while (pos + 8 <= bytes.Length)
        {
            string id = Encoding.ASCII.GetString(bytes, pos, 4);
            int size = BitConverter.ToInt32(bytes, pos + 4);
            int body = pos + 8;
            // Format 1 is uncompressed PCM; the fields are read at fixed offsets within the fmt
            // body.
            if (id == "fmt ")
            {
                int format = BitConverter.ToInt16(bytes, body);
                channels = BitConverter.ToInt16(bytes, body + 2);
                sampleRate = BitConverter.ToInt32(bytes, body + 4);
                bitsPerSample = BitConverter.ToInt16(bytes, body + 14);
                if (format != 1)
                    throw new InvalidDataException("Only PCM WAV is supported (format=" + format + ").");
            }
            else if (id == "data")
            {
                dataOffset = body;
                dataSize = size;
                // Stops at the first data chunk, so a fmt chunk placed after it is never read and
                // the check below fails.
                break;
            }
            pos = body + size;
            // RIFF pads odd-sized chunks to an even length.
            if ((size & 1) != 0)
                pos++;
        }

        if (dataOffset < 0 || sampleRate <= 0 || channels <= 0 || bitsPerSample <= 0)
            throw new InvalidDataException("Invalid WAV fmt/data.");
        if (bitsPerSample != 16)
            throw new InvalidDataException("Only 16-bit PCM WAV is supported.");

        // Example: 8 data bytes in stereo give 4 samples and 2 frames; Unity is given the frame
        // count.
        int total = dataSize / 2;
        int samples = total / channels;
        var floats = new float[total];

        // If the file is shorter than dataSize claims, reading stops at the end of the file and
        // the remaining samples stay zero.
        int end = Math.Min(bytes.Length, dataOffset + dataSize);
        int dstIdx = 0;
        float peak = 0f;
        for (int i = dataOffset; i + 1 < end && dstIdx < total; i += 2)
        {
            // Example: bytes 0x00 0x40 give 16384, which becomes 0.5; with gain 3 that is 1.5,
            // clamped to 1.
            short s = (short)(bytes[i] | (bytes[i + 1] << 8));
            float f = (s / 32768f) * gain;
            if (f > 1f)
                f = 1f;
            else if (f < -1f)
                f = -1f;

            float af = f < 0f ? -f : f;
            if (af > peak)
                peak = af;

            floats[dstIdx++] = f;
        }

        var clip = AudioClip.Create(
            Path.GetFileNameWithoutExtension(path),
            samples,
            channels,
            sampleRate,
            false
        );
        clip.SetData(floats, 0);
        Plugin.Logger.LogInfo($"WAV peak after gain x{gain:0.##}: {peak:0.000}");
        return clip;
    }
}
