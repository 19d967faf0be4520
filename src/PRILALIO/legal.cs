/*
 * Fetches privacy, terms-of-use and notice documents from the legal/documents endpoints, tracks
 * which ones the user has viewed, and uses that viewed state to decide on telemetry. The public
 * Legal class only forwards each call to InternalLegal, which builds the request, parses the body
 * into the private _Response shapes and maps them to Legal.Result objects. Viewed titles are kept
 * in two places: the machine cache, which is always read and written, and the server, which is
 * used only when a user is logged in. ListUnviewed combines the full document list with both
 * viewed sources and downloads each document not yet seen. MarkAsViewed writes to both stores and,
 * once the player cache reports no documents left, runs an age check before touching telemetry.
 */
using System;
using System.Net.Http;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRILALIO.Network.HTTP;
using static PRILALIO.ISO;

namespace PRILALIO
{
	public static partial class SDK
	{
		public partial class Legal : Service
		{
			/// <summary>
			/// Creates the internal service with the same context; when that context is non-null,
			/// the InternalLegal constructor also stores itself on it.
			/// </summary>
			internal Legal(object context)
			{
				InternalLegal = new InternalLegal(context);
			}

			/// <summary>
			/// Get, GetAll and ListUnviewed derive from SDK.Result, so they carry Success and Error
			/// alongside the documents.
			/// </summary>
			public static class Result
			{
			}

			public enum DocumentType
			{
				Undefined,
				Privacy,
				TermsOfUse,
				Notice
			}

			/// <summary>
			/// Fills typesKVs, which maps the names used as path segments to enum values;
			/// GetDocumentType reads this map in reverse.
			/// </summary>
			static Legal()
			{
				typesKVs = new Dictionary<string, Legal.DocumentType>
				{
					{ "Undefined", Legal.DocumentType.Undefined },
					{ "privacy", Legal.DocumentType.Privacy },
					{ "terms-of-use", Legal.DocumentType.TermsOfUse },
					{ "notice", Legal.DocumentType.Notice }
				};
			}
			/// <summary>
			/// Reverse lookup by linear scan: it returns the key whose value equals type, so
			/// TermsOfUse gives "terms-of-use". If nothing matches, it returns the key mapped to
			/// Undefined, which is "Undefined" here and is also the starting fallback.
			/// </summary>
			public static string GetDocumentType(DocumentType type)
			{
				string unknown = "Undefined";
				foreach(KeyValuePair<string, Legal.DocumentType> kv in typesKVs)
				{
					if (kv.Value == type)
						return kv.Key;
					else if (kv.Value == DocumentType.Undefined)
						unknown = kv.Key;
				}
				return unknown;
			}

			#region Get Documents
			/// <summary>
			/// Returns the first privacy document in the given language, or in the configured
			/// language when lang is null.
			/// </summary>
			public async Task<Result.Get> GetPrivacy(Language? lang = null)
			{
				return await InternalLegal.GetPrivacy(lang);
			}
			public async Task<Result.Get> GetTermsOfUse(Language? lang = null)
			{
				return await InternalLegal.GetTermsOfUse(lang);
			}
			public async Task<Result.GetAll> GetNotices(Language? lang = null)
			{
				return await InternalLegal.GetNotices(lang);
			}

			/// <summary>
			/// Fetches a single document by title and type without going through the list
			/// endpoints.
			/// </summary>
			public async Task<Result.Get> DownloadDocument(string title, DocumentType type, Language? lang = null)
			{
				return await InternalLegal.DownloadDocument(title, type, lang);
			}
			#endregion

			#region List and Mark Viewed
			/// <summary>
			/// Only Privacy and Notice documents are reported, so terms of use never appear in this
			/// list.
			/// </summary>
			public async Task<Result.ListUnviewed> ListUnviewed()
			{
				return await InternalLegal.ListUnviewed();
			}
			public async Task<SDK.Result> MarkAsViewed(Result.Document document)
			{
				return await InternalLegal.MarkAsViewed(document);
			}
			public async Task<SDK.Result> MarkAsViewed(string title, DocumentType type)
			{
				return await InternalLegal.MarkAsViewed(title, type);
			}
			#endregion
		}

