using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using Sage.Zenvato.API.Resolver;
using Xunit;

namespace PrivaVan.Tests
{
    /// <summary>
    /// Each case runs in an application domain of its own, as the resolver and the configuration
    /// it reads keep their state for the whole domain.
    /// </summary>
    public class ResolverTests
    {
        private static void InNewDomain(CrossAppDomainDelegate callback, string data = null)
        {
            AppDomain domain = AppDomain.CreateDomain("resolver", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.SetData("data", data);
                domain.DoCallBack(callback);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        /// <summary>
        /// Writes ProgramFolderOnly.dll into the folder. Under Mono an assembly that any live
        /// domain holds loads by name in every domain, so this one is made in a domain of its own.
        /// </summary>
        private static void SaveProgramFolderOnly()
        {
            AssemblyBuilder builder = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("ProgramFolderOnly"),
                AssemblyBuilderAccess.Save, (string)AppDomain.CurrentDomain.GetData("data"));
            builder.DefineDynamicModule("ProgramFolderOnly", "ProgramFolderOnly.dll");
            builder.Save("ProgramFolderOnly.dll");
        }

        private static void LoadAfterInitialize()
        {
            AssemblyInitializer.Initialize();
            Assembly.Load((string)AppDomain.CurrentDomain.GetData("data"));
        }

        private static void LoadAfterUnInitialize()
        {
            AssemblyInitializer.Initialize();
            AssemblyInitializer.UnInitialize();
            Assembly.Load((string)AppDomain.CurrentDomain.GetData("data"));
        }

        [Fact]
        public void AssemblyInTheProgramFolderLoadsUntilUnInitialize()
        {
            using (ZenvatoInstallation installation = new ZenvatoInstallation())
            {
                InNewDomain(SaveProgramFolderOnly, installation.ProgramFolder);
                string name = AssemblyName.GetAssemblyName(Path.Combine(installation.ProgramFolder, "ProgramFolderOnly.dll")).FullName;

                Assert.Throws<FileNotFoundException>(() => InNewDomain(LoadAfterUnInitialize, name));
                InNewDomain(LoadAfterInitialize, name);
            }
        }

        [Fact]
        public void MissingIniFileKeyOrFolderIsReported()
        {
            using (ZenvatoInstallation installation = new ZenvatoInstallation())
            {
                installation.WriteIni(null);
                Assert.Throws<FileNotFoundException>(() => InNewDomain(AssemblyInitializer.Initialize));

                installation.WriteIni("[INSTALL]\r\nDATAPATH=" + installation.ProgramFolder + "\r\n");
                Assert.Throws<ApplicationException>(() => InNewDomain(AssemblyInitializer.Initialize));

                installation.WriteIni("[INSTALL]\r\nPROGRAMPATH=" + installation.ProgramFolder + "-gone\r\n");
                Assert.Throws<DirectoryNotFoundException>(() => InNewDomain(AssemblyInitializer.Initialize));
            }
        }
    }
}
