/*
 * Reads an uncompressed XNB sound effect into its wave format and raw sample bytes, and converts
 * 8-bit PCM or 32-bit float samples to 16-bit PCM. LoadFromXnb skips the XNB header and
 * type-reader table, then reads the WAVEFORMATEX fields and the data block. ConvertWaveToPcm16
 * takes that format and data and returns a 16-bit PCM format and data, throwing for any other
 * encoding.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
    /// <summary>
    /// Reads the wave data of a sound effect straight from its XNB file.
    /// </summary>
    internal static class SoundEffectLoader
    {
        public static void LoadFromXnb(string path, out WaveAudioFormat format, out byte[] data, out int sampleCount)
        {
            using (var reader = new BinaryReader(TitleContainer.OpenStream(path)))
            {
                // Header: "XNB", platform, version, flags, file size.
                if (new string(reader.ReadChars(3)) != "XNB")
                    throw new InvalidDataException("Not an XNB file: " + path);
                // Skips the platform byte; the next byte skipped is the format version.
                reader.ReadByte();
                reader.ReadByte();
                // Either of the two top flag bits marks a compressed body, which this reader
                // cannot parse.
                if ((reader.ReadByte() & 0xC0) != 0)
                    throw new NotSupportedException("Compressed XNB file: " + path);
                reader.ReadInt32();

                // Type readers, shared resources and the type of the primary object.
                var readerCount = reader.Read7BitEncodedInt();
                // Each type reader entry is a name string followed by a 32-bit version, both
                // skipped.
                for (int i = 0; i < readerCount; i++)
                {
                    reader.ReadString();
                    reader.ReadInt32();
                }
                // Skips the shared resource count, then the type reader index of the primary
                // object.
                reader.Read7BitEncodedInt();
                reader.Read7BitEncodedInt();

                // SoundEffect: WAVEFORMATEX, data, loop start, loop length, duration.
                var formatSize = reader.ReadInt32();
                var formatBytes = reader.ReadBytes(formatSize);
                // Fields are read at their fixed WAVEFORMATEX offsets, so the format block must
                // hold at least 16 bytes.
                format = new WaveAudioFormat
                {
                    FormatTag = (WaveFormatTag)BitConverter.ToUInt16(formatBytes, 0),
                    Channels = BitConverter.ToInt16(formatBytes, 2),
                    SampleRate = BitConverter.ToInt32(formatBytes, 4),
                    AverageBytesPerSecond = BitConverter.ToInt32(formatBytes, 8),
                    BlockAlignment = BitConverter.ToInt16(formatBytes, 12),
                    BitsPerSample = BitConverter.ToInt16(formatBytes, 14),
                };
                // The data is prefixed by its byte length; reading stops here and the trailing
                // loop and duration fields are left unread.
                data = reader.ReadBytes(reader.ReadInt32());
                // One sample frame spans BlockAlignment bytes across all channels, e.g. 4000 bytes
                // of 16-bit stereo (alignment 4) give 1000 samples.
                sampleCount = data.Length / format.BlockAlignment;
            }
        }

        public static void ConvertWaveToPcm16(WaveAudioFormat format, byte[] data, out WaveAudioFormat outFormat, out byte[] outData)
        {
            outFormat = format;
            outFormat.FormatTag = WaveFormatTag.Pcm;
            outFormat.BitsPerSample = 16;
            // Two bytes per channel, e.g. stereo at 44100 Hz gives alignment 4 and 176400 bytes
            // per second.
            outFormat.BlockAlignment = (short)(format.Channels * 2);
            outFormat.AverageBytesPerSecond = format.SampleRate * outFormat.BlockAlignment;

            if (format.FormatTag == WaveFormatTag.Pcm && format.BitsPerSample == 16)
            {
                // Already 16-bit PCM, so the same array is returned unconverted.
                outData = data;
            }
            else if (format.FormatTag == WaveFormatTag.Pcm && format.BitsPerSample == 8)
            {
                // Unsigned 8-bit samples centred on 128 are shifted to signed 16-bit, e.g. 0
                // becomes -32768 and 255 becomes 32512.
                outData = new byte[data.Length * 2];
                for (int i = 0; i < data.Length; i++)
                    BitConverter.TryWriteBytes(new Span<byte>(outData, i * 2, 2), (short)((data[i] - 128) << 8));
            }
            else if (format.FormatTag == WaveFormatTag.Ieee && format.BitsPerSample == 32)
            {
                // Each 4-byte float becomes 2 bytes, so the output is half as long and the loop
                // runs once per sample; values are clamped to [-1, 1], e.g. 1.5 gives 32767.
                outData = new byte[data.Length / 2];
                for (int i = 0; i < outData.Length / 2; i++)
                    BitConverter.TryWriteBytes(new Span<byte>(outData, i * 2, 2), (short)(Math.Clamp(BitConverter.ToSingle(data, i * 4), -1f, 1f) * short.MaxValue));
            }
            else
            {
                throw new NotSupportedException("Unsupported wave format: " + format.FormatTag);
            }
        }
    }
}
