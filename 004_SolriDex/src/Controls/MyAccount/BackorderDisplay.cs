/*
 * Builds one backorder row as a grid of labels. The top line holds the item code, quantity and
 * extended price, the description sits below it, and the bottom holds the order number, order date
 * and an optional estimated-arrival line, with a rotated arrow image down the right edge. Most
 * labels read their text through bindings by property name from the inherited binding context, so
 * they show data only once a context is set. The Backorder property works apart from those
 * bindings: each time it is set to a line, its change handler uses the settings on the
 * OpenBackorderViewModel given to the constructor to show or hide the arrival label.
 */
using ApiModels;
using System;
using SolriDex.Helpers;
using Xamarin.Forms;

namespace SolriDex.Controls.MyAccount
{
    public class BackorderDisplay : Grid
    {
        /// <summary>
        /// Setting this runs the change handler on BackorderProperty; none of the bound labels read
        /// it.
        /// </summary>
        public OrdInfoLineViewModel Backorder
        {
            get { return (OrdInfoLineViewModel)GetValue(BackorderProperty); }
            set { SetValue(BackorderProperty, value); }
        }

        /// <summary>
        /// Kept so the static change handler can reach the arrival label, which is created hidden
        /// and shown only when the due date qualifies.
        /// </summary>
        Label EstArrivalDateLabel { get; set; }
        /// <summary>
        /// Supplies ShowPODueDate, POEstimateDaysToAdd and EstimatedArriveDateText to the change
        /// handler, which reads it without a null check, so the constructor argument must be
        /// non-null before Backorder is set.
        /// </summary>
        OpenBackorderViewModel Model { get; set; }

        public BackorderDisplay(OpenBackorderViewModel model)
        {
            Model = model;
            Style = StyleHelper.GetStyle("MyAccountTable");
            RowSpacing = 0;

            // Row 0 holds the code, quantity and price, row 1 is fixed at 20 units for a single
            // line of description, and row 2 holds the order details stack.
            RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition {  Height = GridLength.Auto },
                new RowDefinition {  Height = 20 },
                new RowDefinition { Height = GridLength.Auto }
            };

            // Star weights 40:20:25:15 split the width; on 400 units that gives 160, 80, 100 and
            // 60 before margins.
            ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition {  Width = new GridLength(40, GridUnitType.Star) },
                new ColumnDefinition {  Width = new GridLength(20, GridUnitType.Star) },
                new ColumnDefinition {  Width = new GridLength(25, GridUnitType.Star) },
                new ColumnDefinition {  Width = new GridLength(15, GridUnitType.Star) }
            };

            var partLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                FontSize = 12,
                Margin = new Thickness(10, 10, 0, 0)
            };
            partLabel.SetBinding(Label.TextProperty, "ItemCode");

            var descriptionLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                FontSize = 10,
                Margin = new Thickness(10, 0, 10, 10),
                LineBreakMode = LineBreakMode.MiddleTruncation,
                FontAttributes = FontAttributes.Italic
            };
            descriptionLabel.SetBinding(Label.TextProperty, "Description");

            Children.Add(partLabel, 0, 0);
            Children.Add(descriptionLabel, 0, 1);
            // The description spans the first three columns so it is not held to the code column's
            // width, and middle truncation keeps both ends of long text visible.
            SetColumnSpan(descriptionLabel, 3);

            var qtyLabel = new Label
            {
                FontSize = 12,
                VerticalOptions = LayoutOptions.End
            };
            qtyLabel.SetBinding(Label.TextProperty, "Qty", stringFormat: "{0}");
            Children.Add(qtyLabel, 1, 0);

            var priceLabel = new Label
            {
                FontSize = 12,
                VerticalOptions = LayoutOptions.End
            };
            priceLabel.SetBinding(Label.TextProperty, "ExtendedPrice", stringFormat: "{0:C}");
            Children.Add(priceLabel, 2, 0);

            var angle = new Image
            {
                Source = "angleDown.png",
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 20,
                Opacity = .5,
                Rotation = -90,
                Margin = new Thickness(0, 0, 10, 0)
            };

            Children.Add(angle, 3, 0);
            // Spanning all three rows centers the arrow against the whole entry rather than just
            // the top line.
            SetRowSpan(angle, 3);

            var orderNoLabel = new Label { FontSize = 10 };
            orderNoLabel.SetBinding(Label.TextProperty, "OrderNo", stringFormat: "Order: {0}");

            var dateLabel = new Label { FontSize = 10 };
            // MM/dd/yyyy is a custom pattern, so the order date reads month/day/year on every
            // device, while the arrival dates use the culture's short date form.
            dateLabel.SetBinding(Label.TextProperty, "OrdDate", stringFormat: "Date: {0:MM/dd/yyyy}");

            // Starts hidden, so an entry whose Backorder is never set shows no arrival line.
            var arriveLabel = new Label { FontSize = 10, IsVisible = false };
            EstArrivalDateLabel = arriveLabel;

            var labelStack = new StackLayout
            {
                Padding = new Thickness(10, 0, 10, 10),
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    orderNoLabel,
                    dateLabel,
                    EstArrivalDateLabel
                }
            };

            Children.Add(labelStack, 0, 2);
            SetColumnSpan(labelStack, 3);
            
        }

        /// <summary>
        /// Returns the due date alone, or a range ending daysToAdd days later; a due date of March
        /// 1 with 5 days gives March 1 - March 6 in short-date form.
        /// </summary>
        string GetDateDisplay(OrdInfoLineViewModel backorder, int daysToAdd)
        {
            // The start and end dates are both formatted from the stored value as is.
            string dateString = backorder.POLineDateDue.ToShortDateString();
            // Zero or negative day counts give a single date instead of a range.
            if (daysToAdd > 0)
            {
                dateString += " - " + backorder.POLineDateDue.AddDays(daysToAdd).ToShortDateString();
            }

            return dateString;
        }

        public static readonly BindableProperty BackorderProperty = BindableProperty.Create("Backorder",
            typeof(OrdInfoLineViewModel),
            typeof(BackorderDisplay),
            null,
            propertyChanged: (b, o, n) =>
            {
                var self = b as BackorderDisplay;
                if (self != null)
                {
                    // A null value fails this pattern, so clearing Backorder leaves the arrival
                    // label as it was.
                    if (n is OrdInfoLineViewModel backorder)
                    {
                        // A due date in year 2000 or earlier, such as DateTime.MinValue, counts as
                        // no date and hides the label even when the setting is on.
                        if (self.Model.ShowPODueDate && backorder.POLineDateDue.Year > 2000)
                        {
                            self.EstArrivalDateLabel.IsVisible = true;
                            // The text is the model's lead-in text, a space, then the date or date
                            // range.
                            self.EstArrivalDateLabel.Text = string.Format("{0} {1}", self.Model.EstimatedArriveDateText, self.GetDateDisplay(backorder, self.Model.POEstimateDaysToAdd));
                        }
                        else
                        {
                            // Hidden explicitly so a reused row does not keep an earlier line's
                            // arrival text visible.
                            self.EstArrivalDateLabel.IsVisible = false;
                        }
                    }
                }
            });
    }
}
