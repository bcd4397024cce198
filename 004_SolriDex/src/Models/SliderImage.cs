/*
 * A pair of image URLs: one shown in a slider and a larger one.
 */
namespace SolriDex.Models
{
    public class SliderImage
    {
        public string DisplayImageURL { get; set; }

        public string LargeImageURL { get; set; }
    }
}
