/*
 * Provides big-endian readers for the PGP parsers. Multi-byte values are reversed before
 * BitConverter decodes them, timestamps are Unix seconds turned into a UTC DateTime, and MPIs are
 * read by the MultiPrecisionInteger constructor.
 */
using PRILALIO.SDK.Internal.Platypatch.Pgp.Models;
using System;
using System.IO;

namespace PRILALIO.SDK.Internal.Platypatch.Pgp.Utils
{
    static class BinaryReaderExtensions
    {
        public static int ReadInt32BigEndian(this BinaryReader reader)
        {
            var bytes = reader.ReadBytes(4);
            Array.Reverse(bytes);

            return BitConverter.ToInt32(bytes, 0);

        }

        public static ulong ReadUInt64BigEndian(this BinaryReader reader)
        {
            var bytes = reader.ReadBytes(8);
            Array.Reverse(bytes);

            return BitConverter.ToUInt64(bytes, 0);
        }

        public static DateTime ReadDateTime(this BinaryReader reader)
        {
            // The value is signed, so a first octet of 0x80 or above gives a time before the
            // epoch; 3600 gives one hour after it.
            var bytes = (int)ReadInt32BigEndian(reader);

            return (new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).AddSeconds(bytes);
        }

        public static MultiPrecisionInteger ReadMultiPrecisionInteger(this BinaryReader reader)
        {
            return new MultiPrecisionInteger(reader);
        }


    }
}