		private partial class InternalLegal : InternalService
		{
			#region Get Documents
			public async Task<Legal.Result.Get> GetPrivacy(Language? lang = null)
			{
				FlowData flowData = new FlowData();
				Log("Legal.GetPrivacy", LogLevel.L1_Debug, flowData);

				// Either lang or the configured language must be set, because .Value on a null
				// Language? throws InvalidOperationException.
				Legal.Result.GetAll allOfTypeResult = await GetAllOfType(Legal.DocumentType.Privacy, (lang ?? InternalContext.Config.Language).Value, flowData);
				// GetAllOfType always sets Documents to a list, so this Count check never hits
				// null. A failure or an empty list returns the cast result without assigning a
				// Document.
				if (!allOfTypeResult.Success || allOfTypeResult.Documents.Count == 0)
					return CastResult<Legal.Result.Get>(allOfTypeResult);

				Legal.Result.Get result = CastResult<Legal.Result.Get>(allOfTypeResult);
				// Only the first document is kept; any further privacy documents in the response
				// are dropped.
				result.Document = allOfTypeResult.Documents[0];

				return result;
			}

			public async Task<Legal.Result.Get> GetTermsOfUse(Language? lang = null)
			{
				FlowData flowData = new FlowData();
				Log("Legal.GetTermsOfUse", LogLevel.L1_Debug, flowData);

				Legal.Result.GetAll allOfTypeResult = await GetAllOfType(Legal.DocumentType.TermsOfUse, (lang ?? InternalContext.Config.Language).Value, flowData);
				if (!allOfTypeResult.Success || allOfTypeResult.Documents.Count == 0)
					return CastResult<Legal.Result.Get>(allOfTypeResult);

				Legal.Result.Get result = CastResult<Legal.Result.Get>(allOfTypeResult);
				result.Document = allOfTypeResult.Documents[0];

				return result;
			}

			public async Task<Legal.Result.GetAll> GetNotices(Language? lang = null)
			{
				FlowData flowData = new FlowData();
				Log("Legal.GetNotices", LogLevel.L1_Debug, flowData);

				// There can be several notices, so the whole list is returned rather than the
				// first entry.
				return await GetAllOfType(Legal.DocumentType.Notice, (lang ?? InternalContext.Config.Language).Value, flowData);
			}

			private async Task<Legal.Result.GetAll> GetAllOfType(Legal.DocumentType type, Language lang, FlowData flowData = null)
			{
				// Sends a GET to legal/documents/{type name} with the language string as a
				// parameter; for Privacy, the segment is "privacy".
				Network.HTTP.Response response = await Request(flowData)
					.SetRestMethod(RESTMethod.GET)
					.SetPath("legal/documents")
					.AddToPath(Legal.GetDocumentType(type))
					.AddParameterToPath("language", lang.ToString())
					.Send();

				_PRILALIOResponseParser<_Response._LegalGetAll> parser = Parse<_Response._LegalGetAll>(response, flowData);
				_Response._LegalGetAll internalResult = parser.ParseResponse();
				Legal.Result.GetAll result = parser.GetResultObject<Legal.Result.GetAll>();

				// Documents is set before the success check, so callers always receive a non-null
				// list, even when the call fails.
				result.Documents = new List<Legal.Result.Document>();

				if (!result.Success)
					return result;

				if (internalResult.documents != null)
				{
					foreach (_Response._LegalGetAll._Doc document in internalResult.documents)
					{
						Legal.Result.Document doc = new Legal.Result.Document()
						{
							Title = document.title,
							Type = SDK.Legal.GetDocumentType(document.type),
							Text = document.text,
							Language = ISO.GetLanguage(document.language),
							URL = document.url
						};

						result.Documents.Add(doc);
					}
				}

				return result;
			}
			#endregion

			#region Download Document
			public async Task<Legal.Result.Get> DownloadDocument(string title, Legal.DocumentType type, Language? lang = null, FlowData flowData = null)
			{
				FlowData fd = new FlowData(flowData);
				Log("Legal.DownloadDocument", LogLevel.L1_Debug, fd);

				// The path is legal/documents/{type name}/{title}, so the title travels as a path
				// segment.
				Network.HTTP.Response response = await Request(fd)
					.SetRestMethod(RESTMethod.GET)
					.SetPath("legal/documents")
					.AddToPath(Legal.GetDocumentType(type))
					.AddToPath(title)
					.AddParameterToPath("language", (lang ?? InternalContext.Config.Language).ToString())
					.Send();

				_PRILALIOResponseParser<_Response._LegalGet> parser = Parse<_Response._LegalGet>(response, fd);
				_Response._LegalGet internalResult = parser.ParseResponse();
				Legal.Result.Get result = parser.GetResultObject<Legal.Result.Get>();

				if (!result.Success)
					return result;

				// A successful response without a document still yields a Document object, with
				// default fields rather than null.
				Legal.Result.Document doc = new Legal.Result.Document();
				if (internalResult.document != null)
				{
					_Response._LegalGetAll._Doc document = internalResult.document;

					doc.Title = document.title;
					doc.Type = SDK.Legal.GetDocumentType(document.type);
					doc.Text = document.text;
					doc.Language = ISO.GetLanguage(document.language);
					doc.URL = document.url;
				}
				result.Document = doc;

				return result;
			}

