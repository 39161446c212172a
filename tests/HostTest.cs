using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Microsoft.Win32;
using Xunit;

// The tests share the user's registry.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RhinoTdynWindTunnel.Tests
{
    /// <summary>
    /// Runs the plug-in in the Rhino stand-in as a user would, in a folder of its own, with
    /// simulators registered under HKCU\SOFTWARE\Compass and removed again.
    /// </summary>
    public abstract class HostTest : IDisposable
    {
        protected static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        protected readonly string Temp = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        protected HostTest()
        {
            Unregister();
        }

        public void Dispose()
        {
            Unregister();
            Directory.Delete(Temp, true);
        }

        private static void Unregister()
        {
            foreach (string product in new[] { "WindTunnel", "WindTunnelCFD" })
            {
                Registry.CurrentUser.DeleteSubKeyTree("SOFTWARE\\Compass\\" + product, false);
            }
        }

        /// <summary>Registers a version whose install folder holds the simulator stand-in, or nothing.</summary>
        protected void Register(string product, string version, bool withSimulator = true)
        {
            string folder = Directory.CreateDirectory(Path.Combine(Temp, product + version)).FullName;
            if (withSimulator)
            {
                File.Copy(Path.Combine(Bin, "wt.exe"), Path.Combine(folder, "wt.exe"));
            }
            using (var key = Registry.CurrentUser.CreateSubKey("SOFTWARE\\Compass\\" + product + "\\" + version))
            {
                key.SetValue("InstallPath", folder);
            }
        }

        /// <summary>Puts the browser stand-in where Mono looks for both download pages.</summary>
        protected void OfferBrowser()
        {
            var command = new TdynWindTunnelCommand();
            foreach (string url in new[] { command.WindTunnelUrlEng, command.WindTunnelUrlSpa })
            {
                string page = Path.Combine(Temp, url.Replace("//", "/"));
                Directory.CreateDirectory(Path.GetDirectoryName(page));
                File.Copy(Path.Combine(Bin, "browser"), page);
            }
        }

        /// <summary>
        /// Starts Rhino on a model of two points in the given units and language, types the lines
        /// at its prompts and returns all that was printed.
        /// </summary>
        protected string Run(string units, string lang, params string[] lines)
        {
            var start = new ProcessStartInfo("mono", $"\"{Path.Combine(Bin, "RhinoHost.exe")}\" \"{Path.Combine(Bin, "RhinoTdynWindTunnel.dll")}\" {units} 1,2,3 -4,5.5,6000")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8,
                WorkingDirectory = Temp
            };
            start.EnvironmentVariables["LANG"] = lang;
            start.EnvironmentVariables.Remove("LC_ALL");
            using (var rhino = Process.Start(start))
            {
                rhino.StandardInput.Write(string.Join("\n", lines) + "\n");
                rhino.StandardInput.Close();
                string output = rhino.StandardOutput.ReadToEnd();
                rhino.WaitForExit();
                return output;
            }
        }
    }
}
