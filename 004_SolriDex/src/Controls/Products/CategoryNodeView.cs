/*
 * A card that shows a category's image and name. When tapped, it raises CategorySelected with the
 * category UID and whether the category has children, and logs a click event. Styles default to
 * the app's "CategoryBox" and "CategoryLabel" styles when none are passed.
 */
using ApiModels;
using SolriDex.Helpers;
using SolriDex.Controls.Interface;
using System;
using System.Linq;
using Xamarin.Forms;

namespace SolriDex.Controls.Products
{
    public class CategoryNodeView : CardView
    {
        /// <summary>
        /// This is a delegate property, not an event, so assigning it replaces earlier handlers;
        /// when it is null, the tap still logs but notifies no one.
        /// </summary>
        public EventHandler<CategorySelectedEventArgs> CategorySelected { get; set; }

        public CategoryNodeView(CategoryNode category, Xamarin.Forms.Style catBoxStyle = null, Xamarin.Forms.Style catLabelStyle = null)
        {
            Margin = new Thickness(4);

            // Image
            var url = SiteHelper.GetCategoryImageUrl(category);


            // The card's margin of 4 is reused here and on the label, so the content is inset
            // inside the card's own margin.
            var stackLayout = new StackLayout()
            {
                Style = catBoxStyle ?? StyleHelper.GetStyle("CategoryBox"),
                Margin = this.Margin,
                Children =
                {
                    new LoadingImageView(url, 100, 100, false)
                    {
                        VerticalOptions = LayoutOptions.Start
                    },
                    new Label()
                    {
                        Text = category.Name,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        Margin = this.Margin,
                        Style = catLabelStyle ?? StyleHelper.GetStyle("CategoryLabel")
                    }
                }
            };

            Content = stackLayout;

            GestureRecognizers.Add(new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1,
                Command = new Command(() =>
                {
                    // HasSubCats is true when the category has at least one child; for example, 3
                    // children give true and 0 give false.
                    CategorySelected?.Invoke(this, new CategorySelectedEventArgs(category.UID, category.Children.Count() > 0));
                    FirebaseHelper.LogEvent(FirebaseHelper.EventTypes.Click_Category_Node, category.UID);

                })
            });
        }

        /// <summary>
        /// These arguments carry the tapped category's UID and the flag that tells the handler
        /// whether the category has sub-categories.
        /// </summary>
        public class CategorySelectedEventArgs : EventArgs
        {
            public CategorySelectedEventArgs(string uid, bool hasSubCats)
            {
                CategoryId = uid;
                HasSubCats = hasSubCats;
            }

            public string CategoryId { get; set; }
            public bool HasSubCats { get; set; }
        }
    }
}
