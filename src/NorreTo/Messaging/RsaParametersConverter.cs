/*
 * Converts RSA key parameters to and from a compact binary object, using PortableBinary writers
 * and readers over memory streams. Each non-null component is written as a member under a fixed
 * integer key, so a public key carries only the modulus and exponent. Reading starts from default
 * parameters and fills only the members it recognizes, so absent components stay null.
 * EncryptedSession and RsaMessageSignerFactory both decode keys through ToRsaParameters.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using NorreTo.Serialization;
using NorreTo.Serialization.PortableBinary;

namespace NorreTo.Messaging
{
    internal sealed class RsaParametersConverter
    {
        internal static byte[] FromRsaParameters(RSAParameters rsaParameters)
        {
            byte[] bytes;

            using (var stream = new MemoryStream())
            {
                WriteTo(new PortableBinaryObjectWriter(stream), rsaParameters);
                // ToArray is taken before the stream is disposed, and it returns every written
                // byte regardless of the current position.
                bytes = stream.ToArray();
            }

            return bytes;
        }

        internal static RSAParameters ToRsaParameters(byte[] bytes)
        {
            RSAParameters rsaParameters;

            // The memory stream reads the caller's array in place. A null array makes the
            // MemoryStream constructor throw ArgumentNullException.
            using (var stream = new MemoryStream(bytes))
            {
                rsaParameters = ReadFrom(new PortableBinaryObjectReader(stream));
            }

            return rsaParameters;
        }

        private static void WriteTo(IObjectWriter writer, RSAParameters rsaParameters)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            writer.WriteStartObject();

            // Each component is written only when present, which keeps public-only keys short and
            // lets ReadFrom leave missing parts null.
            if (rsaParameters.D != null)
            {
                writer.WriteMember(MemberKey.D, rsaParameters.D);
            }

            if (rsaParameters.DP != null)
            {
                writer.WriteMember(MemberKey.DP, rsaParameters.DP);
            }

            if (rsaParameters.DQ != null)
            {
                writer.WriteMember(MemberKey.DQ, rsaParameters.DQ);
            }

            if (rsaParameters.Exponent != null)
            {
                writer.WriteMember(MemberKey.Exponent, rsaParameters.Exponent);
            }

            if (rsaParameters.InverseQ != null)
            {
                writer.WriteMember(MemberKey.InverseQ, rsaParameters.InverseQ);
            }

            if (rsaParameters.Modulus != null)
            {
                writer.WriteMember(MemberKey.Modulus, rsaParameters.Modulus);
            }

            if (rsaParameters.P != null)
            {
                writer.WriteMember(MemberKey.P, rsaParameters.P);
            }

            if (rsaParameters.Q != null)
            {
                writer.WriteMember(MemberKey.Q, rsaParameters.Q);
            }

            writer.WriteEndObject();
        }

        private static RSAParameters ReadFrom(IObjectReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            // Every array in the default struct is null, so anything missing from the input stays
            // null, and ImportParameters later decides whether the set is usable.
            var rsaParameters = default(RSAParameters);

            // When no object starts, all-null parameters are returned.
            if (reader.ReadStartObject())
            {
                while (reader.ReadNextMemberKey())
                {
                    switch (reader.MemberKey)
                    {
                        case MemberKey.D:
                            rsaParameters.D = reader.ReadValueAsBytes(16384);
                            break;
                        case MemberKey.DP:
                            rsaParameters.DP = reader.ReadValueAsBytes(16384);
                            break;
                        case MemberKey.DQ:
                            rsaParameters.DQ = reader.ReadValueAsBytes(16384);
                            break;
                        case MemberKey.Exponent:
                            rsaParameters.Exponent = reader.ReadValueAsBytes(16384);
                            break;
                        case MemberKey.InverseQ:
                            rsaParameters.InverseQ = reader.ReadValueAsBytes(16384);
                            break;
                        case MemberKey.Modulus:
                            rsaParameters.Modulus = reader.ReadValueAsBytes(16384);
                            break;
                        case MemberKey.P:
                            rsaParameters.P = reader.ReadValueAsBytes(16384);
                            break;
                        case MemberKey.Q:
                            rsaParameters.Q = reader.ReadValueAsBytes(16384);
                            break;
                        // Members with keys outside 1 to 8 do not change the result.
                        default:
                            break;
                    }
                }

                reader.ReadEndObject();
            }

            return rsaParameters;
        }

        /// <summary>
        /// These numbers are the stored format. Changing or reusing one would make blobs written
        /// earlier decode into the wrong fields.
        /// </summary>
        private static class MemberKey
        {
            public const int D = 1;
            public const int DP = 2;
            public const int DQ = 3;
            public const int Exponent = 4;
            public const int InverseQ = 5;
            public const int Modulus = 6;
            public const int P = 7;
            public const int Q = 8;
        }
    }
}
