using System.IO;
using System.Reflection;
using System.Windows.Forms;
using MiritiaCommonFunctions;
using Sage.Zenvato.API.Resolver;
using Xunit;

namespace PrivaVan.Tests
{
    /// <summary>
    /// Form1 in the tests' own process, with the Zenvato API found through the resolver as
    /// Program.Main finds it.
    /// </summary>
    public class FormTests : IClassFixture<ZenvatoInstallation>
    {
        public FormTests(ZenvatoInstallation installation)
        {
            // Kept out of the test methods: the runtime loads the Zenvato API types of Form1
            // when it compiles a method that uses Form1.
            AssemblyInitializer.Initialize();
        }

        [Fact]
        public void TrayExitClosesTheForm()
        {
            Form1 form = new Form1();
            ToolStripMenuItem exit = (ToolStripMenuItem)typeof(Form1)
                .GetField("exitToolStripMenuItem", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);

            exit.PerformClick();

            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void RefusedApplicationIdentifierIsLogged()
        {
            string log = Path.GetTempFileName();
            Form1.LOG = new Logger(log, Logger.Level.DEBUG, 100000);

            Form1.OpenSession("");

            Assert.Contains("Your application identifier was rejected.", File.ReadAllText(log));
            File.Delete(log);
        }

        [Fact]
        public void GetNextFileNameNumbersTakenNames()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);

            Assert.Equal(folder + @"\report.xml", Form1.GetNextFileName(folder, "report", "xml"));
            File.WriteAllText(Path.Combine(folder, "report.xml"), "");
            File.WriteAllText(Path.Combine(folder, "report(1).xml"), "");
            Assert.Equal(folder + @"\report(2).xml", Form1.GetNextFileName(folder, "report", "xml"));
            Assert.Equal(folder + @"\report(2).xml", Form1.GetNextFileName(folder, "report.xml"));
            Directory.Delete(folder, true);
        }
    }
}
