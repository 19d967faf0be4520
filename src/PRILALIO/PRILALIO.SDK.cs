/*
 * Backs up, lists, downloads and deletes a player's save files in cloud storage, and stores, reads
 * and removes small key-value records, as services that share one base class. The base class sets
 * the context fields, logs, builds the failed result for a player who is not logged in, parses
 * dates, and creates request builders and response parsers. Each public operation first checks
 * that the player is logged in and that the path or key is a well-formed relative URI. It then
 * sends an authenticated REST call under the namespaced path and turns the response into a typed
 * result. Downloads and uploads take a per-file semaphore from DiskFileLocks, so only one transfer
 * uses a local file at a time, and they count bytes in a TransferStatus. The batch overloads start
 * the single-item calls together and return the first failure in input order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using PRILALIO.Network;

namespace PRILALIO {

  public static partial class SDK {

    /// <summary>
    /// Base for the internal services. A subclass passes its context object to the constructor, and
    /// that sets InternalContext and Context. Request and Parse hand InternalContext to the
    /// builders as it is, so they need a valid internal context, while Log quietly does nothing as
    /// long as Context is null.
    /// </summary>
    private abstract class InternalService {
      /// <summary>
      /// Set only by CastContext, and only when the object given is an SDK.InternalContext;
      /// otherwise it keeps its default of null.
      /// </summary>
      protected SDK.InternalContext InternalContext;
      /// <summary>
      /// Copied from InternalContext.Context when the context is cast; Log checks it for null
      /// before forwarding any message.
      /// </summary>
      protected SDK.Context Context;

      /// <summary>
      /// Put into the constructor error messages and into date-parse error logs, e.g.
      /// "DataStorage.KeyValue" for the key-value service.
      /// </summary>
      protected string ServiceName;

      /// <summary>
      /// Any subclass goes through here. The name is stored first so that CastContext can use it in
      /// its messages, and the value CastContext returns is dropped because only its effect on the
      /// fields is wanted.
      /// </summary>
      protected InternalService (string name, object internalContext) {
        this.ServiceName = name;
        this.CastContext<SDK.InternalContext> (internalContext);
      }

      /// <summary>
      /// Returns the context as T, or null when it is null or not a T. Either failure is logged as
      /// L4_Fatal, but during construction Context has not been set yet, so Log forwards nothing.
      /// </summary>
      protected T CastContext<T> (object context) where T :
        class {
        T type = default (T);

        if (context == null) {
          var str = "Null value context given to {0} Service constructor";
          Log(string.Format (SDK.Culture, str, this.ServiceName), SDK.LogLevel.L4_Fatal);
        } else if (!(context is T)) {
          var str = "Invalid type given to {0} Service constructor. Expected {1}, got {2}";
          Log(string.Format (SDK.Culture, str, this.ServiceName, typeof(T), context.GetType ()), SDK.LogLevel.L4_Fatal);
        } else {
          // The two fields are filled only for an internal context; a T of any other type just
          // comes back cast, and the fields stay as they were.
          if (context is SDK.InternalContext) {
            this.InternalContext = (SDK.InternalContext)context;
            this.Context = this.InternalContext.Context;
          }
          type = (T)context;
        }

        return type;
      }

      /// <summary>
      /// Forwards to Context.Log with the flow data so the message joins the caller's flow; the
      /// level defaults to L1_Debug.
      /// </summary>
      protected void Log (
        string msg,
        SDK.LogLevel logLevel = SDK.LogLevel.L1_Debug,
        SDK.FlowData flowData = null
      ) {
        if (this.Context != null)
          this.Context.Log (msg, logLevel, flowData);
      }

      /// <summary>
      /// Shortcut for the plain SDK.Result form of the login failure.
      /// </summary>
      protected SDK.Result NotLoggedIn (string action) {
        return this.NotLoggedIn<SDK.Result> (action);
      }

      /// <summary>
      /// Builds a failed Result with the NotLoggedIn error and a message naming the action, e.g.
      /// "upload a file to cloud save" gives "In order to upload a file to cloud save, you must
      /// first be logged in". CastResult then turns it into the subtype the caller returns.
      /// </summary>
      protected T NotLoggedIn<T> (string action) where T :
      SDK.Result {
        return SDK.CastResult<T> (new SDK.Result {
          Success = false,
        Error = new SDK.Error((SDK.Error.InvalidState.NotLoggedIn), string.Format (SDK.Culture, "In order to {0}, you must first be logged in", action))
        });
      }

      /// <summary>
      /// Returns null instead of throwing on bad input, after an L3_Error log naming the
      /// descriptor, the service and the function. ListEntries therefore still adds an entry whose
      /// date could not be read, with a null Modified or Created.
      /// </summary>
      protected DateTime? ParseDateTime (
        string input,
        string functionName,
        string timeDescriptor,
        SDK.FlowData fd = null
      ) {
        DateTime result;

        // Uses SDK.Culture and no extra styles, so the string must match that culture's date
        // formats.
        if (DateTime.TryParse (input, SDK.Culture, DateTimeStyles.None, out result)) {
          return new DateTime ? (result);
        } else {
          this.Log (string.Format (
            SDK.Culture,
            "Error parsing {0} in {1}.{2} result. Invalid format: {3}",
            timeDescriptor,
            this.ServiceName,
            functionName,
            input
          ), SDK.LogLevel.L3_Error, fd);
          return null;
        }
      }

      /// <summary>
      /// Untyped parser for responses whose body is not read, as used by the deletes and Set;
      /// hasJSONBody defaults to true.
      /// </summary>
      protected SDK._PRILALIOResponseParser Parse (
        PRILALIO.Network.HTTP.Response response,
        SDK.FlowData flowData = null,
        bool hasJSONBody = true
      ) {
        return new SDK._PRILALIOResponseParser (
          this.InternalContext,
          response,
          hasJSONBody,
          flowData
        );
      }

      /// <summary>
      /// Typed parser; T is the body class that ParseResponse returns, such as _Response._List.
      /// </summary>
      protected SDK._PRILALIOResponseParser<T> Parse<T> (
        PRILALIO.Network.HTTP.Response response,
        SDK.FlowData flowData = null,
        bool hasJSONBody = true
      ) where T :
      SDK._defaultHTTPBody {
        return new SDK._PRILALIOResponseParser<T> (
          this.InternalContext,
          response, hasJSONBody,
          flowData
        );
      }

      /// <summary>
      /// Gives a fresh builder on every call, bound to the internal context and the flow data.
      /// Callers chain the method, path, namespace, auth header and Send.
      /// </summary>
      protected SDK._RequestBuilder Request (SDK.FlowData fd) {
        return new SDK._RequestBuilder (this.InternalContext, fd);
      }
    }
  }
}

namespace PRILALIO {

  public static partial class SDK {

    private partial class InternalDataStorage : SDK.InternalService {

      public partial class InternalCloudSaveService : SDK.InternalService {

        /// <summary>
        /// Body types given as T to Parse&lt;T&gt; by the cloud-save operations. Their lower-case
        /// property names are the ones ListEntries and PerformUpload read after parsing.
        /// </summary>
        private static class _Response {

          /// <summary>
          /// Body type for a download response, passed to Parse&lt;T&gt; when the status is not
          /// 304.
          /// </summary>
          public class _Download : SDK._defaultHTTPBody {

            public string uri {
              get;
              set;
            }
          }

          /// <summary>
          /// Body type for an upload response; PerformUpload copies uri into the result's Url.
          /// </summary>
          public class _Upload : SDK._defaultHTTPBody {

            public string uri {
              get;
              set;
            }
          }

          /// <summary>
          /// list may be null or empty when no saves exist. ListEntries then returns a successful
          /// result with an empty Entries list.
          /// </summary>
          public class _List : SDK._defaultHTTPBody {
            public SDK.InternalDataStorage.InternalCloudSaveService._Response._List._Entry[] list {
              get;
              set;
            }

            /// <summary>
            /// One listed save. ListEntries copies its fields onto a CloudSaveService.Entry, passes
            /// modified and created through ParseDateTime, and leaves out private_edit.
            /// </summary>
            public class _Entry {

              public string etag {
                get;
                set;
              }

              public bool private_edit {
                get;
                set;
              }

              public string path {
                get;
                set;
              }

              /// <summary>
              /// The @ escapes the C# keyword so that the property itself is named public.
              /// </summary>
              public bool @public {
                get;
                set;
              }

              public string user_agent {
                get;
                set;
              }

              public string modified {
                get;
                set;
              }

              public string id {
                get;
                set;
              }

              public bool official {
                get;
                set;
              }

              public string owner {
                get;
                set;
              }

              public int content_length {
                get;
                set;
              }

              public string game {
                get;
                set;
              }

              public string created {
                get;
                set;
              }
            }
          }
        }

        /// <summary>
        /// Wraps the caller's flow data in a new FlowData and logs it. PerformDelete then runs the
        /// login and path checks and sends the request.
        /// </summary>
        public async Task < SDK.Result > Delete (
          string remotePath,
          SDK.FlowData flowData = null
        ) {
          SDK.FlowData o = new SDK.FlowData (flowData);
          this.Log("DataStorage.CloudSave.Delete", SDK.LogLevel.L0_Info, o);
          return await this.PerformDelete (remotePath, o);
        }

        /// <summary>
        /// Starts one delete per path and awaits them all, so every request runs even if an earlier
        /// one fails. Task.WhenAll keeps input order: for paths a, b, c where b and c fail, b's
        /// result is returned. An empty sequence sends nothing and returns success. Each inner call
        /// gets no flow data of its own.
        /// </summary>
        public async Task < SDK.Result > Delete (
          IEnumerable < string > remotePaths,
          SDK.FlowData flowData = null
        ) {
          SDK.FlowData o = new SDK.FlowData (flowData);
          this.Log("DataStorage.CloudSave.Delete", SDK.LogLevel.L0_Info, o);

          List < Task < SDK.Result >> deleteTasks = new List < Task < SDK.Result >> ();

          foreach(string remotePath in remotePaths) {
            deleteTasks.Add(this.Delete(remotePath));
          }

          foreach(var t in await Task.WhenAll(deleteTasks.ToArray())) {
            if (!t.Success) {
              return t;
            }
          }

          return new SDK.Result {
            Success = true
          };
        }

        /// <summary>
        /// Same as the path overload, with each entry's Path used as the remote path.
        /// </summary>
        public async Task < SDK.Result > Delete (
          IEnumerable < SDK.DataStorage.CloudSaveService.Entry > entries,
          SDK.FlowData flowData = null
        ) {
          SDK.FlowData o = new SDK.FlowData (flowData);
          this.Log("DataStorage.CloudSave.Delete", SDK.LogLevel.L0_Info, o);

          List < Task < SDK.Result >> deleteTasks = new List < Task < SDK.Result >> ();

          foreach(var entry in entries) {
            deleteTasks.Add(this.Delete(entry.Path));
          }

          foreach(var t in await Task.WhenAll(deleteTasks.ToArray())) {
            if (!t.Success) {
              return t;
            }
          }

          return new SDK.Result {
            Success = true
          };
        }

        /// <summary>
        /// Shared by all delete overloads. The login check comes first, so a player who is not
        /// logged in gets NotLoggedIn even for a malformed path.
        /// </summary>
        private async Task < SDK.Result > PerformDelete (
          string remotePath,
          SDK.FlowData flowData = null
        ) {
          if (!this.InternalContext.LoggedIn) {
            return this.NotLoggedIn ("delete a file from cloud");
          }

          SDK.FlowData fd = new SDK.FlowData (flowData);
          this.Log("DataStorage.CloudSave.PerformDelete", SDK.LogLevel.L0_Info, fd);

          // Null and malformed paths fail the URI test, and the whitespace test also rejects empty
          // or blank paths, all before any request is built.
          if (!Uri.IsWellFormedUriString (remotePath, UriKind.Relative) || string.IsNullOrWhiteSpace (remotePath)) {
            return new SDK.Result {
              Success = false,
              Error = new SDK.Error((SDK.Error.InvalidInput.InvalidFormat),
                                    string.Format (SDK.Culture, "Parameter 'remotePath' is invalid format and should be in accordance with RFC 3986 and RFC 3987: \"{0}\"", remotePath))
            };
          }

          // DELETE on the blob path, followed by the namespace segment, then remotePath, with the
          // auth header.
          HTTP.Response response = await this.Request (fd)
                                   .SetRestMethod (HTTP.RESTMethod.DELETE)
                                   .SetPath ("storage/blob/v2")
                                   .AddNamespaceToPath ()
                                   .AddToPath (remotePath)
                                   .SetAuthHeader ()
                                   .Send ();
          // The result carries success or the server's error as the parser reports it; no body
          // fields are read.
          return this.Parse (response, fd).GetResultObject ();
        }

        /// <summary>
        /// On success it adds RelativePath to the result so the caller knows where the file was
        /// written; failures come back unchanged.
        /// </summary>
        public async Task < SDK.DataStorage.CloudSaveService.Result.Download > Download (
          string remotePath,
          string relativePath,
          string etag = null,
          SDK.FlowData flowData = null
        ) {
          SDK.FlowData o = new SDK.FlowData (flowData);
          this.Log("DataStorage.CloudSave.Download", SDK.LogLevel.L0_Info, o);

          SDK.DataStorage.CloudSaveService.Result.Download r = await this.PerformDownload (remotePath, relativePath, etag, o);

          if (r.Success) {
            r.RelativePath = relativePath;
          }

          return r;
        }

        /// <summary>
        /// The login check comes before the flow data is created, so a caller who is not logged in
        /// gets no log line from this method.
        /// </summary>
        private async Task < SDK.DataStorage.CloudSaveService.Result.Download > PerformDownload (
          string remotePath,
          string relativePath,
          string etag = null,
          SDK.FlowData flowData = null
        ) {
          if (!this.InternalContext.LoggedIn) {
            return this.NotLoggedIn < SDK.DataStorage.CloudSaveService.Result.Download > ("download a cloud save");
          }

          SDK.FlowData fd = new SDK.FlowData (flowData);
          this.Log("DataStorage.CloudSave.Download", SDK.LogLevel.L0_Info, fd);

          // Only the URI form is checked here; there is no separate whitespace check before the
          // local path is resolved.
          if (!Uri.IsWellFormedUriString (remotePath, UriKind.Relative)) {
            return SDK.CastResult<SDK.DataStorage.CloudSaveService.Result.Download> (new SDK.Result {
              Success = false,
              Error = new SDK.Error((SDK.Error.InvalidInput.InvalidFormat),
                                    string.Format (SDK.Culture, "Parameter 'remotePath' is invalid format and should be in accordance with RFC 3986 and RFC 3987: \"{0}\"", remotePath))
            });
          }

          // Resolved under the cloud-saves folder. The same absolute path is the lock key, so a
          // download and an upload of one local file wait on a single semaphore.
          string fileAbsolutePath = this.InternalContext.FileIO.GetCloudSavesPath (relativePath);

          // The semaphore is shared through DiskFileLocks, so the lock must be released on every
          // path, including exceptions.
          SemaphoreSlim diskLock = InternalContext.DiskFileLocks.FetchLock(fileAbsolutePath);

          // Awaited before the file is opened, and released only in the finally block below, after
          // the write stream has been disposed.
          await diskLock.WaitAsync ();

          HTTP.Response response = null;
          // Created outside the try so that ProcessedBytes can still be read after the stream has
          // closed.
          PRILALIO.Network.TransferStatus transfer = new PRILALIO.Network.TransferStatus(PRILALIO.Network.ETransferType.Download, PRILALIO.Network.ETransferServiceType.CloudSaves, remotePath);
          try {
            // The stream is opened before the request is sent and disposed as soon as Send
            // returns, before the lock is let go.
            using(var fileStream = this.InternalContext.FileIO.CreateWriteStream(fileAbsolutePath, fd)) {
              // The handler gets the transfer, the configured ChunkSize.Value, the open stream and
              // the path; it receives the body in chunks and counts bytes in the transfer.
              var chunkHandler = new SDK.DownloadChunkHandler(transfer, this.InternalContext.Config.ChunkSize.Value, fileStream, fileAbsolutePath);
              // If-None-Match carries the caller's etag, so the server can answer 304 when the
              // save has not changed since that etag.
              response = await this.Request (fd)
                         .SetPath ("storage/blob/v2")
                         .AddNamespaceToPath ()
                         .AddToPath (remotePath)
                         .SetAuthHeader ()
                         .AddHeader ("If-None-Match", etag)
                         .SetContentType (HTTP.ContentType.OctetStream)
                         .SetChunkHandler (chunkHandler)
                         .Send ();
            }
          } catch (Exception e) {
            // Errors from opening the file or sending the request end the method here. Access and
            // security exceptions map to DiskPermissionError, anything else to FileIOError, and
            // the exception message goes into the error.
            this.Log(e.Message, SDK.LogLevel.L3_Error);

            SDK.Error.InternalError internalError = SDK.Error.InternalError.FileIOError;

            if (e is System.UnauthorizedAccessException || e is System.Security.SecurityException)
              internalError = SDK.Error.InternalError.DiskPermissionError;

            return SDK.CastResult<SDK.DataStorage.CloudSaveService.Result.Download> (new SDK.Result {
              Success = false,
              Error = new SDK.Error (internalError,
                                     string.Format ("Error downloading {0}", remotePath), e.Message)
            });

          } finally {
            diskLock.Release ();
          }

          // A 304 skips parsing and reports success with size 0 and the etag the caller passed in,
          // since no new bytes came.
          if (response.StatusCode != 304) {
            var parseHandle = this.Parse<_Response._Download> (response, fd);
            SDK.DataStorage.CloudSaveService.Result.Download result = parseHandle.GetResultObject<SDK.DataStorage.CloudSaveService.Result.Download>();

            // On a parse failure the result is returned with no Size or Etag set.
            if (!result.Success) return result;

            // Size is the byte count the chunk handler recorded in the transfer, cast to int.
            result.Size = (int)transfer.ProcessedBytes;

            // Extract the transfer etag from the HTTP Header
            foreach (string header in response.Headers.Keys) {
              // Header names are matched without regard to case, as HTTP allows any casing; the
              // first match wins.
              if (header.ToLower().Equals("etag")) {
                result.Etag = response.Headers[header];
                break;
              }
            }

            return result;
          } else {
            // Save game hasnt changed since last download.
            return new SDK.DataStorage.CloudSaveService.Result.Download {
              Success = true,
              Size = 0,
              Etag = etag
            };
          }
        }

        /// <summary>
        /// Lists the player's saves. After a successful call with no saves, Entries is an empty
        /// list, never null.
        /// </summary>
        public async Task < SDK.DataStorage.CloudSaveService.Result.ListEntries > ListEntries (
          SDK.FlowData flowData = null
        ) {
          if (!this.InternalContext.LoggedIn) {
            return this.NotLoggedIn < SDK.DataStorage.CloudSaveService.Result.ListEntries > ("retrieve a list of cloud saves");
          }

          SDK.FlowData fd = new SDK.FlowData (flowData);
          this.Log("DataStorage.CloudSave.ListEntries", SDK.LogLevel.L0_Info, fd);

          HTTP.Response response = await this.Request (fd)
                                   .SetRestMethod (HTTP.RESTMethod.GET)
                                   .SetPath ("storage/blob/v2/list")
                                   .AddNamespaceToPath ()
                                   .SetAuthHeader ()
                                   .Send ();

          // ParseResponse gives the _List body; GetResultObject gives the success or error as a
          // ListEntries.
          var parseHandle = this.Parse<_Response._List> (response, fd);
          SDK.InternalDataStorage.InternalCloudSaveService._Response._List dataStorageList = parseHandle.ParseResponse();
          SDK.DataStorage.CloudSaveService.Result.ListEntries result = parseHandle.GetResultObject<SDK.DataStorage.CloudSaveService.Result.ListEntries>();
          // Set before the success check, so even a failed result has a non-null, empty Entries
          // list.
          result.Entries = new List < SDK.DataStorage.CloudSaveService.Entry > ();

          if (!result.Success ||
              dataStorageList.list == null ||
              dataStorageList.list.Length == 0) {
            return result;
          }

          // Maps each listed save in server order. Dates that fail to parse become null and are
          // logged; they do not stop the loop.
          foreach(SDK.InternalDataStorage.InternalCloudSaveService._Response._List._Entry responseEntry in dataStorageList.list) {
            result.Entries.Add (new SDK.DataStorage.CloudSaveService.Entry {
              Hash = responseEntry.etag,
              Path = responseEntry.path,
              IsPublic = responseEntry.@public,
              UserAgent = responseEntry.user_agent,
              Modified = this.ParseDateTime (responseEntry.modified, "CloudSave.List", "entry.modified", fd),
              Id = responseEntry.id,
              IsOfficial = responseEntry.official,
              Owner = responseEntry.owner,
              ContentLength = responseEntry.content_length,
              Game = responseEntry.game,
              Created = this.ParseDateTime (responseEntry.created, "CloudSave.List", "entry.created", fd)
            });
          }

          return result;
        }

        /// <summary>
        /// Like Upload and UpdateCloudEntry, this runs PerformUpload with the same arguments; only
        /// the logged label differs.
        /// </summary>
        public async Task < SDK.DataStorage.CloudSaveService.Result.Upload > AddCloudEntry (
          string relativePath,
          string remotePath,
          bool @public = false,
          SDK.FlowData flowData = null
        ) {
          SDK.FlowData o = new SDK.FlowData (flowData);
          this.Log("DataStorage.CloudSave.Upload", SDK.LogLevel.L0_Info, o);
          return await this.PerformUpload (relativePath, remotePath, @public, o);
        }

        /// <summary>
        /// Same upload pipeline, logged under the "Update" label.
        /// </summary>
        public async Task < SDK.DataStorage.CloudSaveService.Result.Upload > UpdateCloudEntry (
          string relativePath,
          string remotePath,
          bool @public = false,
          SDK.FlowData flowData = null
        ) {
          SDK.FlowData o = new SDK.FlowData (flowData);
          this.Log("DataStorage.CloudSave.Update", SDK.LogLevel.L0_Info, o);
          return await this.PerformUpload (relativePath, remotePath, @public, o);
        }

        /// <summary>
        /// Same upload pipeline as AddCloudEntry, under the same log label.
        /// </summary>
        public async Task < SDK.DataStorage.CloudSaveService.Result.Upload > Upload (
          string relativePath,
          string remotePath,
          bool @public = false,
          SDK.FlowData flowData = null
        ) {
          SDK.FlowData o = new SDK.FlowData (flowData);
          this.Log("DataStorage.CloudSave.Upload", SDK.LogLevel.L0_Info, o);
          return await this.PerformUpload (relativePath, remotePath, @public, o);
        }

        /// <summary>
        /// Sends a local save as a PUT and returns its URL and etag. The checks run in this order:
        /// login, local file exists, remote path form.
        /// </summary>
        public async Task < SDK.DataStorage.CloudSaveService.Result.Upload > PerformUpload (
          string relativePath,
          string remotePath,
          bool @public = false,
          SDK.FlowData flowData = null
        ) {
          if (!this.InternalContext.LoggedIn) {
            return this.NotLoggedIn < SDK.DataStorage.CloudSaveService.Result.Upload > ("upload a file to cloud save");
          }

          SDK.FlowData fd = new SDK.FlowData (flowData);
          this.Log("DataStorage.CloudSave.PerformUpload", SDK.LogLevel.L0_Info, fd);

          // Because the file check comes first, a missing local file is reported even when
          // remotePath is also malformed.
          if (!this.InternalContext.FileIO.PathExists (this.InternalContext.FileIO.GetCloudSavesPath (relativePath))) {
            return SDK.CastResult<SDK.DataStorage.CloudSaveService.Result.Upload> (new SDK.Result {
              Success = false,
              Error = new SDK.Error((SDK.Error.NotFound.NoDocument),
                                    string.Format (SDK.Culture, "The local file \"{0}\" does not exist", relativePath))
            });
          }

          // Rejects null, malformed, empty and blank remote paths, as PerformDelete does.
          if (!Uri.IsWellFormedUriString (remotePath, UriKind.Relative) || string.IsNullOrWhiteSpace (remotePath)) {
            return SDK.CastResult<SDK.DataStorage.CloudSaveService.Result.Upload> (new SDK.Result {
              Success = false,
              Error = new SDK.Error((SDK.Error.InvalidInput.InvalidFormat),
                                    string.Format (SDK.Culture, "Parameter 'remotePath' is invalid format and should be in accordance with RFC 3986 and RFC 3987: \"{0}\"", remotePath))
            });
          }

          // Same absolute path as the existence check; it is also the lock key shared with
          // downloads of this file.
          string fileAbsolutePath = this.InternalContext.FileIO.GetCloudSavesPath (relativePath);

          HTTP.Response response = null;
          PRILALIO.Network.TransferStatus transfer = new PRILALIO.Network.TransferStatus(PRILALIO.Network.ETransferType.Upload, PRILALIO.Network.ETransferServiceType.CloudSaves, remotePath);

          SemaphoreSlim diskLock = InternalContext.DiskFileLocks.FetchLock(fileAbsolutePath);
          // Taken only after the checks pass, so failed checks never wait on the lock.
          await diskLock.WaitAsync ();
          try {
            // The size is read by opening and closing a read stream, so the transfer knows the
            // total before any chunk is sent.
            ulong size = 0;
            using (Stream fs = this.InternalContext.FileIO.CreateReadStream(fileAbsolutePath, fd)) {
              size = (ulong)fs.Length;
            }
            transfer.SetSize(size < 0 ? 0 : size);
            // The stream argument is null, so the handler works from the absolute path and the
            // configured chunk size.
            var chunkHandler = new SDK.UploadChunkHandler(transfer, this.InternalContext.Config.ChunkSize.Value, null, fileAbsolutePath);
            // PUT with a public query parameter taken from bool.ToString, i.e. "True" or "False".
            response = await this.Request(fd)
              .SetRestMethod (HTTP.RESTMethod.PUT)
              .SetPath ("storage/blob/v2")
              .AddNamespaceToPath ()
              .AddToPath (remotePath)
              .AddParameterToPath ("public", @public.ToString ())
              .SetAuthHeader ()
              .SetContentType (HTTP.ContentType.OctetStream)
              .SetChunkHandler (chunkHandler)
              .Send ();
          } catch (Exception e) {
            // The exception is logged at L1_Debug only, and control goes on to parsing with
            // whatever response was set before it.
            this.Log("Upload exception: " + e.Message, SDK.LogLevel.L1_Debug, fd);
          } finally {
            // Released on success and on exception alike; the parsing below runs without the lock.
            diskLock.Release ();
          }

          // ParseResponse gives the body that holds uri; GetResultObject gives success or the
          // error.
          var parseHandle = this.Parse<_Response._Upload> (response, fd);
          SDK.InternalDataStorage.InternalCloudSaveService._Response._Upload uploadResponse = parseHandle.ParseResponse();
          SDK.DataStorage.CloudSaveService.Result.Upload result = parseHandle.GetResultObject<SDK.DataStorage.CloudSaveService.Result.Upload>();

          if (!result.Success)
            return result;

          // Extract the transfer etag from the HTTP Header
          foreach (string header in response.Headers.Keys) {
            if (header.ToLower().Equals("etag")) {
              result.Etag = response.Headers[header];
              break;
            }
          }

          // Url comes from the body, while Etag came from the headers.
          result.Url = uploadResponse.uri;

          return result;
        }
      }

      /// <summary>
      /// Key-value records under the namespaced storage/u path. Keys must be well-formed relative
      /// URIs, and reads and deletes use the key as a path segment. The constructor registers this
      /// instance on the internal context.
      /// </summary>
      public class InternalKeyValueService : SDK.InternalService {

        /// <summary>
        /// Request body types used by Set.
        /// </summary>
        private static class _Request {

          /// <summary>
          /// One record in the JSON array that Set sends: path is the key and value is the stored
          /// string.
          /// </summary>
          public class _KeyValuePairs {

            public string path {
              get;
              set;
            }

            public string value {
              get;
              set;
            }
          }
        }

        /// <summary>
        /// Response body types used by Get and GetAll.
        /// </summary>
        private static class _Response {

          /// <summary>
          /// Get maps only the first entry, while GetAll maps all of them; a null or empty entries
          /// array means nothing was found.
          /// </summary>
          public class _Get : SDK._defaultHTTPBody {
            public SDK.InternalDataStorage.InternalKeyValueService._Response._Get._Entry[] entries {
              get;
              set;
            }

            public class _Entry {

              public string path {
                get;
                set;
              }

              public string value {
                get;
                set;
              }

              /// <summary>
              /// Kept as a string and passed unchanged to the Entry constructor.
              /// </summary>
              public string timestamp {
                get;
                set;
              }
            }
          }
        }

        /// <summary>
        /// The login and key checks run before the flow data is created, so requests rejected early
        /// are not logged here.
        /// </summary>
        public async Task < SDK.Result > Delete (
          string key,
          SDK.FlowData flowData = null
        ) {
          if (!this.InternalContext.LoggedIn) {
            return this.NotLoggedIn ("delete a key value pair");
          }

          // Rejects null, malformed, empty and blank keys before any request, e.g. a key
          // containing a space fails the URI test.
          if (
            !Uri.IsWellFormedUriString (key, UriKind.Relative) ||
            string.IsNullOrWhiteSpace (key)
          ) {
            return new SDK.Result {
              Success = false,
              Error = new SDK.Error((SDK.Error.InvalidInput.InvalidFormat),
                                    string.Format (SDK.Culture, "Parameter 'key' is invalid format and should be in accordance with RFC 3986 and RFC 3987: \"{0}\"", key))
            };
          }

          SDK.FlowData fd = new SDK.FlowData (flowData);
          this.Log("DataStorage.KeyValue.Delete", SDK.LogLevel.L0_Info, fd);

          // DELETE on storage/u, then the namespace, then the key.
          HTTP.Response response = await this.Request (fd)
                                   .SetRestMethod (HTTP.RESTMethod.DELETE)
                                   .SetPath ("storage/u")
                                   .AddNamespaceToPath ()
                                   .AddToPath (key)
                                   .SetAuthHeader ()
                                   .Send ();

          // The parsed body is not used; only the success or error result is returned.
          var parseHandle = this.Parse (response, fd);
          parseHandle.ParseResponse ();
          return parseHandle.GetResultObject ();
        }

        /// <summary>
        /// Deletes keys at once and waits for all of them. It returns the first failure in input
        /// order, or success when all succeed or the sequence is empty. Inner calls get no flow
        /// data.
        /// </summary>
        public async Task < SDK.Result > Delete (
          IEnumerable < string > keys,
          SDK.FlowData flowData = null
        ) {
          SDK.FlowData o = new SDK.FlowData (flowData);
          this.Log("DataStorage.KeyValue.Delete", SDK.LogLevel.L0_Info, o);

          List < Task < SDK.Result >> deleteTasks = new List < Task < SDK.Result >> ();

          foreach(var key in keys) {
            deleteTasks.Add(this.Delete(key));
          }

          foreach(var t in await Task.WhenAll(deleteTasks.ToArray())) {
            if (!t.Success) {
              return t;
            }
          }

          return new SDK.Result {
            Success = true,
            Error = null,
            RequestId = null
          };
        }

        /// <summary>
        /// Same as the string overload, with each entry's Key used.
        /// </summary>
        public async Task < SDK.Result > Delete (
          IEnumerable < SDK.DataStorage.KeyValueService.Entry > keys,
          SDK.FlowData flowData = null
        ) {
          SDK.FlowData o = new SDK.FlowData (flowData);
          this.Log("DataStorage.KeyValue.Delete", SDK.LogLevel.L0_Info, o);

          List < Task < SDK.Result >> deleteTasks = new List < Task < SDK.Result >> ();

          foreach(var key in keys) {
            deleteTasks.Add(this.Delete(key.Key));
          }

          foreach(var t in await Task.WhenAll(deleteTasks.ToArray())) {
            if (!t.Success) {
              return t;
            }
          }

          return new SDK.Result {
            Success = true,
            Error = null,
            RequestId = null
          };
        }

        /// <summary>
        /// Same DELETE as Delete(key) but with no key segment, so it targets the namespace path
        /// itself.
        /// </summary>
        public async Task < SDK.Result > DeleteAll (
          SDK.FlowData flowData = null
        ) {
          if (!this.InternalContext.LoggedIn) {
            return this.NotLoggedIn ("delete a key value pair");
          }

          SDK.FlowData fd = new SDK.FlowData (flowData);
          this.Log("DataStorage.KeyValue.DeleteAll", SDK.LogLevel.L0_Info, fd);

          HTTP.Response response = await this.Request (fd)
                                   .SetRestMethod (HTTP.RESTMethod.DELETE)
                                   .SetPath ("storage/u")
                                   .AddNamespaceToPath ()
                                   .SetAuthHeader ()
                                   .Send ();

          var parseHandle = this.Parse (response, fd);
          parseHandle.ParseResponse ();
          return parseHandle.GetResultObject ();
        }

        /// <summary>
        /// Reads all keys at once, then walks the results in input order. Any failed read, or a
        /// successful one with no entry, ends the method with that result cast to GetAll, and
        /// entries already gathered are lost: for keys a, b, c with b missing, b's result is
        /// returned. An empty sequence returns success with an empty list.
        /// </summary>
        public async Task < SDK.DataStorage.KeyValueService.Result.GetAll > Get (
          IEnumerable < string > keys,
          SDK.FlowData flowData = null
        ) {
          SDK.FlowData o = new SDK.FlowData (flowData);
          this.Log("DataStorage.KeyValue.Read", SDK.LogLevel.L0_Info, o);

          List < SDK.DataStorage.KeyValueService.Entry > entries = new List < SDK.DataStorage.KeyValueService.Entry > ();

          List < Task < SDK.DataStorage.KeyValueService.Result.Get >> getTasks = new List < Task < SDK.DataStorage.KeyValueService.Result.Get >> ();

          foreach(string key in keys) {
            getTasks.Add(this.Get(key));
          }

          foreach(SDK.DataStorage.KeyValueService.Result.Get result in await Task.WhenAll(getTasks.ToArray())) {
            if (!result.Success || result.Entry == null) {
              return SDK.CastResult < SDK.DataStorage.KeyValueService.Result.GetAll > (result);
            }
            entries.Add(result.Entry);
          }

          return new SDK.DataStorage.KeyValueService.Result.GetAll {
            Success = true,
            Entries = entries
          };
        }

        /// <summary>
        /// Reads one key; Entry stays unset when the server returns no entries, and the result can
        /// still be successful.
        /// </summary>
        public async Task < SDK.DataStorage.KeyValueService.Result.Get > Get (
          string key,
          SDK.FlowData flowData = null
        ) {
          if (!this.InternalContext.LoggedIn) {
            return this.NotLoggedIn < SDK.DataStorage.KeyValueService.Result.Get > ("retrieve a key value pair");
          }

          if (
            !Uri.IsWellFormedUriString (key, UriKind.Relative) ||
            string.IsNullOrWhiteSpace (key)
          ) {
            // Same key rules as Delete, with the failure cast to the Get result type.
            return SDK.CastResult<SDK.DataStorage.KeyValueService.Result.Get> (new SDK.Result {
              Success = false,
              Error = new SDK.Error((SDK.Error.InvalidInput.InvalidFormat),
                                    string.Format (SDK.Culture, "Parameter 'key' is invalid format and should be in accordance with RFC 3986 and RFC 3987: \"{0}\"", key))
            });
          }

          SDK.FlowData fd = new SDK.FlowData (flowData);
          this.Log("DataStorage.KeyValue.Read", SDK.LogLevel.L0_Info, fd);

          HTTP.Response response = await this.Request (fd)
                                   .SetRestMethod (HTTP.RESTMethod.GET)
                                   .SetPath ("storage/u")
                                   .AddNamespaceToPath ()
                                   .AddToPath (key)
                                   .SetAuthHeader ()
                                   .Send ();

          var parseHandle = this.Parse<_Response._Get> (response, fd);
          SDK.InternalDataStorage.InternalKeyValueService._Response._Get dataStorageGet = parseHandle.ParseResponse();
          SDK.DataStorage.KeyValueService.Result.Get result = parseHandle.GetResultObject<SDK.DataStorage.KeyValueService.Result.Get>();

          if (!result.Success ||
              dataStorageGet.entries == null ||
              dataStorageGet.entries.Length == 0) {
            return result;
          }

          // Only the first entry is mapped; any further entries in the body are ignored.
          SDK.InternalDataStorage.InternalKeyValueService._Response._Get._Entry dataStorageGetEntry = dataStorageGet.entries[0];
          result.Entry = new SDK.DataStorage.KeyValueService.Entry (
            dataStorageGetEntry.path,
            dataStorageGetEntry.value,
            dataStorageGetEntry.timestamp
          );

          return result;
        }

        /// <summary>
        /// Reads every record in the namespace with one GET and no key segment.
        /// </summary>
        public async Task < SDK.DataStorage.KeyValueService.Result.GetAll > GetAll (
          SDK.FlowData flowData = null
        ) {
          if (!this.InternalContext.LoggedIn) {
            return this.NotLoggedIn < SDK.DataStorage.KeyValueService.Result.GetAll > ("retrieve a key value pair");
          }

          SDK.FlowData fd = new SDK.FlowData (flowData);
          this.Log("DataStorage.KeyValue.Get", SDK.LogLevel.L0_Info, fd);

          HTTP.Response response = await this.Request (fd)
                                   .SetRestMethod (HTTP.RESTMethod.GET)
                                   .SetPath ("storage/u")
                                   .AddNamespaceToPath ()
                                   .SetAuthHeader ()
                                   .Send ();

          var parseHandle = this.Parse<_Response._Get> (response, fd);
          SDK.InternalDataStorage.InternalKeyValueService._Response._Get dataStorageGetAll = parseHandle.ParseResponse();
          SDK.DataStorage.KeyValueService.Result.GetAll result = parseHandle.GetResultObject<SDK.DataStorage.KeyValueService.Result.GetAll>();

          // When the call fails or nothing comes back, the parser's result is returned and Entries
          // is not built here.
          if (!result.Success ||
              dataStorageGetAll.entries == null ||
              dataStorageGetAll.entries.Length == 0) {
            return result;
          }

          result.Entries = new List < SDK.DataStorage.KeyValueService.Entry > ();

          // Builds Entries in the order the server sent them.
          foreach(SDK.InternalDataStorage.InternalKeyValueService._Response._Get._Entry dataStorageGetEntry in dataStorageGetAll.entries) {
            SDK.DataStorage.KeyValueService.Entry entry = new SDK.DataStorage.KeyValueService.Entry (
              dataStorageGetEntry.path,
              dataStorageGetEntry.value,
              dataStorageGetEntry.timestamp
            );
            result.Entries.Add (entry);
          }

          return result;
        }

        /// <summary>
        /// Registers itself as InternalDataStorage.InternalKeyValue on the context. This is skipped
        /// when the cast failed and InternalContext is null; a later call would then fail on the
        /// null context.
        /// </summary>
        public InternalKeyValueService (
          object internalContext
        ) :
        base ("DataStorage.KeyValue", internalContext) {
          if (this.InternalContext != null) {
            this.InternalContext.InternalDataStorage.InternalKeyValue = this;
          }
        }

        /// <summary>
        /// All keys are checked before anything is sent, so one bad key fails the whole batch with
        /// no request. Valid entries go out in a single PUT as a JSON array, and an empty sequence
        /// sends an empty array.
        /// </summary>
        public async Task < SDK.Result > Set (
          IEnumerable < SDK.DataStorage.KeyValueService.Entry > entries,
          SDK.FlowData flowData = null
        ) {
          if (!this.InternalContext.LoggedIn) {
            return this.NotLoggedIn ("add a key value pair");
          }

          SDK.FlowData fd = new SDK.FlowData (flowData);
          this.Log("DataStorage.KeyValue.Set", SDK.LogLevel.L0_Info, fd);

          List < SDK.InternalDataStorage.InternalKeyValueService._Request._KeyValuePairs > requestKVPs = new List < SDK.InternalDataStorage.InternalKeyValueService._Request._KeyValuePairs > ();

          // The loop returns on the first invalid key, naming it in the error; later keys are not
          // examined.
          foreach(var entry in entries) {
            if (
              !Uri.IsWellFormedUriString (entry.Key, UriKind.Relative) ||
              string.IsNullOrWhiteSpace (entry.Key)
            ) {
              return new SDK.Result {
                Success = false,
                Error = new SDK.Error((SDK.Error.InvalidInput.InvalidFormat),
                                      string.Format (SDK.Culture, "Parameter 'key' is invalid format and should be in accordance with RFC 3986 and RFC 3987: \"{0}\"", entry.Key))
              };
            }

            requestKVPs.Add (new SDK.InternalDataStorage.InternalKeyValueService._Request._KeyValuePairs {
              path = entry.Key,

              value = entry.Value
            });
          }

          HTTP.Response response = await this.Request (fd)
                                   .SetRestMethod (HTTP.RESTMethod.PUT)
                                   .SetPath ("storage/u")
                                   .AddNamespaceToPath ()
                                   .SetAuthHeader ()
                                   .SetBody (requestKVPs)
                                   .SetContentType (HTTP.ContentType.JSON)
                                   .Send ();

          var parseHandle = this.Parse (response, fd);
          parseHandle.ParseResponse ();
          return parseHandle.GetResultObject ();
        }
      }
    }
  }
}

namespace PRILALIO {

  public static partial class SDK {

    public partial class Legal : SDK.Service {
      /// <summary>
      /// Static lookup from a type string to DocumentType, shared by all instances and read by
      /// GetDocumentType.
      /// </summary>
      private static Dictionary<string, DocumentType> typesKVs;

      private SDK.InternalLegal InternalLegal;

      /// <summary>
      /// Maps a string to a DocumentType. Null returns Undefined before the lookup, since a
      /// Dictionary throws on a null key. Any string not in the table also returns Undefined
      /// instead of throwing.
      /// </summary>
      public static DocumentType GetDocumentType (
        string type
      ) {
        if (type == null) {
          return SDK.Legal.DocumentType.Undefined;
        }

        if (SDK.Legal.typesKVs.ContainsKey (type)) {
          return SDK.Legal.typesKVs[type];
        } else {
          return SDK.Legal.DocumentType.Undefined;
        }
      }
    }
  }
}
