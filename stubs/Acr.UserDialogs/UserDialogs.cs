// Stand-in for the Acr.UserDialogs library (not served by NuGet here): UserDialogs.Instance shows
// toasts. The default instance has no screen: it records each toast in ToastHistory and raises
// the static Toasted event, so a host (phone) can print them.
using System;
using System.Collections.Generic;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        IDisposable Toast(ToastConfig config);
    }

    public static class UserDialogs
    {
        static readonly List<ToastConfig> _history = new List<ToastConfig>();

        public static IUserDialogs Instance { get; set; } = new RecordingUserDialogs();

        public static event Action<ToastConfig> Toasted;

        public static IReadOnlyList<ToastConfig> ToastHistory
        {
            get { lock (_history) return _history.ToArray(); }
        }

        class RecordingUserDialogs : IUserDialogs
        {
            public IDisposable Toast(ToastConfig config)
            {
                if (config == null)
                    throw new ArgumentNullException(nameof(config));
                lock (_history)
                    _history.Add(config);
                Toasted?.Invoke(config);
                return new NoOpDisposable();
            }
        }

        class NoOpDisposable : IDisposable
        {
            public void Dispose() { }
        }
    }
}
