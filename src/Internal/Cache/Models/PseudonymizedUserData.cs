/*
 * Holds a pseudonymized user id together with its id type.
 */
using System;

namespace PRILALIO.SDK.Internal.Cache.Models
{
    internal class PseudonymizedUserData
    {
        public String PseudonymizedUserId { get; set; }
        public String IdType { get; set; }
  }
}
