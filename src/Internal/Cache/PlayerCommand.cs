/*
 * Changes the player part of the cached state: login status, user id, unviewed legal documents,
 * pseudonymized id and the third-party auto-login prompt state. Each method passes a mutation to
 * the update handle and returns that handle's Task of UpdateResult, typed as the player view of
 * the state.
 */
using System.Threading.Tasks;
using PRILALIO.SDK.Internal.Cache.Models;
using PRILALIO.SDK.Contracts.Service.Legal.Models;
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Enums;

namespace PRILALIO.SDK.Internal.Cache
{
    internal class PlayerCommand : IPlayerCommand
    {
        IUpdateHandle<CachedData> _updateHandle;

        public PlayerCommand(IUpdateHandle<CachedData> updateHandle)
        {
            _updateHandle = updateHandle;
        }

        public Task<UpdateResult<IPlayerData>> SetUnviewedDocuments(List<Document> docs)
        {
            // Stores the caller's list itself rather than a copy, so later changes made through
            // the docs reference show up in the state.
            return _updateHandle.Update<IPlayerData>((state) => { state.UnviewedDocuments = docs; });
        }

        public Task<UpdateResult<IPlayerData>> RemoveDocument(string title, string type)
        {
            return _updateHandle.Update<IPlayerData>((state) =>
            {
                if (state.UnviewedDocuments.Count > 0)
                {
                    // Removes every entry matching both title and type; a document with the same
                    // title but a different type stays.
                    state.UnviewedDocuments.RemoveAll(r => r.Title == title && r.Type == type);
                }
            });
        }

        public Task<UpdateResult<IPlayerData>> SetLoggedIn(string userId)
        {
            return _updateHandle.Update<IPlayerData>((state) =>
            {
                state.UserId = userId;
                state.LoggedIn = true;
                state.UnviewedDocuments = new List<Document>();
            });
        }

        public Task<UpdateResult<IPlayerData>> SetLoggedOut(bool hardClear = false)
        {
            return _updateHandle.Update<IPlayerData>((state) =>
            {
                state.LoggedIn = false;
                state.UnviewedDocuments = new List<Document>();

                // Both kinds of logout clear LoggedIn and empty the unviewed list, but a plain
                // logout keeps UserId and the prompt state; only hardClear drops the user id and
                // resets the prompt to PromptNotShown.
                if (hardClear)
                {
                    state.UserId = null;
                    state.ThirdPartyAutoLoginPromptState = AutoLoginPromptState.PromptNotShown;
                }
            });
        }

        public Task<UpdateResult<IPlayerData>> SetPseudonymizedUserId(string pseudonymizedUserId, string idType)
        {
            return _updateHandle.Update<IPlayerData>((state) =>
            {
                // Covers state where this object was set to null, since a new CachedData otherwise
                // creates one.
                if (state.PseudonymizedUserData == null)
                {
                    state.PseudonymizedUserData = new PseudonymizedUserData();
                }
                state.PseudonymizedUserData.PseudonymizedUserId = pseudonymizedUserId;
                state.PseudonymizedUserData.IdType = idType;
            });
        }

        public Task<UpdateResult<IPlayerData>> SetThirdPartyAutoLoginPromptState(AutoLoginPromptState promptState)
        {
            return _updateHandle.Update<IPlayerData>((state) =>
            {
                state.ThirdPartyAutoLoginPromptState = promptState;
            });
        }
    }
}
