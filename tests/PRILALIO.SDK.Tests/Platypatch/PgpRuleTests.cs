using System;
using System.IO;
using System.Linq;
using System.Text;
using Org.BouncyCastle.Bcpg;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using PRILALIO.SDK.Internal.Platypatch.Pgp;
using PRILALIO.SDK.Internal.Platypatch.Pgp.Messages;
using SignaturePacket = PRILALIO.SDK.Internal.Platypatch.Pgp.Packets.SignaturePacket;
using Xunit;

namespace PRILALIO.SDK.Tests.Platypatch
{
    // Keys and signatures made with BouncyCastle, read and checked by the SDK's own PGP classes.
    public class PgpRuleTests
    {
        private readonly MessageValidator validator = new MessageValidator();

        [Fact]
        public void ASignatureIsValidOnlyOverItsDataAndByAKeyInTheRing()
        {
            var key = NewKey("root");
            var data = Encoding.UTF8.GetBytes("{\"version\":\"1\"}");
            var keyMessage = (PgpKeyMessage)AsciiArmourParser.GetMessage(Armour(key.Public.Encode));
            var signature = (PgpSignatureMessage)AsciiArmourParser.GetMessage(Sign(data, key.Private));
            Assert.Equal(key.Public.KeyId.ToString("X16"), keyMessage.KeyId);
            Assert.Equal(keyMessage.KeyId, signature.SignedBy);

            var ring = new KeyRing(validator);
            ring.Add(keyMessage, true);
            Assert.True(validator.IsValid(signature, data, ring));
            Assert.False(validator.IsValid(signature, Encoding.UTF8.GetBytes("{\"version\":\"2\"}"), ring));
            // A signature value that starts with a zero byte comes as a shorter MPI, and is valid too.
            var shorter = Enumerable.Range(0, 5000).Select(i => Encoding.UTF8.GetBytes("v" + i))
                .Select(d => (Data: d, Message: (PgpSignatureMessage)AsciiArmourParser.GetMessage(Sign(d, key.Private))))
                .First(s => s.Message.Packets.OfType<SignaturePacket>().Single().Signature[0].RawValue.Length < 128);
            Assert.True(validator.IsValid(shorter.Message, shorter.Data, ring));
            var stranger = (PgpSignatureMessage)AsciiArmourParser.GetMessage(Sign(data, NewKey("stranger").Private));
            Assert.ThrowsAny<Exception>(() => validator.IsValid(stranger, data, ring));
        }

        [Fact]
        public void ANonRootKeyIsAddedOnlyWhenARootKeyCertifiedIt()
        {
            var root = NewKey("root");
            var ring = new KeyRing(validator);
            ring.Add((PgpKeyMessage)AsciiArmourParser.GetMessage(Armour(root.Public.Encode)), true);

            var certified = (PgpKeyMessage)AsciiArmourParser.GetMessage(Armour(NewKey("repository", root.Private).Public.Encode));
            ring.Add(certified, false);
            Assert.Same(certified, ring[certified.KeyId]);

            var uncertified = (PgpKeyMessage)AsciiArmourParser.GetMessage(Armour(NewKey("repository").Public.Encode));
            Assert.ThrowsAny<Exception>(() => ring.Add(uncertified, false));
            Assert.Null(ring[uncertified.KeyId]);
        }

        // An RSA key with a user id and its self-signature, certified by the given key when there is one.
        private static (PgpPublicKey Public, PgpPrivateKey Private) NewKey(string userId, PgpPrivateKey certifier = null)
        {
            var generator = new RsaKeyPairGenerator();
            generator.Init(new RsaKeyGenerationParameters(BigInteger.ValueOf(0x10001), new SecureRandom(), 1024, 80));
            var pair = new PgpKeyPair(PublicKeyAlgorithmTag.RsaGeneral, generator.GenerateKeyPair(), DateTime.UtcNow);
            var key = pair.PublicKey;
            foreach (var by in certifier == null ? new[] { pair.PrivateKey } : new[] { pair.PrivateKey, certifier })
            {
                var signer = new PgpSignatureGenerator(PublicKeyAlgorithmTag.RsaGeneral, HashAlgorithmTag.Sha256);
                signer.InitSign(PgpSignature.PositiveCertification, by);
                key = PgpPublicKey.AddCertification(key, userId, signer.GenerateCertification(userId, key));
            }
            return (key, pair.PrivateKey);
        }

        private static string Sign(byte[] data, PgpPrivateKey key)
        {
            var signer = new PgpSignatureGenerator(PublicKeyAlgorithmTag.RsaGeneral, HashAlgorithmTag.Sha256);
            signer.InitSign(PgpSignature.BinaryDocument, key);
            signer.Update(data);
            return Armour(signer.Generate().Encode);
        }

        // The SDK's parser takes the end line as the last line, so the closing line break goes.
        private static string Armour(Action<Stream> encode)
        {
            using var memory = new MemoryStream();
            using (var armoured = new ArmoredOutputStream(memory)) encode(armoured);
            return Encoding.ASCII.GetString(memory.ToArray()).TrimEnd();
        }
    }
}
