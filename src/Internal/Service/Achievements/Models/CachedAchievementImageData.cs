/*
 * One cached image, stored as Base64 text together with its id and achieved flag. The decoded
 * bytes are computed on first access and then kept.
 */
using System;
using System.Runtime.Serialization;

namespace PRILALIO.SDK.Internal.Service.Achievements.Models
{
    internal class CachedAchievementImageData
    {
        private byte[] _binaryData;
        public string Id { get; internal set; }

        public bool Achieved { get; internal set; }

        public string Base64Data { get; internal set; }

        /// <summary>
        /// Marked with IgnoreDataMember so that serializers honoring it store only the Base64 text.
        /// A null Base64Data decodes to an empty array. Once the bytes are decoded, later changes
        /// to Base64Data do not affect them.
        /// </summary>
        [IgnoreDataMember]
        public byte[] BinaryData => _binaryData ?? (_binaryData = Convert.FromBase64String(Base64Data ?? ""));
    }
}
