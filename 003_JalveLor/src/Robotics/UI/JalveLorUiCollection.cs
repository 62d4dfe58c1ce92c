/*
 * An ObservableCollection that sends every single-item change through
 * JalveLorSynchronizationContext.Send, so the base class mutates and raises CollectionChanged on
 * the captured context while the caller waits. Bulk operations write to Items directly, bypassing
 * those overrides, then raise one notification on the context: AddRange an Add with the batch and
 * its start index, ReplaceAll a Reset. Each CollectionChanged is mirrored to the internal
 * JalveLorUiCollectionChanged event with typed item lists.
 */
namespace JalveLor.Robotics.UI
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Linq;

    /// <remarks>
    /// The below implementation is based on the following sources and advice:
    /// https://stackoverflow.com/questions/18331723/observablecollection-throws-this-type-of-collectionview-does-not-support-chang
    /// https://docs.microsoft.com/en-us/archive/msdn-magazine/2014/may/net-programming-asyncawait-and-the-wpf-synchronizationcontext
    /// One of the key design fundamentals here is to do all the UI update operations in a synchronous fashion, explicitly with the
    /// synchronization context, so that the UI will not receive recursive update calls nor simultaneous ones.
    /// </remarks>
    public sealed class JalveLorUiCollection<T> : ObservableCollection<T>
    {
        private static readonly NLog.ILogger _logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Initial items are stored before the handler below is attached, so construction raises no
        /// events and needs no context.
        /// </summary>
        public JalveLorUiCollection(IEnumerable<T> items = null)
        {
            if (items != null)
            {
                AddRangeInternal(items);
            }

            // Exceptions from internal listeners are logged and swallowed, so they cannot disturb
            // the UI notification.
            CollectionChanged += (_, args) =>
            {
                try
                {
                    // A Reset carries no item lists, so both arrive as null here.
                    var newItems = args.NewItems?.Cast<T>();
                    var oldItems = args.OldItems?.Cast<T>();
                    JalveLorUiCollectionChanged?.Invoke(new CollectionChangedEventArgs<T>
                    {
                        NewItems = newItems,
                        OldItems = oldItems
                    });
                }
                catch (Exception e)
                {
                    _logger.Error("Failed to call internal event JalveLorUiCollectionChanged based on CollectionChanged");
                    _logger.Error(e);
                }
            };
        }

        internal event System.Action<CollectionChangedEventArgs<T>> JalveLorUiCollectionChanged;

        public void AddRange(IEnumerable<T> newItems)
        {
            // The snapshot enumerates the input once, so the event lists exactly what was stored.
            // The start index is the prior count: adding 3 items to 5 gives index 5.
            var capturedItems = newItems.ToArray();
            var startIndex = Count;
            // Items change on the caller's thread; only the notification is sent to the context.
            AddRangeInternal(capturedItems);
            JalveLorSynchronizationContext.Send(_ =>
            {
                // This passes the snapshot as a list of items with its starting index, so listeners
                // see exactly the stored items.
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, (System.Collections.IList)capturedItems, startIndex));
            });
        }

        public void ReplaceAll(IEnumerable<T> list)
        {
            var newItems = list.ToList();
            // Both lists are copied before Items.Clear, which would otherwise empty the old list
            // as well.
            var oldItems = Items.ToList();

            // Clearing Items directly bypasses ClearItems, so no extra notification is raised.
            Items.Clear();
            AddRangeInternal(newItems);

            JalveLorSynchronizationContext.Send(_ =>
            {
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                // Internal listeners receive the Reset mirror with null lists first, then this
                // event with the full old and new lists.
                JalveLorUiCollectionChanged?.Invoke(new CollectionChangedEventArgs<T>
                {
                    NewItems = newItems,
                    OldItems = oldItems
                });
            });
        }

        /// <summary>
        /// Each override waits for the context to apply the change and raise its notification.
        /// </summary>
        protected override void ClearItems()
        {
            JalveLorSynchronizationContext.Send(_ => base.ClearItems());
        }

        protected override void RemoveItem(int index)
        {
            JalveLorSynchronizationContext.Send(_ => base.RemoveItem(index));
        }

        protected override void InsertItem(int index, T item)
        {
            JalveLorSynchronizationContext.Send(_ => base.InsertItem(index, item));
        }

        protected override void SetItem(int index, T item)
        {
            JalveLorSynchronizationContext.Send(_ => base.SetItem(index, item));
        }

        protected override void MoveItem(int oldIndex, int newIndex)
        {
            JalveLorSynchronizationContext.Send(_ => base.MoveItem(oldIndex, newIndex));
        }

        /// <summary>
        /// Raises nothing and bypasses the overrides, so callers must send a notification
        /// themselves.
        /// </summary>
        private void AddRangeInternal(IEnumerable<T> newItems)
        {
            foreach (var t in newItems)
            {
                Items.Add(t);
            }
        }
    }
}
