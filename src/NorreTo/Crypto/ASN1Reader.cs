/*
 * Reads DER-style ASN.1 elements one at a time from a stream: each read takes a one-byte tag, a
 * length, then the contents. Callers must call the read methods in the same order as the elements
 * appear, because each one moves the stream forward. ReadStartElement enters a constructed element
 * and returns where it ends, so a caller can loop until Position reaches that end.
 */
using System;
using System.Text;
using System.IO;

namespace NorreTo.Crypto
{
	internal sealed class ASN1Reader
	{
		private readonly Stream _stream;

		public ASN1Reader(Stream stream)
		{
			if (stream == null)
				throw new ArgumentNullException("stream");

			_stream = stream;
		}

		public long Position
		{
			get { return _stream.Position;}
		}

		/// <summary>
		/// Returns the absolute stream position just after this element's contents, for example
		/// position 10 with length 5 gives 15.
		/// </summary>
		public long ReadStartElement(uint identifier)
		{
			uint currentIdentifier = ReadIdentifier();
			if (identifier != currentIdentifier)
				throw new ArgumentException("identifier");

			uint length = ReadLength();
			return _stream.Position + length;
		}

		// Note: supporting only 4 bytes integer.
		public long ReadInteger()
		{
			byte[] rawValue = ReadRawValue(0x02);

			// Sign-extends the first byte. Example: bytes FF 80 start at -1, then (-1 << 8) | 0x80
			// gives -128. Bytes 01 00 give 256.
			long result = (rawValue[0] & 0x7F) - (rawValue[0] & 0x80);
			for (int i = 1; i < rawValue.Length; i++)
			{
				result = (result << 8) | rawValue[i];
			}

			return result;
		}

		public byte[] ReadOctetString()
		{
			return ReadRawValue(0x04);
		}

		public string ReadUtf8String()
		{
			byte[] rawValue = ReadRawValue(0x0C);
			if (rawValue == null)
				return null;

			return Encoding.UTF8.GetString(rawValue);
		}

		public string ReadIA5String()
		{
			byte[] rawValue = ReadRawValue(0x16);
			if (rawValue == null)
				return null;

			return Encoding.ASCII.GetString(rawValue);
		}

		public byte[] ReadOid()
		{
			return ReadRawValue(0x06);
		}

		// Support for only 0 unused bits in bit strings.
		public byte[] ReadBitString()
		{
			if (ReadIdentifier() != 0x03)
				throw new InvalidOperationException("Unexpected identifier.");

			uint length = ReadLength();
			// The first content byte counts unused bits, so the payload is one byte shorter than
			// the length.
			if (length == 0)
				return null;

			var unused = _stream.ReadByte();
			if (unused != 0x00)
				throw new NotSupportedException("Unsupported bit string.");

			byte[] payload = new byte[length - 1];
			ReadBytes(payload);
			return payload;
		}

		public void SkipValue()
		{
			ReadIdentifier();

			uint length = ReadLength();
			if (length == 0)
				return;

			SkipBytes(length);
		}

		public byte[] ReadRawValue(uint identifier)
		{
			if (ReadIdentifier() != identifier)
				throw new InvalidOperationException("Unexpected identifier.");

			uint length = ReadLength();
			// A zero-length value returns null instead of an empty array, which the string readers
			// pass on as null.
			if (length == 0)
				return null;

			byte[] contents = new byte[(int)length];
			ReadBytes(contents);
			return contents;
		}

		private uint ReadIdentifier()
		{
			uint identifier = (uint)_stream.ReadByte();

			// Tag numbers of 31 and up use several tag bytes, which this reader rejects.
			if (0x1F == (identifier & 0x1F))
			{
				// Multibyte identifier is not implemented.
				throw new NotSupportedException("Unsupported ASN.1 identifier.");
			}

			return identifier;
		}

		private uint ReadLength()
		{
			uint length = (uint)_stream.ReadByte();
			// 0x80 marks an indefinite length, which is rejected.
			if (length == 0x80)
				throw new NotSupportedException();

			if (0x80 == (length & 0x80))
			{
				// Multi-byte length.
				uint lengthBytesCount = length & 0x7F;
				if (lengthBytesCount > 4)
				{
					throw new NotSupportedException("Unsupported value length.");
				}

				length = 0;
				for (int i = 0; i < lengthBytesCount; i++)
				{
					// Big-endian: 0x82 0x01 0x00 gives a count of 2 and then a length of 256. Up
					// to four bytes fit in a uint.
					length = length * 0x100 + (uint)_stream.ReadByte();
				}
			}

			return length;
		}

		private void ReadBytes(byte[] contents)
		{
			int length = contents.Length;
			int read = 0;
			while (length > 0)
			{
				// Stream.Read may return fewer bytes than asked, so it loops until the buffer is
				// full or the stream ends.
				int r = _stream.Read(contents, read, length);
				if (r == 0)
					break;

				length -= r;
				read += r;
			}

			if (length != 0)
				throw new InvalidOperationException("Unexpected end of content.");
		}

		private void SkipBytes(uint length)
		{
			// Moves past the contents without reading them, so the stream must support seeking.
			_stream.Seek(length, SeekOrigin.Current);
		}
	}
}
