/*
 * Turns an ASCII-armoured PGP block into an IPgpMessage. GetMessage joins the Base64 lines between
 * the header lines and the last two lines, then decodes them. ParsePackets walks the bytes, reads
 * each packet header in the old or new format and passes the body to PacketFactory.
 * ConstructMessage then picks the message type from the packets found. The length helpers decode
 * the variable-size length fields, and those taking a reader advance it past the extra octets they
 * consume.
 */
using PRILALIO.SDK.Internal.Platypatch.Pgp.Messages;
using PRILALIO.SDK.Internal.Platypatch.Pgp.Packets;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PRILALIO.SDK.Internal.Platypatch.Pgp
{
    public static class AsciiArmourParser
    {
        /// <summary>
        /// Parses a text token and turns it into a message that's either a key or a signature depending on the contents of the token (for now)
        /// Does not validate that the signature is correct
        /// </summary>
        /// <param name="armour"></param>
        /// <returns></returns>
        public static IPgpMessage GetMessage(string armour)
        {
            // Splitting on '\n' alone leaves '\r' on CRLF lines, but the blank-line test trims and
            // Base64 decoding skips whitespace, so CRLF text still decodes.
            var lines = armour.Split('\n');

            // 6 lines minimum is the least we expect to see in our mesages (Header, versions, token and checksum)
            if (lines.Length < 6) { throw new Exception("Bad armour, not enough lines"); }

            var header = lines[0];
            var version = lines[1];

            // check if we have a version line, if so it's empty and the rest is pushed down one
            var tokenoffset = !string.IsNullOrWhiteSpace(lines[2].Trim()) ? 2 : 3;

            // Example: eight lines with lines[2] blank give offset 3 and Take(8 - 5) = 3, so
            // indexes 3 to 5 form the token and the last two lines are left out.
            var tokenheader = lines.Skip(tokenoffset).Take(lines.Length - (tokenoffset + 2));
            var token = string.Concat(tokenheader);

            var checksum = lines[lines.Length - 2];
            var footer = lines[lines.Length - 1];

            // convert token to a binary byte array
            var binaryData = Convert.FromBase64String(token);

            return ConstructMessage(ParsePackets(binaryData));
        }

        /// <summary>
        /// Key packets are checked first because key blocks also carry signature packets; a block
        /// with neither throws.
        /// </summary>
        static IPgpMessage ConstructMessage(Packet[] packets)
        {

            if (packets.OfType<PublicKeyPacket>().Any())
            {
                return new PgpKeyMessage(packets);
            }
            else if (packets.OfType<SignaturePacket>().Any())
            {
                return new PgpSignatureMessage(packets);
            }
            else
            {
                throw new Exception("Unknown packet composition");
            }
        }

        static Packet[] ParsePackets(byte[] binaryData)
        {
            var packets = new List<Packet>();

            using (MemoryStream ms = new MemoryStream(binaryData))
            {
                using (BinaryReader reader = new BinaryReader(ms))
                {
                    while (reader.BaseStream.Position != reader.BaseStream.Length)
                    {
                        var tag = reader.ReadByte();

                        // Bit 0x40 selects the new format, which keeps the tag in the low six
                        // bits; the old format keeps the tag in bits 2 to 5 and the length type in
                        // bits 0 and 1.
                        bool isNewFormat = (tag & 64) != 0;

                        Enums.TagType type;

                        var lengthPacket = reader.ReadByte();

                        uint length = 0;
                        if (isNewFormat)
                        {
                            type = (Enums.TagType)(tag & 63);

                            // Below 192 the octet is the length itself, 192 to 223 start a
                            // two-octet length and 255 precedes four length octets, while 224 to
                            // 254 (partial lengths) throw.
                            if (lengthPacket < 192)
                            {
                                length = OneOctetLength(lengthPacket);
                            }
                            else if (lengthPacket >= 192 && lengthPacket <= 223)
                            {
                                length = TwoOctetLengthNewFormat(reader, lengthPacket);
                            }
                            else if (lengthPacket == 255)
                            {
                                length = FourOctetLength(reader);
                            }
                            else if (lengthPacket >= 224 && lengthPacket < 255)
                            {
                                throw new NotImplementedException();

                            }
                        }
                        else
                        {
                            // Example: header 0x89 gives tag (0x89 & 124) >> 2 = 2 and length type
                            // 0x89 & 3 = 1, a two-octet length.
                            type = (Enums.TagType)((tag & 124) >> 2);

                            switch (tag & 3)
                            {
                                case 0:
                                    length = OneOctetLength(lengthPacket);
                                    break;
                                case 1:
                                    length = TwoOctetLengthOldFormat(reader, lengthPacket);
                                    break;
                                case 2:
                                    // Here the octet already read is the first of the four length
                                    // octets, so it is put back before all four are read.
                                    reader.BaseStream.Position--;
                                    length = FourOctetLength(reader);
                                    break;
                                case 3:
                                    // Indeterminate length: the octet read ahead belongs to the
                                    // body, so it is put back and the packet runs to the end of
                                    // the data.
                                    reader.BaseStream.Position--;
                                    length = (uint)(reader.BaseStream.Length - reader.BaseStream.Position);
                                    break;
                                default:
                                    break;
                            }
                        }

                        var packetBody = reader.ReadBytes((int)length);

                        packets.Add(PacketFactory.Create(type, length, packetBody));
                    }
                }
            }

            return packets.ToArray();
        }


        static uint FourOctetLength(BinaryReader reader)
        {
            // read 4 octets in big endian to construct length
            var n = reader.ReadByte();
            var n1 = reader.ReadByte();
            var n2 = reader.ReadByte();
            var n3 = reader.ReadByte();

            // Shifts of 24, 16 and 8 place the octets big-endian: 00 00 01 00 gives 256.
            return ((uint)n << (4 * 6) | (uint)n1 << (4 * 4) | (uint)n2 << (4 * 2) | (uint)n3);
        }

        /// <summary>
        /// Example: octets 200 and 10 give ((200 - 192) &lt;&lt; 8) + 10 + 192 = 2250; this
        /// encoding covers 192 to 8383.
        /// </summary>
        static uint TwoOctetLengthNewFormat(BinaryReader reader, byte lengthPacket)
        {
            // get next octet
            var second = reader.ReadByte();

            // subtract 192, multiply by 256 (shift left by 8) and add the next octet to get final length
            return (uint)(((lengthPacket - 192) << 8) + second + 192);
        }

        static uint TwoOctetLengthOldFormat(BinaryReader reader, byte lengthPacket)
        {
            // get next octet
            var second = reader.ReadByte();

            // Old-format two-octet lengths are plain big-endian: 0x01 0x2C gives 300.
            return (uint)((lengthPacket << 8) + second);
        }

        static uint OneOctetLength(byte lengthPacket)
        {
            return (uint)lengthPacket;
        }
    }
}
