/*
 * Popup form for adding a Wish List item that is not in the online inventory, collecting a part
 * number, a quantity and an optional description. The constructor builds a header with Add and
 * Cancel commands, a scrolling form and an info footer. It also wires the Return key of each entry
 * to the same submit path as the Add button. OnCompleted checks the part number and quantity
 * entries and, only if they pass, raises AddItem with the entered values. The popup does not close
 * itself on submit, so any closing after AddItem is raised happens elsewhere.
 */
using System;
using System.Collections.Generic;
using Acr.UserDialogs;
using SolriDex.Controls;
using SolriDex.Controls.Interface;
using SolriDex.Helpers;
using Xamarin.Forms;

namespace SolriDex.Views.WishLists
{
    public class WishListAddNonStockItemPopupView : Popup.PopupViewBase
    {
        /// <summary>
        /// Raised with the part number, parsed quantity and description after validation passes.
        /// </summary>
        public EventHandler<WishListNonStockItemSelectEventArgs> AddItem { get; set; }
        ValidationBorderedEntry PartNumberEntry { get; set; }
        ValidationBorderedEntry QtyEntry { get; set; }
        ValidationBorderedEntry DescriptionEntry { get; set; }

        public WishListAddNonStockItemPopupView()
        {
            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.FillAndExpand;
            BackgroundColor = StyleHelper.GetDefaultColor("White");

            Label partLabel = new Label()
            {
                Text = "Part Number",
                FontAttributes = FontAttributes.Bold
            };
            // The label is attached so the entry can tie its validation message to the visible
            // caption.
            PartNumberEntry = new ValidationBorderedEntry()
            {
                Placeholder = "Part Number",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ValidationText = "Part number is required",
                Label = partLabel,
                SelectOnFocus = true
            };
            Label qtyLabel = new Label()
            {
                Text = "Quantity",
                FontAttributes = FontAttributes.Bold
            };
            // The quantity must parse as an integer greater than zero: "3" passes, while "0", "-2"
            // and "2.5" fail. It starts at "1" so a default quantity is already valid.
            QtyEntry = new ValidationBorderedEntry()
            {
                CustomValidation = value => int.TryParse(value.ToString(), out var intVal) && intVal > 0,
                Keyboard = Keyboard.Numeric,
                Placeholder = "Quantity",
                ValidationText = "Valid Qty number is required",
                Text = "1",
                SelectOnFocus = true,
                Label = qtyLabel
            };
            // The description has no validation text and is left out of the required check in
            // OnCompleted, so it may be empty.
            DescriptionEntry = new ValidationBorderedEntry()
            {
                Placeholder = "Description",
            };

            StackLayout layout = new StackLayout();
            Content = layout;

            // The Add button and the Cancel button of the header run OnCompleted and OnCanceled
            // respectively.
            layout.Children.Add(PopupHelper.GetPopupHeader("Add Item",
                new Command(OnCompleted), new Command(OnCanceled), "Add", "Cancel"));

            layout.Children.Add(new CustomScrollView()
            {
                Content = new StackLayout()
                {
                    Children =
                    {
                        partLabel,
                        PartNumberEntry,
                        qtyLabel,
                        QtyEntry,
                        new Label()
                        {
                            Text = "Description",
                            FontAttributes = FontAttributes.Bold
                        },
                        DescriptionEntry
                    }
                },
                Margin = new Thickness(20),
                VerticalOptions = LayoutOptions.FillAndExpand
            });
            StackLayout footerContainer = new StackLayout() { Padding = new Thickness(20, 15), Spacing = 0, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.End, Style = StyleHelper.GetStyle("BackgroundInfo") };
            footerContainer.Children.Add(new Label()
            {
                Text = "Using this, you can add items to your Wish List that don't exist in the online inventory.",
                VerticalOptions = LayoutOptions.End,
                TextColor = StyleHelper.GetDefaultColor("TextInfo"),
                HorizontalTextAlignment = TextAlignment.Center
            });
            layout.Children.Add(footerContainer);

            //Navigation hack
            ValidationBorderedEntry[] enters = new[] { PartNumberEntry, QtyEntry, DescriptionEntry };
            // Pressing Return in any of the three entries, including the optional description,
            // submits the whole form instead of moving to the next field.
            foreach (var entry in enters)
            {
                entry.Completed += Entry_Completed;
            }
        }

        public override void OnAppearingAction()
        {
            // The part number entry is the first required field, so it gets the focus each time
            // the popup appears.
            PartNumberEntry.Focus();
        }

        void Entry_Completed(object sender, EventArgs e)
        {
            OnCompleted();
        }
        void OnCompleted()
        {
            // Only the part number and quantity entries are checked. On failure Item2 is the entry
            // whose ValidationText is shown, and nothing is raised.
            var validate = ValidationHelper.CheckRequiredInputs(new List<ValidationBorderedEntry>() { PartNumberEntry, QtyEntry });
            if (!validate.Item1)
            {
                MessageHelper.ShortToast(validate.Item2.ValidationText);
                return;
            }
            // Convert.ToInt32 relies on the quantity check above having already accepted the text
            // as a positive integer.
            AddItem?.Invoke(this, new WishListNonStockItemSelectEventArgs(
                PartNumberEntry.Text, Convert.ToInt32(QtyEntry.Text), DescriptionEntry.Text));
        }
    }
    /// <summary>
    /// Payload for AddItem. It holds the raw part number and description text and the quantity
    /// already converted to an int.
    /// </summary>
    public class WishListNonStockItemSelectEventArgs : EventArgs
    {
        public WishListNonStockItemSelectEventArgs(string partNumer, int qty, string desc)
        {
            PartNumber = partNumer;
            Qty = qty;
            Description = desc;
        }

        public string PartNumber { get; set; }
        public int Qty { get; set; }
        public string Description { get; set; }
    }
}
