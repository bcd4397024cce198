using Xamarin.Forms;

namespace SolriDex.Controls.Interface
{
    /// <summary>
    /// Small rounded frame with a short text and, optionally, an icon on one side of it.
    /// </summary>
    public class Badge : Frame
    {
        public enum ImagePosition { Left, Right }

        private Label TextLabel { get; set; }

        public string Text
        {
            get { return TextLabel.Text; }
            set { TextLabel.Text = value; }
        }

        public int TextSize
        {
            get { return (int)TextLabel.FontSize; }
            set { TextLabel.FontSize = value; }
        }

        public Color TextColor
        {
            get { return TextLabel.TextColor; }
            set { TextLabel.TextColor = value; }
        }

        /// <summary>
        /// A null or empty imageFile gives a text-only badge, and imagePosition is then ignored.
        /// </summary>
        public Badge(string imageFile, ImagePosition imagePosition)
        {
            Padding = new Thickness(5, 2);
            CornerRadius = 5;

            TextLabel = new Label
            {
                FontSize = 10,
                VerticalOptions = LayoutOptions.Center
            };

            var layout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 5,
                Children = { TextLabel }
            };

            if (!imageFile.IsNullOrEmpty())
            {
                var image = new Image
                {
                    Source = imageFile,
                    HeightRequest = 15,
                    VerticalOptions = LayoutOptions.Center
                };
                layout.Children.Insert(imagePosition == ImagePosition.Left ? 0 : 1, image);
            }

            Content = layout;
        }
    }
}
