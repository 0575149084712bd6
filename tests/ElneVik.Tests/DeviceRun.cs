/*
 * Starts the app's device program as a child dotnet process, feeds it a command script on standard
 * input and gathers everything it prints, so tests can search it. Run can pause at "--" lines,
 * which lets a test change service data between steps. After cuts one command's screen out of the
 * gathered text, using the "> command" echo that comes before each screen.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace ElneVik.Tests
{
    /// <summary>
    /// Starts the app on the device stand-in (built beside the tests) with a command script and
    /// returns its screen output.
    /// </summary>
    public static class DeviceRun
    {
        static string RepositoryRoot
        {
            get
            {
                // Walks up from the test binary's folder to the first folder holding ElneVik.slnx.
                // Parent of a root is null, so the loop ends in a NullReferenceException when no
                // such folder exists.
                var dir = new DirectoryInfo(AppContext.BaseDirectory);
                while (!File.Exists(Path.Combine(dir.FullName, "ElneVik.slnx")))
                    dir = dir.Parent;
                return dir.FullName;
            }
        }

        /// <summary>
        /// Both paths use the test build's own configuration, so a Release test run starts the
        /// Release builds.
        /// </summary>
        public static string Device => Path.Combine(RepositoryRoot, "stubs", "Device", "bin", Configuration, "net10.0", "Device.dll");
        public static string Services => Path.Combine(RepositoryRoot, "stubs", "Services", "bin", Configuration, "net10.0", "Services.dll");
        /// <summary>
        /// BaseDirectory ends in a slash, e.g. ".../bin/Debug/net10.0/". Trimming it leaves net10.0
        /// as the last segment, so Parent.Name gives "Debug".
        /// </summary>
        static string Configuration => new DirectoryInfo(AppContext.BaseDirectory.TrimEnd('/')).Parent.Name;

        public static string NewHome()
        {
            // The GUID in "N" format (32 hex digits) keeps the homes of separate runs apart.
            string home = Path.Combine(Path.GetTempPath(), "elnevik-device-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            return home;
        }

        /// <summary>
        /// Runs the script; where a line "--" stands, waits until the device has shown the screen
        /// after the commands before it, then calls between.
        /// </summary>
        public static string Run(string home, string script, IDictionary<string, string> environment = null, Action between = null)
        {
            var start = new ProcessStartInfo("dotnet", "\"" + Device + "\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            // HOME decides where the app keeps its personal files. SERVICES_BASE_URL defaults to
            // the loopback discard port, and the caller's environment, applied after it, can
            // replace it.
            start.Environment["HOME"] = home;
            start.Environment["SERVICES_BASE_URL"] = "http://127.0.0.1:9";
            foreach (var pair in environment ?? new Dictionary<string, string>())
                start.Environment[pair.Key] = pair.Value;
            using (var process = Process.Start(start))
            {
                var errors = new StringBuilder();
                // Standard error is read asynchronously, so a full error pipe cannot block the
                // child while this method reads standard output line by line.
                process.ErrorDataReceived += (s, e) => errors.AppendLine(e.Data);
                process.BeginErrorReadLine();
                var output = new StringBuilder();
                // Carriage returns are dropped first, so scripts with Windows line ends split too;
                // e.g. "a\n--\nb" gives the parts "a" and "b".
                var parts = script.Replace("\r", "").Split("\n--\n");
                for (int i = 0; i < parts.Length; i++)
                {
                    // Before every part but the first, this sends show and copies output up to the
                    // blank line that follows the "> show" echo. between is called only after
                    // that, so it runs once the earlier commands have been handled.
                    if (i > 0)
                    {
                        process.StandardInput.Write("show\n");
                        process.StandardInput.Flush();
                        bool shown = false;
                        for (string line; (line = process.StandardOutput.ReadLine()) != null;)
                        {
                            output.AppendLine(line);
                            // Blank lines printed before the echo belong to earlier screens and do
                            // not end the wait.
                            if (line == "> show")
                                shown = true;
                            else if (shown && line.Length == 0)
                                break;
                        }
                        between?.Invoke();
                    }
                    // The split removed each part's last newline, so it is added back here.
                    process.StandardInput.Write(parts[i] + "\n");
                    process.StandardInput.Flush();
                }
                // quit and the closed input end the script; ReadToEnd then collects the rest of
                // the output until the process closes its stream.
                process.StandardInput.Write("quit\n");
                process.StandardInput.Close();
                output.Append(process.StandardOutput.ReadToEnd());
                // The process gets two minutes to exit before it is killed; the output gathered so
                // far is returned either way.
                if (!process.WaitForExit(120000))
                    process.Kill();
                // Standard error comes after the output, so Contains checks on the result also see
                // error text.
                return output.Replace("\r", "").ToString() + errors;
            }
        }

        /// <summary>
        /// The screen printed after the given command (the text between its echo and the next one):
        /// its last run, or the given one counted from 1.
        /// </summary>
        public static string After(string output, string command, int occurrence = -1)
        {
            // The trailing newline keeps "tap X" from matching the echo of a longer command such
            // as "tap X more".
            string echo = "> " + command + "\n";
            int start = -1;
            // For occurrence 2, the first search finds the first echo and the second search starts
            // one character past it; e.g. this finds the second "wait 500".
            if (occurrence < 0)
                start = output.LastIndexOf(echo, StringComparison.Ordinal);
            else
                for (int i = 0; i < occurrence; i++)
                    start = output.IndexOf(echo, start + 1, StringComparison.Ordinal);
            if (start < 0)
                return "";
            // A screen ends where the next echo begins, on a line starting with "> ". Searching
            // from start + 2 skips this echo's own "> ". The last screen runs to the end of the
            // output, including any appended error text.
            int end = output.IndexOf("\n> ", start + 2, StringComparison.Ordinal);
            return end < 0 ? output.Substring(start) : output.Substring(start, end - start);
        }

        /// <summary>
        /// Answers the opening dialog with OK, passes the two intro pages, keeps English only and
        /// picks only the Jumping category.
        /// </summary>
        public const string FirstRunWizard = "answer OK\ntap Continue\ntap Let's go!\ntap Next!\ntap Jumping\ntap Enjoy Renrino!";

        /// <summary>The first run with English, the other languages named, and every category; the advert popup is left open.</summary>
        public static string WizardWithAllCategories(params string[] languages) =>
            "answer OK\ntap Continue\ntap Let's go!\n" + string.Concat(Array.ConvertAll(languages, x => "tap " + x + "\n"))
            + "tap Next!\ntap Dressage\ntap Jumping\ntap Other disciplines\ntap Other news\ntap Auctions & Breeding\ntap Enjoy Renrino!";
    }
}
