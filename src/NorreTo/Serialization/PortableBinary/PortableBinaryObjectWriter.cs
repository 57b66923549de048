/*
 * Encodes the writer calls as a compact byte stream. Markers, null and booleans are one token byte
 * each. Integers take a single byte when small; otherwise they take a width token plus 1, 2, 4 or
 * 8 little-endian bytes. Floats and doubles are a token plus their little-endian bits, and byte
 * arrays and strings are a token, a length integer and the raw bytes. Every write goes through
 * WriteBytes, which hands the same bytes to the inspector.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using System.Text;

namespace NorreTo.Serialization.PortableBinary
{
    /// <summary>
    /// Writes tokens straight to the stream (no buffering); the inspector sees every byte written.
    /// </summary>
    public sealed class PortableBinaryObjectWriter : ObjectWriter
    {
        private readonly Stream _stream;
        /// <summary>
        /// Nine bytes hold one token plus the widest payload, a double or an int64.
        /// </summary>
        private readonly byte[] _buffer = new byte[9];

        public PortableBinaryObjectWriter(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            _stream = stream;
        }

        public override void WriteStartObject()
        {
            WriteToken(PortableBinaryToken.StartObjectToken);
        }

        public override void WriteStartMember(int which)
        {
            // Member keys use the same integer encoding as values, so small keys cost one byte.
            WriteInteger(which);
        }

        public override void WriteEndMember()
        {
        }

        public override void WriteEndObject()
        {
            WriteToken(PortableBinaryToken.EndObjectToken);
        }

        public override void WriteStartArray()
        {
            WriteToken(PortableBinaryToken.StartArrayToken);
        }

        public override void WriteEndArray()
        {
            WriteToken(PortableBinaryToken.EndArrayToken);
        }

        public override void WriteNullValue()
        {
            WriteToken(PortableBinaryToken.NullValueToken);
        }

        public override void WriteValue(bool value)
        {
            WriteToken(value ? PortableBinaryToken.TrueValueToken : PortableBinaryToken.FalseValueToken);
        }

        public override void WriteValue(int value)
        {
            WriteInteger(value);
        }

        public override void WriteValue(uint value)
        {
            WriteInteger(value);
        }

        public override void WriteValue(long value)
        {
            WriteInteger(value);
        }

        public override void WriteValue(ulong value)
        {
            // The ulong is reinterpreted bit for bit, so values above long.MaxValue are written as
            // negative longs with the same bits.
            WriteInteger(unchecked((long)value));
        }

        public override void WriteValue(float value)
        {
            _buffer[0] = unchecked((byte)PortableBinaryToken.SingleValueToken);
            BinaryPrimitives.WriteSingleLittleEndian(_buffer.AsSpan(1), value);
            // Five bytes: the token plus the four bytes of the float.
            WriteBytes(_buffer, 0, 5);
        }

        public override void WriteValue(double value)
        {
            _buffer[0] = unchecked((byte)PortableBinaryToken.DoubleValueToken);
            BinaryPrimitives.WriteDoubleLittleEndian(_buffer.AsSpan(1), value);
            WriteBytes(_buffer, 0, 9);
        }

        public override void WriteValue(byte[] value)
        {
            if (value == null)
            {
                WriteNullValue();
                return;
            }

            WriteToken(PortableBinaryToken.BytesValueToken);
            WriteInteger(value.Length);
            WriteBytes(value, 0, value.Length);
        }

        public override void WriteValue(string value)
        {
            if (value == null)
            {
                WriteNullValue();
                return;
            }

            // The length written is the UTF-8 byte count, not the character count; for example,
            // "é" is one char but two bytes.
            var bytes = Encoding.UTF8.GetBytes(value);
            WriteToken(PortableBinaryToken.StringValueToken);
            WriteInteger(bytes.Length);
            WriteBytes(bytes, 0, bytes.Length);
        }

        /// <summary>Flushes the stream and leaves it open.</summary>
        public override void Flush()
        {
            _stream.Flush();
        }

        private void WriteToken(int token)
        {
            _buffer[0] = unchecked((byte)token);
            WriteBytes(_buffer, 0, 1);
        }

        private void WriteInteger(long value)
        {
            // Values from MinInlineInteger to 127 are written as one byte equal to the value
            // itself, so they share the byte space with the tokens; negative values become their
            // two's-complement byte.
            if (value >= PortableBinaryToken.MinInlineInteger && value <= sbyte.MaxValue)
            {
                WriteToken((int)value);
                return;
            }

            // Picks the smallest signed width that holds the value; for example, 300 does not fit
            // an sbyte but fits a short, so count is 2 and the bytes are the token IntegerToken+2,
            // then 0x2C and 0x01. A value that fits an sbyte but lies below MinInlineInteger takes
            // count 1.
            var count = value == (sbyte)value ? 1 : value == (short)value ? 2 : value == (int)value ? 4 : 8;
            _buffer[0] = unchecked((byte)(PortableBinaryToken.IntegerToken + count));
            // All eight bytes go into the buffer, but only count of them are sent; little-endian
            // order puts the low bytes first, so cutting the tail keeps the value.
            BinaryPrimitives.WriteInt64LittleEndian(_buffer.AsSpan(1), value);
            WriteBytes(_buffer, 0, count + 1);
        }

        private void WriteBytes(byte[] bytes, int offset, int count)
        {
            _stream.Write(bytes, offset, count);
            // The inspector sees the bytes only after the stream write returns, so a write that
            // throws never reaches it.
            Inspector?.AddContent(bytes, offset, count);
        }
    }
}
