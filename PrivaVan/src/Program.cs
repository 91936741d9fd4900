/*
 * Runs the tray form on an STA thread, letting only one copy run per logon session through a named
 * mutex.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

// Names the mutex that lets only one copy of this program run.
[assembly: Guid("097f5618-f3de-4986-a37a-44423b06e8a4")]

namespace PrivaVan
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            try
            {
                // Finds the Zenvato API in the program folder named by the Zenvato INI file; a
                // missing file, key or folder throws to the message box below.
                Sage.Zenvato.API.Resolver.AssemblyInitializer.Initialize();
                Run();
            }
            catch (Exception ex)
            {
                // Any exception that escapes the form is shown in a message box, and the
                // application then ends.
                MessageBox.Show(ex.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Kept apart from Main: the runtime loads the Zenvato API types that Form1 uses when it
        /// compiles this method, which must come after the resolver is attached.
        /// </summary>
        static void Run()
        {
            using (var mutex = new Mutex(false, "Local\\" + ((GuidAttribute)Attribute.GetCustomAttribute(System.Reflection.Assembly.GetExecutingAssembly(), typeof(GuidAttribute))).Value))
            {
                // WaitOne with a zero timeout tests the mutex without waiting, so a second
                // copy returns at once.
                if (!mutex.WaitOne(0, false))
                    return;
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new Form1());
            }
        }
    }
}
