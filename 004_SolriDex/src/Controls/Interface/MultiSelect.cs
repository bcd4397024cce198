/*
 * Shows a card-wrapped list of checkable rows and reports which rows are picked. Each
 * SelectListItem carries display text, a value and a two-way bindable Selected flag, and the row
 * template binds a checkbox and the row background to that flag. Tapping a row toggles its flag,
 * so GetSelected, GetSelectedValues and IsValid read the current choices straight from the items.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SolriDex.Converters.ItemTemplates;
using SolriDex.Helpers;
using Xamarin.Forms;

namespace SolriDex.Controls.Interface
{
    public class SelectListItem<S> : BindableObject
    {
        public string Display { get; set; }
        public S Value { get; set; }

        public bool Selected
        {
            get { return (bool)GetValue(SelectedProperty); }
            set { SetValue(SelectedProperty, value); }
        }

        /// <summary>
        /// Two-way by default so the row checkbox binding can write the flag back as well as read
        /// it.
        /// </summary>
        public static readonly BindableProperty SelectedProperty = BindableProperty.Create(nameof(Selected), typeof(bool), typeof(SelectListItem<S>), false, BindingMode.TwoWay);
    }

    public class MultiSelect<T> : ContentView, IValidationInput
    {
        /// <summary>
        /// A plain delegate property rather than an event; it is invoked on each row tap, before
        /// that row's Selected flag flips.
        /// </summary>
        public EventHandler<SelectedItemChangedEventArgs> ItemSelected { get; set; }

        public static readonly BindableProperty LabelProperty = BindableProperty.Create(
        propertyName: nameof(Label),
        returnType: typeof(Label),
        declaringType: typeof(MultiSelect<T>),
        defaultValue: null,
        defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty ValidationTextProperty = BindableProperty.Create(
        propertyName: nameof(ValidationText),
        returnType: typeof(string),
        declaringType: typeof(MultiSelect<T>),
        defaultValue: null,
        defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty CustomValidationProperty = BindableProperty.Create(
        propertyName: nameof(CustomValidation),
        returnType: typeof(Func<object, bool>),
        declaringType: typeof(MultiSelect<T>),
        defaultValue: null,
        defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty SelectListItemsProperty = BindableProperty.Create(
        propertyName: nameof(SelectListItems),
        returnType: typeof(List<SelectListItem<T>>),
        declaringType: typeof(MultiSelect<T>),
        defaultValue: null,
        defaultBindingMode: BindingMode.TwoWay);

        private ListView SelectList { get; set; }
        public List<SelectListItem<T>> SelectListItems
        {
            get { return (List<SelectListItem<T>>)GetValue(SelectListItemsProperty); }
            set { SetValue(SelectListItemsProperty, value); }
        }

        public Label Label
        {
            get { return (Label)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        public string ValidationText
        {
            get { return (string)GetValue(ValidationTextProperty); }
            set { SetValue(ValidationTextProperty, value); }
        }

        public Func<object, bool> CustomValidation
        {
            get { return (Func<object, bool>)GetValue(CustomValidationProperty); }
            set { SetValue(CustomValidationProperty, value); }
        }

        public MultiSelect(IEnumerable<SelectListItem<T>> items)
        {
            // ToList copies the given sequence, so later changes to the caller's collection are
            // not seen; the ListView gets this same list instance once, so assigning
            // SelectListItems afterwards changes what GetSelected reads but not what is shown.
            SelectListItems = items.ToList();
            SelectList = new ListView
            {
                ItemsSource = SelectListItems,
                ItemTemplate = new DataTemplate(() =>
                {
                    Checkbox toggled = new Checkbox(true);
                    toggled.SetBinding(Checkbox.IsToggledProperty, "Selected");
                    Label title = new Label();
                    title.SetBinding(Label.TextProperty, "Display");
                    ContentView content = new ContentView
                    {
                        Padding = new Thickness(10),
                        Content = new StackLayout
                        {
                            Children = { toggled, title },
                            Spacing = 10,
                            Orientation = StackOrientation.Horizontal
                        }
                    };
                    // The background follows Selected through the converter, which chooses between
                    // the default white and light gray colors, so a toggled row changes shade
                    // along with its checkbox.
                    content.SetBinding(BackgroundColorProperty, "Selected", converter: new BoolToColorConverter(StyleHelper.GetDefaultColor(nameof(Color.White)), StyleHelper.GetDefaultColor(nameof(Color.LightGray))));
                    return new ViewCell { View = content };
                })
            };
            SelectList.ItemSelected += SelectList_ItemSelected;
            Content = new CardView
            {
                Content = SelectList
            };
        }

        public IEnumerable<SelectListItem<T>> GetSelected()
        {
            // A deferred LINQ query that re-reads each item's Selected flag every time it is
            // enumerated.
            return SelectListItems.Where(i => i.Selected);
        }

        public IEnumerable<T> GetSelectedValues()
        {
            return GetSelected().Select(i => i.Value);
        }

        private void SelectList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the ListView selection lets the same row be tapped again to toggle it back;
            // this assignment raises ItemSelected again with a null item, which the type test
            // below ignores.
            SelectList.SelectedItem = null;
            if (e.SelectedItem is SelectListItem<T> item)
            {
                ItemSelected?.Invoke(this, e);
                item.Selected = !item.Selected;
            }
        }
        public bool IsValid()
        {
            if (CustomValidation != null)
            {
                // The custom rule receives the selected SelectListItem objects, not their values,
                // and its result replaces the default check.
                return CustomValidation.Invoke(GetSelected());
            }
            // Default rule: valid when at least one row is selected, e.g. two checked rows give
            // Count 2 and true.
            return GetSelected().Count() > 0;
        }

        public void FocusInput()
        {
            Focus();
        }
    }
}
