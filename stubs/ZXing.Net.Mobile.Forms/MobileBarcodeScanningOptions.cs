// Stand-in for the ZXing.Net.Mobile library (not served by NuGet here): scanner options; an empty
// or null PossibleFormats list accepts every format.
using System.Collections.Generic;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public List<BarcodeFormat> PossibleFormats { get; set; } = new List<BarcodeFormat>();

        public bool Accepts(BarcodeFormat format)
        {
            return PossibleFormats == null || PossibleFormats.Count == 0 || PossibleFormats.Contains(format);
        }
    }
}
