/*
 * Exposes the SDK's mod service. Mods is a public facade whose instance methods forward each call
 * to a private InternalMods object built in its constructor. Its static helpers convert enums to
 * and from the string values held in lookup tables. Most instance methods share one bracket: call
 * SetModProcessCount, return its failure without running the operation, otherwise run the internal
 * operation, call UnsetModProcessCount and return the internal result unchanged. Report, Search,
 * HasLocalChanges, Sync, IsSyncOngoing and GetVersions forward without that bracket. The nested
 * Result classes are the typed payloads these calls return; several start with empty lists, while
 * Search and GetVersions leave theirs null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace PRILALIO
{
    public static partial class SDK
    {
        private partial class InternalMods : InternalService
        {
            private const string TemporaryFolderPrefix = "Temp";
            InternalCache Cache;
            const char ModIdVersionFoldernameDelimiter = '_';
            const string TemporarySuffix = "old";
            /// <summary>
            /// Static, so one lock object is shared by every InternalMods instance rather than one
            /// per Mods facade.
            /// </summary>
            static readonly object SyncLock = new object();
        }
        public partial class Mods : Service
        {
            /// <summary>
            /// Full record of one mod as carried by Result.GetDetails. It extends the summary Mod
            /// with repository path, media, dependency, changelog, forum and permission data.
            /// </summary>
            public class ModDetails : Mod
            {
                /// <summary>
                /// One changelog entry. ReleasedDate is nullable, so an entry may carry no release
                /// time, and Size is unsigned like Mod.Size and ModVersion.Size.
                /// </summary>
                public class Change
                {
                    public string Version { get; set; }
                    public DateTime? ReleasedDate { get; set; }
                    public string Details { get; set; }
                    public ulong Size { get; set; }
                }
                /// <summary>
                /// Independent boolean permissions held in ModDetails.Actions. Each flag is false
                /// until populated, so an instance that is never filled in grants nothing.
                /// </summary>
                public class ActionsAllowed
                {
                    public bool Edit { get; set; }
                    public bool Install { get; set; }
                    public bool Enable { get; set; }
                    public bool Rate { get; set; }
                    public bool Upload { get; set; }
                    public bool Download { get; set; }
                    public bool ViewDisabled { get; set; }
                    public bool SelectVersion { get; set; }
                    public bool Reorder { get; set; }
                    public bool Playsets { get; set; }
                }

                public string RepositoryPath { get; set; }
                public List<Screenshot> Screenshots { get; set; }
                public string Background { get; set; }
                public List<ModDependency> Dependencies { get; set; }
                public List<Change> Changelog { get; set; }
                public string ForumLink { get; set; }
                public ActionsAllowed Actions { get; set; }
                public int SubscriptionsTotal { get; set; }
            }

            /// <summary>
            /// Pairs a mod id with its position in the activation order; it is the element type of
            /// ResetActivationOrder.OrderList.
            /// </summary>
            public class ModActivation
            {
                public int ModId { get; set; }
                public int ActivationOrder { get; set; }

                /// <summary>
                /// Both values start at -1 instead of the int default 0, so an entry that was never
                /// filled in differs from a real id 0 or order 0.
                /// </summary>
                public ModActivation()
                {
                    this.ModId = -1;
                    this.ActivationOrder = -1;
                }
            }

            /// <summary>
            /// Static container that only groups the result types. Inside it, plain List and
            /// ModDependency mean the nested classes below. List&lt;T&gt; with a type argument
            /// still resolves to the generic collection, because C# name lookup matches the number
            /// of type parameters.
            /// </summary>
            public static class Result
            {
                /// <summary>
                /// Result for a call to <see cref="SDK.Mods.ResetActivationOrder"/>.
                /// </summary>
                public class ResetActivationOrder : SDK.Result
                {
                    public List<ModActivation> OrderList { get; set; }

                    public ResetActivationOrder() : base()
                    {
                        // Starting with an empty list lets callers enumerate OrderList without a
                        // null check.
                        this.OrderList = new List<SDK.Mods.ModActivation>();
                    }
                }

                /// <summary>
                /// Result for a call to <see cref="SDK.Mods.GetAllDependencies"/>
                /// </summary>
                public class ModDependency : SDK.Mods.ModDependency
                {
                    public ulong Size { get; set; }
                    /// <summary>
                    /// A plain int, so it reads 0 until set, unlike ModActivation whose constructor
                    /// starts it at -1.
                    /// </summary>
                    public int ActivationOrder { get; set; }
                    /// <summary>Whether the dependency is subscribed</summary>
                    public bool IsSubscribed { get; set; }
                    /// <summary>State of the dependency</summary>
                    public ModState State { get; set; }
                }

                /// <summary>
                /// Payload of GetAllDependencies and GetDependencyCandidates. Its list holds the
                /// extended Result.ModDependency entries, not the base SDK.Mods.ModDependency taken
                /// as publish input.
                /// </summary>
                public class ModDependencies : SDK.Result
                {
                    public List<ModDependency> Dependencies { get; set; }

                    public ModDependencies() : base()
                    {
                        // Initialized empty, so a result with no dependencies enumerates as zero
                        // entries instead of null.
                        this.Dependencies = new List<SDK.Mods.Result.ModDependency>();
                    }
                }
                /// <summary>
                /// Mod has no initializer and no constructor creates it, so it stays null until
                /// filled in.
                /// </summary>
                public class GetDetails : SDK.Result
                {
                    public SDK.Mods.ModDetails Mod { get; set; }
                }
                public class GetGameData : SDK.Result
                {
                    public string Extension { get; set; }
                    public List<string> Tags { get; set; }

                    /// <summary>
                    /// Tags starts as an empty list while Extension stays null until set.
                    /// </summary>
                    public GetGameData() : base()
                    {
                        this.Tags = new List<string>();
                    }
                }
                /// <summary>
                /// Payload of the List call, which the facade fills through InternalMods.GetAll.
                /// </summary>
                public class List : SDK.Result
                {
                    public List<SDK.Mods.Mod> Mods { get; set; }

                    public List() : base()
                    {
                        this.Mods = new List<SDK.Mods.Mod>();
                    }
                }
                /// <summary>
                /// Returned by both Publish and PublishWIP; ModId is the only payload.
                /// </summary>
                public class Publish : SDK.Result
                {
                    public int ModId { get; set; }
                }
                /// <summary>
                /// Shared by PublishUpdate and PublishUpdateWIP. ModVersion is an int here, while
                /// Mod.Version and ModVersion.Id are strings.
                /// </summary>
                public class PublishUpdate : SDK.Result
                {
                    public int ModVersion { get; set; }
                    public ModState State { get; set; }
                }
                public class Rate : SDK.Result
                {
                    /// <summary>
                    /// An int, so the average is carried without a fractional part.
                    /// </summary>
                    public int AverageRating { get; set; }
                }
                public class GetUserRating : SDK.Result
                {
                    public int Rating { get; set; }
                }
                /// <summary>
                /// Returned by RegisterWIP. Guid is a string, the same type as the guid and wipGuid
                /// parameters taken by UpdateWIP, UnregisterWIP, PublishWIP, PublishUpdateWIP and
                /// the guid overloads of Enable and Disable.
                /// </summary>
                public class Register : SDK.Result
                {
                    public string Guid { get; set; }
                    public string Path { get; set; }
                }
                /// <summary>
                /// Mods has no initializer here, unlike Result.List, so it stays null until set.
                /// </summary>
                public class Search : SDK.Result
                {
                    /// <summary>
                    /// Adds per-user state to the summary Mod: a subscription flag with an optional
                    /// date, and an enabled flag.
                    /// </summary>
                    public class ModSearch : Mod
                    {
                        public bool IsSubscribed { get; set; }
                        public DateTime? SubscriptionDate { get; set; }
                        public bool IsEnabled { get; set; }
                    }

                    public List<ModSearch> Mods { get; set; }
                    public int TotalCount { get; set; }
                }
                /// <summary>
                /// Not derived from SDK.Result; it is the element of GetVersions.Versions, with a
                /// string Id, an optional creation date and an unsigned size.
                /// </summary>
                public class ModVersion
                {
                    public string Id { get; set; }
                    public DateTime? CreatedDate { get; set; }
                    public ulong Size { get; set; }
                }
                public class GetVersions : SDK.Result
                {
                    public List<ModVersion> Versions { get; set; }
                }
            }

            /// <summary>
            /// Maps a type string with an ordinal, case-insensitive comparison, so "dlc", "Dlc" and
            /// "DLC" all give Dlc, and any other text gives Unknown. type must not be null, since
            /// Equals is called on it.
            /// </summary>
            public static DependencyType GetDependencyType(string type)
            {
                if (type.Equals("DLC", StringComparison.OrdinalIgnoreCase))
                {
                    return DependencyType.Dlc;
                }
                else if (type.Equals("MOD", StringComparison.OrdinalIgnoreCase))
                {
                    return DependencyType.Mod;
                }
                return DependencyType.Unknown;
            }
            /// <summary>
            /// Shows the bracket the wrappers below repeat. SetModProcessCount runs first; if it
            /// fails, its result is returned through CastResult as the wrapper's result type and
            /// the operation never runs. Otherwise the internal call is awaited,
            /// UnsetModProcessCount is called and the internal result is returned as is. The inner
            /// braces only scope setResult.
            /// </summary>
            public async Task<Result.ModDependencies> GetAllDependencies(List<int> mods)
            {
                {
                    var setResult = this.InternalMods.SetModProcessCount();
                    if (setResult.Success == false) { return CastResult<Result.ModDependencies>(setResult); }
                }
                var result = await this.InternalMods.GetAllDependencies(mods);
                this.InternalMods.UnsetModProcessCount();
                return result;
            }
            /// <summary>
            /// searchQuery and amount stay null when omitted and are forwarded as null, leaving any
            /// defaults to InternalMods.
            /// </summary>
            public async Task<Result.ModDependencies> GetDependencyCandidates(int modId, string searchQuery = null, int? amount = null)
            {
                {
                    var setResult = this.InternalMods.SetModProcessCount();
                    if (setResult.Success == false) { return CastResult<Result.ModDependencies>(setResult); }
                }
                var result = await this.InternalMods.GetDependencyCandidates(modId, searchQuery, amount);
                this.InternalMods.UnsetModProcessCount();
                return result;
            }

            /// <summary>
            /// modId and os are both optional and forwarded exactly as given, including null.
            /// </summary>
            public async Task<Result.GetDetails> GetDetails(int? modId = null, string os = null)
            {
                {
                    var setResult = this.InternalMods.SetModProcessCount();
                    if (setResult.Success == false) { return CastResult<Result.GetDetails>(setResult); }
                }
                var result = await this.InternalMods.GetDetails(modId, os);
                this.InternalMods.UnsetModProcessCount();
                return result;
            }
            /// <summary>
            /// Only mod.ModId is forwarded; every other field of the passed Mod is ignored.
            /// </summary>
            public async Task<Result.GetDetails> GetDetails(Mod mod, string os = null)
            {
                {
                    var setResult = this.InternalMods.SetModProcessCount();
                    if (setResult.Success == false) { return CastResult<Result.GetDetails>(setResult); }
                }
                var result = await this.InternalMods.GetDetails(mod.ModId, os);
                this.InternalMods.UnsetModProcessCount();
                return result;
            }
            /// <summary>
            /// Enable and Disable come in two forms. The id form is async and takes an optional
            /// playset id, while the guid form runs the same bracket synchronously.
            /// </summary>
            public async Task<SDK.Result> Enable(int modId, int? playsetId = null)
            {
                {
                    var setResult = this.InternalMods.SetModProcessCount();
                    if (setResult.Success == false) { return setResult; }
                }
                var result = await this.InternalMods.Enable(modId, playsetId);
                this.InternalMods.UnsetModProcessCount();
                return result;
            }
            /// <summary>
            /// Synchronous overload, so the count is set and unset on the calling thread with no
            /// await in between.
            /// </summary>
            public SDK.Result Enable(string guid)
            {
                {
                    var setResult = this.InternalMods.SetModProcessCount();
                    if (setResult.Success == false) { return setResult; }
                }
                var result = this.InternalMods.Enable(guid);
                this.InternalMods.UnsetModProcessCount();
                return result;
            }
            public async Task<SDK.Result> Disable(int modId, int? playsetId = null)
            {
                {
                    var setResult = this.InternalMods.SetModProcessCount();
                    if (setResult.Success == false) { return setResult; }
                }
                var result = await this.InternalMods.Disable(modId, playsetId);
                this.InternalMods.UnsetModProcessCount();
                return result;
            }
            /// <summary>
            /// Mirror of Enable(string guid): the bracket runs synchronously around
            /// InternalMods.Disable.
            /// </summary>
            public SDK.Result Disable(string guid)
            {
                {
                    var setResult = this.InternalMods.SetModProcessCount();
                    if (setResult.Success == false) { return setResult; }
                }
                var result = this.InternalMods.Disable(guid);
                this.InternalMods.UnsetModProcessCount();
                return result;

            }

            /// <summary>
            /// The bulk variants pass the whole id list and the playset id in one internal call, so
            /// the bracket is entered once for the batch rather than once per mod.
            /// </summary>
            public async Task<SDK.Result> EnableBulk(List<int> modIds, int? playsetId = null)
            {
                {
                    var setResult = this.InternalMods.SetModProcessCount();
                    if (setResult.Success == false) { return setResult; }
                }
                var result = await this.InternalMods.EnableBulk(modIds, playsetId);
                this.InternalMods.UnsetModProcessCount();
                return result;
            }
            public async Task<SDK.Result> DisableBulk(List<int> modIds, int? playsetId = null)
            {
                {
                    var setResult = this.InternalMods.SetModProcessCount();
                    if (setResult.Success == false) { return setResult; }
                }
                var result = await this.InternalMods.DisableBulk(modIds, playsetId);
                this.InternalMods.UnsetModProcessCount();
                return result;
            }

            /// <summary>
            /// Takes no arguments; the result carries the game-level Extension and Tags.
            /// </summary>
            public async Task<Result.GetGameData> GetGameData()
            {
                {
                    var setResult = this.InternalMods.SetModProcessCount();
                    if (setResult.Success == false) { return CastResult<Result.GetGameData>(setResult); }
                }
                var result = await this.InternalMods.GetGameData();
                this.InternalMods.UnsetModProcessCount();
                return result;
            }
            /// <summary>
            /// Named List here but forwards to InternalMods.GetAll; a null playsetId is forwarded
            /// as null.
            /// </summary>
            public async Task<Result.List> List(int? playsetId = null)
            {
                {
                    var setResult = this.InternalMods.SetModProcessCount();
                    if (setResult.Success == false) { return CastResult<Result.List>(setResult); }
                }
                var result = await this.InternalMods.GetAll(playsetId);
                this.InternalMods.UnsetModProcessCount();
                return result;
            }

            /// <summary>
            /// The returned OrderList pairs mod ids with positions as ModActivation entries.
            /// </summary>
            public async Task<Result.ResetActivationOrder> ResetActivationOrder(int? playsetId = null)
            {
                {
                    var setResult = this.InternalMods.SetModProcessCount();
                    if (setResult.Success == false) { return CastResult<Result.ResetActivationOrder>(setResult); }
                }
                var result = await InternalMods.ResetActivationOrder(playsetId);
                this.InternalMods.UnsetModProcessCount();
                return result;
            }
            /// <summary>
            /// Takes full Mod objects rather than ids, and passes the list in its given order to
            /// InternalMods.SetActivationOrder.
            /// </summary>
            public async Task<SDK.Result> SetActivationOrder(List<Mod> modOrderList, int? playsetId = null)
            {
                {
                    var setResult = this.InternalMods.SetModProcessCount();
                    if (setResult.Success == false) { return setResult; }
                }

                var result = await this.InternalMods.SetActivationOrder(modOrderList, playsetId);
                this.InternalMods.UnsetModProcessCount();
                return result;
            }

            /// <summary>
            /// Looks the method up in sortKVs and returns "" for a method with no entry, so callers
            /// get an empty string rather than a lookup exception.
            /// </summary>
            public static string GetSortString(SortMethod method)
            {
                if (sortKVs.ContainsKey(method))
                {
                    return sortKVs[method];
                }
                return "";
            }

            /// <summary>
            /// Only Ascending and Descending are mapped, to "asc" and "desc". Any other value,
            /// including one cast from an undefined integer, gives "".
            /// </summary>
            public static string GetSearchOrderString(SearchOrder order)
            {
                if (order == SearchOrder.Ascending)
                {
                    return "asc";
                }
                else if (order == SearchOrder.Descending)
                {
                    return "desc";
                }
                return "";
            }

            /// <summary>
            /// Null and unknown strings both fall back to Published. statesKVs is consulted only
            /// for non-null strings, and a matching key returns its mapped state.
            /// </summary>
            public static ModState GetModState(string state)
            {
                if (state == null)
                { return ModState.Published; }
                else if (statesKVs.ContainsKey(state))
                { return statesKVs[state]; }
                return ModState.Published;
            }
            /// <summary>
            /// Reverse lookup by scanning statesKVs: the first key whose value equals state is
            /// returned. While scanning, it also remembers any key mapped to Published. If nothing
            /// matches, the result is the last Published key seen, or "published" if no key maps to
            /// Published. Example: a state with no entry, in a table whose only Published key is
            /// "p", returns "p".
            /// </summary>
            public static string GetModState(ModState state)
            {
                string result = "published";
                foreach (var kv in statesKVs)
                {
                    if (kv.Value == state)
                    {
                        return kv.Key;
                    }
                    if (kv.Value == ModState.Published)
                    {
                        result = kv.Key;
                    }
                }
                return result;
            }

            /// <summary>
            /// Base dependency shape with id, display name and type. Publish calls take it as
            /// input, GetDependencyType can supply Type, and Result.ModDependency extends it.
            /// </summary>
            public class ModDependency
            {
                public int Id { get; set; }
                public string DisplayName { get; set; }
                public DependencyType Type { get; set; }
            }
            /// <summary>
            /// Summary record shared by listing, details and search results. Version and
            /// LatestVersion are separate strings, and Tags, Playsets and LocalData have no
            /// initializers, so they stay null until filled.
            /// </summary>
            public class Mod
            {
                public int ModId { get; set; }
                public string Name { get; set; }
                public string DisplayName { get; set; }
                public string Author { get; set; }
                public string ShortDescription { get; set; }
                public string LongDescription { get; set; }
                public string RequiredGameVersion { get; set; }
                public string LatestVersion { get; set; }
                public string Version { get; set; }
                public string ThumbnailPath { get; set; }
                public UInt64 Size { get; set; }
                public List<string> Tags { get; set; }
                public int Rating { get; set; }
                public int RatingsTotal { get; set; }
                public ModState State { get; set; }
                public List<Playset> Playsets { get; set; }
                public LocalData LocalData { get; set; }
                public DateTime? LatestUpdate { get; set; }
            }
            /// <summary>
            /// Local on-disk data for a mod: an absolute folder path plus content, thumbnail and
            /// screenshot file names. LocalType converts to and from strings through GetLocalType.
            /// </summary>
            public class LocalData
            {
                public LocalType LocalType { get; set; }
                public string FolderAbsolutePath { get; set; }
                public string ContentFilename { get; set; }
                public string ThumbnailFilename { get; set; }
                public List<string> ScreenshotsFilenames { get; set; }
            }
            /// <summary>
            /// Null or unknown text falls back to Subscribed. Null is checked first, so ContainsKey
            /// is never called with a null key.
            /// </summary>
            public static LocalType GetLocalType(string type)
            {
                if (type != null && localtypeKVs.ContainsKey(type))
                {
                    return localtypeKVs[type]; ;
                }
                return LocalType.Subscribed;
            }
            /// <summary>
            /// Returns the first key that maps to type. If none does, it returns "Subscribed" with
            /// a capital S, unlike the lowercase "published" fallback of GetModState.
            /// </summary>
            public static string GetLocalType(LocalType type)
            {
                foreach (var kv in localtypeKVs)
                {
                    if (kv.Value == type)
                    {
                        return kv.Key;
                    }
                }
                return "Subscribed";
            }
            /// <summary>
            /// Per-playset view of a mod: its subscription date, enabled flag, version and
            /// activation order are stored separately for each playset listed in Mod.Playsets.
            /// </summary>
            public class Playset
            {
                public int PlaysetId { get; set; }
                public string Name { get; set; }
                public DateTime? SubscribedDate { get; set; }
                public bool ModIsEnabled { get; set; }
                public string Version { get; set; }
                public int ActivationOrder { get; set; }
            }
            /// <summary>
            /// Internal, so only SDK code can create the facade. The context object is handed to
            /// InternalMods unchanged and is not kept here.
            /// </summary>
            internal Mods(object context)
            {
                this.InternalMods = new InternalMods(context);
            }
            /// <summary>
            /// Maps the three file kinds to lowercase names; any other value returns "".
            /// </summary>
            public static string GetFileType(SDK.Mods.FileType type)
            {
                switch (type)
                {
                    case FileType.Thumbnail:
                        return "thumbnail";
                    case FileType.Screenshot:
                        return "screenshot";
                    case FileType.Content:
                        return "content";
                }
                return "";
            }

            /// <summary>
            /// Every argument is passed by name to InternalMods.Publish, so reordering parameters
            /// here cannot shift values into the wrong slot. Only the first five parameters are
            /// required.
            /// </summary>
            public async Task<Result.Publish> Publish(string displayName, string recommendedGameVersion, string shortDescription, string longDescription, string contentAbsolutePath, string os = null, List<string> tags = null, string thumbnailAbsolutePath = null, List<string> screenshotsAbsolutePaths = null, string backgroundColor = null, List<ModDependency> dependencies = null, string forumLink = null)
            {
                {
                    var setResult = this.InternalMods.SetModProcessCount();
                    if (setResult.Success == false) { return CastResult<Result.Publish>(setResult); }
                }
                var result = await this.InternalMods.Publish(displayName: displayName,
                                                  recommendedGameVersion: recommendedGameVersion,
                                                  shortDescription: shortDescription,
                                                  longDescription: longDescription,
                                                  contentAbsolutePath: contentAbsolutePath,
                                                  os: os,
                                                  tags: tags,
                                                  thumbnailAbsolutePath: thumbnailAbsolutePath,
                                                  screenshotsAbsolutePaths: screenshotsAbsolutePaths,
                                                  backgroundColor: backgroundColor,
                                                  dependencies: dependencies,
                                                  forumLink: forumLink);
                this.InternalMods.UnsetModProcessCount();
                return result;
            }
            /// <summary>
            /// Publishes from a work in progress identified by wipGuid. Unlike Publish, it takes no
            /// display name, descriptions or file paths.
            /// </summary>
            public async Task<Result.Publish> PublishWIP(string wipGuid, string recommendedGameVersion, string os = null, List<string> tags = null, string backgroundColor = null, List<ModDependency> dependencies = null, string forumLink = null)
            {
                {
                    var setResult = this.InternalMods.SetModProcessCount();
                    if (setResult.Success == false) { return CastResult<Result.Publish>(setResult); }
                }
                var result = await this.InternalMods.PublishWIP(wipGuid: wipGuid,
                                                     recommendedGameVersion: recommendedGameVersion,
                                                     os: os,
                                                     tags: tags,
                                                     backgroundColor: backgroundColor,
                                                     dependencies: dependencies,
                                                     forumLink: forumLink);
                this.InternalMods.UnsetModProcessCount();
                return result;
            }
            /// <summary>
            /// Only modId and the three strings after it are required; every other input defaults
            /// to null and is forwarded as null. Screenshots are split into absolute paths to add
            /// or update and file names to remove.
            /// </summary>
            public async Task<Result.PublishUpdate> PublishUpdate(int modId, string recommendedGameVersion, string shortDescription, string longDescription, string os = null, List<string> tags = null, string contentAbsolutePath = null, string thumbnailAbsolutePath = null, List<string> screenshotsAbsolutePathsToToAddOrUpdate = null, List<string> screenshotsFilenamesToRemove = null, string backgroundColor = null, List<ModDependency> dependencies = null, string changeLog = null, string forumLink = null)
            {
                {
                    var setResult = this.InternalMods.SetModProcessCount();
                    if (setResult.Success == false) { return CastResult<Result.PublishUpdate>(setResult); }
                }
                var result = await this.InternalMods.PublishUpdate(
                                         modId: modId,
                                         recommendedGameVersion: recommendedGameVersion,
                                         shortDescription: shortDescription,
                                         longDescription: longDescription,
                                         os: os,
                                         tags: tags,
                                         contentAbsolutePath: contentAbsolutePath,
                                         thumbnailAbsolutePath: thumbnailAbsolutePath,
                                         screenshotsAbsolutePathsToToAddOrUpdate: screenshotsAbsolutePathsToToAddOrUpdate,
                                         screenshotsFilenamesToRemove: screenshotsFilenamesToRemove,
                                         backgroundColor: backgroundColor,
                                         dependencies: dependencies,
                                         changeLog: changeLog,
                                         forumLink: forumLink);
                this.InternalMods.UnsetModProcessCount();
                return result;
            }
            /// <summary>
            /// WIP form of PublishUpdate. Content and thumbnail changes are flagged with booleans
            /// that default to false, and screenshots are given as file names rather than absolute
            /// paths.
            /// </summary>
            public async Task<Result.PublishUpdate> PublishUpdateWIP(string wipGuid, string recommendedGameVersion, string os = null, List<string> tags = null, bool updateContent = false, bool updateThumbnail = false, List<string> screenshotsFilenamesToAddOrUpdate = null, List<string> screenshotsFilenamesToRemove = null, string backgroundColor = null, List<ModDependency> dependencies = null, string changeLog = null, string forumLink = null)
            {
                {
                    var setResult = this.InternalMods.SetModProcessCount();
                    if (setResult.Success == false) { return CastResult<Result.PublishUpdate>(setResult); }
                }
                var result = await this.InternalMods.PublishUpdateWIP(
                                             wipGuid: wipGuid,
                                             recommendedGameVersion: recommendedGameVersion,
                                             os: os,
                                             tags: tags,
                                             updateContent: updateContent,
                                             updateThumbnail: updateThumbnail,
                                             screenshotsFilenamesToAddOrUpdate: screenshotsFilenamesToAddOrUpdate,
                                             screenshotsFilenamesToRemove: screenshotsFilenamesToRemove,
                                             backgroundColor: backgroundColor,
                                             dependencies: dependencies,
                                             changeLog: changeLog,
                                             forumLink: forumLink);
                this.InternalMods.UnsetModProcessCount();
                return result;
            }

            /// <summary>
            /// Takes only the id and returns a plain SDK.Result with no payload.
            /// </summary>
            public async Task<SDK.Result> Unpublish(int modId)
            {
                {
                    var setResult = this.InternalMods.SetModProcessCount();
                    if (setResult.Success == false) { return setResult; }
                }
                var result = await this.InternalMods.Unpublish(modId);
                this.InternalMods.UnsetModProcessCount();
                return result;
            }
            /// <summary>
            /// rating is forwarded with no range check in this method; the result carries the int
            /// average.
            /// </summary>
            public async Task<Result.Rate> Rate(int modId, int rating)
            {
                {
                    var setResult = this.InternalMods.SetModProcessCount();
                    if (setResult.Success == false) { return CastResult<Result.Rate>(setResult); }
                }
                var result = await this.InternalMods.Rate(modId, rating);
                this.InternalMods.UnsetModProcessCount();
                return result;
            }
            public async Task<Result.GetUserRating> GetUserRating(int modId)
            {
                {
                    var setResult = this.InternalMods.SetModProcessCount();
                    if (setResult.Success == false) { return CastResult<Result.GetUserRating>(setResult); }
                }
                var result = await this.InternalMods.GetUserRating(modId);
                this.InternalMods.UnsetModProcessCount();
                return result;
            }

            /// <summary>
            /// Synchronous, like the other WIP calls. size defaults to 0 and both descriptions to
            /// null; the result carries Guid and Path.
            /// </summary>
            public Result.Register RegisterWIP(string displayName, string shortDescription = null, string longDescription = null, UInt64 size = 0)
            {
                {
                    var setResult = this.InternalMods.SetModProcessCount();
                    if (setResult.Success == false) { return CastResult<Result.Register>(setResult); }
                }
                var result = this.InternalMods.RegisterWIP(displayName, shortDescription, longDescription, size);
                this.InternalMods.UnsetModProcessCount();
                return result;
            }

            /// <summary>
            /// Public name is UpdateWIP but it calls InternalMods.UpdateWorkInProgress. Every field
            /// except guid is optional, and size 0 or null values are forwarded unchanged.
            /// </summary>
            public SDK.Result UpdateWIP(string guid, string displayName = null, string contentFilename = null, string shortDescription = null, string longDescription = null, UInt64 size = 0, string thumbnailFilename = null, List<string> screenshotsFilenames = null)
            {
                {
                    var setResult = this.InternalMods.SetModProcessCount();
                    if (setResult.Success == false) { return setResult; }
                }
                var result = this.InternalMods.UpdateWorkInProgress(guid, displayName, contentFilename, shortDescription, longDescription, size, thumbnailFilename, screenshotsFilenames);
                this.InternalMods.UnsetModProcessCount();
                return result;
            }

            public SDK.Result UnregisterWIP(string guid)
            {
                {
                    var setResult = this.InternalMods.SetModProcessCount();
                    if (setResult.Success == false) { return setResult; }
                }
                var result = this.InternalMods.UnregisterWIP(guid);
                this.InternalMods.UnsetModProcessCount();
                return result;
            }

            /// <summary>
            /// Maps each of the eight reasons to its lowercase name; any other value gives "".
            /// </summary>
            public static string GetReportReason(ReportReason reason)
            {
                switch (reason)
                {
                    case ReportReason.Copyright: return "copyright";
                    case ReportReason.Nudity: return "nudity";
                    case ReportReason.Violence: return "violence";
                    case ReportReason.Harrassment: return "harrassment";
                    case ReportReason.Spam: return "spam";
                    case ReportReason.Hate: return "hate";
                    case ReportReason.DoesNotWork: return "doesnotwork";
                    case ReportReason.Other: return "other";
                }
                return "";
            }
            /// <summary>
            /// Report and Search skip the process-count bracket and return the awaited internal
            /// result directly.
            /// </summary>
            public async Task<SDK.Result> Report(int modId, ReportReason reason, string description = null)
            {
                return await this.InternalMods.Report(modId, reason, description);
            }
            /// <summary>
            /// By default, results are sorted by DisplayName in ascending order. page, pageSize,
            /// author and onlyModsByMe stay null unless given and are forwarded as null.
            /// </summary>
            public async Task<Result.Search> Search(string searchQuery = null, int? page = null, int? pageSize = null, List<string> tags = null, SortMethod sortBy = SortMethod.DisplayName, SearchOrder orderBy = SearchOrder.Ascending, string author = null, bool? onlyModsByMe = null)
            {
                return await this.InternalMods.Search(searchQuery, page, pageSize, tags, sortBy, orderBy, author, onlyModsByMe);
            }

            /// <summary>
            /// Forwards mod.Version, not LatestVersion. A Mod whose Version is null therefore
            /// subscribes with a null version, the same as the id overload's default.
            /// </summary>
            public async Task<SDK.Result> Subscribe(Mod mod, int? playsetId = null)
            {
                {
                    var setResult = this.InternalMods.SetModProcessCount();
                    if (setResult.Success == false) { return setResult; }
                }
                var result = await this.InternalMods.Subscribe(mod.ModId, mod.Version, playsetId);
                this.InternalMods.UnsetModProcessCount();
                return result;
            }
            public async Task<SDK.Result> Subscribe(int modId, string version = null, int? playsetId = null)
            {
                {
                    var setResult = this.InternalMods.SetModProcessCount();
                    if (setResult.Success == false) { return setResult; }
                }
                var result = await this.InternalMods.Subscribe(modId, version, playsetId);
                this.InternalMods.UnsetModProcessCount();
                return result;
            }
            /// <summary>
            /// Only mod.ModId is used; the version plays no part in unsubscribing.
            /// </summary>
            public async Task<SDK.Result> Unsubscribe(Mod mod, int? playsetId = null)
            {
                {
                    var setResult = this.InternalMods.SetModProcessCount();
                    if (setResult.Success == false) { return setResult; }
                }
                var result = await this.InternalMods.Unsubscribe(mod.ModId, playsetId);
                this.InternalMods.UnsetModProcessCount();
                return result;
            }
            public async Task<SDK.Result> Unsubscribe(int modId, int? playsetId = null)
            {
                {
                    var setResult = this.InternalMods.SetModProcessCount();
                    if (setResult.Success == false) { return setResult; }
                }
                var result = await this.InternalMods.Unsubscribe(modId, playsetId);
                this.InternalMods.UnsetModProcessCount();
                return result;
            }

            /// <summary>
            /// HasLocalChanges, Sync and IsSyncOngoing forward straight to InternalMods with no
            /// process-count bracket. The two checks are synchronous, and Sync is awaited.
            /// </summary>
            public bool HasLocalChanges()
            {
                return this.InternalMods.HasLocalChanges();
            }
            public async Task<SDK.Result> Sync(SyncDirection syncDirection = SyncDirection.Default)
            {
                return await this.InternalMods.Sync(syncDirection);
            }
            public bool IsSyncOngoing()
            {
                return this.InternalMods.IsSyncOngoing();
            }

            /// <summary>
            /// Also outside the bracket; the result lists versions as ModVersion entries with
            /// string ids.
            /// </summary>
            public async Task<Result.GetVersions> GetVersions(int modId)
            {
                return await this.InternalMods.GetVersions(modId);
            }

        }
    }
}
