using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace SolriDex.Tests
{
    /// <summary>
    /// The store's server stand-in, started once for the phone tests as its own process on
    /// https://store.api.example (stubs/setup points the name at this machine), and a new phone
    /// with empty data for each test. The tests run one at a time: Xamarin.Forms' state is static.
    /// </summary>
    public sealed class Store : IDisposable
    {
        static readonly string Root = FindRoot();
        readonly Process server;
        public readonly HttpClient Http = new HttpClient { BaseAddress = new Uri("https://store.api.example/") };

        public Store()
        {
            var dir = Path.Combine(Root, "stubs/StoreServer/bin", new DirectoryInfo(AppContext.BaseDirectory.TrimEnd('/')).Parent.Name, "net10.0");
            server = Process.Start(new ProcessStartInfo("dotnet", "StoreServer.dll --Store:ChatAutoAcceptSeconds=0")
            {
                WorkingDirectory = dir,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                Environment = { ["DOTNET_hostBuilder__reloadConfigOnChange"] = "false" }
            });
            server.OutputDataReceived += (s, e) => { };
            server.ErrorDataReceived += (s, e) => { };
            server.BeginOutputReadLine();
            server.BeginErrorReadLine();
            for (var i = 0; ; i++)
            {
                try
                {
                    Http.Send(new HttpRequestMessage(HttpMethod.Head, "/")).EnsureSuccessStatusCode();
                    return;
                }
                catch (Exception) when (i < 100 && !server.HasExited)
                {
                    Thread.Sleep(200);
                }
            }
        }

        /// <summary>A phone with no data yet, whose app is started online unless told otherwise.</summary>
        public Phone.Phone NewPhone()
        {
            return new Phone.Phone(Path.Combine(Path.GetTempPath(), "solridex-phone-" + Guid.NewGuid().ToString("N")));
        }

        /// <summary>The number the screen gives the first actionable line holding text.</summary>
        public static string N(string screen, string text)
        {
            var match = Regex.Match(screen, @"\[(\d+)\][^\n]*" + Regex.Escape(text));
            Assert.True(match.Success, "no [N] line with \"" + text + "\" on the screen:\n" + screen);
            return match.Groups[1].Value;
        }

        public string Get(string path) => Http.GetStringAsync(path).Result;

        public string Post(string path) => Http.PostAsync(path, null).Result.Content.ReadAsStringAsync().Result;

        static string FindRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "SolriDex.sln")))
            {
                dir = dir.Parent;
            }
            return dir.FullName;
        }

        public void Dispose()
        {
            if (!server.HasExited)
            {
                server.Kill(true);
            }
            server.Dispose();
        }
    }

    [CollectionDefinition("phone")]
    public class PhoneCollection : ICollectionFixture<Store>
    {
    }
}
