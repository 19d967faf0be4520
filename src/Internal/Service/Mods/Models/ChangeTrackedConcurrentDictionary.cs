/*
 * Stores values under string keys, each wrapped in a ChangeTracked whose callback writes that
 * key's dirty flag into a JournalManager, so unsaved-change state is kept on disk. Build it with
 * the existing values, then call Initialize to load the journal and restore each known key's
 * stored flag. Adds and updates go through the wrappers. Removals also drop the key from the
 * journal, and CleanUp wipes both memory and journal. Readers get snapshots of all values or only
 * the dirty ones.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PRILALIO.SDK.Internal.Service.Mods.Models
{
    internal class ChangeTrackedConcurrentDictionary<TValue> : IEnumerable<TValue> where TValue : class
    {
        private readonly JournalManager _journalManager;

        /// <summary>
        /// Maps each key to its wrapper; the wrapper's callback is bound to the same key when it is
        /// created, so journal writes always name the key the value is stored under.
        /// </summary>
        private readonly ConcurrentDictionary<string, ChangeTracked<TValue>>
            _changeTrackedConcurrentDictionary;

        public ChangeTrackedConcurrentDictionary(JournalManager journalManager)
        {
            _journalManager = journalManager;
            _changeTrackedConcurrentDictionary = new ConcurrentDictionary<string, ChangeTracked<TValue>>();
        }

        /// <summary>
        /// Builds one wrapper per input pair, with a callback bound to that pair's key; their dirty
        /// flags are restored later by Initialize.
        /// </summary>
        public ChangeTrackedConcurrentDictionary(Dictionary<string, TValue> dictionary, JournalManager journalManager)
        {
            _journalManager = journalManager;
            _changeTrackedConcurrentDictionary = new ConcurrentDictionary<string, ChangeTracked<TValue>>();
            _changeTrackedConcurrentDictionary =
                new ConcurrentDictionary<string, ChangeTracked<TValue>>(dictionary.Select(d =>
                    new KeyValuePair<string, ChangeTracked<TValue>>(d.Key,
                        new ChangeTracked<TValue>(d.Value, isDirty => OnIsDirtyChanged(d.Key, isDirty)))));
        }

        public async Task Initialize()
        {
            // The journal must be initialised before its entries can be read.
            await _journalManager.Init().ConfigureAwait(false);
            var allDirtyInConcurrentCollection =
                await _journalManager.GetEntries().ConfigureAwait(false);

            foreach (var entry in allDirtyInConcurrentCollection)
            {
                // Journal keys with no matching entry are skipped, so only values passed to the
                // constructor get their stored flag back.
                if (_changeTrackedConcurrentDictionary.TryGetValue(entry.Key, out var changeTrackedInstance))
                {
                    changeTrackedInstance.SetInitialState(entry.Value);
                }
            }
        }

        public async Task UpdateJournalName(string journalName)
        {
            await _journalManager.UpdateJournalName(journalName).ConfigureAwait(false);
        }

        public async Task<TValue> AddOrUpdate(string key, TValue value)
        {
            // GetOrAdd keeps an existing wrapper and discards the new one; SetTrackedObject then
            // puts the value into whichever wrapper is stored, so an existing key ends up holding
            // the new value too.
            var addedValue =
                _changeTrackedConcurrentDictionary.GetOrAdd(key,
                    new ChangeTracked<TValue>(value, isDirty => OnIsDirtyChanged(key, isDirty)));

            await addedValue.SetTrackedObject(value).ConfigureAwait(false);

            return addedValue.TrackedObject;
        }

        public async Task<bool> TryAdd(string key, TValue value)
        {
            var added = _changeTrackedConcurrentDictionary.TryAdd(key,
                new ChangeTracked<TValue>(value, isDirty => OnIsDirtyChanged(key, isDirty)));

            // Only a newly added entry is marked dirty in the journal; an existing key is left as
            // it was and false is returned.
            if (added)
            {
                await OnIsDirtyChanged(key, true).ConfigureAwait(false);
            }


            return added;
        }

        public async Task<bool> TryUpdate(string key, TValue value)
        {
            // A missing key is not added; the caller gets false.
            if (!_changeTrackedConcurrentDictionary.TryGetValue(key, out var result))
            {
                return false;
            }

            await result.SetTrackedObject(value).ConfigureAwait(false);

            return true;
        }

        public TValue GetValueOrNull(string key)
        {
            // Checked first because ConcurrentDictionary throws ArgumentNullException on a null
            // key; an empty key is also treated as absent.
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }

            if (!_changeTrackedConcurrentDictionary.TryGetValue(key, out var returnValue))
            {
                return null;
            }

            return returnValue.TrackedObject;
        }

        public async Task<bool> TryRemove(string key)
        {
            // An absent key leaves the journal untouched and returns false; otherwise the result
            // is the success of the journal removal.
            if (!_changeTrackedConcurrentDictionary.TryRemove(key, out _))
            {
                return false;
            }

            return await _journalManager.Remove(key).ConfigureAwait(false);
        }

        public async Task ResetDirty(string key)
        {
            // The indexer throws KeyNotFoundException for an absent key, so call this only for
            // keys known to be stored.
            await _changeTrackedConcurrentDictionary[key].ResetIsDirty().ConfigureAwait(false);
        }

        public async Task ResetAllDirty()
        {
            foreach (var entry in _changeTrackedConcurrentDictionary)
            {
                await entry.Value.ResetIsDirty().ConfigureAwait(false);
            }
        }

        public void Clear()
        {
            // Clears only the in-memory entries; the journal keeps its records, unlike CleanUp.
            _changeTrackedConcurrentDictionary.Clear();
        }

        public async Task CleanUp()
        {
            Clear();
            await _journalManager.Clear().ConfigureAwait(false);
            await _journalManager.CleanUp().ConfigureAwait(false);
        }

        public List<TValue> ToList()
        {
            return _changeTrackedConcurrentDictionary.Values.Select(trackedValue => trackedValue.TrackedObject).ToList();
        }

        public TValue[] ToArray()
        {
            return _changeTrackedConcurrentDictionary.Values.Select(trackedValue => trackedValue.TrackedObject)
                .ToArray();
        }

        public bool HasDirty()
        {
            return _changeTrackedConcurrentDictionary.Any(x => x.Value.IsDirty);
        }

        public Dictionary<string, ChangeTracked<TValue>> GetAllDirtyWithTracking()
        {
            return _changeTrackedConcurrentDictionary.Where(x => x.Value.IsDirty)
                .ToDictionary(e => e.Key, e => e.Value);
        }

        public Dictionary<string, TValue> GetAllDirtyWithoutTracking()
        {
            return _changeTrackedConcurrentDictionary.Where(x => x.Value.IsDirty)
                .ToDictionary(e => e.Key, e => e.Value.TrackedObject);
        }

        public Dictionary<string, TValue> GetAllWithoutTracking()
        {
            return _changeTrackedConcurrentDictionary.ToDictionary(e => e.Key, e => e.Value.TrackedObject);
        }

        public IEnumerator<TValue> GetEnumerator()
        {
            // Iterates a snapshot list, so changes made during the loop don't affect it.
            return ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Shared callback target: true marks the key dirty in the journal, false resets it to
        /// clean.
        /// </summary>
        private async Task OnIsDirtyChanged(string key, bool isDirty)
        {
            if (isDirty)
            {
                await _journalManager.SetDirty(key).ConfigureAwait(false);
            }
            else
            {
                await _journalManager.ResetDirty(key).ConfigureAwait(false);
            }
        }
    }
}
