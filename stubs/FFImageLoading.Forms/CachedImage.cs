// Stand-in for the FFImageLoading.Forms library (not served by NuGet here): CachedImage is a plain
// Xamarin.Forms Image (Source, SourceProperty, Aspect, IsLoading come from Image) plus the image
// shown instead when loading Source fails. Whoever renders it (the phone) reads ErrorPlaceholder.
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        public static readonly BindableProperty ErrorPlaceholderProperty = BindableProperty.Create(
            nameof(ErrorPlaceholder), typeof(ImageSource), typeof(CachedImage), null);

        public ImageSource ErrorPlaceholder
        {
            get => (ImageSource)GetValue(ErrorPlaceholderProperty);
            set => SetValue(ErrorPlaceholderProperty, value);
        }
    }
}
