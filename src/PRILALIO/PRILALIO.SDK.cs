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
