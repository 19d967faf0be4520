/*
 * Changes to the session, player and machine state; each returns the new state of its view.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Service.Legal.Models;
using PRILALIO.SDK.Internal.Cache.Models;

namespace PRILALIO.SDK.Internal.Cache
{
    internal interface ISessionCommand
    {
        /// <summary>
        /// Stores both tokens, the trust level and the namespace together in one call.
        /// </summary>
        Task<UpdateResult<ISessionData>> SetSession(string sessionToken, string refreshToken, TrustLevel trustLevel, string @namespace);
        Task<UpdateResult<ISessionData>> ClearSession();
    }

    internal interface IPlayerCommand
    {
        Task<UpdateResult<IPlayerData>> SetUnviewedDocuments(List<Document> docs);
        /// <summary>
        /// A document is picked here by title and type, while the machine side records viewed
        /// documents by title only.
        /// </summary>
        Task<UpdateResult<IPlayerData>> RemoveDocument(string title, string type);
        Task<UpdateResult<IPlayerData>> SetLoggedIn(string userId);
        /// <summary>
        /// hardClear is optional and false unless the caller passes true.
        /// </summary>
        Task<UpdateResult<IPlayerData>> SetLoggedOut(bool hardClear = false);
        /// <summary>
        /// Takes the pseudonymized id and its id type as a pair.
        /// </summary>
        Task<UpdateResult<IPlayerData>> SetPseudonymizedUserId(string pseudonymizedUserId, string idType);
        Task<UpdateResult<IPlayerData>> SetThirdPartyAutoLoginPromptState(AutoLoginPromptState promptState);
    }

    /// <summary>
    /// Viewed document titles are kept as machine state, apart from the player's unviewed
    /// documents, so they are not tied to a user id.
    /// </summary>
    internal interface IMachineCommand
    {
        Task<UpdateResult<IMachineData>> AddViewedDocument(string title);
    }
}
