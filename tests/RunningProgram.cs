using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Xml;

namespace PrivaVan.Tests
{
    /// <summary>
    /// PrivaVan.exe started under Mono as the README starts it, from the tests' output folder, with
    /// a fresh Watch folder and log, on its own Zenvato installation.
    /// </summary>
    public sealed class RunningProgram : IDisposable
    {
        public static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;
        public static readonly string Watch = Path.Combine(Folder, "Watch");
        public static readonly string Log = Path.Combine(Folder, "MIRITIA-SageInterface.log");

        public RunningProgram()
        {
            if (Directory.Exists(Watch))
                Directory.Delete(Watch, true);
            File.Delete(Log);
            Installation = new ZenvatoInstallation();
            ProcessStartInfo start = new ProcessStartInfo("mono", "PrivaVan.exe") { WorkingDirectory = Folder, UseShellExecute = false };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            Process = Process.Start(start);
        }

        public ZenvatoInstallation Installation { get; }

        public Process Process { get; }

        /// <summary>
        /// Drops the request into Watch under the given name and returns the response, once the
        /// request has been moved to Processed.
        /// </summary>
        public XmlDocument Send(string name, string request)
        {
            string file = name + ".xml";
            string temporary = Path.Combine(Folder, file + ".tmp");
            File.WriteAllText(temporary, request);
            Wait(() => Directory.Exists(Path.Combine(Watch, "Output")));
            File.Move(temporary, Path.Combine(Watch, file));
            Wait(() => File.Exists(Path.Combine(Watch, "Processed", file)));
            XmlDocument response = new XmlDocument();
            response.Load(Path.Combine(Watch, "Output", file));
            return response;
        }

        private static void Wait(Func<bool> condition)
        {
            for (int i = 0; i < 300 && !condition(); i++)
                Thread.Sleep(100);
            if (!condition())
                throw new TimeoutException();
        }

        public void Dispose()
        {
            if (!Process.HasExited)
                Process.Kill();
            Process.WaitForExit();
            Installation.Dispose();
        }
    }
}
