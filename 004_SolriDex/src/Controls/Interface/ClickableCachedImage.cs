using System;
using FFImageLoading.Forms;
using SolriDex.Models;
using Xamarin.Forms;

namespace SolriDex.Controls.Interface
{
    /// <summary>
    /// Cached image that reports taps through Clicked, passing the URL of its large version so the
    /// handler can show the image expanded.
    /// </summary>
    public class ClickableCachedImage : CachedImage
    {
        public event EventHandler<SelectedImageEventArgs> Clicked;

        public static readonly BindableProperty LargeImageSourceURLProperty = BindableProperty.Create(
            propertyName: nameof(LargeImageSourceURL),
            returnType: typeof(string),
            declaringType: typeof(ClickableCachedImage),
            defaultValue: null);

        public string LargeImageSourceURL
        {
            get { return (string)GetValue(LargeImageSourceURLProperty); }
            set { SetValue(LargeImageSourceURLProperty, value); }
        }

        public ClickableCachedImage()
        {
            GestureRecognizers.Add(new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1,
                Command = new Command(() => Clicked?.Invoke(this, new SelectedImageEventArgs(LargeImageSourceURL)))
            });
        }
    }
}
