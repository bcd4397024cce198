/*
 * Identifies an image format by comparing the first three or four bytes of a buffer against fixed
 * signatures, tested in order, and returns the first match or ImageType.None.
 */
using System;
using System.Linq;

namespace SolriDex.Services
{
    /// <summary>
    /// Base for the platform media services
    /// </summary>
    public abstract class MediaServiceBase
    {
        /// <summary>
        /// Image quality for compression
        /// </summary>
        protected const float COMPRESSION_QUALITY = 0.8f;

        /// <summary>
        /// Check the first bytes of the image for its type
        /// </summary>
        /// <param name="fileBytes"></param>
        /// <returns></returns>
        public ImageType GetImageType(byte[] fileBytes)
        {
            ImageType imageType = ImageType.None;

            // Null or empty input returns None without any comparison.
            if (fileBytes != null && fileBytes.Count() > 0)
            {
                var mod = fileBytes.Count();

                // Length checks come before indexing, so short arrays never read past their end; a
                // three-byte buffer can only yield TIFF, TIFF2 or None.
                if (mod > 3 && fileBytes[0] == 0x89 && fileBytes[1] == 0x50 && fileBytes[2] == 0x4E && fileBytes[3] == 0x47)
                {
                    imageType = ImageType.PNG;
                }
                else
                    if (mod > 2 && fileBytes[0] == 0x49 && fileBytes[1] == 0x49 && fileBytes[2] == 0x2A)
                {
                    imageType = ImageType.TIFF;
                }
                else
                    if (mod > 2 && fileBytes[0] == 0x4D && fileBytes[1] == 0x4D && fileBytes[2] == 0x2A)
                {
                    imageType = ImageType.TIFF2;
                }
                else if (mod > 3 && fileBytes[0] == 0xFF && fileBytes[1] == 0xD8 && fileBytes[2] == 0xFF && fileBytes[3] == 0xE0)
                {
                    imageType = ImageType.JPEG;
                }
                else if (mod > 3 && fileBytes[0] == 0xFF && fileBytes[1] == 0xD8 && fileBytes[2] == 0xFF && (fileBytes[3] == 0xFF || fileBytes[3] == 0xE1))
                {
                    imageType = ImageType.JPEG2;
                }
            }

            return imageType;
        }
    }
}
