/*
 * Pinch changes the view's own Scale and pan changes its Translation. Each handler stores the
 * starting values when its gesture begins, so the running updates are applied relative to them.
 */
using System;
using Xamarin.Forms;

namespace SolriDex.Controls
{
    /// <summary>
    /// Image that can be pinched to zoom, between 1x and 4x, and dragged while zoomed. Zooming
    /// back to 1x re-centres it.
    /// </summary>
    public class ZoomImage : Image
    {
        private const double MaxScale = 4;

        private double StartScale { get; set; } = 1;
        private double StartX { get; set; }
        private double StartY { get; set; }

        public ZoomImage()
        {
            var pinch = new PinchGestureRecognizer();
            pinch.PinchUpdated += Pinch_PinchUpdated;
            GestureRecognizers.Add(pinch);

            var pan = new PanGestureRecognizer();
            pan.PanUpdated += Pan_PanUpdated;
            GestureRecognizers.Add(pan);
        }

        private void Pinch_PinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            switch (e.Status)
            {
                case GestureStatus.Started:
                    StartScale = Scale;
                    break;
                case GestureStatus.Running:
                    // Each update adds (e.Scale - 1) times the scale at pinch start to the current
                    // scale. Starting at 2, an update of 1.1 gives 2 + 0.1 * 2 = 2.2. The result
                    // is clamped to between 1 and MaxScale.
                    Scale = Math.Max(1, Math.Min(MaxScale, Scale + (e.Scale - 1) * StartScale));
                    break;
                case GestureStatus.Completed:
                    // The clamp above keeps Scale from going below 1, so this case means fully
                    // zoomed out.
                    if (Scale <= 1)
                    {
                        TranslationX = 0;
                        TranslationY = 0;
                    }
                    break;
            }
        }

        /// <summary>
        /// The image may be dragged only as far as its zoomed edges reach the view's edges.
        /// </summary>
        private void Pan_PanUpdated(object sender, PanUpdatedEventArgs e)
        {
            switch (e.StatusType)
            {
                case GestureStatus.Started:
                    StartX = TranslationX;
                    StartY = TranslationY;
                    break;
                case GestureStatus.Running:
                    // At 1x no pan is applied, so the image stays where it is.
                    if (Scale > 1)
                    {
                        // The image scales about its centre, so each edge sticks out by half the
                        // extra size. With a width of 300 at scale 3, that is 300 * 2 / 2 = 300
                        // units either way.
                        double maxX = Width * (Scale - 1) / 2;
                        double maxY = Height * (Scale - 1) / 2;
                        TranslationX = Math.Max(-maxX, Math.Min(maxX, StartX + e.TotalX));
                        TranslationY = Math.Max(-maxY, Math.Min(maxY, StartY + e.TotalY));
                    }
                    break;
            }
        }
    }
}
