// Stand-in for the Android phone: the device services the Android head registers with
// DependencyService, answered by the phone's own hardware stand-ins.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;
using SkiaSharp;
using SolriDex.Controls.Interface;
using SolriDex.Helpers;
using SolriDex.Models;
using SolriDex.Services;
using Xamarin.Forms;

namespace Phone
{
    /// <summary>Versions, clipboard, analytics, settings, toasts and the HTTP handler: what they do
    /// shows as lines of their own ("clipboard: ...", "analytics: ...", "toast: ...").</summary>
    sealed class DeviceServices : IVersions, IClipboard, IFirebaseAnalytics, ISettingsService, IMessage, IHttpMessageHandlerService
    {
        readonly Phone phone;
        public DeviceServices(Phone phone) => this.phone = phone;

        public string GetAppVersion() => phone.AppVersion;
        public string GetOSVersion() => "13";
        public string GetPackageName() => phone.PackageName;

        public void CopyToClipboard(string text)
        {
            phone.ClipboardText = text;
            phone.Print("clipboard: " + text);
        }

        public void LogEvent(string name, Dictionary<string, string> @params) =>
            phone.Print("analytics: " + name + (@params?.Count > 0 ? " {" + string.Join(", ", @params.Select(p => p.Key + "=" + p.Value)) + "}" : ""));
        public void SetCurrentScreen(string screenName, string screenClassOverride) => phone.Print("analytics: screen " + screenName);
        public void SetUserId(string username) => phone.Print("analytics: user " + username);

        public void OpenSettings() => phone.Print("opened: app settings");

        public void LongAlert(string message) => phone.Print("toast: " + message);
        public void ShortAlert(string message) => phone.Print("toast: " + message);

        public HttpMessageHandler GetHandler(CookieContainer cookieContainer) =>
            new NetworkHandler(phone.Loop) { InnerHandler = new HttpClientHandler { CookieContainer = cookieContainer } };
    }

