/*
 * Data-contract record for a single patch: its timestamp and its unpacked and packed sizes in
 * bytes.
 */
using System;
using System.Runtime.Serialization;

namespace PRILALIO.SDK.Internal.Platypatch.Models
{
    public class Patch
    {
        [DataMember(Name = "timestamp")]
        public DateTime TimeStamp { get; set; }

        [DataMember(Name = "sizeUnpacked")]
        public long SizeUnpacked { get; set; }

        [DataMember(Name = "sizePacked")]
        public long SizePacked { get; set; }
    }
}
