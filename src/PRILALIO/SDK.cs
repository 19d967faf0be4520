/*
 * Holds general helpers for the SDK (version strings, platform names, id generation, error bodies)
 * and a write-through cache of session, player, machine, achievement and mods state stored under
 * `InternalContext.CacheLock`. Building a Cache creates each part and loads it from disk through
 * `InternalContext.FileIO`. The disk files are rewritten only when a part's own Save method is
 * called. Every read and write of cached state takes the same CacheLock, so callers on different
 * threads see consistent values. The machine part is static and is therefore shared by all Cache
 * instances.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;
using TinyJson;

namespace PRILALIO
{
    public static partial class SDK
    {
        /// <summary>
        /// Fire-and-forget helper: attaches a continuation that runs only if the task faults and
        /// then does nothing. It returns immediately without awaiting the task.
        /// </summary>
        public static void Forget(this Task task)
        {
            task.ContinueWith(
                t => { return; },
                TaskContinuationOptions.OnlyOnFaulted);
        }

        public static readonly string MajorVersion = "0";
        public static readonly string MinorVersion = "12";
        public static readonly string PatchVersion = "0";
        public static readonly string RevisionVersion = "18576275";
        /// <summary>
        /// Built only from the major, minor and patch parts, so the revision is not included; with
        /// the values above it reads "0.12.0".
        /// </summary>
        public static readonly string Version = MajorVersion + "." + MinorVersion + "." + PatchVersion;
        public static readonly string BuildTime = "2020-12-11T16:11:20Z";

        // preferred size in bytes for PRILALIO.SDK.FileIO chunks if using PRILALIO.SDK.WriteHandle or PRILALIO.SDK.ReadHandle.
        public static int minRecommendedChunkSize = 32 * 1024;

        /// <summary>
        /// Five level labels, each padded with underscores to the same ten characters.
        /// </summary>
        private static string[] LogNames = new string[5]
        {
            "L0_Info___",
            "L1_Debug__",
            "L2_Warning",
            "L3_Error__",
            "L4_Fatal__"
        };

        /// <summary>
        /// Formats the 16 bytes of a new Guid as uppercase hex pairs and strips the dashes, giving
        /// 32 characters in ToByteArray byte order, which differs from Guid.ToString's order.
        /// </summary>
        private static string GenerateUUId()
        {
            return BitConverter.ToString(Guid.NewGuid().ToByteArray()).Replace("-", "");
        }

        /// <summary>
        /// Only the exact strings "true" and "1" give true; null, "True", "TRUE", "yes" and "0" all
        /// give false.
        /// </summary>
        private static bool ParseBool(string input)
        {
            return input != null && (input == "true" || input == "1");
        }

        public static string GetVersion()
        {
            return PRILALIO.SDK.Version;
        }

        public static string GetBuildTime()
        {
            return PRILALIO.SDK.BuildTime;
        }

        public static string GetRevisionVersion()
        {
            return PRILALIO.SDK.RevisionVersion;
        }

        /// <summary>
        /// Maps each Platform value to the lowercase name used in requests; MacOS becomes "osx" and
        /// Playstation becomes "ps".
        /// </summary>
        private static string GetPlatform(PRILALIO.SDK.Platform plat)
        {
            switch (plat)
            {
                case PRILALIO.SDK.Platform.Windows:
                    return "windows";
                case PRILALIO.SDK.Platform.Linux:
                    return "linux";
                case PRILALIO.SDK.Platform.MacOS:
                    return "osx";
                case PRILALIO.SDK.Platform.iPhoneOS_Handheld:
                    return "ios_handheld";
                case PRILALIO.SDK.Platform.iPhoneOS_Tablet:
                    return "ios_tablet";
                case PRILALIO.SDK.Platform.Android_Handheld:
                    return "android_handheld";
                case PRILALIO.SDK.Platform.Android_Tablet:
                    return "android_tablet";
                case PRILALIO.SDK.Platform.Others_Handheld:
                    return "others_handheld";
                case PRILALIO.SDK.Platform.Others_Tablet:
                    return "others_tablet";
                case PRILALIO.SDK.Platform.Playstation:
                    return "ps";
                case PRILALIO.SDK.Platform.Xbox:
                    return "xbox";
                case PRILALIO.SDK.Platform.Switch:
                    return "switch";
                // Any value not listed above, such as a cast integer, yields an empty string
                // rather than an exception.
                default:
                    return "";
            }
        }

        // Generating HTTP error bodies in Unity & Unreal plugins due to wrapper project limitations
        public static string GenerateErrorBody(Enum subCategory, string details)
        {
            // The Error is built only to derive the category from the sub-category; the body's
            // details come straight from the argument, not from the Error.
            var e = new PRILALIO.SDK.Error(subCategory, details, "");

            var b = new PRILALIO.SDK._defaultHTTPBody();
            b.result = "Failure";
            b.error = new PRILALIO.SDK._defaultHTTPBody._Error();
            b.error.category = e.Category.ToString();
            // Cast to object so that ToString gives the enum member's name.
            b.error.subCategory = ((object)e.SubCategory).ToString();
            b.error.details = details;

            // Serialized with TinyJson's ToJson extension, giving a body with result "Failure" and
            // the error category, sub-category and details.
            return b.ToJson();
        }


        /*************************
         *         Cache         *
         *************************/
        // A caching mechanism that writes through to the DiskIO functions when writing
        // loads all data from Disk on construction
        private class Cache
        {
            /// <summary>
            /// The context supplies the shared CacheLock, the FileIO used to persist each part, and
            /// Log; every part keeps its own reference to it.
            /// </summary>
            private PRILALIO.SDK.InternalContext InternalContext;
            public PRILALIO.SDK.Cache.SessionData Session { get; private set; }

            public PRILALIO.SDK.Cache.PlayerData Player { get; private set; }

            /// <summary>
            /// Static backing field, so machine data outlives any single Cache and is shared across
            /// instances.
            /// </summary>
            private static PRILALIO.SDK.Cache.MachineData machine { get; set; }

            public PRILALIO.SDK.Cache.MachineData Machine
            {
                get { return machine; }
                private set { machine = value; }
            }

            public PRILALIO.SDK.Cache.AchievementsData Achievements { get; private set; }

            public PRILALIO.SDK.Cache.ModsData Mods { get; private set; }

            /// <summary>
            /// Each part is constructed and then immediately filled from disk, in the order
            /// session, player, machine, achievements, mods. A failed or missing read leaves that
            /// part at its constructor defaults or, for player data, at PromptNotShown.
            /// </summary>
            public Cache(PRILALIO.SDK.InternalContext internalContext)
            {
                this.InternalContext = internalContext;
                this.Session = new PRILALIO.SDK.Cache.SessionData(InternalContext);
                this.Session.LoadCacheFromDisk();

                this.Player = new PRILALIO.SDK.Cache.PlayerData(this.InternalContext);
                this.Player.LoadCacheFromDisk();

                // Only the first Cache creates and loads machine data. Later instances reuse it,
                // and it keeps the InternalContext it was created with.
                if (this.Machine == null)
                {
                    this.Machine = new PRILALIO.SDK.Cache.MachineData(this.InternalContext);
                    this.Machine.LoadCacheFromDisk();
                }

                this.Achievements = new PRILALIO.SDK.Cache.AchievementsData(this.InternalContext);
                this.Achievements.LoadCacheFromDisk();

                this.Mods = new PRILALIO.SDK.Cache.ModsData(this.InternalContext);
                this.Mods.LoadCacheFromDisk();
            }

            /// <summary>
            /// Disk shape of the achievement metadata: an etag plus per-achievement fields. Unlike
            /// Achievements.Metadata, the progress bounds here are plain ints.
            /// </summary>
            private class _achievementsMetadata
            {
                public string Etag { get; set; }

                public Dictionary<string, _Metadata> Achievements { get; set; }

                public class _Metadata
                {
                    public Dictionary<string, string> Descriptions { get; set; }

                    public bool Hidden { get; set; }

                    public string Name { get; set; }

                    public int ProgressMax { get; set; }

                    public int ProgressMin { get; set; }

                    public Dictionary<string, string> Titles { get; set; }
                }
            }

            /// <summary>
            /// Achievement metadata and image data with their etags. Metadata is persisted as JSON;
            /// image data is persisted as text whose first line is the image etag and whose
            /// remainder is the payload.
            /// </summary>
            public class AchievementsData
            {
                private PRILALIO.SDK.InternalContext InternalContext;

                public Dictionary<string, Achievements.Metadata> AllMetadata { get; set; }

                public string MetadataEtag { get; set; }

                public string ImagedataEtag { get; set; }

                /// <summary>
                /// InternalContext must be assigned before ClearCache, because ClearCache locks on
                /// its CacheLock.
                /// </summary>
                public AchievementsData(PRILALIO.SDK.InternalContext internalContext)
                {
                    this.InternalContext = internalContext;
                    this.ClearCache();
                }

                public void ClearCache()
                {
                    // Resets to an empty dictionary rather than null, so later loads can Add into
                    // it and SaveMetadataToDisk writes a file instead of deleting it.
                    lock (InternalContext.CacheLock)
                    {
                        this.AllMetadata = new Dictionary<string, Achievements.Metadata>();

                        this.MetadataEtag = null;
                        this.ImagedataEtag = null;
                    }
                }

                /// <summary>
                /// Stores the caller's dictionary reference as is. Passing null makes the next
                /// SaveMetadataToDisk delete the metadata file.
                /// </summary>
                public void SetAllMetadata(Dictionary<string, Achievements.Metadata> metadata)
                {
                    lock (InternalContext.CacheLock)
                    {
                        this.AllMetadata = metadata;
                    }
                }

                /// <summary>
                /// Null, empty or whitespace etags are ignored, so the previous etag is kept; for
                /// example, "" leaves an earlier "abc" in place.
                /// </summary>
                public void SetMetadataEtag(string etag)
                {
                    lock (InternalContext.CacheLock)
                    {
                        if (!String.IsNullOrWhiteSpace(etag))
                        {
                            this.MetadataEtag = etag;
                        }
                    }
                }

                /// <summary>
                /// Reads metadata and image data under the lock but hands the image payload to
                /// LoadImages only after releasing it.
                /// </summary>
                public void LoadCacheFromDisk()
                {
                    string imagedata = null;
                    lock (InternalContext.CacheLock)
                    {
                        // load metadata
                        {
                            _achievementsMetadata savedata = new _achievementsMetadata();
                            // A failed read, or JSON that yields null, leaves the metadata and
                            // etag untouched.
                            var status = this.InternalContext.FileIO.ReadJSON(FileIO.FilePath.AchievementsMetadata, out savedata);
                            if (status.Success && savedata != null)
                            {
                                this.MetadataEtag = savedata.Etag;
                                // Dictionary.Add throws on a key already present, so this expects
                                // AllMetadata to be empty, as it is right after construction or
                                // ClearCache.
                                foreach (var pair in savedata.Achievements)
                                {
                                    this.AllMetadata.Add(pair.Key, new Achievements.Metadata()
                                    {
                                        Name = pair.Value.Name,
                                        Titles = pair.Value.Titles,
                                        Descriptions = pair.Value.Descriptions,
                                        ProgressMax = pair.Value.ProgressMax,
                                        ProgressMin = pair.Value.ProgressMin,
                                        Hidden = pair.Value.Hidden,
                                    });
                                }
                            }
                        }
                        // load images
                        {
                            string savedata = null;
                            var status = this.InternalContext.FileIO.ReadText(FileIO.FilePath.AchievementsImagedata, out savedata);
                            if (status.Success && savedata != null)
                            {
                                // Splits at the first newline: for the text "E1\nDATA", the etag
                                // becomes "E1" and the payload becomes "DATA". Any later newlines
                                // stay in the payload.
                                this.ImagedataEtag = savedata.Substring(0, savedata.IndexOf('\n'));
                                imagedata = savedata.Substring(savedata.IndexOf('\n') + 1);
                            }
                        }
                    }
                    // images are applied outside of the lock
                    if (imagedata != null)
                    {
                        // LoadImages runs without holding CacheLock.
                        this.LoadImages(imagedata);
                    }
                }

                /// <summary>
                /// A null AllMetadata deletes the file; otherwise each entry is copied into the
                /// disk shape and written as JSON together with the current MetadataEtag.
                /// </summary>
                public void SaveMetadataToDisk()
                {
                    lock (InternalContext.CacheLock)
                    {
                        if (this.AllMetadata == null)
                        {
                            this.InternalContext.FileIO.Delete(FileIO.FilePath.AchievementsMetadata);
                        }
                        else
                        {
                            var savedata = new _achievementsMetadata();
                            savedata.Etag = this.MetadataEtag;
                            savedata.Achievements = new Dictionary<string, _achievementsMetadata._Metadata>();
                            foreach (var pair in this.AllMetadata)
                            {
                                // Null ProgressMax or ProgressMin are saved as 0, so after a
                                // reload they come back as 0 rather than null.
                                savedata.Achievements.Add(pair.Key, new _achievementsMetadata._Metadata()
                                {
                                    Descriptions = pair.Value.Descriptions,
                                    Hidden = pair.Value.Hidden,
                                    Name = pair.Value.Name,
                                    ProgressMax = pair.Value.ProgressMax ?? 0,
                                    ProgressMin = pair.Value.ProgressMin ?? 0,
                                    Titles = pair.Value.Titles,
                                });
                            }
                            var status = this.InternalContext.FileIO.WriteJSON(FileIO.FilePath.AchievementsMetadata, savedata);
                            if (!status.Success)
                            {
                                // A write failure is only logged as a warning; the in-memory cache
                                // stays as it was.
                                this.InternalContext.Log($"Saving achievements metadata from Cache to Disk failed", LogLevel.L2_Warning);
                            }
                        }
                    }
                }

                /// <summary>
                /// Unlike the other save methods, this one does not take CacheLock.
                /// </summary>
                public void SaveImagedataToDisk(string data)
                {
                    // Write replaces the file with the etag line, then Append adds the payload,
                    // producing the "etag\npayload" layout that LoadCacheFromDisk splits. Both
                    // steps run even if the first fails.
                    var firstLineStatus = this.InternalContext.FileIO.Write(FileIO.FilePath.AchievementsImagedata, $"{this.ImagedataEtag}\n");
                    var append = this.InternalContext.FileIO.Append(FileIO.FilePath.AchievementsImagedata, data);
                    if (!firstLineStatus.Success || !append.Success)
                    {
                        this.InternalContext.Log($"Saving achievements imagedata from Cache to Disk failed", LogLevel.L2_Warning);
                    }
                }
            }

            public class _legalData
            {
                public List<string> Documents { get; set; }
            }

            /// <summary>
            /// Titles of legal documents already viewed on this machine, persisted to the legal
            /// cache file as a JSON document list.
            /// </summary>
            public class MachineData
            {
                private PRILALIO.SDK.InternalContext InternalContext;
                public List<string> ViewedDocuments { get; private set; }

                public MachineData(PRILALIO.SDK.InternalContext internalContext)
                {
                    this.InternalContext = internalContext;
                    this.ViewedDocuments = new List<string>();
                }

                /// <summary>
                /// Adds without checking for duplicates, so the same title can appear more than
                /// once; nothing is saved until SaveCacheToDisk.
                /// </summary>
                public void AddViewedDocument(string title)
                {
                    lock (InternalContext.CacheLock)
                    {
                        this.ViewedDocuments.Add(title);
                    }
                }

                public void LoadCacheFromDisk()
                {
                    lock (InternalContext.CacheLock)
                    {
                        var savedata = new _legalData();
                        var status = this.InternalContext.FileIO.ReadJSON(FileIO.FilePath.LegalCache, out savedata);
                        // Replaces the list wholesale. A failed read, or a null result, gives an
                        // empty list.
                        this.ViewedDocuments = (status.Success && savedata != null) ? savedata.Documents : new List<string>();
                    }
                }

                /// <summary>
                /// Returns the FileIO status instead of logging, leaving error handling to the
                /// caller.
                /// </summary>
                public FileIO.FileIOStatus SaveCacheToDisk()
                {
                    lock (InternalContext.CacheLock)
                    {
                        var savedata = new _legalData();
                        savedata.Documents = this.ViewedDocuments;
                        return this.InternalContext.FileIO.WriteJSON(FileIO.FilePath.LegalCache, savedata);
                    }
                }
            }

            private class _modsData
            {
                public bool HasLocalChanges { get; set; }
            }

            /// <summary>
            /// A single flag recording whether mods have local changes, persisted only while it is
            /// true.
            /// </summary>
            public class ModsData
            {
                private PRILALIO.SDK.InternalContext InternalContext;
                public bool HasLocalChanges { get; private set; }

                public ModsData(PRILALIO.SDK.InternalContext internalContext)
                {
                    this.InternalContext = internalContext;
                    this.HasLocalChanges = false;
                }

                public void SetHasLocalChanges(bool hasLocalChanges)
                {
                    lock (InternalContext.CacheLock)
                    {
                        this.HasLocalChanges = hasLocalChanges;
                    }
                }

                public void LoadCacheFromDisk()
                {
                    lock (InternalContext.CacheLock)
                    {
                        var savedata = new _modsData();
                        var status = this.InternalContext.FileIO.ReadJSON(FileIO.FilePath.ModsData, out savedata);
                        if (status.Success && savedata != null)
                        {
                            this.HasLocalChanges = savedata.HasLocalChanges;
                        }
                    }
                }

                /// <summary>
                /// The file exists only while the flag is true: false deletes it, and true writes
                /// {HasLocalChanges: true}.
                /// </summary>
                public FileIO.FileIOStatus SaveCacheToDisk()
                {
                    lock (InternalContext.CacheLock)
                    {
                        // The delete status is returned as is, so a caller can see a failed
                        // delete.
                        if (!this.HasLocalChanges)
                        {
                            return this.InternalContext.FileIO.Delete(FileIO.FilePath.ModsData);
                        }

                        var savedata = new _modsData();
                        savedata.HasLocalChanges = this.HasLocalChanges;
                        return this.InternalContext.FileIO.WriteJSON(FileIO.FilePath.ModsData, savedata);
                    }
                }
            }

            /// <summary>
            /// Disk shape for player data; the prompt state is stored as a string and converted
            /// through ThirdParty.GetAutoLoginPromptState in both directions.
            /// </summary>
            private class _playerData
            {
                public string ThirdPartyAutoLoginPromptState { get; set; }
            }

            /// <summary>
            /// Login state and unviewed legal documents live only in memory; of this class, only
            /// the third-party auto-login prompt state is written to disk.
            /// </summary>
            public class PlayerData
            {
                private PRILALIO.SDK.InternalContext InternalContext;
                public string UserId { get; private set; }
                public bool LoggedIn { get; private set; }
                public List<Legal.Result.Document> UnviewedDocuments { get; private set; }
                public ThirdParty.AutoLoginPromptState ThirdPartyAutoLoginPromptState { get; private set; }

                public PlayerData(PRILALIO.SDK.InternalContext internalContext)
                {
                    this.InternalContext = internalContext;
                    this.UserId = null;
                    this.LoggedIn = false;
                    this.UnviewedDocuments = new List<Legal.Result.Document>();
                }

                /// <summary>
                /// Stores the caller's list reference; later removals act on that same list.
                /// </summary>
                public void SetUnviewedDocuments(List<Legal.Result.Document> docs)
                {
                    lock (InternalContext.CacheLock)
                    {
                        this.UnviewedDocuments = docs;
                    }
                }

                // removes a document specified by its title and type if it exists in our unviewed (UnviewedDocuments) list
                // will return whether there are no longer any unviewed documents left
                public bool RemoveDocumentAndCheckIfAnyLeft(string title, Legal.DocumentType type)
                {
                    lock (InternalContext.CacheLock)
                    {
                        // Returns true only when documents existed and this call removed the last
                        // one. With [A/terms, B/privacy], removing A/terms returns false, removing
                        // B/privacy then returns true, and any further call returns false because
                        // the list is already empty.
                        if (this.UnviewedDocuments.Count > 0)
                        {
                            this.UnviewedDocuments.RemoveAll((r) => r.Title == title && r.Type == type);
                            if (this.UnviewedDocuments.Count == 0)
                            {
                                return true;
                            }
                        }
                        return false;
                    }
                }

                /// <summary>
                /// Logging in clears the unviewed documents, so they must be set again after login.
                /// </summary>
                public void SetLoggedIn(string userId)
                {
                    lock (InternalContext.CacheLock)
                    {
                        this.UserId = userId;
                        this.LoggedIn = true;
                        this.UnviewedDocuments = new List<Legal.Result.Document>();
                    }
                }

                /// <summary>
                /// A normal logout keeps UserId and the prompt state. A hard clear also forgets the
                /// user and resets the prompt to PromptNotShown.
                /// </summary>
                public void SetLoggedOut(bool hardClear = false)
                {
                    lock (InternalContext.CacheLock)
                    {
                        this.LoggedIn = false;
                        this.UnviewedDocuments = new List<Legal.Result.Document>();
                        if (hardClear)
                        {
                            this.UserId = null;
                            this.ThirdPartyAutoLoginPromptState = ThirdParty.AutoLoginPromptState.PromptNotShown;
                        }
                    }
                }

                public void SetThirdPartyAutoLoginPromptState(ThirdParty.AutoLoginPromptState promptState)
                {
                    lock (InternalContext.CacheLock)
                    {
                        this.ThirdPartyAutoLoginPromptState = promptState;
                    }
                }

                /// <summary>
                /// A missing or unreadable file resets the prompt state to PromptNotShown, so the
                /// state always has a defined value after loading.
                /// </summary>
                public void LoadCacheFromDisk()
                {
                    lock (InternalContext.CacheLock)
                    {
                        var savedata = new _playerData();
                        var status = this.InternalContext.FileIO.ReadJSON(FileIO.FilePath.PlayerData, out savedata);
                        if (status.Success && savedata != null)
                        {
                            this.ThirdPartyAutoLoginPromptState = ThirdParty.GetAutoLoginPromptState(savedata.ThirdPartyAutoLoginPromptState);
                        }
                        else
                        {
                            this.ThirdPartyAutoLoginPromptState = ThirdParty.AutoLoginPromptState.PromptNotShown;
                        }
                    }
                }

                /// <summary>
                /// Always writes the file, even when the state is the default, and the write status
                /// is discarded without logging.
                /// </summary>
                public void SaveCacheToDisk()
                {
                    lock (InternalContext.CacheLock)
                    {
                        var savedata = new _playerData();
                        savedata.ThirdPartyAutoLoginPromptState = ThirdParty.GetAutoLoginPromptState(ThirdPartyAutoLoginPromptState);
                        this.InternalContext.FileIO.WriteJSON(FileIO.FilePath.PlayerData, savedata);
                    }
                }
            }

            /// <summary>
            /// Disk shape for the session; only the two tokens are persisted.
            /// </summary>
            private class _sessionData
            {
                public string SessionToken { get; set; }
                public string RefreshToken { get; set; }
            }

            /// <summary>
            /// Current session tokens, trust level and namespace; trust level and namespace are
            /// kept only in memory.
            /// </summary>
            public class SessionData
            {
                private PRILALIO.SDK.InternalContext InternalContext;
                public string SessionToken { get; private set; }
                public string RefreshToken { get; private set; }
                public PRILALIO.SDK.TrustLevel.Level TrustLevel { get; private set; }
                public string Namespace { get; private set; }

                public SessionData(PRILALIO.SDK.InternalContext internalContext)
                {
                    this.InternalContext = internalContext;
                    this.SessionToken = null;
                    this.RefreshToken = null;
                    this.TrustLevel = PRILALIO.SDK.TrustLevel.Level.Undefined;
                    this.Namespace = null;
                }

                /// <summary>
                /// A null refresh token keeps the previous one, so a session update without a new
                /// refresh token does not drop it; the other three fields are always overwritten,
                /// with nulls included.
                /// </summary>
                public void SetSession(string sessionToken, string refreshToken, PRILALIO.SDK.TrustLevel.Level trustLevel, string @namespace)
                {
                    lock (InternalContext.CacheLock)
                    {
                        this.SessionToken = sessionToken;
                        if (refreshToken != null)
                        {
                            this.RefreshToken = refreshToken;
                        }
                        this.TrustLevel = trustLevel;
                        this.Namespace = @namespace;
                    }
                }

                /// <summary>
                /// Clears every field, including the refresh token that SetSession would keep.
                /// </summary>
                public void ClearSession()
                {
                    lock (InternalContext.CacheLock)
                    {
                        this.SessionToken = null;
                        this.RefreshToken = null;
                        this.TrustLevel = PRILALIO.SDK.TrustLevel.Level.Undefined;
                        this.Namespace = null;
                    }
                }

                /// <summary>
                /// Restores only the tokens; TrustLevel stays Undefined and Namespace stays null
                /// until SetSession is called.
                /// </summary>
                public void LoadCacheFromDisk()
                {
                    lock (InternalContext.CacheLock)
                    {
                        var savedata = new _sessionData();
                        var status = this.InternalContext.FileIO.ReadJSON(FileIO.FilePath.SessionData, out savedata);
                        if (status.Success && savedata != null)
                        {
                            this.SessionToken = savedata.SessionToken;
                            this.RefreshToken = savedata.RefreshToken;
                        }
                    }
                }

                public void SaveCacheToDisk()
                {
                    lock (InternalContext.CacheLock)
                    {
                        FileIO.FileIOStatus status = null;
                        // When both tokens are null or empty the file is deleted instead of
                        // written; if either token is set, both are saved, even when one is null.
                        if (String.IsNullOrEmpty(this.SessionToken) && String.IsNullOrEmpty(this.RefreshToken))
                        {
                            status = this.InternalContext.FileIO.Delete(FileIO.FilePath.SessionData);
                        }
                        else
                        {
                            var savedata = new _sessionData();
                            savedata.SessionToken = this.SessionToken;
                            savedata.RefreshToken = this.RefreshToken;
                            status = this.InternalContext.FileIO.WriteJSON(FileIO.FilePath.SessionData, savedata);
                        }
                        // The status is non-null here because both branches assign it; a failure
                        // is only logged.
                        if (!status.Success)
                        {
                            this.InternalContext.Log($"Saving SessionData from Cache to Disk failed", LogLevel.L2_Warning);
                        }
                    }
                }
            }
        }


    }
}
