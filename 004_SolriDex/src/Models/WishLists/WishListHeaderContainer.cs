/*
 * Wraps a wish list header for binding. Its name is copied into a bindable property whose change
 * callback writes edits back into the header, and sync flags sit alongside.
 */
using ApiModels;
using Xamarin.Forms;

namespace SolriDex.Models.WishLists
{
    public class WishListHeaderContainer : BindableObject, ISyncable
    {
        public WishListHeaderContainer(WishListHeader header, bool synced, bool outOfSync)
        {
            // Header must be set before BindableName, because the name's change callback writes
            // into Header.Name; header itself must not be null.
            Header = header;
            BindableName = header.Name;
            IsSynced = synced;
            IsOutOfSync = outOfSync;
        }

        public static readonly BindableProperty HeaderProperty = BindableProperty.Create("Header", typeof(WishListHeader), typeof(WishListItemContainer), null, BindingMode.OneWay);
        public WishListHeader Header
        {
            get { return (WishListHeader)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        /// <summary>
        /// On change, pushes the new name into the wrapped header so bound edits reach the model.
        /// </summary>
        public static readonly BindableProperty BindableNameProperty = BindableProperty.Create("BindableName", typeof(string), typeof(WishListItemContainer), "", BindingMode.OneWay, null, (b, o, n) => { var instance = b as WishListHeaderContainer; if (instance != null) { instance.Header.Name = (string)n; } });
        public string BindableName
        {
            get { return (string)GetValue(BindableNameProperty); }
            set { SetValue(BindableNameProperty, value); }
        }

        /// <summary>
        /// Plain properties that raise no change notification.
        /// </summary>
        public bool IsSynced { get; set; }
        public bool IsOutOfSync { get; set; }
    }
}
