using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using ZipRar.Core;
using System.Diagnostics;

namespace ZipRar.Services
{
    /// <summary>
    /// Glues ZipRar's <see cref="UpdateClient"/> to the app: version, settings, downloading and
    /// handing the installer to Windows once the window closes.
    /// </summary>
    /// <remarks>
    /// A running executable cannot replace itself, so updating is delegated: the app downloads
    /// a verified installer and starts it, either on request or once the app exits.
    /// </remarks>
    public static class UpdateService
    {
        public const string Website = "https://downloads.example";
        private static readonly TimeSpan CheckInterval = TimeSpan.FromHours(24);
        private static readonly string Folder = Path.Combine(Path.GetTempPath(), "ZipRar", "updates");
        private static readonly HttpClient Http = CreateHttp();

        /// <summary>The version of this running build (major, minor and build only).</summary>
        public static Version Current
        {
            get
            {
                Version v = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                return new Version(v.Major, v.Minor, v.Build);
            }
        }

        /// <summary>
        /// Automatic updates only make sense when ZipRar was installed properly — i.e. it can be
        /// upgraded over itself. A portable copy is left to the user. The uninstaller next to the
        /// .exe is the marker of an installed copy.
        /// </summary>
        public static bool CanInstall =>
            File.Exists(Path.Combine(Path.GetDirectoryName(Environment.ProcessPath)!, "unins000.exe"));

        /// <summary>Where the downloaded installer waits until the app exits.</summary>
        public static string? PendingInstaller { get; set; }

        /// <summary>Whether automatic updates are on and 24 hours have passed since the last check.</summary>
        public static bool IsCheckDue(AppSettings settings) =>
            settings.AutoUpdate && DateTime.UtcNow - settings.LastUpdateCheck > CheckInterval;

        public static Task<UpdateInfo?> CheckAsync(CancellationToken token = default) =>
            Client().CheckAsync(Current, token);

        public static Task<string> DownloadAsync(UpdateInfo info, CancellationToken token = default) =>
            Client().DownloadAsync(info, Folder, token: token);

        /// <summary>Runs the installer now and lets it relaunch ZipRar.</summary>
        public static void InstallAndRestart()
        {
            if (PendingInstaller is { } path)
            {
                PendingInstaller = null;
                Process.Start(path,
                    "/SILENT /SUPPRESSMSGBOXES /NORESTART /AUTOUPDATE=1");
            }
        }

        /// <summary>Called on exit: applies an update in the background, without asking twice.</summary>
        public static void InstallOnExit()
        {
            if (PendingInstaller is { } path)
            {
                PendingInstaller = null;
                Process.Start(path,
                    "/VERYSILENT /SUPPRESSMSGBOXES /NORESTART");
            }
        }

        /// <summary>Removes the downloaded installers.</summary>
        public static void CleanDownloads()
        {
            try
            {
                if (Directory.Exists(Folder))
                    Directory.Delete(Folder, recursive: true);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
            }
        }

        private static UpdateClient Client() => new(
            Http,
            new Uri(Website + "/update/"),
            "-----BEGIN PUBLIC KEY-----\nMFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEn37XFZs7o2Kva9cggDHy6xqLUgvW\ne7SWmEGtRdDnUtjeX6Fn/CnW6LRag4q5oQ60ojdIK6WujeUTG21Agu+n/A==\n-----END PUBLIC KEY-----");

        private static HttpClient CreateHttp()
        {
            var http = new HttpClient { Timeout = TimeSpan.FromMinutes(10) };
            http.DefaultRequestHeaders.UserAgent.ParseAdd($"ZipRar/{Current}");
            return http;
        }
    }
}
