/*
 * Builds a category browsing page: each constructor sets the tab icon and title, sets up the
 * toolbar, inflates the XAML, adds a CategoriesView for the given category id to the main stack
 * layout, then calls Init to fill it and optionally add a chat button.
 */
using ApiModels2;
using SolriDex.Views.Products;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SolriDex.Helpers;
using SolriDex.Controls;

namespace SolriDex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CategoriesPage : FirebaseContentPage
    {
        CategoriesView CatView { get; set; }

        public CategoriesPage() : this(null) { }

        /// <summary>
        /// A null category gives the top-level view titled "Products"; otherwise the category's
        /// name is the title and its UID is passed to the view.
        /// </summary>
        public CategoriesPage(ApiModels.CategoryNode cat = null)
        {
            var title = "Products";
            Icon = "ic_view_comfy.png";

            if (cat != null)
                title = cat.Name;

            Title = title;

            ToolbarHelper.Initialize(this, Device.RuntimePlatform != Device.iOS, true, null);

            InitializeComponent();

            // Must come after InitializeComponent, which assigns MainStackLayout from the XAML.
            CatView = new CategoriesView(cat?.UID);

            MainStackLayout.Children.Add(CatView);

            Init();
        }

        public CategoriesPage(string catId, string title)
        {
            Icon = "ic_view_comfy.png";

            Title = title;

            ToolbarHelper.Initialize(this, Device.RuntimePlatform != Device.iOS, true, null);

            InitializeComponent();

            CatView = new CategoriesView(catId);

            MainStackLayout.Children.Add(CatView);

            Init();
        }

        private void Init()
        {
            CatView.FillCategories(true);

            if (App.ChatService != null)
                MainStackLayout.Children.Add(NavigationHelper.BuildOpenChatButton());
        }
    }
}