			/// <summary>
			/// Adapter that lets ListUnviewed download from a list entry; a null lang falls back to
			/// the configured language.
			/// </summary>
			private async Task<Legal.Result.Get> DownloadDocument(_DocumentFrontpage document, Language? lang = null, FlowData flowData = null)
			{
				return await DownloadDocument(document.Title, document.Type, lang, flowData);
			}
			#endregion

			/// <summary>
			/// Stores this instance on the context as InternalLegal when a context is present.
			/// </summary>
			public InternalLegal(object internalContext) : base("Legal", internalContext)
			{
				if(InternalContext != null)
					InternalContext.InternalLegal = this;
			}

			/// <summary>
			/// Holds only titles and types, which is enough to decide what to download.
			/// </summary>
			private class _ListAll : Result
			{
				public List<_DocumentFrontpage> Documents { get; set; }
			}
			private async Task<_ListAll> ListAll(FlowData flowData = null)
			{
				Network.HTTP.Response response = await Request(flowData)
					.SetRestMethod(RESTMethod.GET)
					.SetPath("legal/documents/list")
					.Send();

				_PRILALIOResponseParser<_Response._List> parser = Parse<_Response._List>(response, flowData);
				_Response._List internalResult = parser.ParseResponse();
				_ListAll result = parser.GetResultObject<_ListAll>();

				if (!result.Success || internalResult.documents == null)
					return result;

				result.Documents = new List<_DocumentFrontpage>();
				foreach (_Response._List._Doc doc in internalResult.documents)
				{
					_DocumentFrontpage document = new _DocumentFrontpage()
					{
						Title = doc.title,
						Type = Legal.GetDocumentType(doc.type)
					};

					result.Documents.Add(document);
				}

				return result;
			}

			public async Task<Legal.Result.ListUnviewed> ListUnviewed(FlowData flowData = null)
			{
				FlowData fd = new FlowData(flowData);
				Log("Legal.ListUnviewed", LogLevel.L1_Debug, fd);

				List<Legal.Result.Document> returnDocuments = new List<Legal.Result.Document>();
				// Both lookups finish before either result is checked; if both fail, the list's
				// error is the one returned.
				_ListAll allDocuments = await ListAll(fd);
				_Viewed viewed = await GetViewed(fd);

				if (!allDocuments.Success)
					return CastResult<Legal.Result.ListUnviewed>(allDocuments);

				if (!viewed.Success)
					return CastResult<Legal.Result.ListUnviewed>(viewed);

				foreach (_DocumentFrontpage document in allDocuments.Documents ?? new List<_DocumentFrontpage>())
				{
					if (document.Type == Legal.DocumentType.Notice || document.Type == Legal.DocumentType.Privacy)
					{
						bool wasViewed = false;
						// Matches on title only, using exact, case-sensitive equality; the
						// document type is not compared.
						foreach (string viewedName in viewed.DocumentTitles)
						{
							if (document.Title == viewedName)
							{
								wasViewed = true;
								break;
							}
						}
						if (!wasViewed)
						{
							// Documents are downloaded one at a time. The first failed download
							// ends the call and discards any documents already fetched.
							Legal.Result.Get documentResult = await DownloadDocument(document, null, fd);
							if (documentResult.Success)
								returnDocuments.Add(documentResult.Document);
							else
								return CastResult<Legal.Result.ListUnviewed>(documentResult);
						}
					}
				}

				return new Legal.Result.ListUnviewed() { Success = true, Documents = returnDocuments };
			}

