/*
 * Holds raw audio bytes with a loop region. Loop markers are turned into byte offsets, and a
 * streaming buffer of about 250 ms is sized, rounded down to whole blocks; CreateInstance builds
 * playback instances from it.
 */
using System;
using Microsoft.Xna.Framework.Audio;

namespace NorreTo.Game
{
    internal sealed class LoopingSoundEffect
    {
        private static readonly TimeSpan BufferDuration = TimeSpan.FromMilliseconds(250);

        internal readonly int SampleRate;
        internal readonly AudioChannels Channels;
        internal readonly byte[] Data;
        internal readonly int LoopStart;
        internal readonly int LoopEnd;
        internal readonly int BufferSize;

        public LoopingSoundEffect(WaveAudioFormat audioFormat, byte[] data, AudioMarker loopStart, AudioMarker loopEnd)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            SampleRate = audioFormat.SampleRate;
            Channels = (AudioChannels)audioFormat.Channels;
            Data = data;
            // A sample index becomes a byte offset through channels times bytes per sample; sample
            // 1000 in 16-bit stereo gives 4000.
            LoopStart = AudioMarker.GetSample(loopStart, audioFormat.SampleRate) * audioFormat.Channels *
                        audioFormat.BitsPerSample / 8;
            LoopEnd = AudioMarker.GetSample(loopEnd, audioFormat.SampleRate) * audioFormat.Channels *
                      audioFormat.BitsPerSample / 8;
            // The end must lie after the start; a loop end beyond the data is then clamped to the
            // data length.
            if (LoopEnd <= LoopStart)
                throw new ArgumentOutOfRangeException(nameof(loopEnd));

            if (LoopEnd > data.Length)
                LoopEnd = data.Length;

            // For 22050 Hz 16-bit mono: 0.25*22050*1*16/8 = 11025 bytes, and with block alignment
            // 2 this rounds down to 11024.
            var bufferSize = (int)(BufferDuration.TotalSeconds * audioFormat.SampleRate * audioFormat.Channels *
                             audioFormat.BitsPerSample / 8);
            // Buffer size should be adjusted to multiple of block size
            BufferSize = (bufferSize / audioFormat.BlockAlignment) * audioFormat.BlockAlignment;
        }

        public LoopingSoundEffectInstance CreateInstance()
        {
            return new LoopingSoundEffectInstance(this);
        }
    }
}
