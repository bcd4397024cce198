/*
 * Resizes image bytes either to a width and height or by a percent, and detects the image type
 * from the bytes.
 */
namespace SolriDex.Services
{
    public interface IMediaService
    {
        byte[] ResizeImage(byte[] imageData, float width, float height);
        byte[] ResizeImage(byte[] imageData, float percent);
        ImageType GetImageType(byte[] fileBytes);
    }

    public enum ImageType
    {
        None, PNG, TIFF, TIFF2, JPEG, JPEG2
    }
}
