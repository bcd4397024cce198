/*
 * Renders one product link as a row: an icon chosen from the link's file extension, the link name,
 * and a horizontal rule below them. Tapping the row opens the link with Device.OpenUri. A location
 * that starts with "http" is opened as given. Any other location is treated as a site path: it is
 * escaped and prefixed with https and the configured site address.
 */
using System;
using System.Linq;
using ApiModels;
using FFImageLoading.Forms;
using SolriDex.Controls.Interface;
using SolriDex.Models;
using Xamarin.Forms;

namespace SolriDex.Views.Products
{
    public class SkuLinkView : ContentView
    {
        public SkuLinkView(ItemLink link)
        {
            Link = link;

            var container = new StackLayout
            {
                Children =
                {
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            GetDocImage(),
                            new Label
                            {
                                Text = Link.LinkName
                            }
                        }
                    },
                    new HorizontalRow()
                }
            };

            Content = container;

            GestureRecognizers.Add(
                new TapGestureRecognizer
                {
                    NumberOfTapsRequired = 1,
                    Command = new Command(() =>
                    {
                        // A null or empty location makes the tap do nothing.
                        if(link.LinkLocation.IsNullOrEmpty() == false)
                        {
                            var uri = link.LinkLocation.StartsWith("http")
                                ? Link.LinkLocation
                                : $"https://{App.AppConfig.SiteAddress}{Uri.EscapeUriString(Link.LinkLocation)}";

                            Device.OpenUri(new Uri(uri));
                        }
                    })
                });
        }

        private ItemLink Link { get; set; }

        /// <summary>
        /// The extension is everything from the last dot to the end, upper-cased. "spec.v2.pdf"
        /// gives ".PDF". "/files/v1.2/readme" gives ".2/README", which falls to the default icon.
        /// </summary>
        private View GetDocImage()
        {
            string extension = string.Empty;

            // A location without any dot keeps the empty extension and gets the default icon.
            if (Link.LinkLocation.Contains('.'))
            {
                extension = Link.LinkLocation.Substring(Link.LinkLocation.LastIndexOf('.'))?.ToUpper();
            }

            var imageSource = "";

            // Upper-casing the extension first makes these matches case-insensitive, so ".pdf" and
            // ".Pdf" both pick the PDF icon.
            switch (extension)
            {
                case ".PDF":
                    imageSource = "link_pdf.png";
                    break;
                case ".DOC":
                case ".DOCX":
                    imageSource = "link_doc.png";
                    break;
                case ".XLS":
                case ".XLSX":
                    imageSource = "link_xls.png";
                    break;
                case ".IES":
                    imageSource = "link_ies.png";
                    break;
                case ".TXT":
                    imageSource = "link_txt.png";
                    break;
                default:
                    imageSource = "link_lnk";
                    break;
            }


            // A fixed width of 15 keeps every icon the same width so the link names line up.
            return new CachedImage
            {
                Source = imageSource,
                WidthRequest = 15
            };
        }
    }
}
