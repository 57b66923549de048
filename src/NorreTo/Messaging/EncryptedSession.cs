/*
 * Builds a hybrid session in which an RSA key, decoded from a serialized parameter blob, wraps or
 * unwraps a random AES session key, and that AES key and IV then drive encrypting or decrypting
 * stream wrappers. One side generates an IV and sends the output of EncryptSessionKey. The other
 * side calls DecryptSessionKey and sets the same IV before it creates streams. Dispose releases
 * both algorithms.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace NorreTo.Messaging
{
	public sealed class EncryptedSession : IEncryptedSession
	{
		private RSACryptoServiceProvider _rsa;
		private Aes _aes;

		public static EncryptedSession Create(byte[] key)
        {
			return new EncryptedSession(RsaParametersConverter.ToRsaParameters(key));
		}

		private EncryptedSession(RSAParameters key)
		{
			// The 2048-bit size only sets the provider's initial key, which ImportParameters then
			// replaces with the supplied key.
			var rsa = new RSACryptoServiceProvider(2048);
			rsa.ImportParameters(key);
			_rsa = rsa;
			_aes = Aes.Create();
		}

		public void Dispose()
		{
			_rsa?.Dispose();
			_aes?.Dispose();
		}

		public byte[] IV
		{
			get
			{
				return _aes?.IV;
			}
			set
			{
				var aes = _aes;
				if (aes != null)
				{
					aes.IV = value;
				}
			}
		}

		public byte[] EncryptSessionKey()
		{
			// Passing false selects PKCS#1 v1.5 padding instead of OAEP, and DecryptSessionKey
			// uses the same setting, so both ends agree.
			return _rsa.Encrypt(_aes.Key, false);
		}

		public void DecryptSessionKey(byte[] encryptedSessionKey)
		{
			var sessionKey = _rsa.Decrypt(encryptedSessionKey, false);
			_aes.Key = sessionKey;
		}

		public void GenerateIV()
		{
			_aes?.GenerateIV();
		}

		public Stream CreateStreamForRead(Stream stream)
		{
			if (_rsa == null)
			{
				throw new ObjectDisposedException("EncryptedSession");
			}

			if (stream == null)
			{
				throw new ArgumentNullException("stream");
			}

			var transform = _aes.CreateDecryptor();
			return new CryptoStreamWrapper(stream, transform, CryptoStreamMode.Read);
		}

		public Stream CreateStreamForWrite(Stream stream)
		{
			if (_rsa == null)
			{
				throw new ObjectDisposedException("EncryptedSession");
			}

			if (stream == null)
			{
				throw new ArgumentNullException("stream");
			}

			var transform = _aes.CreateEncryptor();
			return new CryptoStreamWrapper(stream, transform, CryptoStreamMode.Write);
		}

		public sealed class CryptoStreamWrapper : CryptoStream
		{
			private ICryptoTransform _transform;

			internal CryptoStreamWrapper(Stream stream, ICryptoTransform transform, CryptoStreamMode mode)
				: base(stream, transform, mode)
			{
				if (stream == null)
				{
					throw new ArgumentNullException("stream");
				}

				_transform = transform;
			}

			/// <summary>
			/// Write streams push the final padded block before the base closes. Read streams
			/// report CanWrite as false and skip this.
			/// </summary>
			protected override void Dispose(bool disposing)
			{
				if (this.CanWrite)
				{
					this.FlushFinalBlock();
				}

				base.Dispose(disposing);

				// Each wrapper owns the transform made for it, and the transform is released only
				// after the base stream has finished with it.
				_transform?.Dispose();
			}
		}
	}
}
