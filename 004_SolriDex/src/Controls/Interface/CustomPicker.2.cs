using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using SolriDex.Models;

namespace SolriDex.Controls.Interface
{
    /// <summary>
    /// Lists Items as text and maps the chosen row back to a T. Rows come from ToString when
    /// DisplayPropertyName is ".", from a property read by reflection, or from a full-object
    /// modifier.
    /// </summary>
    public class CustomPicker<T> : CustomPicker
    {
        public event CusomPickerSelectedIndexChanged SelectedIndexChanged;

        /// <summary>
        /// Receives the inner picker as source and the resolved item, or default(T) when the
        /// selection is cleared.
        /// </summary>
        public delegate void CusomPickerSelectedIndexChanged(object source, T selectedItem);

        public readonly BindableProperty ItemsProperty = BindableProperty.Create(nameof(Items), typeof(IEnumerable<T>), typeof(CustomPicker<T>), null,
            propertyChanged: (b, o, n) =>
            {
                if (b is CustomPicker<T> sender)
                {
                    sender.UpdateItems();
                }
            });

        /// <summary>
        /// Collection of objects.
        /// </summary>
        public IEnumerable<T> Items
        {
            get => (IEnumerable<T>)GetValue(ItemsProperty);
            set => SetValue(ItemsProperty, value);
        }

        /// <summary>
        /// "." means each item itself is shown through ToString rather than one of its properties.
        /// </summary>
        public readonly BindableProperty PropertyNameProperty = BindableProperty.Create(nameof(DisplayPropertyName), typeof(string), typeof(CustomPicker<T>), ".",
            propertyChanged: (b, o, n) =>
            {
                if (b is CustomPicker<T> sender)
                {
                    sender.UpdateItems();
                }
            });

        /// <summary>
        /// Property name of the Type T Object to display in the picker list.
        /// </summary>
        public string DisplayPropertyName
        {
            get => (string)GetValue(PropertyNameProperty);
            set => SetValue(PropertyNameProperty, value);
        }

        /// <summary>
        /// TextModifier for how to display the picker options.
        /// </summary>
        private Func<string, string> DisplayTextModifier { get; set; } = (input) => input?.Trim();

        /// <summary>
        /// TextModifier for how to display the label.
        /// </summary>
        private Func<string, string> LabelDisplayTextModifier { get; set; } = (input) => input?.Trim();

        /// <summary>
        /// TextModifier for how to display the label & picker items.  To display full object text in picker list.
        /// </summary>
        private Func<T, string> FullObjectDisplayTextModifier { get; set; } = null;

        /// <summary>
        /// TextModifier for how to display the label & picker items in the label.
        /// </summary>
        private Func<T, string> LabelFullObjectDisplayTextModifier { get; set; } = null;

        /// <summary>
        /// The Type T of the object to select.  Selecting an object will set SelectedIndex as well.
        /// </summary>
        public T SelectedItem
        {
            get { return GetSelectedItem(); }
            set
            {
                // With no items assigned, a set is ignored, including a set to null.
                if (Items != null && Items.Count() > 0)
                {
                    if (value == null)
                    {
                        this._Picker.SelectedIndex = -1;
                        return;
                    }

                    List<T> temp = this.Items.ToList();
                    // Matching is by label text, not by reference. When several items share the
                    // same text, the first one wins.
                    this._Picker.SelectedIndex = temp.IndexOf(temp.Find(i => GetDisplayVal(i) == GetDisplayVal(value)));
                }
            }
        }

        #region Constructor

        /// <summary>
        /// This contstructor allows modification, for example: to pass a value if the modifier is not applied:
        /// (str) => str == null ? "Other" : str
        /// </summary>
        public CustomPicker(Func<T, string> fullObjectDisplayTextModifier = null, Func<T, string> labelFullObjectDisplayTextModifier = null)
        {
            // Null arguments keep the null defaults, so the ToString and reflection paths stay in
            // use.
            if (fullObjectDisplayTextModifier != null) { this.FullObjectDisplayTextModifier = fullObjectDisplayTextModifier; }
            if (labelFullObjectDisplayTextModifier != null) { this.LabelFullObjectDisplayTextModifier = labelFullObjectDisplayTextModifier; }
            //Add an event handler to deal with the selected index changing.
            this._Picker.SelectedIndexChanged += _Picker_SelectedIndexChanged;
        }
        #endregion

        #region Internal Functionality

