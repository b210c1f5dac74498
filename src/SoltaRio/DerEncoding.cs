using System;
using System.Text;

namespace SoltaRio
{
    /// <summary>
    /// DER encoding of the SCEP attribute values: PrintableString (tag 0x13) and OCTET STRING (tag 0x04),
    /// with definite lengths in short form (up to 127 bytes) and long form.
    /// </summary>
    public static class DerEncoding
    {
        private const byte PrintableStringTag = 0x13;
        private const byte OctetStringTag = 0x04;

        public static byte[] EncodePrintableString(string text)
        {
            return Encode(PrintableStringTag, Encoding.ASCII.GetBytes(text));
        }

        public static byte[] EncodeOctet(byte[] data)
        {
            return Encode(OctetStringTag, data);
        }

        /// <summary>
        /// Gives the text of a DER PrintableString, as pkiStatus and failInfo arrive in the server's answer.
        /// </summary>
        public static string DecodePrintableString(byte[] data)
        {
            int offset = 1;
            int length = data[offset++];
            if (length > 0x7F)
            {
                int lengthBytes = length & 0x7F;
                length = 0;
                for (int i = 0; i < lengthBytes; i++)
                {
                    length = (length << 8) | data[offset++];
                }
            }
            return Encoding.ASCII.GetString(data, offset, length);
        }

        private static byte[] Encode(byte tag, byte[] content)
        {
            // Short form up to 127 bytes; beyond that 0x80 | n, then the length in n bytes, most significant first.
            int lengthBytes = 0;
            if (content.Length > 0x7F)
            {
                for (int rest = content.Length; rest > 0; rest >>= 8)
                {
                    lengthBytes++;
                }
            }

            byte[] encoded = new byte[2 + lengthBytes + content.Length];
            encoded[0] = tag;
            if (lengthBytes == 0)
            {
                encoded[1] = (byte)content.Length;
            }
            else
            {
                encoded[1] = (byte)(0x80 | lengthBytes);
                for (int i = 0; i < lengthBytes; i++)
                {
                    encoded[1 + lengthBytes - i] = (byte)(content.Length >> (8 * i));
                }
            }
            Array.Copy(content, 0, encoded, 2 + lengthBytes, content.Length);
            return encoded;
        }
    }
}
