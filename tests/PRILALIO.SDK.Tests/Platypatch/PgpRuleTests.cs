/*
 * Tests of MessageValidator and KeyRing with real keys and signatures made by the statically
 * imported NewKey, Armour and Sign. The first test checks that a signature verifies only over its
 * own data, including when the signature MPI is shorter than 256 bytes. It also checks that a key
 * outside the ring makes validation throw rather than return false. The second test checks that a
 * non-root key enters the ring only when a root key in the ring certified it.
 */
using System;
using System.Linq;
using System.Text;
using PRILALIO.SDK.Internal.Platypatch.Pgp;
using PRILALIO.SDK.Internal.Platypatch.Pgp.Messages;
using SignaturePacket = PRILALIO.SDK.Internal.Platypatch.Pgp.Packets.SignaturePacket;
using Xunit;
using static PRILALIO.Backend.PlatypatchRoutes;

namespace PRILALIO.SDK.Tests.Platypatch
{
    // Keys and signatures made with BouncyCastle (through the stand-in's key helpers), read and
    // checked by the SDK's own PGP classes.
    public class PgpRuleTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own validator,
        /// shared between its ring and its direct IsValid calls.
        /// </summary>
        private readonly MessageValidator validator = new MessageValidator();

        [Fact]
        public void ASignatureIsValidOnlyOverItsDataAndByAKeyInTheRing()
        {
            var key = NewKey("root", null);
            var data = Encoding.UTF8.GetBytes("{\"version\":\"1\"}");
            var keyMessage = (PgpKeyMessage)AsciiArmourParser.GetMessage(Armour(key.Public.Encode));
            var signature = (PgpSignatureMessage)AsciiArmourParser.GetMessage(Sign(data, key.Private));
            // The 64-bit key id is formatted as 16 upper-case hex digits, the same form that
            // SignedBy and the ring's indexer use.
            Assert.Equal(key.Public.KeyId.ToString("X16"), keyMessage.KeyId);
            Assert.Equal(keyMessage.KeyId, signature.SignedBy);

            var ring = new KeyRing(validator);
            // Passing true adds the key as a root, which needs no certification. Non-root keys
            // below are added with false.
            ring.Add(keyMessage, true);
            Assert.True(validator.IsValid(signature, data, ring));
            // Changed data makes IsValid return false, not throw.
            Assert.False(validator.IsValid(signature, Encoding.UTF8.GetBytes("{\"version\":\"2\"}"), ring));
            // A signature value that starts with a zero byte comes as a shorter MPI, and is valid too.
            var shorter = Enumerable.Range(0, 5000).Select(i => Encoding.UTF8.GetBytes("v" + i))
                .Select(d => (Data: d, Message: (PgpSignatureMessage)AsciiArmourParser.GetMessage(Sign(d, key.Private))))
                .First(s => s.Message.Packets.OfType<SignaturePacket>().Single().Signature[0].RawValue.Length < 256);
            // A leading zero byte in the signature happens about once in 256 signatures, so 5000
            // candidates make finding a shorter MPI all but certain. First throws if none turns
            // up.
            Assert.True(validator.IsValid(shorter.Message, shorter.Data, ring));
            var stranger = (PgpSignatureMessage)AsciiArmourParser.GetMessage(Sign(data, NewKey("stranger", null).Private));
            // A signer missing from the ring makes IsValid throw instead of returning false.
            Assert.ThrowsAny<Exception>(() => validator.IsValid(stranger, data, ring));
        }

        [Fact]
        public void ANonRootKeyIsAddedOnlyWhenARootKeyCertifiedIt()
        {
            var root = NewKey("root", null);
            var ring = new KeyRing(validator);
            ring.Add((PgpKeyMessage)AsciiArmourParser.GetMessage(Armour(root.Public.Encode)), true);

            // The second NewKey argument is the key that certifies the new one. With null the key
            // is uncertified.
            var certified = (PgpKeyMessage)AsciiArmourParser.GetMessage(Armour(NewKey("repository", root).Public.Encode));
            ring.Add(certified, false);
            // The indexer returns the same instance that was added.
            Assert.Same(certified, ring[certified.KeyId]);

            var uncertified = (PgpKeyMessage)AsciiArmourParser.GetMessage(Armour(NewKey("repository", null).Public.Encode));
            Assert.ThrowsAny<Exception>(() => ring.Add(uncertified, false));
            // A refused Add leaves nothing behind, and the indexer gives null for an unknown id
            // rather than throwing.
            Assert.Null(ring[uncertified.KeyId]);
        }
    }
}
