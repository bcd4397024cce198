using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;

namespace SolriDex.Droid
{
    /// <summary>
    /// A count bubble drawn over a toolbar icon: a filled circle in the icon's top-right corner,
    /// widened into a pill when the text needs more room ("99+"), with the text centred in it.
    /// It is the upper layer of a LayerDrawable whose lower layer is the menu item's own icon, so
    /// both share the icon's bounds.
    /// </summary>
    public class BadgeDrawable : Drawable
    {
        /// <summary>
        /// The bubble's diameter as a share of the icon's shorter side (24dp icon, about 14dp).
        /// </summary>
        const float DiameterShare = 0.6f;

        /// <summary>
        /// The text height as a share of the bubble's diameter.
        /// </summary>
        const float TextShare = 0.62f;

        readonly Paint _bubblePaint;
        readonly Paint _textPaint;
        readonly Rect _textBounds = new Rect();
        readonly float _minTextSize;
        string _text = string.Empty;

        public BadgeDrawable(Context context)
        {
            _bubblePaint = new Paint(PaintFlags.AntiAlias);
            _bubblePaint.SetStyle(Paint.Style.Fill);

            _textPaint = new Paint(PaintFlags.AntiAlias);
            _textPaint.SetTypeface(Typeface.DefaultBold);
            _textPaint.TextAlign = Paint.Align.Center;

            // Below 8sp a count is no longer legible, whatever the icon's size.
            _minTextSize = TypedValue.ApplyDimension(ComplexUnitType.Sp, 8, context.Resources.DisplayMetrics);
        }

        /// <summary>
        /// Null, "" and "0" mean no badge: nothing is drawn.
        /// </summary>
        public bool IsShown => !string.IsNullOrEmpty(_text) && _text != "0";

        public void SetText(string text)
        {
            _text = text ?? string.Empty;
            InvalidateSelf();
        }

        public void SetColors(Color background, Color text)
        {
            _bubblePaint.Color = background;
            _textPaint.Color = text;
            InvalidateSelf();
        }

        public override void Draw(Canvas canvas)
        {
            if (!IsShown)
            {
                return;
            }

            Rect bounds = Bounds;
            float width = bounds.Width();
            float height = bounds.Height();
            if (width <= 0 || height <= 0)
            {
                return;
            }

            float diameter = Math.Min(width, height) * DiameterShare;
            float radius = diameter / 2f;

            _textPaint.TextSize = Math.Max(diameter * TextShare, _minTextSize);
            float textWidth = _textPaint.MeasureText(_text);

            // One character fits the circle; longer text widens it to the left, keeping a
            // radius of padding in all.
            float bubbleWidth = Math.Max(diameter, textWidth + radius);
            var bubble = new RectF(bounds.Right - bubbleWidth, bounds.Top, bounds.Right, bounds.Top + diameter);
            canvas.DrawRoundRect(bubble, radius, radius, _bubblePaint);

            // Vertically centred on the glyphs' own bounds, not on the font's ascent and descent.
            _textPaint.GetTextBounds(_text, 0, _text.Length, _textBounds);
            float baseline = bubble.CenterY() - (_textBounds.Top + _textBounds.Bottom) / 2f;
            canvas.DrawText(_text, bubble.CenterX(), baseline, _textPaint);
        }

        public override void SetAlpha(int alpha)
        {
            _bubblePaint.Alpha = alpha;
            _textPaint.Alpha = alpha;
            InvalidateSelf();
        }

        public override void SetColorFilter(ColorFilter colorFilter)
        {
            // The badge keeps its own colours; a tint meant for the icon must not recolour it.
        }

        public override int Opacity => (int)Format.Translucent;

        /// <summary>
        /// Shows the text as a badge on the menu item's icon, or removes the badge for null, ""
        /// or "0". The first call wraps the icon in a LayerDrawable with a BadgeDrawable on top;
        /// later calls update that badge. An item without an icon gets no badge.
        /// </summary>
        public static void SetBadgeText(Context context, IMenuItem item, string text, Color backgroundColor, Color textColor)
        {
            Drawable icon = item?.Icon;
            if (icon == null)
            {
                return;
            }

            BadgeDrawable badge;
            if (icon is LayerDrawable layers && layers.NumberOfLayers == 2 && layers.GetDrawable(1) is BadgeDrawable existing)
            {
                badge = existing;
            }
            else
            {
                badge = new BadgeDrawable(context);
                item.SetIcon(new LayerDrawable(new Drawable[] { icon, badge }));
            }

            badge.SetColors(backgroundColor, textColor);
            badge.SetText(text);
        }
    }
}
