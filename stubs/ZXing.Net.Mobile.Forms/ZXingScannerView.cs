// Stand-in for the ZXing.Net.Mobile.Forms library (not served by NuGet here): the camera scanner
// view. There is no camera: the host (phone) hands it scanned text with SimulateScan, which raises
// OnScanResult only while IsScanning and IsAnalyzing are on and the format is in Options.
// ActiveScanner is the view that most recently started scanning; DeviceHasTorch says whether the
// device has a flash.
using System;
using Xamarin.Forms;
using ZXing.Mobile;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerView : View
    {
        public delegate void ScanResultDelegate(Result result);

        public static readonly BindableProperty OptionsProperty = BindableProperty.Create(
            nameof(Options), typeof(MobileBarcodeScanningOptions), typeof(ZXingScannerView), null);

        public static readonly BindableProperty IsScanningProperty = BindableProperty.Create(
            nameof(IsScanning), typeof(bool), typeof(ZXingScannerView), false,
            propertyChanged: (b, o, n) => ((ZXingScannerView)b).OnIsScanningChanged((bool)n));

        public static readonly BindableProperty IsAnalyzingProperty = BindableProperty.Create(
            nameof(IsAnalyzing), typeof(bool), typeof(ZXingScannerView), true);

        public static readonly BindableProperty IsTorchOnProperty = BindableProperty.Create(
            nameof(IsTorchOn), typeof(bool), typeof(ZXingScannerView), false,
            coerceValue: (b, v) => (bool)v && ((ZXingScannerView)b).HasTorch);

        static readonly object ActiveLock = new object();

        public static bool DeviceHasTorch { get; set; }

        public static ZXingScannerView ActiveScanner { get; private set; }

        public event ScanResultDelegate OnScanResult;

        public MobileBarcodeScanningOptions Options
        {
            get => (MobileBarcodeScanningOptions)GetValue(OptionsProperty);
            set => SetValue(OptionsProperty, value);
        }

        public bool IsScanning
        {
            get => (bool)GetValue(IsScanningProperty);
            set => SetValue(IsScanningProperty, value);
        }

        public bool IsAnalyzing
        {
            get => (bool)GetValue(IsAnalyzingProperty);
            set => SetValue(IsAnalyzingProperty, value);
        }

        public bool IsTorchOn
        {
            get => (bool)GetValue(IsTorchOnProperty);
            set => SetValue(IsTorchOnProperty, value);
        }

        public bool HasTorch => DeviceHasTorch;

        // Host hook: the camera read text in the given format. Returns true when OnScanResult was raised.
        public bool SimulateScan(string text, BarcodeFormat format = BarcodeFormat.QR_CODE)
        {
            if (text == null)
                throw new ArgumentNullException(nameof(text));
            if (!IsScanning || !IsAnalyzing)
                return false;
            if (Options != null && !Options.Accepts(format))
                return false;
            var handler = OnScanResult;
            if (handler == null)
                return false;
            var result = new Result(text, System.Text.Encoding.UTF8.GetBytes(text), new ResultPoint[0], format);
            handler(result);
            return true;
        }

        void OnIsScanningChanged(bool scanning)
        {
            lock (ActiveLock)
            {
                if (scanning)
                    ActiveScanner = this;
                else if (ActiveScanner == this)
                    ActiveScanner = null;
            }
            if (!scanning)
                IsTorchOn = false;
        }
    }
}
