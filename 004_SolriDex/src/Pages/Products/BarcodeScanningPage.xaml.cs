/*
 * Shows a full-screen camera scanner for CODE_39, CODE_93 and QR codes, and turns each scan into
 * navigation that replaces this page. Scan text that parses as a QRCodeObject opens either an
 * order template, which requires a logged-in user, or an item search. Any other text is searched
 * as a part number. Scanning is switched on and off with the page's appearance. When the page is
 * reached by back navigation, the scanner view is rebuilt and put back into the grid under the
 * overlay.
 */
using System;
using System.Collections.Generic;
using ApiModels;
using SolriDex.Controls;
using SolriDex.Helpers;
using SolriDex.Models;
using SolriDex.Pages.MyAccount;
using SolriDex.Pages.Products;
using ZXing;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;
using Xamarin.Forms;
using NavigationEventArgs = SolriDex.Controls.NavigationEventArgs;

namespace SolriDex.Pages.Products
{
    public class BarcodeScanningPage : FirebaseContentPage, IPageNavigation
    {
        private ZXingScannerView ZXingView { get; set; }
        private ZXingDefaultOverlay Overlay { get; set; }

        public BarcodeScanningPage()
        {
            Title = "Scanning...";

            // This must run before the overlay is built, because the overlay reads
            // ZXingView.HasTorch. With replaceViews false, the view is created but not placed into
            // any content here.
            InitZXingView();

            Overlay = new ZXingDefaultOverlay
            {
                BottomText = "Scan Barcodes or QR Codes",
                ShowFlashButton = ZXingView.HasTorch,
                AutomationId = "zxingDefaultOverlay",
            };

            // The handler reads the ZXingView property each time it runs, so after a rebuild it
            // toggles the torch of the new view.
            Overlay.FlashButtonClicked += (sender, e) =>
                ZXingView.IsTorchOn = !ZXingView.IsTorchOn;

            var grid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    ZXingView,
                    Overlay,
                },
            };

            Content = grid;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            ZXingView.IsScanning = true;
        }

        protected override void OnDisappearing()
        {
            ZXingView.IsScanning = false;

            base.OnDisappearing();
        }

        private void InitZXingView(bool replaceViews = false)
        {
            ZXingView = new ZXingScannerView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                AutomationId = "zxingScannerView",
                Options = new MobileBarcodeScanningOptions
                {
                    PossibleFormats = new List<BarcodeFormat>
                    {
                        BarcodeFormat.CODE_39,
                        BarcodeFormat.CODE_93,
                        BarcodeFormat.QR_CODE
                    }
                }
            };

            ZXingView.OnScanResult += (result) =>
            {
                // The scan callback's work is marshalled to the main thread, because it changes
                // view state and navigates.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Analysis is paused so that frames arriving after a result cannot start a
                    // second navigation. It is switched back on only in the logged-out template
                    // case.
                    ZXingView.IsAnalyzing = false;

                    QRCodeObject qrObj = null;

                    // If the text cannot be turned into a QRCodeObject, the exception is logged
                    // and qrObj stays null. The scan is then treated as a plain barcode.
                    try
                    {
                        qrObj = result.Text.Objectify<QRCodeObject>();
                    }
                    catch (Exception ex)
                    {
                        ex.LogInternal();
                    }

                    if (qrObj != null)
                    {
                        switch (qrObj.Type)
                        {
                            case QRCodeObjectType.OrderTemplate:
                                if (StorageHelper.GetIsLoggedIn())
                                {
                                    GoToTemplate(qrObj.Identifier, qrObj.FriendlyName);
                                }
                                else
                                {
                                    // With nobody logged in, the template is ignored and analysis
                                    // resumes so the user can scan again.
                                    ZXingView.IsAnalyzing = true;
                                }
                                break;
                            case QRCodeObjectType.Item:
                                GoToItem(qrObj.Identifier);
                                break;
                        }
                    }
                    else
                    {
                        // For example, a plain CODE_39 read of "ABC123" becomes a search with the
                        // keyword "ABC123".
                        GoToItem(result.Text);
                    }
                });
            };

            if (replaceViews)
            {
                // The grid is cleared and the scanner is added before the overlay, so the overlay
                // stays drawn on top of the new camera view.
                if (Content is Grid grid)
                {
                    grid.Children.Clear();

                    grid.Children.Add(ZXingView);
                    grid.Children.Add(Overlay);

                    // The new view starts scanning straight away.
                    ZXingView.IsScanning = true;
                }
            }
        }

        private async void GoToTemplate(string identifier, string friendlyName)
        {
            await NavigationHelper.ReplaceCurrentPage(new OrderTemplateDetailPage(identifier, friendlyName), this, true);
        }

        private async void GoToItem(string partNo)
        {
            await NavigationHelper.ReplaceCurrentPage(new SearchResultsPage(new SearchItemsParams
            {
                Keyword = partNo,
                ResultsPerPage = App.AppConfig.SearchResultsPerPage,
            }, partNo, true, false), this, true);
        }

        public override void OnNavigatedTo(NavigationEventArgs args)
        {
            base.OnNavigatedTo(args);

            // Only returning to this page by back navigation rebuilds the scanner. Every other
            // navigation mode leaves the existing view as it is.
            switch (args.NavigationMode)
            {
                case NavigationMode.Back:
                    break;
                default:
                    return;
            }

            InitZXingView(true);
        }
    }
}
