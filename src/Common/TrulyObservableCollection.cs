/*
 * Re-raises PropertyChanged from any item it holds as a Replace change of the collection at that
 * item's index, so views bound to the collection refresh when an item changes. The overrides
 * attach the handler as items arrive and detach it as they are swapped out, removed or cleared.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace TS.Common
{
    /// <summary>
    /// An ObservableCollection that also reports a change when one of its items raises PropertyChanged.
    /// </summary>
    public class TrulyObservableCollection<T> : ObservableCollection<T> where T : INotifyPropertyChanged
    {
        protected override void InsertItem(int index, T item)
        {
            // Subscribing before base.InsertItem means a null item throws here and leaves the
            // collection unchanged. An item added twice gets two handlers and raises two changes.
            item.PropertyChanged += Item_PropertyChanged;
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, T item)
        {
            this[index].PropertyChanged -= Item_PropertyChanged;
            item.PropertyChanged += Item_PropertyChanged;
            base.SetItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            this[index].PropertyChanged -= Item_PropertyChanged;
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (T item in this)
            {
                item.PropertyChanged -= Item_PropertyChanged;
            }
            base.ClearItems();
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // IndexOf gives the first equal element, so when an item appears twice the event
            // reports the first position.
            int index = IndexOf((T)sender);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, sender, sender, index));
        }
    }
}
