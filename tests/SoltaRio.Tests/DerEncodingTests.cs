/*
 * Compares DerEncoding with the DER output of System.Formats.Asn1's AsnWriter. For a two-character
 * text and a 300-character text the PrintableString bytes must match exactly and decode back to
 * the text. A 16-byte nonce must give the same OCTET STRING bytes.
 */
using System.Formats.Asn1;
using SoltaRio;
using Xunit;

namespace SoltaRio.Tests
{
    public class DerEncodingTests
    {
        [Fact]
        public void EncodesAndDecodesAsDer()
        {
            // messageType "19" (short form) and a text of 300 bytes (long form with two length bytes)
            foreach (string text in new[] { "19", new string('A', 150) + new string('z', 150) })
            {
                AsnWriter writer = new AsnWriter(AsnEncodingRules.DER);
                writer.WriteCharacterString(UniversalTagNumber.PrintableString, text);
                byte[] encoded = DerEncoding.EncodePrintableString(text);

                // For 300 bytes both must start 0x13 0x82 0x01 0x2C: long form, two length bytes,
                // 300 = 0x012C most significant first.
                Assert.Equal(writer.Encode(), encoded);
                Assert.Equal(text, DerEncoding.DecodePrintableString(encoded));
            }

            byte[] senderNonce = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 255 };
            AsnWriter octetWriter = new AsnWriter(AsnEncodingRules.DER);
            octetWriter.WriteOctetString(senderNonce);
            Assert.Equal(octetWriter.Encode(), DerEncoding.EncodeOctet(senderNonce));
        }
    }
}