			/// <summary>
			/// Starts from the machine cache's titles and, only when logged in, appends server
			/// titles that are not already present, so cached entries keep their order.
			/// </summary>
			private async Task<_Viewed> GetViewed(FlowData flowData = null)
			{
				_Viewed resultViewed = new _Viewed();
				resultViewed.Success = true;
				resultViewed.DocumentTitles = new List<string>();

				resultViewed.DocumentTitles.AddRange(InternalContext.Cache.Machine.ViewedDocuments);

				if (InternalContext.LoggedIn)
				{
					Network.HTTP.Response response = await Request(flowData)
					.SetRestMethod(RESTMethod.GET)
					.SetPath("legal/documents/viewed")
					.SetAuthHeader()
					.Send();

					_PRILALIOResponseParser<_Response._LegalViewed> parser = Parse<_Response._LegalViewed>(response, flowData);
					_Response._LegalViewed internalResult = parser.ParseResponse();
					_Viewed result = parser.GetResultObject<_Viewed>();

					if (!result.Success)
					{
						// A NotAuthorized error is tolerated: the method falls back to the cached
						// titles and still reports success. Any other error is returned as it is.
						if (result.Error != Error.BaseCategory.NotAuthorized)
							return result;
					}
					else if (internalResult.viewed != null)
					{
						foreach (string title in internalResult.viewed)
						{
							// Skips duplicates; for example, cache [A] and server [A, B] give [A,
							// B].
							if (!resultViewed.DocumentTitles.Exists(e => (e == title)))
								resultViewed.DocumentTitles.Add(title);
						}
					}
				}

				return resultViewed;
			}

			public async Task<Result> MarkAsViewed(Legal.Result.Document document)
			{
				return await MarkAsViewed(document.Title, document.Type);
			}
			public async Task<Result> MarkAsViewed(string title, Legal.DocumentType type)
			{
				FlowData fd = new FlowData();

				// The local record is written first, and a failed disk save only logs a warning.
				// The title therefore stays in the machine cache even if the server call below
				// fails.
				InternalContext.Cache.Machine.AddViewedDocument(title);
				if (!InternalContext.Cache.Machine.SaveCacheToDisk().Success)
					InternalContext.Log("Saving Legal Viewed Documents from Cache to Disk failed", LogLevel.L2_Warning, null);

				if (InternalContext.LoggedIn)
				{
					Network.HTTP.Response response = await Request(fd)
						.SetRestMethod(RESTMethod.PUT)
						.SetPath("legal/documents/viewed")
						.AddParameterToPath("title", title)
						.SetAuthHeader()
						.Send();

					SDK.Result result = Parse(response, fd).GetResultObject();

					// A server failure returns early, skipping the player-cache update and the
					// telemetry step below.
					if (!result.Success)
						return result;
				}

				// When RemoveDocumentAndCheckIfAnyLeft returns true, an age check runs, and its
				// result decides whether InternalTelemetry is enabled.
				if(InternalContext.Cache.Player.RemoveDocumentAndCheckIfAnyLeft(title, type))
				{
					AgeCheck ageCheck = new AgeCheck(InternalContext);
					AgeCheck.Result.Check ageCheckResult = await ageCheck.IsUserUnderAgeAsync(fd);
					if(ageCheckResult == AgeCheck.Result.Check.NotUnderAge)
					{
						InternalContext.InternalTelemetry.Enable(fd);
					}
				}

				return new Result() { Success = true };
			}

			/// <summary>
			/// Minimal list entry used only inside InternalLegal.
			/// </summary>
			private class _DocumentFrontpage
			{
				public string Title { get; set; }
				public Legal.DocumentType Type { get; set; }
			}
		}

		private partial class InternalLegal
		{
			/// <summary>
			/// Response body shapes read by the parsers; _LegalGet reuses _LegalGetAll._Doc for its
			/// single document.
			/// </summary>
			private static class _Response
			{
				public class _LegalGetAll : _defaultHTTPBody
				{
					public class _Doc
					{
						public string title { get; set; }
						public string type { get; set; }
						public string text { get; set; }
						public string language { get; set; }
						public string url { get; set; }
					}
					public _Doc[] documents { get; set; }
				}
				public class _LegalGet : _defaultHTTPBody
				{
					public _Response._LegalGetAll._Doc document { get; set; }
				}
				public class _List : _defaultHTTPBody
				{
					public class _Doc
					{
						public string title { get; set; }
						public string type { get; set; }
					}
					public _Doc[] documents { get; set; }
				}
				public class _LegalViewed : _defaultHTTPBody
				{
					public string[] viewed { get; set; }
				}
			}
		}
	}
}
