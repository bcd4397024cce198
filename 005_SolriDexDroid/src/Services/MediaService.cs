/*
 * Decodes image bytes into an Android bitmap and scales it while keeping the aspect ratio, either
 * to a target size or by a factor. It then re-encodes the result at quality 80, as PNG or JPEG
 * depending on the type that GetImageType detects from the original bytes. Both byte-array
 * overloads decode and then delegate to the bitmap overload, which recycles the bitmaps it is
 * given and creates.
 */
using Android.Graphics;
using System.IO;
using SolriDex.Services;

namespace SolriDex.Droid.Services
{
    public class MediaService : MediaServiceBase, IMediaService
    {
        public byte[] ResizeImage(byte[] imageData, float width, float height)
        {
            BitmapFactory.Options options = new BitmapFactory.Options { InPurgeable = true };
            // DecodeByteArray returns null for bytes it cannot decode, and so does this method.
            Bitmap originalImage = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length, options);
            if (originalImage == null)
                return null;

            return ResizeImage(originalImage, width, height, GetImageType(imageData));
        }

        /// <summary>
        /// Only the longer side is fitted to its requested value, and the other requested value is
        /// ignored. For example, a 1000×500 image with width 200 gives ratio 5 and height 100.
        /// </summary>
        public byte[] ResizeImage(Bitmap originalImage, float width, float height, ImageType imageType)
        {
            float newHeight, newWidth;

            int orignialHeight = originalImage.Height;
            int originalWidth = originalImage.Width;

            // A square image takes the width branch.
            if (orignialHeight > originalWidth)
            {
                newHeight = height;
                float ratio = orignialHeight / height;
                newWidth = originalWidth / ratio;
            }
            else
            {
                newWidth = width;
                float ratio = originalWidth / width;
                newHeight = orignialHeight / ratio;
            }

            // The scaled sizes are truncated by the int cast.
            Bitmap resizedImage = Bitmap.CreateScaledBitmap(originalImage, (int)newWidth, (int)newHeight, true);

            // CreateScaledBitmap can return the same instance when the size is unchanged.
            // Recycling only a distinct original keeps the bitmap that is about to be compressed
            // usable.
            if (!resizedImage.Equals(originalImage))
                originalImage.Recycle();

            using (MemoryStream ms = new MemoryStream())
            {
                switch (imageType)
                {
                    case ImageType.PNG:
                        resizedImage.Compress(Bitmap.CompressFormat.Png, 80, ms);
                        break;
                    case ImageType.JPEG:
                    // Any type other than PNG is encoded as JPEG.
                    default:
                        resizedImage.Compress(Bitmap.CompressFormat.Jpeg, 80, ms);
                        break;
                }
                
                // The caller's bitmap has been recycled by this point unless it was reused as the
                // result, so it must not be used afterwards.
                resizedImage.Recycle();
                return ms.ToArray();
            }
        }

        public byte[] ResizeImage(byte[] imageData, float percent)
        {
            BitmapFactory.Options options = new BitmapFactory.Options { InPurgeable = true };
            Bitmap originalImage = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length, options);
            if (originalImage == null)
                return null;

            // The percent value is a plain multiplier, so 0.5 halves each side and 50 enlarges it
            // fiftyfold. For example, 400×300 at 0.5 gives 200×150, which the width branch then
            // keeps as 200×150.
            var percentHeight = originalImage.Height * percent;
            var percentWidth = originalImage.Width * percent;

            return ResizeImage(originalImage, percentWidth, percentHeight, GetImageType(imageData));
        }
    }
}
