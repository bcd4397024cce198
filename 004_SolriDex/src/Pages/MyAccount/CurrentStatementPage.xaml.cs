/*
 * Builds the current-statement screen. The constructor loads the XAML and starts an async load,
 * which fetches the statement, fills the address and amount labels, and adds payment and invoice
 * rows to two grids in code. Each data row is followed by a one-unit-high separator row, so item n
 * lands in grid row 2n-1 and its separator in row 2n. These methods never fill row 0. Tapping an
 * invoice row pushes a detail page for that invoice number. The main layout is shown only when the
 * fetch succeeds, and the loader is hidden in both cases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolriDex.Controls;
using SolriDex.Helpers;
using SolriDex.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolriDex.Pages.MyAccount
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CurrentStatementPage : FirebaseContentPage
    {
        public CurrentStatementPage()
        {
            Title = "Current Statement";
            InitializeComponent();
            // Init is async void and nothing awaits it, so the constructor returns before the
            // statement arrives.
            Init();
        }

        async void Init()
        {
            var model = await ApiHelper.CurrentAccess.GetCurrentStatement();

            if (model != null)
            {
                // The statement date is yesterday's date from the device clock, not a value taken
                // from the model.
                StatementDateLabel.Text = DateTime.Now.AddDays(-1).ToShortDateString();
                // The address arrives with "[br]" markers, which become line breaks for the
                // multiline label.
                RemitToAddressLabel.Text = model.StatementAddress.Replace("[br]", "\n");

                // Only Name decides this branch: an empty name shows "N/A" even if the other
                // address fields are filled.
                if (model.CustBillInfo.Name.IsNullOrEmpty())
                {
                    ToAddressLabel.Text = "N/A";
                }
                else
                {
                    ToAddressLabel.Text = model.CustBillInfo.FormatAddressMultiline();
                }

                FillPaymentLines(PaymentGrid, model.RealTimeStatement.PaymentLines);
                FillStatementLines(InvoiceGrid, model.RealTimeStatement.StatementLines);

                CurrentAmountLabel.Text = model.RealTimeStatement.CurrentAmount.ToString("C");
                PastDueAmountLabel.Text = model.RealTimeStatement.PastDueAmount.ToString("C");
                // The 30- and 60-day buckets go through GetAmountOutput, so zero shows "--".
                // Current, past due and total always show currency, even when the amount is zero.
                PastDue30AmountLabel.Text = GetAmountOutput(model.RealTimeStatement.PastDue30Amount);
                PastDue60AmountLabel.Text = GetAmountOutput(model.RealTimeStatement.PastDue60Amount);
                TotalDueAmountLabel.Text = model.RealTimeStatement.TotalDueAmount.ToString("C");

                MainLayout.IsVisible = true;

                // The view event is logged only on success and is tagged with the customer code.
                LogFirebaseEvent(FirebaseHelper.EventTypes.View_Statement, new Dictionary<string, string>()
                {
                    { "CustomerCode", model.CustCode }
                });
            }
            else
            {
                await NavigationHelper.HandlePageFailure("Failed to retrieve your current statement.", true);
            }

            // This runs on both branches; on failure it runs after the failure handler has been
            // awaited.
            Loader.IsVisible = false;
        }

        void FillPaymentLines(Grid grid, IEnumerable<ApiModels.StatementLine> lines)
        {
            // lines must not be null. Count() walks the sequence once and the foreach walks it
            // again.
            if (lines.Count() > 0)
            {
                // Example: the first payment goes in row 1 with its separator in row 2, and the
                // second payment goes in row 3.
                int row = 1;

                foreach (var line in lines)
                {
                    grid.Children.Add(new Label
                    {
                        Text = line.InvNumber,
                        FontSize = 12,
                        VerticalOptions = LayoutOptions.Center,
                        Margin = new Thickness(10, 0, 0, 0)
                    }, 0, row);

                    grid.Children.Add(new Label
                    {
                        Text = line.InvDate.ToShortDateString(),
                        FontSize = 12,
                        VerticalOptions = LayoutOptions.Center
                    }, 1, row);

                    // The post-increment places the amount in the current row and then moves on,
                    // so the separator takes the next row.
                    grid.Children.Add(new Label
                    {
                        Text = line.InvAmount.ToString("C"),
                        FontSize = 12,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.End,
                        Margin = new Thickness(0, 0, 10, 0)
                    }, 2, row++);

                    // Each pass adds one star row and one 1-unit row, matching the two grid rows
                    // the pass used.
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

                    var separator1 = new Controls.Interface.HorizontalRow();
                    grid.Children.Add(separator1, 0, row++);
                    Grid.SetColumnSpan(separator1, 3);

                    grid.RowDefinitions.Add(new RowDefinition { Height = 1 });
                }
            }
            else
            {
                FillNotFound("No Payments", grid, 3);
            }
        }

        /// <summary>
        /// The message goes in row 1 across all the given columns, and no row definition is added.
        /// </summary>
        void FillNotFound(string text, Grid grid, int columns)
        {
            var label = new Label
            {
                Text = text,
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                Style = StyleHelper.GetStyle("LabelDanger"),
                Margin = new Thickness(10, 0, 0, 0)
            };

            grid.Children.Add(label, 0, 1);
            Grid.SetColumnSpan(label, columns);
        }

        void FillStatementLines(Grid grid, IEnumerable<ApiModels.StatementLine> lines)
        {
            if (lines.Count() > 0)
            {
                int row = 1;

                foreach (var payment in lines)
                {
                    grid.Children.Add(new Label
                    {
                        Text = payment.InvNumber,
                        FontSize = 12,
                        VerticalOptions = LayoutOptions.Center,
                        Margin = new Thickness(10, 0, 0, 0)
                    }, 0, row);

                    grid.Children.Add(new Label
                    {
                        Text = payment.NetDueDate.ToShortDateString(),
                        FontSize = 12,
                        VerticalOptions = LayoutOptions.Center
                    }, 1, row);

                    grid.Children.Add(new Label
                    {
                        Text = payment.InvAmount.ToString("C"),
                        FontSize = 12,
                        VerticalOptions = LayoutOptions.Center,
                    }, 2, row);

                    // The arrow image sits in a fourth column, so invoice rows span four columns
                    // where payment rows span three.
                    grid.Children.Add(new Image
                    {
                        Source = "angleDown.png",
                        HorizontalOptions = LayoutOptions.End,
                        VerticalOptions = LayoutOptions.Center,
                        WidthRequest = 20,
                        Opacity = 0.5,
                        Rotation = -90,
                        Margin = new Thickness(0, 0, 10, 0)
                    }, 3, row);

                    // This transparent view covers the whole row. It is added after the labels and
                    // image, so it sits above them and catches a tap anywhere on the row.
                    var buttons = new ContentView
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand
                    };

                    grid.Children.Add(buttons, 0, row);
                    Grid.SetColumnSpan(buttons, 4);
                    // The lambda captures the foreach variable, which is a fresh variable on each
                    // pass, so each row opens its own invoice.
                    buttons.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        NumberOfTapsRequired = 1,
                        Command = new Command(async () => await NavigationHelper.PushAsync(new InvoiceDetailPage(payment.InvNumber)))
                    });

                    // Unlike payment rows, the row index is advanced here in a separate step,
                    // because four cells share the row.
                    row++;
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

                    var separator1 = new Controls.Interface.HorizontalRow();
                    grid.Children.Add(separator1, 0, row++);
                    Grid.SetColumnSpan(separator1, 4);

                    grid.RowDefinitions.Add(new RowDefinition { Height = 1 });
                }
            }
            else
            {
                FillNotFound("No Statements", grid, 4);
            }
        }

        /// <summary>
        /// Only strictly positive amounts are formatted as currency in the current culture. For
        /// example, 42.5 gives currency text, while 0 or -12.5 gives "--".
        /// </summary>
        string GetAmountOutput(double amount)
        {
            if (amount > 0)
            {
                return amount.ToString("C");
            }

            return "--";
        }
    }
}
