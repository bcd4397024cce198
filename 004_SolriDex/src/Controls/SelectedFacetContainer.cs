/*
 * Shows one selected facet as a caption row above a horizontal row of badges, one per value, and
 * relays any badge's click through ChildClicked.
 */
using ApiModels;
using CustomAlertDialogs;
using System;
using Xamarin.Forms;

namespace SolriDex.Controls
{
    public class SelectedFacetContainer : Grid
    {
        public EventHandler ChildClicked { get; set; }

        public SelectedFacetContainer(SelectedFacet selectedFacet, string displayName)
        {
            ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = GridLength.Auto }
            };

            RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Auto }
            };

            Children.Add(new Label { Text = displayName }, 0, 0);

            StackLayout facetBadges = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, Orientation = StackOrientation.Horizontal };

            // FacetValue must not be null, and an empty list leaves the badge row empty; each
            // badge carries the facet name so a click can be matched back to this facet.
            foreach (string s in selectedFacet.FacetValue)
            {
                SelectedFacetBadge badge = new SelectedFacetBadge(s, selectedFacet.FacetName);
                badge.Clicked += Badge_Clicked;

                facetBadges.Children.Add(badge);
            }

            Children.Add(facetBadges, 0, 1);
        }

        private void Badge_Clicked(object sender, EventArgs e)
        {
            // Passes the badge, not the container, on as sender.
            ChildClicked?.Invoke(sender, e);
        }
    }
}
