/*
 * Shows a remote or local image with a spinner laid over it while the image loads. The view builds
 * a grid holding a CachedImage and an ActivityIndicator on top of it. The image's source and size
 * requests are bound to this view's own bindable properties. The spinner is bound to the image's
 * loading state, so it runs and shows only while a load is in progress. Callers set Source,
 * ImgWidth and ImgHeight, through either constructor or a binding.
 */
using FFImageLoading.Forms;
using SolriDex.Helpers;
using SolriDex.Models;
using Xamarin.Forms;

namespace SolriDex.Controls.Interface
{
    public class LoadingImageView : Grid
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create("Source",
            typeof(string), typeof(LoadingImageView), null, propertyChanged: (b, o, n) =>
            {
                var v = b as LoadingImageView;
                if (v != null)
                {
                    v.Img.Source = (string)n;
                }
            });

        public static readonly BindableProperty ImgWidthProperty = BindableProperty.Create("ImgWidth",
            typeof(double), typeof(LoadingImageView), -1.0);

        public static readonly BindableProperty ImgHeightProperty = BindableProperty.Create("ImgHeight",
            typeof(double), typeof(LoadingImageView), -1.0);


        public double ImgWidth { get => (double)GetValue(ImgWidthProperty); set => SetValue(ImgWidthProperty, value); }
        public double ImgHeight { get => (double)GetValue(ImgHeightProperty); set => SetValue(ImgHeightProperty, value); }
        public string Source { get => (string)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }

        private CachedImage Img { get; set; }
        private ActivityIndicator Indicator { get; set; }

        public LoadingImageView()
        {
            // The inner image inherits this context, so its "Source", "ImgWidth" and "ImgHeight"
            // paths resolve against this view's properties.
            BindingContext = this;
            Init();
        }

        /// <summary>
        /// This is ment to substitute for a cached image
        /// </summary>
        public LoadingImageView(string imagePath, double width = 100, double height = 100, bool skipSizingRequest = false)
        {
            BindingContext = this;
            Init();

            // A null or empty path leaves Source at its null default instead of starting a load.
            if (!imagePath.IsNullOrEmpty())
            {
                Source = imagePath;
            }

            // When skipped, ImgWidth and ImgHeight keep their default of -1, which leaves the
            // image's size requests unset.
            if (!skipSizingRequest)
            {
                ImgWidth = width;
                ImgHeight = height;
            }

        }

        void Init()
        {
            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.FillAndExpand;

            // If loading fails, the image shows the placeholder file in its place.
            Img = new CachedImage()
            {
                ErrorPlaceholder = "not_found.gif"
            };

            Img.SetBinding(CachedImage.SourceProperty, "Source");
            Img.SetBinding(CachedImage.WidthRequestProperty, "ImgWidth");
            Img.SetBinding(CachedImage.HeightRequestProperty, "ImgHeight");

            Children.Add(Img);

            Indicator = new ActivityIndicator()
            {
                IsRunning = true,
                BindingContext = Img,
                Color = StyleHelper.GetDefaultColor("DarkGray"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            Indicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsLoading");
            Indicator.SetBinding(ActivityIndicator.IsVisibleProperty, "IsLoading");

            Children.Add(Indicator);

        }

        /// <summary>
        /// Positions the image inside the grid, which fills and expands, for example to centre an
        /// image whose size requests are smaller than the space the grid is given.
        /// </summary>
        public void AdjustImageLayoutOptions(LayoutOptions horizontal, LayoutOptions vertical)
        {
            Img.HorizontalOptions = horizontal;
            Img.VerticalOptions = vertical;
        }
    }
}
