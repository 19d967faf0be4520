/*
 * Reads a PGP multi-precision integer: a two-byte big-endian bit count followed by that many bits,
 * rounded up to whole bytes.
 */
using System.IO;

namespace PRILALIO.SDK.Internal.Platypatch.Pgp.Models
{
    public class MultiPrecisionInteger
    {
        public byte[] RawValue { get; set; }

        public MultiPrecisionInteger(BinaryReader reader)
        {
            var bitLength = reader.ReadByte() << 8 | reader.ReadByte();
            // Bits become bytes by rounding up, so 2047 or 2048 bits read 256 bytes, and 9 bits
            // read 2 bytes.
            bitLength = (bitLength + 7) / 8;

            var rawValue = reader.ReadBytes(bitLength);
            RawValue = rawValue;
        }
    }

}
