using System;
using System.IO;

namespace PrivaVan.Tests
{
    /// <summary>
    /// A Zenvato program folder in a temporary folder, holding the Zenvato API stand-in and a copy
    /// of its sample data, and the Zenvato INI file that names it. Dispose puts the INI file back.
    /// </summary>
    public sealed class ZenvatoInstallation : IDisposable
    {
        /// <summary>
        /// Where ZenvatoConfiguration looks under Mono, read through MONO_IOMAP.
        /// </summary>
        private const string IniFile = "/usr/share/Sage/Zenvato/Zenvato270.ini";

        /// <summary>
        /// The stand-in's sources, with its sample data.
        /// </summary>
        private static readonly string StandInFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
            "..", "..", "..", "..", "stubs", "Sage.Zenvato.API");

        private readonly string m_previousIni = File.Exists(IniFile) ? File.ReadAllText(IniFile) : null;

        public ZenvatoInstallation()
        {
            ProgramFolder = Path.Combine(Path.GetTempPath(), "Zenvato-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(ProgramFolder);
            // The stand-in as built in the same configuration as the tests.
            File.Copy(Path.Combine(StandInFolder, "bin", new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Name,
                "net48", "Sage.Zenvato.API.dll"), Path.Combine(ProgramFolder, "Sage.Zenvato.API.dll"));
            File.Copy(Path.Combine(StandInFolder, "Companies.xml"), DataFile);
            WriteIni("[INSTALL]\r\nPROGRAMPATH=" + ProgramFolder + "\r\n");
        }

        public string ProgramFolder { get; }

        public string DataFile => Path.Combine(ProgramFolder, "Companies.xml");

        /// <summary>
        /// Writes the INI file, or deletes it when text is null.
        /// </summary>
        public void WriteIni(string text)
        {
            if (text == null)
            {
                File.Delete(IniFile);
                return;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(IniFile));
            File.WriteAllText(IniFile, text);
        }

        public void Dispose()
        {
            WriteIni(m_previousIni);
            Directory.Delete(ProgramFolder, true);
        }
    }
}