        /// <summary>
        /// Update the picker items and the text in the label.
        /// </summary>
        private void UpdateItems()
        {
            // Null or empty Items leave the previous ItemsSource unchanged.
            if (Items != null && Items.Count() > 0 && !DisplayPropertyName.IsNullOrEmpty())
            {
                try
                {
                    //Check if the object is just a string, if so, just give the items.ToString, else assume it is an object and get
                    ////the value fom the corresponding property name.
                    if(DisplayPropertyName == "." && this.FullObjectDisplayTextModifier == null)
                    {
                        this._Picker.ItemsSource = Items.Select(i => this.DisplayTextModifier(i.ToString())).ToList();
                    }
                    else if (this.FullObjectDisplayTextModifier != null)
                    {
                        this._Picker.ItemsSource = Items.Select(i => this.FullObjectDisplayTextModifier(i)).ToList();
                    }
                    else
                    {
                        // A missing property gives a null row. A property whose value is null
                        // throws, which is logged, and the previous items are kept.
                        this._Picker.ItemsSource = Items.Select(i => this.DisplayTextModifier(i.GetType().GetProperty(DisplayPropertyName)?.GetValue(i, null).ToString())).ToList();
                    }
                }
                catch(Exception ex) { ex.Log("CustomPicker", "UpdateItems", ""); }
            }
        }

        /// <summary>
        /// Handler to figure out what object is currently selected.
        /// </summary>
        void _Picker_SelectedIndexChanged(object sender, EventArgs e)
        {
            T selectedItem = default(T);
            // An index of -1 means cleared: the placeholder label shows again and listeners get
            // default(T).
            if (this._Picker.SelectedIndex >= 0)
            {
                try
                {
                    if(DisplayPropertyName == "." && this.FullObjectDisplayTextModifier == null)
                    {
                        // Rows were built one per item in order, so the index maps directly into
                        // Items.
                        selectedItem = Items.ToList()[_Picker.SelectedIndex];
                    }
                    else
                    {
                        // Otherwise the item is found by its list text, so the first item with
                        // matching text is returned.
                        selectedItem = Items.ToList().Find(i => GetPickerOptionDisplayVal(i) == _Picker.SelectedItem.ToString());
                    }
                    this._Label.IsVisible = false;
                }
                catch(Exception ex) { ex.Log("CustomPicker", "_Picker_SelectedIndexChanged", ""); }
            }
            else
            {
                this._Label.IsVisible = true;
            }
            SelectedIndexChanged?.Invoke(sender, selectedItem);
        }

        /// <summary>
        /// Resolves the item the same way as the change handler, without touching the label or
        /// raising the event.
        /// </summary>
        private T GetSelectedItem()
        {
            T selectedItem = default(T);
            if (this._Picker.SelectedIndex >= 0)
            {
                try
                {
                    if (DisplayPropertyName == "." && this.FullObjectDisplayTextModifier == null)
                    {
                        selectedItem = Items.ToList()[_Picker.SelectedIndex];
                    }
                    else
                    {
                        selectedItem = Items.ToList().Find(i => GetPickerOptionDisplayVal(i) == _Picker.SelectedItem.ToString());
                    }
                }
                catch(Exception ex) { ex.Log("CustomPicker", "GetSelectedItem", ""); }
            }
            return selectedItem;
        }

        /// <summary>
        /// Must produce the same text UpdateItems put in the list, or the lookup by picker text
        /// finds nothing.
        /// </summary>
        private string GetPickerOptionDisplayVal(T obj)
        {
            if(obj == null) { return string.Empty; }
            if(FullObjectDisplayTextModifier != null) { return FullObjectDisplayTextModifier(obj); }
            return DisplayTextModifier(obj.GetType().GetProperty(this.DisplayPropertyName).GetValue(obj, null).ToString());
        }

        /// <summary>
        /// Uses the label modifiers, which can differ from the list text. It is used only for
        /// matching in the SelectedItem setter.
        /// </summary>
        private string GetDisplayVal(T obj)
        {
            if (obj == null) { return string.Empty; }
            if (LabelFullObjectDisplayTextModifier != null) { return LabelFullObjectDisplayTextModifier(obj); }
            if (this.DisplayPropertyName == ".") { return LabelDisplayTextModifier(obj.ToString()); }
            return LabelDisplayTextModifier(obj.GetType().GetProperty(this.DisplayPropertyName).GetValue(obj, null).ToString());
        }
        #endregion
    }
}
