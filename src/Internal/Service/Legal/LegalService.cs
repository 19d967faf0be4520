/*
 * Fetches legal documents over REST and tracks which ones the player has viewed, merging a local
 * machine cache with the server's viewed list. ListUnviewed calls ListAll, which also records
 * show-once-per-install titles in DocumentsToTrackLocally. It then calls GetViewed, which merges
 * local and online titles and pushes locally-only titles to the server, and then downloads each
 * required unviewed document in parallel. MarkAsViewed saves the title locally, sends it online
 * when logged in and not tracked locally, and removes it from the player cache. Both paths tell
 * telemetry when nothing unviewed remains.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Service.Legal;
using PRILALIO.SDK.Contracts.Service.Legal.Models;
using PRILALIO.SDK.Contracts.Service.Legal.Result;
using PRILALIO.SDK.Internal.Service.Legal.Models;
using PRILALIO.SDK.Internal.Service.Legal.Response;
using PRILALIO.SDK.Internal.Service.Legal.Result;
using PRILALIO.SDK.Internal.Service.Telemetry;
using PRILALIO.SDK.Internal.Util;
using PRILALIO.SDK.Internal.Cache;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Enums;
using static PRILALIO.SDK.Contracts.Enums.Errors;
using PRILALIO.SDK.Network.Models;
using PRILALIO.SDK.Network.Enums;
using PRILALIO.SDK.Util;
using UpdateResult = PRILALIO.SDK.Internal.Cache.Models.UpdateResult<PRILALIO.SDK.Internal.Cache.IMachineData>;

namespace PRILALIO.SDK.Internal.Service.Legal
{
    internal class LegalService : InternalService, ILegalService
    {
        /// <summary>
        /// Titles flagged show-once-per-install, which live only in the machine cache: they are
        /// never sent to the server and never taken from the server's viewed list. Only ListAll
        /// adds to it and nothing clears it, so until a list call has run every title is treated as
        /// synced online.
        /// </summary>
        private readonly List<string> DocumentsToTrackLocally;
                                                                
        internal LegalService(Context context): base("Legal", context)
        {
            DocumentsToTrackLocally = new List<string>();
        }

        #region PUBLIC

        /// <summary>
        /// Forwards to the title/type overload, so document must not be null.
        /// </summary>
        public async Task<PRILALIO.SDK.Contracts.Result> MarkAsViewed(Document document)
        {
            return await MarkAsViewed(document.Title, document.Type)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Returns success in every case: local and backend failures are only logged as warnings.
        /// </summary>
        public async Task<PRILALIO.SDK.Contracts.Result> MarkAsViewed(string title, string type)
        {
            FlowData fd = new FlowData();
            Log("Legal.MarkAsViewed", LogLevel.L1_Debug, fd);

            // The local save runs first and unconditionally, so the title counts as viewed on this
            // machine even when the server call below is skipped or fails.
            UpdateResult localUpdate = await _context.StateCache.Machine.AddViewedDocument(title).ConfigureAwait(false);
            if(localUpdate.Status.Success == false) _context.Log("Saving Legal Viewed Documents from Cache to Disk failed", LogLevel.L2_Warning, null);

            // Show-once-per-install titles and logged-out players skip the server; a failed PUT is
            // logged and not returned.
            if(DocumentsToTrackLocally.Contains(title) == false && await _context.GetLoggedIn().ConfigureAwait(false))
            {
                PRILALIO.SDK.Contracts.Result backgroundResult = await PerformMarkAsViewed(title, fd);
                if(backgroundResult.Success == false) _context.Log("Marking Legal Viewed Documents in the backend failed", LogLevel.L2_Warning, null);
            }

            // RemoveDocument returns the updated player state; once its unviewed list is empty,
            // telemetry is told all legal documents are viewed. Only a TelemetryService instance
            // gets this call.
            if((await _context.StateCache.Player.RemoveDocument(title, type).ConfigureAwait(false)).NewState.UnviewedDocuments.Count() == 0 && _context.Telemetry is TelemetryService)
            {
                await (_context.Telemetry as TelemetryService).SetAllLegalDocumentsViewedDone();
            }
            return PRILALIO.SDK.Contracts.Result.ResultSuccessful();
        }

        /// <summary>
        /// Public entry point with no parent flow data.
        /// </summary>
        public async Task<ListUnviewedResult> ListUnviewed()
        {
            return await ListUnviewed(null).ConfigureAwait(false);
        }


        /// <summary>
        /// Fetches every "privacy" document in the chosen or configured language and returns the
        /// first; see GetDocumentByType.
        /// </summary>
        public async Task<GetDocumentResult> GetPrivacy(Language? lang = null)
        {
            FlowData fd = new FlowData();
            Log("Legal.GetPrivacy", LogLevel.L1_Debug, fd);

            return await GetDocumentByType("privacy", lang, fd).ConfigureAwait(false);
        }

        /// <summary>
        /// Same path as GetPrivacy with type "eula".
        /// </summary>
        public async Task<GetDocumentResult> GetEula(Language? lang = null)
        {
            FlowData fd = new FlowData();
            Log("Legal.GetEula", LogLevel.L1_Debug, fd);

            return await GetDocumentByType("eula", lang, fd).ConfigureAwait(false);
        }


        /// <summary>
        /// Falls back to the configured language; .Value throws when both that and lang are null.
        /// </summary>
        public async Task<GetAllDocumentResult> GetNotices(Language? lang = null)
        {
            FlowData fd = new FlowData();
            Log("Legal.GetNotices", LogLevel.L1_Debug, fd);

            return await GetAllOfType("notice", (lang ?? _context.Config.Language).Value, fd).ConfigureAwait(false);
        }

        /// <summary>
        /// Public overload that starts a fresh flow with no parent flow data.
        /// </summary>
        public async Task<GetDocumentResult> DownloadDocument(string title, string type, Language? lang = null)
        {
            return await DownloadDocument(title, type, lang, null).ConfigureAwait(false);
        }

        #endregion

        #region INTERNAL
        /// <summary>
        /// Result holds the full text of each required document the player has not viewed, or the
        /// first error met.
        /// </summary>
        internal async Task<ListUnviewedResult> ListUnviewed(FlowData flowData = null)
        {
            FlowData fd = new FlowData(flowData);
            Log("Legal.ListUnviewed", LogLevel.L1_Debug, fd);

            // ListAll must run before GetViewed because it fills DocumentsToTrackLocally, which
            // GetViewed uses to drop show-once titles from the online list and from the sync.
            ListAllDocumentsResult allDocuments = await ListAll(fd);
            if(allDocuments.Success == false)
            {
                return allDocuments.CastTo<ListUnviewedResult>();
            }

            GetViewedResult viewed = await GetViewed(fd);
            if(viewed.Success == false) return viewed.CastTo<ListUnviewedResult>();

            // Keeps required documents whose title is not in the viewed set and downloads each one
            // concurrently in the configured language. Example: list has required A and B plus
            // optional C, viewed holds A, so only B is downloaded.
            GetDocumentResult[] documentResults =  await Task.WhenAll((allDocuments.Documents ?? Enumerable.Empty<DocumentFrontpage>()).Where(document => document.Required).Where(document => viewed.DocumentTitles.Any(title => document.Title == title) == false)
                .Select(
                    document => DownloadDocument(document, null, fd)
                    )                  
                ).ConfigureAwait(false);
            // A single failed download fails the whole call with that download's error, discarding
            // the successful ones.
            GetDocumentResult fail = documentResults.FirstOrDefault(result => !result.Success);
            if(fail != null) return fail.CastTo<ListUnviewedResult>();

            // Task.WhenAll keeps input order, so Documents follows the server's list order.
            ListUnviewedResult unviewedResults = new ListUnviewedResult(){Success = true, Documents = documentResults.Select(result => result.Document).ToList()};

            // An empty result also sets the telemetry flag, matching MarkAsViewed.
            if(unviewedResults.Documents.Count == 0 && _context.Telemetry is TelemetryService)
            {
                await (_context.Telemetry as TelemetryService).SetAllLegalDocumentsViewedDone();
            }
            return unviewedResults;
        }

        /// <summary>
        /// Requests GET legal/documents/{type}/{title} with a language parameter, taking lang or
        /// the configured language as an IETF tag. GetAllOfType instead sends the enum's ToString
        /// form.
        /// </summary>
        internal async Task<GetDocumentResult> DownloadDocument(string title, string type, Language? lang = null, FlowData flowData = null)
        {
            FlowData fd = new FlowData(flowData);
            Log("Legal.DownloadDocument", LogLevel.L1_Debug, fd);

            RequestBuilder builder = CreateRequestBuilder(fd)
                .SetRestMethod(RESTMethod.GET)
                .SetPath("legal/documents")
                .AddToPath(type)
                .AddToPath(title);

            PRILALIO.SDK.Network.Models.Response response = await builder.AddParameterToPath("language", (lang ?? _context.Config.Language).ToIetfTagLanguageString()).Send().ConfigureAwait(false);
            PRILALIOResponseParser<GetDocumentResponse> parser = CreateResponseParser<GetDocumentResponse>(response, fd, true, false);

            GetDocumentResponse getDocumentResponse = parser.GetResponse();
            GetDocumentResult getDocumentResult = parser.GetResultObject<GetDocumentResult>();

            // On failure the parser's result goes back as is, with Document left unset.
            if(getDocumentResult.Success == false) return getDocumentResult;

            // Build Document:
            Document document = new Document();
            // With no document in the reply, a success result still carries an empty Document
            // whose fields are all null.
            if(getDocumentResponse.document != null)
            {
                DocumentResponse data = getDocumentResponse.document;
                document.Title    = data.title;
                document.Type     = data.type;
                document.Text     = data.text;
                // Converts the reply's raw language string to the Language enum.
                document.Language = data.language.GetLanguage();
                document.URL      = data.url;
            }
                                    
            getDocumentResult.Document = document;
            return getDocumentResult;
        }
        #endregion

        #region PRIVATE
        /// <summary>
        /// Reuses the by-type list request and keeps only its first document, so any further
        /// documents of that type are dropped. On failure or an empty list, Document is null
        /// because GetAllOfType always supplies a list.
        /// </summary>
        private async Task<GetDocumentResult> GetDocumentByType(string type, Language? lang = null, FlowData fd = null)
        {
            GetAllDocumentResult result = await GetAllOfType(type, (lang ?? _context.Config.Language).Value, fd).ConfigureAwait(false);
            GetDocumentResult returnValue = result.CastTo<GetDocumentResult>();
            returnValue.Document = result.Documents?.FirstOrDefault();
            return returnValue;
        }

        /// <summary>
        /// Viewed titles are the local ones, including show-once titles, plus, when logged in,
        /// server titles that are neither already present nor tracked locally. Example: local {A,
        /// S}, server {A, B, S}, S show-once, gives {A, S, B}.
        /// </summary>
        private async Task<GetViewedResult> GetViewed(FlowData flowData = null)
        {
            GetViewedResult resultViewed = new GetViewedResult(){Success = true, DocumentTitles = new List<string>()};
            

            IMachineData localData = await _context.StateCache.GetMachineData().ConfigureAwait(false);
            resultViewed.DocumentTitles.AddRange(localData.ViewedDocuments);


            if(await _context.GetLoggedIn().ConfigureAwait(false))
            {
                #region ONLINE
                PRILALIO.SDK.Network.Models.Response response = await CreateRequestBuilder(flowData)
                    .SetRestMethod(RESTMethod.GET)
                    .SetPath("legal/documents/viewed")
                    .SetAuthHeader()
                    .Send()
                    .ConfigureAwait(false);

                PRILALIOResponseParser<LegalViewedResponse> parser = CreateResponseParser<LegalViewedResponse>(response, flowData, true, false);

                LegalViewedResponse getViewedData = parser.GetResponse();
                GetViewedResult getViewedResult = parser.GetResultObject<GetViewedResult>();


                if(getViewedResult.Success == false) 
                {
                    // NotAuthorized is tolerated: the local-only list goes back as success. Any
                    // other error is returned to the caller.
                    if(getViewedResult.Error != BaseCategory.NotAuthorized)
                    {
                        return getViewedResult;
                    }
                }
                else
                {
                    if(getViewedData.viewed != null)
                    {
                        foreach(string title in getViewedData.viewed)
                        {
                            bool trackLocally = DocumentsToTrackLocally.Contains(title);
                            // Exists avoids duplicates when a title is known both locally and
                            // online.
                            if(resultViewed.DocumentTitles.Exists(e => e == title) == false && trackLocally == false)
                            {
                                resultViewed.DocumentTitles.Add(title);
                            }
                        }
                    }

                    // Runs only after a successful server read, since it needs the online list to
                    // find titles the server lacks.
                    await SyncLocallyViewedDocuments(resultViewed.DocumentTitles, getViewedData.viewed ?? Enumerable.Empty<string>()).ConfigureAwait(false);
                }
                #endregion
            }
            return resultViewed;
        }

        /// <summary>
        /// Sends a PUT for each title seen locally but missing online, skipping show-once titles,
        /// and runs them all in parallel. The per-title results are not read, so a failed update
        /// leaves nothing for the caller to act on.
        /// </summary>
        private async Task SyncLocallyViewedDocuments(IEnumerable<string> documentsViewedLocally, IEnumerable<string> documentsViewedOnline)
        {
            // Where is lazy and is enumerated once by the foreach below.
            var onlyLocallySeen = documentsViewedLocally.Where(d => !documentsViewedOnline.Contains(d) && !DocumentsToTrackLocally.Contains(d));

            List<Task> updateTasks = new List<Task>();
            foreach(string title in onlyLocallySeen)
            {
                updateTasks.Add(PerformMarkAsViewed(title));
            }

            await Task.WhenAll(updateTasks).ConfigureAwait(false);
        }

        /// <summary>
        /// Sends PUT legal/documents/viewed with the title as a query parameter and the auth
        /// header, and returns the parsed result.
        /// </summary>
        private async Task<PRILALIO.SDK.Contracts.Result> PerformMarkAsViewed(string title, FlowData flowData = null)
        {
            PRILALIO.SDK.Network.Models.Response response = await CreateRequestBuilder(flowData)
                .SetRestMethod(RESTMethod.PUT)
                .SetPath("legal/documents/viewed")
                .AddParameterToPath("title", title)
                .SetAuthHeader()
                .Send()
                .ConfigureAwait(false);

            return CreateResponseParser(response, flowData, true, false).GetResultObject();
        }

        /// <summary>
        /// Requests version 2 of the document list; unlike the viewed calls it sends no auth
        /// header.
        /// </summary>
        internal async Task<ListAllDocumentsResult> ListAll(FlowData flowData = null)
        {
            PRILALIO.SDK.Network.Models.Response response = await CreateRequestBuilder(flowData)
                .SetRestMethod(RESTMethod.GET)
                .SetPath("legal/documents/list")
                .AddHeader("X-Accept-Version", "2")
                .Send()
                .ConfigureAwait(false);

            PRILALIOResponseParser<DocumentListResponse> parser = CreateResponseParser<DocumentListResponse>(response, flowData, true, false);

            DocumentListResponse documentListResponse = parser.GetResponse();
            ListAllDocumentsResult listAllDocumentsResult = parser.GetResultObject<ListAllDocumentsResult>();

            // On failure, or when the reply has no list, Documents stays null on the returned
            // result.
            if(listAllDocumentsResult.Success == false || documentListResponse.documents == null) return listAllDocumentsResult;

            // Build Document:
            listAllDocumentsResult.Documents = new List<DocumentFrontpage>();
            foreach(SimplifiedDocumentResponse data in documentListResponse.documents)
            {
                DocumentFrontpage curDoc = new DocumentFrontpage(){
                    Title = data.title,
                    Type = data.type,
                    Required = data.required,
                    ShowOncePerInstall = data.showOncePerInstall
                };
                listAllDocumentsResult.Documents.Add(curDoc);
                // The Contains check keeps the tracking list free of duplicates across repeated
                // ListAll calls.
                if(curDoc.ShowOncePerInstall && !DocumentsToTrackLocally.Contains(curDoc.Title))
                {
                    DocumentsToTrackLocally.Add(curDoc.Title);
                }
            }
            return listAllDocumentsResult;
        }

        /// <summary>
        /// Requests GET legal/documents/{type} with the language as the enum's ToString form.
        /// Documents is set before the success check, so callers always get a non-null list, which
        /// is empty on failure.
        /// </summary>
        private async Task<GetAllDocumentResult> GetAllOfType(string type, Language lang, FlowData flowData = null)
        {
            PRILALIO.SDK.Network.Models.Response response = await CreateRequestBuilder(flowData)
                .SetRestMethod(RESTMethod.GET)
                .SetPath("legal/documents")
                .AddToPath(type)
                .AddParameterToPath("language", lang.ToString())
                .Send()
                .ConfigureAwait(false);

            PRILALIOResponseParser<GetAllDocumentsResponse> parser = CreateResponseParser<GetAllDocumentsResponse>(response, flowData, true, false);

            GetAllDocumentsResponse getDocumentResponse = parser.GetResponse();
            GetAllDocumentResult getDocumentResult = parser.GetResultObject<GetAllDocumentResult>();
            getDocumentResult.Documents = new List<Document>();

            if(getDocumentResult.Success == false) return getDocumentResult;

            // Build Document:
            if(getDocumentResponse.documents != null)
            {
                foreach(DocumentResponse data in getDocumentResponse.documents)
                {
                    Document curDoc = new Document(){
                        Title = data.title,
                        Type = data.type,
                        Text = data.text,
                        Language = data.language.GetLanguage(),
                        URL = data.url
                    };
                    getDocumentResult.Documents.Add(curDoc);
                }
            }
            return getDocumentResult;
        }

        /// <summary>
        /// Adapts a list entry to the title/type download.
        /// </summary>
        private async Task<GetDocumentResult> DownloadDocument(DocumentFrontpage document, Language? lang = null, FlowData flowData = null)
        {
            return await DownloadDocument(document.Title, document.Type, lang, flowData).ConfigureAwait(false);
        }
        #endregion

    }
}