    /// <summary>As on a phone, an answer to a request the UI thread sent reaches the app after the
    /// UI step that sent it, however fast the server is (a page that starts loading in its
    /// constructor is pushed before its data comes).</summary>
    sealed class NetworkHandler : DelegatingHandler
    {
        readonly MainLoop loop;
        public NetworkHandler(MainLoop loop) => this.loop = loop;

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var sent = base.SendAsync(request, cancellationToken);
            if (!loop.IsCurrent)
                return sent;
            var answer = new TaskCompletionSource<HttpResponseMessage>();
            sent.ContinueWith(t => loop.Post(() =>
            {
                if (t.IsCanceled)
                    answer.TrySetCanceled();
                else if (t.IsFaulted)
                    answer.TrySetException(t.Exception.InnerExceptions);
                else
                    answer.TrySetResult(t.Result);
            }), TaskScheduler.Default);
            return answer.Task;
        }
    }

    /// <summary>The fingerprint sensor, with the head's contract: every request ends once and then
    /// calls always (after onSuccess, after onFailure, or alone when cancelled).</summary>
    sealed class LocalAuth : ILocalAuth
    {
        readonly Phone phone;
        (Action Success, Action Failure, Action Always)? request;

        public LocalAuth(Phone phone) => this.phone = phone;

        public bool Waiting => request != null;

        public LocalAuthHelper.LocalAuthType GetLocalAuthType() => phone.LocalAuthType;

        public void Authenticate(Action onSuccess, Action onFailure, Action always)
        {
            Cancel();
            request = (onSuccess, onFailure, always);
            if (GetLocalAuthType() != LocalAuthHelper.LocalAuthType.TouchId)
                Finish(false);
        }

        public void Cancel() => Finish(null);

        /// <summary>`finger ok` (a recognised finger) or `finger fail` (the sensor gives up).</summary>
        public bool Touch(bool ok)
        {
            if (request == null)
                return false;
            Finish(ok);
            return true;
        }

        void Finish(bool? ok)
        {
            var ending = request;
            request = null;
            if (ending == null)
                return;
            (ok == true ? ending.Value.Success : ok == false ? ending.Value.Failure : null)?.Invoke();
            ending.Value.Always?.Invoke();
        }
    }

    /// <summary>Resizes with SkiaSharp as the head does with Android's Bitmap (JPEG 80, PNG kept, null for
    /// bytes that are no image).</summary>
    sealed class MediaService : MediaServiceBase, IMediaService
    {
        public byte[] ResizeImage(byte[] imageData, float width, float height)
        {
            using (var bitmap = Decode(imageData))
            {
                if (bitmap == null)
                    return null;
                var ratio = bitmap.Height > bitmap.Width ? bitmap.Height / height : bitmap.Width / width;
                return Resize(bitmap, bitmap.Width / ratio, bitmap.Height / ratio, GetImageType(imageData));
            }
        }

        public byte[] ResizeImage(byte[] imageData, float percent)
        {
            using (var bitmap = Decode(imageData))
                return bitmap == null ? null : Resize(bitmap, bitmap.Width * percent, bitmap.Height * percent, GetImageType(imageData));
        }

        /// <summary>Null for bytes that are no image, as Android's decoder gives (SkiaSharp's throws).</summary>
        static SKBitmap Decode(byte[] data) => SKBitmap.DecodeBounds(data).IsEmpty ? null : SKBitmap.Decode(data);

        static byte[] Resize(SKBitmap bitmap, float width, float height, ImageType type)
        {
            using (var resized = bitmap.Resize(new SKImageInfo(Math.Max(1, (int)width), Math.Max(1, (int)height)), SKFilterQuality.Medium))
            using (var image = SKImage.FromBitmap(resized))
            using (var data = image.Encode(type == ImageType.PNG ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg, 80))
                return data.ToArray();
        }
    }

    /// <summary>The recognizer and MainActivity's part in speech: the results go out as STT then
    /// FINAL, or CANCELED, with IMessageSender as the sender type.</summary>
    sealed class SpeechToText : ISpeechToText, IMessageSender
    {
        public bool Listening { get; private set; }

        public void ListenUntilPause() => Listening = true;

        public void Cancel()
        {
            if (!Listening)
                return;
            Listening = false;
            MessagingCenter.Send<IMessageSender>(this, SpeechToTextConstants.CANCELED);
        }

        public bool Hear(string text)
        {
            if (!Listening)
                return false;
            Listening = false;
            MessagingCenter.Send<IMessageSender, string>(this, SpeechToTextConstants.STT, text ?? "");
            MessagingCenter.Send<IMessageSender>(this, SpeechToTextConstants.FINAL);
            return true;
        }
    }

    sealed class ToolbarBadges : IToolbarItemBadgeService
    {
        readonly ConditionalWeakTable<ToolbarItem, string> badges = new ConditionalWeakTable<ToolbarItem, string>();

        public void SetBadge(Page page, ToolbarItem item, string value, Color backgroundColor, Color textColor)
        {
            badges.Remove(item);
            if (!string.IsNullOrEmpty(value) && value != "0")
                badges.Add(item, value);
        }

        public string Get(ToolbarItem item) => badges.TryGetValue(item, out var value) ? value : null;
    }

    /// <summary>The phone's reverse geocoder (Android's Geocoder asks a map service): the postal
    /// code whose centre lies nearest the position, within 25 km, from a small gazetteer.</summary>
    static class Geocoder
    {
        static readonly (string Zip, string Town, double Lat, double Lon)[] Places =
        {
            ("97201", "Portland", 45.507, -122.690), ("97209", "Portland", 45.531, -122.684), ("97214", "Portland", 45.514, -122.645),
            ("97030", "Gresham", 45.509, -122.431), ("98660", "Vancouver", 45.640, -122.680), ("98101", "Seattle", 47.610, -122.334),
            ("98121", "Seattle", 47.615, -122.347), ("98134", "Seattle", 47.574, -122.335), ("83702", "Boise", 43.632, -116.205),
            ("95814", "Sacramento", 38.580, -121.494), ("10001", "New York", 40.750, -73.997)
        };

        public static IEnumerable<Address> Lookup(Position p)
        {
            double Km((string, string, double Lat, double Lon) z)
            {
                double R(double d) => d * Math.PI / 180;
                var h = Math.Pow(Math.Sin(R(z.Lat - p.Latitude) / 2), 2) + Math.Cos(R(p.Latitude)) * Math.Cos(R(z.Lat)) * Math.Pow(Math.Sin(R(z.Lon - p.Longitude) / 2), 2);
                return 6371 * 2 * Math.Asin(Math.Sqrt(h));
            }
            return Places.Where(z => Km(z) <= 25).OrderBy(Km).Take(1)
                .Select(z => new Address { Latitude = p.Latitude, Longitude = p.Longitude, PostalCode = z.Zip, Locality = z.Town });
        }
    }
}
