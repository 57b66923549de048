/*
 * Checks a billing purchase against an RSA public key held in the class as Base64 DER text. The
 * key is parsed by hand from its ASN.1 SubjectPublicKeyInfo layout into RSAParameters. A SHA-1
 * digest over the parsed modulus and exponent is compared with a stored digest, and only after
 * that match is the purchase JSON verified against its Base64 signature using SHA-1 with PKCS#1
 * v1.5 padding. Exceptions thrown during the comparison and verification step produce false rather
 * than propagating.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Android.BillingClient.Api;
using NorreTo.Crypto;

namespace MatchSolitaire.Store
{
    internal static class GoogleReceiptValidator
    {
        /// <summary>
        /// Base64 DER public key; the modulus and exponent parsed from it must also reproduce the
        /// stored digest checked in TryValidateReceipt, or no purchase validates.
        /// </summary>
        private const string ReceiptSignerPublicKey = "MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAt0l+ymA6TMznDfhSjJPxfzds3D3qlnv" +
                                                      "licgg445hzShLqCDrljZ55msJaaQDkGvjNB1hC8fLti9I5fTk3zNSRJuHUUpHXQ9qZRvrgFhj" +
                                                      "cU/oEidn/GDkRkFi/vkejoJjoYxlMLkEaweq37R0c+KJlw3NPDatwVl8xhmTPzvNjEcejLPm" +
                                                      "moC3Y8nmktb76S5TPH61O8OzHQqhvMd0u7enLFoxMTg+bfkyXi17Qr7BuEuqFbZzHt+86qVG" +
                                                      "Z6o9xVnA3BUU6Ent5aJxPgXQ7Kvxo8w3cILQUJIxhxjKsgSch8G39zDdmX2wy1LJU9TBTFXN" +
                                                      "vEzbOcjNIEx9ECcyp24M+QIDAQAB";

        /// <summary>
        /// Returns true only when the key digest matches and the signature verifies over the UTF-8
        /// bytes of OriginalJson. A null purchase throws, and a malformed Base64 signature throws
        /// FormatException from Convert before the guarded block is reached.
        /// </summary>
        internal static bool TryValidateReceipt(Purchase purchase)
        {
            if (purchase == null)
                throw new ArgumentNullException(nameof(purchase));

            // The signature covers the exact JSON text, so the bytes must come from OriginalJson
            // unchanged.
            byte[] receiptBytes = Encoding.UTF8.GetBytes(purchase.OriginalJson);
            byte[] signatureBytes = Convert.FromBase64String(purchase.Signature);
            bool valid = false;
            // The key is parsed again on every call; nothing is cached between validations.
            RSAParameters rsaParams = ReadKeyParameters(ReceiptSignerPublicKey);
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'RSA' is unsupported on: 'ios', 'maccatalyst', 'tvos'
            using (System.Security.Cryptography.RSA rsa = new System.Security.Cryptography.RSACryptoServiceProvider())
#pragma warning restore CA1416
            {
                rsa.ImportParameters(rsaParams);
                byte[] fingerprintSha1;
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'IncrementalHash' is unsupported on: 'ios', 'maccatalyst', 'tvos'
                // The digest takes the modulus, then the exponent, then the bytes of a fixed
                // integer, in that order; changing any input or the order changes the digest and
                // makes every validation return false.
                using (System.Security.Cryptography.IncrementalHash hash = System.Security.Cryptography.IncrementalHash.CreateHash(System.Security.Cryptography.HashAlgorithmName.SHA1))
                {
                    hash.AppendData(rsaParams.Modulus);
                    hash.AppendData(rsaParams.Exponent);
                    hash.AppendData(BitConverter.GetBytes(78930737));
                    fingerprintSha1 = hash.GetHashAndReset();
#pragma warning restore CA1416
                }

                MatchSolitaire.Model.ByteArrayEqualityComparer equalityComparer = new MatchSolitaire.Model.ByteArrayEqualityComparer();
                try
                {
                    // Short-circuits so the signature is checked only after the digest matches; an
                    // exception from either step is swallowed and leaves valid false.
                    valid = equalityComparer.Equals(fingerprintSha1, Convert.FromBase64String("n/8tPR2FJu1WhdftRH/caAX30B0="))
                            && rsa.VerifyData(receiptBytes, signatureBytes, System.Security.Cryptography.HashAlgorithmName.SHA1, System.Security.Cryptography.RSASignaturePadding.Pkcs1);
                }
                catch (Exception)
                { }
            }

            return valid;
        }

        /// <summary>
        /// Decodes the Base64 text and hands the DER bytes to ReadKey.
        /// </summary>
        private static RSAParameters ReadKeyParameters(string key)
        {
            return ReadKey(Convert.FromBase64String(key));
        }

        /// <summary>
        /// Reads the outer SEQUENCE, then the algorithm SEQUENCE with its OID and parameters, then
        /// the BIT STRING whose content is itself a DER SEQUENCE of two INTEGERs: the modulus
        /// followed by the exponent.
        /// </summary>
        private static RSAParameters ReadKey(byte[] key)
        {
            byte[] rsaDescriptorBytes;
            using (MemoryStream stream = new MemoryStream(key))
            {
                ASN1Reader publicKeyReader = new ASN1Reader(stream);
                publicKeyReader.ReadStartElement(0x30);
                publicKeyReader.ReadStartElement(0x30);
                publicKeyReader.ReadOid();
                // Skips the algorithm parameters element so the reader is positioned on the BIT
                // STRING.
                publicKeyReader.SkipValue();

                rsaDescriptorBytes = publicKeyReader.ReadBitString();
            }

            byte[] modulus, exponent;
            using (MemoryStream stream = new MemoryStream(rsaDescriptorBytes))
            {
                ASN1Reader rsaDescriptorReader = new ASN1Reader(stream);
                rsaDescriptorReader.ReadStartElement(0x30);
                modulus = rsaDescriptorReader.ReadRawValue(0x02);
                exponent = rsaDescriptorReader.ReadRawValue(0x02);
            }

            // DER writes a positive INTEGER whose top bit is set with a leading zero byte, while
            // RSAParameters takes the plain big-endian magnitude, so that byte is dropped; for
            // example, a 2048-bit modulus read as 257 bytes becomes 256.
            if (modulus[0] == 0)
            { 
                byte[] modulusCopy = new byte[modulus.Length - 1];
                Array.Copy(modulus, 1, modulusCopy, 0, modulusCopy.Length);
                modulus = modulusCopy;
            }

            return new RSAParameters
                   {
                       Modulus = modulus,
                       Exponent = exponent
                   };
        } 
    }
}
