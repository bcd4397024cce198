/*
 * Builds a picker control by stacking an outline box, an inset interior box, a borderless picker,
 * a placeholder label and an icon in a two-column grid. Bindable properties pass colours, border
 * width, corner radius and enabled state down to those children. The generic subclass turns a
 * collection of objects into display strings for the picker, using ToString, a property named by
 * DisplayPropertyName and read by reflection, or a caller-supplied function. It maps the picker's
 * selection back to the matching object. Changing Items or DisplayPropertyName rebuilds the list,
 * and each selection change raises an event with the resolved object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using SolriDex.Models;
using SolriDex.Helpers;
using SolriDex.Pages;
using iOSSpecific = Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace SolriDex.Controls.Interface
{
    public class CustomPicker : Grid
    {
        #region Properties

        /// <summary>
        /// Defaults to 5 on iOS and 0 elsewhere. The boxes are not bound to this property, so the
        /// callback copies each change into both of them, and the constructor copies the default,
        /// which raises no change.
        /// </summary>
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create("CornerRadius", typeof(double), typeof(CustomPicker), (Device.RuntimePlatform == "iOS" ? 5.0 : 0.0),
            propertyChanged: (b, o, n) =>
            {
                if (b is CustomPicker sender && n is double value) { sender.OutlineBox.CornerRadius = value; sender.InteriorBox.CornerRadius = value; }
            });

        public static readonly BindableProperty OutlineColorProperty = BindableProperty.Create(nameof(OutlineColor), typeof(Color), typeof(CustomPicker), StyleHelper.GetDefaultColor("MediumGray"));

        public Color OutlineColor
        {
            get => (Color)GetValue(OutlineColorProperty);
            set => SetValue(OutlineColorProperty, value);
        }

        public static readonly BindableProperty InternalColorProperty = BindableProperty.Create(nameof(InternalColor), typeof(Color), typeof(CustomPicker), StyleHelper.GetDefaultColor("White"));

        public Color InternalColor
        {
            get => (Color)GetValue(InternalColorProperty);
            set => SetValue(InternalColorProperty, value);
        }

        public static readonly BindableProperty BorderThicknessProperty = BindableProperty.Create(nameof(BorderThickness), typeof(double), typeof(CustomPicker), 1.0);

        public double BorderThickness
        {
            get => (double)GetValue(BorderThicknessProperty);
            set => SetValue(BorderThicknessProperty, value);
        }

        public static readonly BindableProperty ImageIconSourceProperty = BindableProperty.Create(nameof(ImageIconSource), typeof(string), typeof(CustomPicker), "angleDown.png");

        public string ImageIconSource
        {
            get => (string)GetValue(ImageIconSourceProperty);
            set => SetValue(ImageIconSourceProperty, value);
        }

        /// <summary>
        /// The callback does nothing; the label reads Placeholder only once, in the constructor.
        /// </summary>
        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(CustomPicker), "Select",
            propertyChanged: (b, o, n) => { });

        public string Placeholder
        {
            get => (string)GetValue(PlaceholderProperty);
            set => SetValue(PlaceholderProperty, value);
        }

        /// <summary>
        /// A false value disables the inner picker and drops the whole control to half opacity. The
        /// default of true raises no change, so the picker keeps its own enabled default until this
        /// is set.
        /// </summary>
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(CustomPicker), true,
            propertyChanged: (b, o, n) =>
            {
                if (b is CustomPicker sender)
                {
                    bool value = (bool)n;
                    sender._Picker.IsEnabled = value;
                    sender.Opacity = (value ? 1 : 0.5);
                }
            });

        public bool IsEnabled
        {
            get => (bool)GetValue(IsEnabledProperty);
            set => SetValue(IsEnabledProperty, value);
        }
      

        public double CornerRadius
        {
            get => (double)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        protected Picker _Picker { get; set; }
      
        protected Label _Label { get; set; }

        /// <summary>
        /// Reads and writes the inner picker directly; -1 means nothing is selected.
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                return _Picker.SelectedIndex;
            }
            set
            {
                _Picker.SelectedIndex = value;
            }
        }

        private RoundableBoxView OutlineBox { get; set; }

        private RoundableBoxView InteriorBox { get; set; }

        #endregion

        #region Constructor
        public CustomPicker()
        {
            //Initialize all of the different controls.
            _Picker = new BorderlessPicker()
            {
                BindingContext = this,
                Margin = new Thickness(10, 0, 20, 0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // On iOS the picker reports a new selection only when the user finishes, not while the
            // wheel scrolls.
            iOSSpecific.Picker.SetUpdateMode(_Picker.On<iOS>(), iOSSpecific.UpdateMode.WhenFinished);
            // The picker's binding context is this control, so the path resolves to this control's
            // HeightRequest, which is 40 on iOS and 47 elsewhere.
            _Picker.SetBinding(HeightRequestProperty, "HeightRequest");
            // The child bindings below name this control as their source, so they resolve its own
            // properties while its binding context stays inherited from the page.

            this.ColumnDefinitions = new ColumnDefinitionCollection() {
                new ColumnDefinition() { Width = GridLength.Star },
                new ColumnDefinition() { Width = GridLength.Auto }
            };

            this.RowDefinitions = new RowDefinitionCollection() {
                new RowDefinition() { Height = GridLength.Star },
            };

            // Set after the binding so the picker picks up the platform height straight away.
            this.HeightRequest = Device.RuntimePlatform == "iOS" ? 40 : 47;

            OutlineBox = new RoundableBoxView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                CornerRadius = this.CornerRadius
            };
            // The outline box fills the cell and is drawn first, so everything added after it sits
            // on top.
            this.Children.Add(OutlineBox, 0, 0);
            OutlineBox.SetBinding(RoundableBoxView.BackgroundColorProperty, new Binding("OutlineColor", source: this));

            InteriorBox = new RoundableBoxView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                CornerRadius = this.CornerRadius
            };
            this.Children.Add(InteriorBox, 0, 0);
            // The interior box covers the outline box, and its margin is bound to BorderThickness,
            // which leaves a ring of OutlineColor showing. For example, a thickness of 1 insets
            // the interior by 1 on every side, giving a 1-unit border.
            InteriorBox.SetBinding(RoundableBoxView.BackgroundColorProperty, new Binding("InternalColor", source: this));
            InteriorBox.SetBinding(RoundableBoxView.MarginProperty, new Binding("BorderThickness", source: this));

            // Both boxes span both columns, so the background also runs behind the icon column.
            SetColumnSpan(OutlineBox, 2);
            SetColumnSpan(InteriorBox, 2);
            
            //Add the Picker.
            this.Children.Add(_Picker, 0, 0);
            // The picker spans both columns, so a tap on the icon area still opens it.
            Grid.SetColumnSpan(_Picker, 2);

            //Add the Label.
            _Label = new Label() { VerticalOptions = LayoutOptions.Center, Margin = new Thickness(5, 0), LineBreakMode = LineBreakMode.TailTruncation, InputTransparent = true };
            // Copied once rather than bound, so the label keeps the Placeholder value current at
            // construction.
            _Label.Text = this.Placeholder;
            // Added after the picker so it draws over it; InputTransparent lets taps pass through
            // to the picker.
            this.Children.Add(_Label, 0, 0);
            // The label shows only while nothing is selected, so it hides once the user picks a
            // value and shows again when the index is cleared to -1.
            _Picker.SelectedIndexChanged += (s, e) => _Label.IsVisible = _Picker.SelectedIndex == -1;

            //Add the ImageIcon.
            var imageIcon = new Image() { VerticalOptions = LayoutOptions.Center, HeightRequest = 15, WidthRequest = 15, Margin = new Thickness(5, 0), InputTransparent = true };
            // The icon goes in the Auto-width column, which sizes to its 15-unit width plus
            // margin.
            this.Children.Add(imageIcon, 1, 0);
            imageIcon.SetBinding(Image.SourceProperty, new Binding("ImageIconSource", source: this));
        }
        #endregion
    }

    public class CustomPicker<T> : CustomPicker
    {
        /// <summary>
        /// Raised after every change of the inner picker's index, with the resolved object or
        /// default(T).
        /// </summary>
        public event CusomPickerSelectedIndexChanged SelectedIndexChanged;

        public delegate void CusomPickerSelectedIndexChanged(object source, T selectedItem);

        /// <summary>
        /// Setting a new collection rebuilds the picker's strings. Changes inside an existing
        /// collection raise no change here.
        /// </summary>
        public static readonly BindableProperty ItemsProperty = BindableProperty.Create(nameof(Items), typeof(IEnumerable<T>), typeof(CustomPicker<T>), null,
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
        /// The default "." means each item's own ToString is shown rather than a property value.
        /// </summary>
        public static readonly BindableProperty PropertyNameProperty = BindableProperty.Create(nameof(DisplayPropertyName), typeof(string), typeof(CustomPicker<T>), ".",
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
            // Does nothing while Items is null or empty. A null value clears the selection.
            // Otherwise it selects the first item whose label text matches the value's label text.
            // For example, with Items "a " and "b" and the default "." name, trimming makes "b"
            // match index 1. If nothing matches, Find returns default and IndexOf normally yields
            // -1, which clears the selection.
            set
            {
                if (Items != null && Items.Count() > 0)
                {
                    if (value == null)
                    {
                        this._Picker.SelectedIndex = -1;
                        return;
                    }

                    List<T> temp = this.Items.ToList();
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
            // The base constructor has already run and subscribed its label handler, so that
            // handler runs before this one on each index change.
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
            // Skips the rebuild when there are no items or no property name, which leaves the
            // previous ItemsSource in place. Branches are checked in order: plain ToString for "."
            // without a full-object modifier, then the full-object modifier whenever one is given,
            // even if a name is set, and otherwise the named property.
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
                        // If the property is missing, the null-conditional returns null for that
                        // item, and the default modifier passes null through. If the property
                        // exists but its value is null, ToString throws; the catch logs it and the
                        // picker keeps its old items.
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
            // An index of -1 means cleared: listeners get default(T). The base control's own
            // handler, which runs first, shows or hides the placeholder label.
            if (this._Picker.SelectedIndex >= 0)
            {
                try
                {
                    // In the "." case the picker index maps straight onto the item list, because
                    // UpdateItems kept the same order.
                    if(DisplayPropertyName == "." && this.FullObjectDisplayTextModifier == null)
                    {
                        selectedItem = Items.ToList()[_Picker.SelectedIndex];
                    }
                    else
                    {
                        // In the other cases the item is found by comparing each item's option
                        // text with the selected string. If two items produce the same text, the
                        // first of them is returned. Any exception is logged and default(T) is
                        // reported.
                        selectedItem = Items.ToList().Find(i => GetPickerOptionDisplayVal(i) == _Picker.SelectedItem.ToString());
                    }
                }
                catch(Exception ex) { ex.Log("CustomPicker", "_Picker_SelectedIndexChanged", ""); }
            }
            SelectedIndexChanged?.Invoke(sender, selectedItem);
        }

        /// <summary>
        /// Resolves the current selection the same way as the index-changed handler, but without
        /// raising the event. It is used by the SelectedItem getter.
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
        /// Recreates the option text that UpdateItems built for the full-object and named-property
        /// cases, so selected strings can be matched back to items. Unlike UpdateItems, a missing
        /// property throws here; the callers catch and log it.
        /// </summary>
        private string GetPickerOptionDisplayVal(T obj)
        {
            if(obj == null) { return string.Empty; }
            if(FullObjectDisplayTextModifier != null) { return FullObjectDisplayTextModifier(obj); }
            return DisplayTextModifier(obj.GetType().GetProperty(this.DisplayPropertyName).GetValue(obj, null).ToString());
        }

        /// <summary>
        /// Builds label-side text using the label modifiers. It is used only by the SelectedItem
        /// setter, which applies it to both sides of the comparison, so the result is consistent
        /// even where it differs from the picker's option text.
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
