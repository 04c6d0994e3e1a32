// Stand-in for the Squirrel update framework (not served by NuGet), written from this program's
// calls. HandleEvents runs the hook that the installer's command line asks for; UpdateApp reads the
// RELEASES list at the given URL or folder and reports the newest release above the running
// version, or null when there is none. Downloading and installing a release is not rebuilt.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Squirrel
{
    public class SemanticVersion : IComparable<SemanticVersion>
    {
        public SemanticVersion(Version version)
        {
            Version = version;
        }

        public Version Version { get; }

        /// <summary>
        /// Parse accepts only what System.Version.Parse accepts, so a version with a prerelease
        /// suffix such as 1.0.0-beta throws here, while Squirrel's SemanticVersion accepts it.
        /// </summary>
        public static SemanticVersion Parse(string text) => new SemanticVersion(System.Version.Parse(text));

        public int CompareTo(SemanticVersion other) => Version.CompareTo(other?.Version);
    }

    [Flags]
    public enum ShortcutLocation
    {
        StartMenu = 1,
        Desktop = 2
    }

    public interface IAppTools
    {
        void SetProcessAppUserModelId();

        void CreateShortcutForThisExe(ShortcutLocation location);

        void RemoveShortcutForThisExe(ShortcutLocation location);
    }

    public delegate void SquirrelHook(SemanticVersion version, IAppTools tools);

    public delegate void SquirrelRunHook(SemanticVersion version, IAppTools tools, bool firstRun);

    public static class SquirrelAwareApp
    {
        /// <summary>
        /// Install and uninstall run their hook and end the process, as the installer expects;
        /// a normal start runs the every-run hook.
        /// </summary>
        public static void HandleEvents(SquirrelHook onInitialInstall = null, SquirrelHook onAppUpdate = null,
            SquirrelHook onAppObsoleted = null, SquirrelHook onAppUninstall = null, SquirrelRunHook onEveryRun = null)
        {
            string[] args = Environment.GetCommandLineArgs().Skip(1).ToArray();
            var tools = new AppTools();
            SemanticVersion current = new SemanticVersion(Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(0, 0));
            SemanticVersion argVersion = args.Length > 1 && Version.TryParse(args[1], out var v) ? new SemanticVersion(v) : current;

            switch (args.FirstOrDefault())
            {
                case "--squirrel-install":
                    onInitialInstall?.Invoke(argVersion, tools);
                    Environment.Exit(0);
                    break;
                case "--squirrel-updated":
                    onAppUpdate?.Invoke(argVersion, tools);
                    Environment.Exit(0);
                    break;
                case "--squirrel-obsolete":
                    onAppObsoleted?.Invoke(argVersion, tools);
                    Environment.Exit(0);
                    break;
                case "--squirrel-uninstall":
                    onAppUninstall?.Invoke(argVersion, tools);
                    Environment.Exit(0);
                    break;
                default:
                    onEveryRun?.Invoke(current, tools, args.Contains("--squirrel-firstrun"));
                    break;
            }
        }
    }

    /// <summary>Shortcuts are written as internet shortcut files that open this executable.</summary>
    internal class AppTools : IAppTools
    {
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SetCurrentProcessExplicitAppUserModelID(string appId);

        private static string ExePath => Environment.ProcessPath;

        private static string AppName => Path.GetFileNameWithoutExtension(ExePath);

        public void SetProcessAppUserModelId()
        {
            if (OperatingSystem.IsWindows())
            {
                SetCurrentProcessExplicitAppUserModelID(AppName);
            }
        }

        public void CreateShortcutForThisExe(ShortcutLocation location)
        {
            foreach (string file in ShortcutFiles(location))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                // The stub writes a .url internet shortcut, while Squirrel creates .lnk shell
                // links.
                File.WriteAllText(file, $"[InternetShortcut]\r\nURL={new Uri(ExePath).AbsoluteUri}\r\nIconFile={ExePath}\r\nIconIndex=0\r\n");
            }
        }

        public void RemoveShortcutForThisExe(ShortcutLocation location)
        {
            foreach (string file in ShortcutFiles(location))
            {
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
            }
        }

        private static IEnumerable<string> ShortcutFiles(ShortcutLocation location)
        {
            var folders = new List<string>();
            if (location.HasFlag(ShortcutLocation.StartMenu))
            {
                folders.Add(Environment.GetFolderPath(Environment.SpecialFolder.Programs));
            }
            if (location.HasFlag(ShortcutLocation.Desktop))
            {
                folders.Add(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
            }
            return folders.Where(f => !string.IsNullOrEmpty(f)).Select(f => Path.Combine(f, AppName + ".url"));
        }
    }

    /// <summary>One line of a RELEASES file: the package file name carries the release's version.</summary>
    public class ReleaseEntry
    {
        private static readonly Regex VersionInName = new Regex(@"-(\d+(\.\d+){1,3})-\w+\.nupkg", RegexOptions.IgnoreCase);

        public SemanticVersion Version { get; private set; }

        public static ReleaseEntry ParseReleaseEntry(string line)
        {
            Match match = VersionInName.Match(line);
            // A line without a matching package name gives null in this stub, unlike Squirrel,
            // which throws on an invalid release entry. UpdateApp relies on that null to skip
            // blank lines, such as the empty piece after a trailing newline, and any other lines.
            return match.Success ? new ReleaseEntry { Version = SemanticVersion.Parse(match.Groups[1].Value) } : null;
        }
    }

    public interface IUpdateManager : IDisposable
    {
        Task<ReleaseEntry> UpdateApp();
    }

    public class UpdateManager : IUpdateManager
    {
        private readonly string _urlOrPath;

        public UpdateManager(string urlOrPath)
        {
            _urlOrPath = urlOrPath;
        }

        /// <summary>The newest release in RELEASES above the running version, or null.</summary>
        public async Task<ReleaseEntry> UpdateApp()
        {
            string releases;
            if (Uri.TryCreate(_urlOrPath, UriKind.Absolute, out Uri uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                using var client = new HttpClient();
                releases = await client.GetStringAsync(_urlOrPath.TrimEnd('/') + "/RELEASES");
            }
            else
            {
                releases = await File.ReadAllTextAsync(Path.Combine(_urlOrPath, "RELEASES"));
            }

            var current = new SemanticVersion(Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(0, 0));
            return releases.Split('\n')
                .Select(ReleaseEntry.ParseReleaseEntry)
                .Where(r => r != null && r.Version.CompareTo(current) > 0)
                .OrderByDescending(r => r.Version)
                .FirstOrDefault();
        }

        public void Dispose()
        {
        }
    }
}
