/*
 * Shows one FAQ entry: the page passes "FAQ" and the question to its base, binds the FAQ model,
 * and renders the answer in a web view with a small platform-dependent style rule, sending any
 * tapped link to the device's URI opener.
 */
using System;
using SolriDex.Controls;
using SolriDex.Helpers;
using ApiModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolriDex.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AppHelpDetailPage : FirebaseContentPage
    {
		public AppHelpDetailPage (AppFAQModel faq) : base("FAQ", faq.Question)
		{
            Title = "FAQ";
            BindingContext = faq;
			InitializeComponent ();

            var wvHtml = "html { font-family:Arial,san-serif;";

            AutoWebView.Margin = -8;

            // Non-iOS platforms get a grey text colour, and iOS gets padding instead.
            if (Device.RuntimePlatform != "iOS")
            {
                wvHtml += "color:#6d6d6d;";
            }
            else
            {
                wvHtml += "padding:10px;";
            }

            wvHtml += "}";

            AutoWebView.Source = new HtmlWebViewSource
            {
                Html = WebViewHelper.GetWebiewContent(faq.Answer, wvHtml)
            };

            AutoWebView.LinkClickOverride = (link) => 
            {
                Device.OpenUri(new Uri(link));
            };
		}
	}
}
