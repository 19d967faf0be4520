/*
 * One object backs all three state views, so session, player and machine data are read and written
 * together.
 */
using PRILALIO.SDK.Contracts.Enums;
using System.Collections.Generic;
using System.Runtime.Serialization;
using PRILALIO.SDK.Contracts.Service.Legal.Models;

namespace PRILALIO.SDK.Internal.Cache.Models
{
    internal class CachedData : IPlayerData, IMachineData, ISessionData
    {
        #region ISessionData
        public string SessionToken { get; set; }
        public string RefreshToken { get; set; }
        public TrustLevel TrustLevel { get; set; }
        public string Namespace { get; set; }
        #endregion

        #region IPlayerData
        public string UserId { get; set; }
        public bool LoggedIn { get; set; }
        public AutoLoginPromptState ThirdPartyAutoLoginPromptState { get; set; }

        /// <summary>
        /// IgnoreDataMember keeps this list out of serializers that honour the attribute, so it
        /// starts empty on each new instance.
        /// </summary>
        [IgnoreDataMember]
        public List<Document> UnviewedDocuments { get; set; } = new List<Document>();
        #endregion

        #region IMachineData
        public List<string> ViewedDocuments { get; set; } = new List<string>();
        #endregion
        
        /// <summary>
        /// Starts as a fresh instance, yet PlayerCommand still checks it for null before writing.
        /// </summary>
        public PseudonymizedUserData PseudonymizedUserData { get; set; } = new PseudonymizedUserData();
    }
}
