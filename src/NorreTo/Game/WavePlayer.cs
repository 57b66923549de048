/*
 * Layout of a WAVE format header. Sequential layout with 1-byte packing makes the struct exactly
 * 16 bytes, with fields in file order.
 */
using System.Runtime.InteropServices;

namespace NorreTo.Game
{
    enum WaveFormatTag : short
    {
        Pcm = 1,
        MsAdpcm = 2,
        Ieee = 3,
        Ima4=17,
    }

    [StructLayout(LayoutKind.Sequential, Pack =1)]
    struct WaveAudioFormat
    {
        public WaveFormatTag FormatTag;
        public short Channels;
        public int SampleRate;
        public int AverageBytesPerSecond;
        public short BlockAlignment;
        public short BitsPerSample;
    }
}
