/*
 * Decodes a compact binary token stream into the member keys and typed values that ObjectReader
 * callers ask for. Each token is one signed byte: small integers are stored in that byte itself,
 * larger ones follow it as 1, 2, 4 or 8 little-endian bytes, and floats, byte arrays and strings
 * carry fixed or length-prefixed payloads. Callers pair ReadStartObject or ReadStartArray with a
 * ReadNextMemberKey or MoveToNextArrayValue loop and finish with ReadEndObject or ReadEndArray.
 * Any value the caller leaves unread is skipped on the next step, so unread members are passed
 * over.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using System.Text;

namespace NorreTo.Serialization.PortableBinary
{
    /// <summary>
    /// Reads tokens from a stream that need not seek. At most one token is looked at ahead, and only
    /// its first byte; the inspector sees every byte read.
    /// </summary>
    public sealed class PortableBinaryObjectReader : ObjectReader
    {
        private readonly Stream _stream;
        /// <summary>
        /// Scratch space for token bytes, fixed-size payloads and skipped chunks; 8 bytes holds the
        /// largest fixed payload, a double or an 8-byte integer. The next read overwrites it, so
        /// each caller decodes its contents at once.
        /// </summary>
        private readonly byte[] _buffer = new byte[8];
        /// <summary>
        /// This flag and _token hold the one byte peeked but not yet consumed; ReadToken clears the
        /// flag so the next peek reads a fresh byte.
        /// </summary>
        private bool _hasToken;
        private int _token;
        /// <summary>
        /// True from the moment a member key or array slot is announced until a value read starts
        /// (ReadValueToken clears it). While it is true, the next ReadNextMemberKey or
        /// MoveToNextArrayValue skips that value first.
        /// </summary>
        private bool _isValuePending;

        public PortableBinaryObjectReader(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            _stream = stream;
        }

        public override bool ReadStartObject()
        {
            return ReadStartToken(PortableBinaryToken.StartObjectToken);
        }

        /// <summary>
        /// Skips the value of the previous member if the caller did not read it; returns false at the
        /// end of the object, which <see cref="ReadEndObject"/> then consumes.
        /// </summary>
        public override bool ReadNextMemberKey()
        {
            if (_isValuePending)
            {
                SkipValue();
            }

            if (PeekToken() == PortableBinaryToken.EndObjectToken)
            {
                return false;
            }

            // The key is an integer token of its own, read directly rather than as a value, so the
            // pending flag is set only after it.
            MemberKey = (int)ReadInteger(ReadToken());
            _isValuePending = true;
            return true;
        }

        public override void ReadEndObject()
        {
            // Each call skips the value the previous call left pending, so members the caller
            // never read are drained before the end token.
            while (ReadNextMemberKey())
            {
            }

            ReadExpectedToken(PortableBinaryToken.EndObjectToken);
        }

        public override bool ReadStartArray()
        {
            return ReadStartToken(PortableBinaryToken.StartArrayToken);
        }

        /// <summary>
        /// Skips the previous array value if the caller did not read it; returns false at the end of
        /// the array, which <see cref="ReadEndArray"/> then consumes.
        /// </summary>
        public override bool MoveToNextArrayValue()
        {
            if (_isValuePending)
            {
                SkipValue();
            }

            if (PeekToken() == PortableBinaryToken.EndArrayToken)
            {
                return false;
            }

            _isValuePending = true;
            return true;
        }

        public override void ReadEndArray()
        {
            while (MoveToNextArrayValue())
            {
                // MoveToNextArrayValue marks a slot pending and SkipValue consumes it, clearing
                // the flag, so the loop walks to the end token.
                SkipValue();
            }

            ReadExpectedToken(PortableBinaryToken.EndArrayToken);
        }

        public override bool ReadValueAsBoolean()
        {
            var token = ReadValueToken();
            // Any other token, Null included, is rejected.
            if (token != PortableBinaryToken.TrueValueToken && token != PortableBinaryToken.FalseValueToken)
            {
                throw new InvalidDataException("Expected a boolean value.");
            }

            return token == PortableBinaryToken.TrueValueToken;
        }

        public override int ReadValueAsInt32()
        {
            return (int)ReadInteger(ReadValueToken());
        }

        public override uint ReadValueAsUInt32()
        {
            // Unchecked reinterpretation of the stored integer: a stored -1 comes back as
            // 4294967295.
            return unchecked((uint)ReadInteger(ReadValueToken()));
        }

        public override long ReadValueAsInt64()
        {
            return ReadInteger(ReadValueToken());
        }

        public override ulong ReadValueAsUInt64()
        {
            return unchecked((ulong)ReadInteger(ReadValueToken()));
        }

        public override float ReadValueAsSingle()
        {
            // Goes through ReadValueAsDouble, so Single, Double and integer tokens are all
            // accepted and then narrowed to float.
            return (float)ReadValueAsDouble();
        }

        public override double ReadValueAsDouble()
        {
            var token = ReadValueToken();
            if (token == PortableBinaryToken.SingleValueToken)
            {
                return BinaryPrimitives.ReadSingleLittleEndian(ReadBytes(_buffer, 4));
            }
            else if (token == PortableBinaryToken.DoubleValueToken)
            {
                return BinaryPrimitives.ReadDoubleLittleEndian(ReadBytes(_buffer, 8));
            }

            // Any other token is decoded as an integer and widened, so an inline 3 gives 3.0; a
            // token that is no integer throws in ReadInteger.
            return ReadInteger(token);
        }

        /// <summary>Returns null on a Null value; throws when the value is longer than the quota.</summary>
        public override byte[] ReadValueAsBytes(int byteQuota)
        {
            return ReadLengthPrefixed(PortableBinaryToken.BytesValueToken, byteQuota);
        }

        /// <summary>Returns null on a Null value; throws when the value is longer than the quota.</summary>
        public override string ReadValueAsString(int byteQuota)
        {
            var bytes = ReadLengthPrefixed(PortableBinaryToken.StringValueToken, byteQuota);
            return bytes == null ? null : Encoding.UTF8.GetString(bytes);
        }

        private bool ReadStartToken(int startToken)
        {
            var token = ReadValueToken();
            // A Null token means there is no object or array: the caller gets false and no end
            // token follows in the stream.
            if (token == PortableBinaryToken.NullValueToken)
            {
                return false;
            }
            else if (token != startToken)
            {
                throw new InvalidDataException("Unexpected token.");
            }

            return true;
        }

        private byte[] ReadLengthPrefixed(int valueToken, int byteQuota)
        {
            var token = ReadValueToken();
            if (token == PortableBinaryToken.NullValueToken)
            {
                return null;
            }
            else if (token != valueToken)
            {
                throw new InvalidDataException("Unexpected token.");
            }

            // The length follows as a separate integer token. It is checked against the quota
            // before the array is allocated, so a length over the quota allocates nothing. A
            // length of 0 gives an empty array, unlike Null, which gives null.
            var length = ReadInteger(ReadToken());
            if (length < 0 || length > byteQuota)
            {
                throw new InvalidDataException("Value exceeds the quota.");
            }

            return ReadBytes(new byte[length], (int)length);
        }

        private void SkipValue()
        {
            var token = ReadValueToken();
            if (token == PortableBinaryToken.StartObjectToken)
            {
                // Nested containers are drained recursively through the end methods, which also
                // consume their end tokens.
                ReadEndObject();
            }
            else if (token == PortableBinaryToken.StartArrayToken)
            {
                ReadEndArray();
            }
            else if (token == PortableBinaryToken.SingleValueToken || token == PortableBinaryToken.DoubleValueToken)
            {
                // Fixed payloads: 4 bytes for a single, 8 for a double.
                ReadBytes(_buffer, token == PortableBinaryToken.SingleValueToken ? 4 : 8);
            }
            else if (token == PortableBinaryToken.BytesValueToken || token == PortableBinaryToken.StringValueToken)
            {
                var length = ReadInteger(ReadToken());
                if (length < 0)
                {
                    throw new InvalidDataException("Unexpected token.");
                }

                // Discards the payload in buffer-sized chunks without allocating it; a length of
                // 20 reads 8, 8 and then 4 bytes.
                while (length > 0)
                {
                    var count = (int)Math.Min(length, _buffer.Length);
                    ReadBytes(_buffer, count);
                    length -= count;
                }
            }
            else if (token != PortableBinaryToken.NullValueToken
                && token != PortableBinaryToken.TrueValueToken
                && token != PortableBinaryToken.FalseValueToken)
            {
                // Null, True and False carry no payload. Any other token is treated as an integer,
                // which consumes its bytes or throws on a token that is no integer.
                ReadInteger(token);
            }
        }

        private long ReadInteger(int token)
        {
            // Tokens at or above MinInlineInteger are the value itself, with no following bytes.
            if (token >= PortableBinaryToken.MinInlineInteger)
            {
                return token;
            }

            // Below that, the distance from IntegerToken gives the byte count of the payload.
            var count = token - PortableBinaryToken.IntegerToken;
            if (count != 1 && count != 2 && count != 4 && count != 8)
            {
                throw new InvalidDataException("Expected an integer value.");
            }

            ReadBytes(_buffer, count);
            var value = 0L;
            // Little-endian: the loop starts at the highest byte, so bytes 0x34, 0x12 give 0x1234.
            for (var i = count - 1; i >= 0; i--)
            {
                value = (value << 8) | _buffer[i];
            }

            // Sign-extend from the highest byte read.
            var shift = 64 - (count * 8);
            // With two bytes 0xFE, 0xFF the value is 0xFFFE and the shift is 48, so the arithmetic
            // right shift returns -2. Eight bytes give a shift of 0 and the value unchanged.
            return (value << shift) >> shift;
        }

        private int ReadValueToken()
        {
            // Clearing here marks the pending value as consumed, whichever typed read or skip
            // began it.
            _isValuePending = false;
            return ReadToken();
        }

        private void ReadExpectedToken(int expectedToken)
        {
            if (ReadToken() != expectedToken)
            {
                throw new InvalidDataException("Unexpected token.");
            }
        }

        private int ReadToken()
        {
            var token = PeekToken();
            _hasToken = false;
            return token;
        }

        private int PeekToken()
        {
            if (!_hasToken)
            {
                // The byte is read as sbyte, so token values run from -128 to 127.
                _token = (sbyte)ReadBytes(_buffer, 1)[0];
                _hasToken = true;
            }

            return _token;
        }

        private byte[] ReadBytes(byte[] buffer, int count)
        {
            // Stream.ReadExactly throws EndOfStreamException when the stream ends early, so a
            // truncated stream never yields a partial value.
            _stream.ReadExactly(buffer, 0, count);
            Inspector?.AddContent(buffer, 0, count);
            return buffer;
        }
    }
}
