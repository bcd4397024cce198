using ApiModels;
using SolriDex.Controls.Interface;
using SolriDex.Helpers;
using Xamarin.Forms;

namespace SolriDex.Views.Products
{
    /// <summary>
    /// One favorites category in the add-to-favorites popup: the category name with a check box.
    /// Tapping anywhere on the row toggles it, and the row is shaded while it is ticked.
    /// </summary>
    public class FavoritesCategorySelectItem : ContentView
    {
        #region Properties

        /// <summary>
        /// Setting a category shows its name, and marks company categories that the user did not
        /// create.
        /// </summary>
        public FavoriteCategories Favorite
        {
            get => _Favorite;
            set
            {
                _Favorite = value;
                NameLabel.Text = value?.CatName;
                CompanyLabel.IsVisible = value != null && value.CompanyCat && value.UserID != User?.UserName;
            }
        }
        private FavoriteCategories _Favorite;

        /// <summary>
        /// The check box raises Toggled for changes from code too, so the shading follows either
        /// way.
        /// </summary>
        public bool IsToggled
        {
            get => Toggle.IsToggled;
            set => Toggle.IsToggled = value;
        }

        private SimpleUser User { get; set; }

        private Grid RowGrid { get; set; }
        private Label NameLabel { get; set; }
        private Label CompanyLabel { get; set; }
        private Checkbox Toggle { get; set; }

        #endregion

        #region Constructors

        public FavoritesCategorySelectItem(SimpleUser user)
        {
            User = user;

            NameLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            CompanyLabel = new Label
            {
                Text = "Company Category",
                FontSize = 10,
                FontAttributes = FontAttributes.Italic,
                Style = StyleHelper.GetLabelStyle(LabelStyles.LabelDarkGray),
                IsVisible = false
            };

            // The row's tap toggles the box, so the box itself lets taps through.
            Toggle = new Checkbox(true)
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
            Toggle.Toggled += (source) => UpdateStyle();

            RowGrid = new Grid
            {
                Style = StyleHelper.GetStyle(Styles.FavoritesCatItem),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            RowGrid.Children.Add(new StackLayout
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center,
                Children =
                {
                    NameLabel,
                    CompanyLabel
                }
            }, 0, 0);
            RowGrid.Children.Add(Toggle, 1, 0);

            RowGrid.GestureRecognizers.Add(new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1,
                Command = new Command(() => IsToggled = !IsToggled)
            });

            Content = RowGrid;
        }

        #endregion

        #region Private Methods

        private void UpdateStyle()
        {
            RowGrid.Style = StyleHelper.GetStyle(IsToggled ? Styles.FavoritesCatItemSelected : Styles.FavoritesCatItem);
        }

        #endregion
    }
}
