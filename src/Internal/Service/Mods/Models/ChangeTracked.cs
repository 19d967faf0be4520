/*
 * Wraps an object with a dirty flag that starts true. SetTrackedObject sets the flag to true and
 * ResetIsDirty sets it to false, and each awaits the optional callback with the new value.
 * SetInitialState changes the flag without calling the callback.
 */
using System;
using System.Threading.Tasks;

namespace PRILALIO.SDK.Internal.Service.Mods.Models
{
    public class ChangeTracked<T> where T : class
    {
        internal bool IsDirty { get; private set; }
        internal T TrackedObject { get; private set; }

        readonly Func<bool, Task> _onIsDirtyChanged;

        /// <summary>
        /// onIsDirtyChanged may be null. ResetIsDirty and SetTrackedObject then only change the
        /// flag.
        /// </summary>
        internal ChangeTracked(T trackedObject, Func<bool, Task> onIsDirtyChanged = null)
        {
            IsDirty = true;
            TrackedObject = trackedObject;
            _onIsDirtyChanged = onIsDirtyChanged;
        }

        internal async Task ResetIsDirty()
        {
            IsDirty = false;
            if (_onIsDirtyChanged != null)
                await _onIsDirtyChanged.Invoke(false).ConfigureAwait(false);
        }

        internal async Task SetTrackedObject(T trackedObject)
        {
            TrackedObject = trackedObject;
            IsDirty = true;
            if (_onIsDirtyChanged != null)
                await _onIsDirtyChanged.Invoke(true).ConfigureAwait(false);
        }

        /// <summary>
        /// Changes only IsDirty. No callback runs, unlike ResetIsDirty and SetTrackedObject.
        /// </summary>
        public void SetInitialState(bool dirty)
        {
            IsDirty = dirty;
        }
    }
}
