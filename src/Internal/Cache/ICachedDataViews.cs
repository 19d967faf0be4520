/*
 * The session, player and machine views of the one cached state object (CachedData).
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Service.Legal.Models;
using PRILALIO.SDK.Internal.Cache.Models;

namespace PRILALIO.SDK.Internal.Cache
{
    /// <summary>
    /// Getters only; changes go through the matching ISessionCommand, IPlayerCommand and
    /// IMachineCommand.
    /// </summary>
    internal interface ISessionData
    {
        string SessionToken { get; }
        string RefreshToken { get; }
        TrustLevel TrustLevel { get; }
        string Namespace { get; }
    }

    internal interface IPlayerData
    {
        string UserId { get; }
        bool LoggedIn { get; }
        AutoLoginPromptState ThirdPartyAutoLoginPromptState { get; }
        /// <summary>
        /// Unviewed documents are full Document objects, while IMachineData keeps viewed ones as
        /// plain titles.
        /// </summary>
        List<Document> UnviewedDocuments { get; }
        PseudonymizedUserData PseudonymizedUserData { get; }
    }

    internal interface IMachineData
    {
        List<string> ViewedDocuments { get; }
    }
}
