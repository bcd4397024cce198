// Stand-in for the Plugin.Media library (Xam.Plugin.Media; not served by NuGet here):
// CrossMedia.Current gets photos from the host (phone) through the PhotoPathProvider hook, which
// returns the path of an existing image file (null = the user cancelled). Its argument is true for
// the camera and false for the gallery. A camera photo is copied into
// $PHONE_DATA/Pictures/<Directory>/<Name> (PHONE_DATA defaults to ./data). With no provider there
// is no camera and picking returns null.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; set; } = new SimulatedMedia();

        // Device hook: (fromCamera) => path of the photo file, or null when cancelled.
        public static Func<bool, Task<string>> PhotoPathProvider { get; set; }

        class SimulatedMedia : IMedia
        {
            public bool IsCameraAvailable => PhotoPathProvider != null;

            public bool IsTakePhotoSupported => true;

            public bool IsPickPhotoSupported => true;

            public async Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
            {
                if (options == null)
                    throw new ArgumentNullException(nameof(options));
                var source = await GetPhotoPath(true).ConfigureAwait(false);
                if (source == null)
                    return null;

                var folder = Path.Combine(DataFolder(), "Pictures", Clean(options.Directory ?? ""));
                Directory.CreateDirectory(folder);
                var name = Clean(string.IsNullOrWhiteSpace(options.Name) ? $"IMG_{DateTime.Now:yyyyMMdd_HHmmss}.jpg" : options.Name);
                var target = Path.Combine(folder, name);
                for (var i = 1; File.Exists(target); i++)
                    target = Path.Combine(folder, $"{Path.GetFileNameWithoutExtension(name)}_{i}{Path.GetExtension(name)}");
                File.Copy(source, target);
                return new MediaFile(target);
            }

            public async Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
            {
                var source = await GetPhotoPath(false).ConfigureAwait(false);
                return source == null ? null : new MediaFile(source);
            }

            static async Task<string> GetPhotoPath(bool fromCamera)
            {
                var provider = PhotoPathProvider;
                if (provider == null)
                    return null;
                var path = await provider(fromCamera).ConfigureAwait(false);
                if (path == null)
                    return null;
                if (!File.Exists(path))
                    throw new FileNotFoundException("Photo file not found.", path);
                return Path.GetFullPath(path);
            }

            static string DataFolder()
            {
                var folder = Environment.GetEnvironmentVariable("PHONE_DATA");
                return string.IsNullOrEmpty(folder) ? Path.Combine(Directory.GetCurrentDirectory(), "data") : folder;
            }

            static string Clean(string name)
            {
                foreach (var c in Path.GetInvalidFileNameChars())
                    name = name.Replace(c, '_');
                return name;
            }
        }
    }
}
