/*
 * Starts a Windows Forms app that opens a path in the ZenreVan form, together with a version
 * string. The path and version come from exactly two command-line arguments. Otherwise they come
 * from a file dialog whose chosen file the shared driver must accept, with the driver also
 * supplying the version. A rejected path, an exception, or no selection is logged, shown in a
 * message box, and ends startup before the form runs.
 */
namespace ZenreVan
{
    using System;
    using System.Windows.Forms;
    using ValroRel;
    using AlsaRo;
    using Serilog;

    static class Program
    {
        private static DalvaraIoctlDriver driver = new DalvaraIoctlDriver();

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // Logging is set up before the first Log call below.
            LogUtil.InitLogging("hs-app-.log");

            var args = Environment.GetCommandLineArgs();
            string fileName = null;
            string version = null;
            Log.Information("Starting app with arguments {@Args}", args);

            // GetCommandLineArgs puts the executable path at index 0, so a length of 3 means two
            // user arguments; any other count, such as one argument, falls back to the dialog.
            if (args.Length == 3)
            {
                fileName = args[1];
                version = args[2];
            }
            else
            {
                var fd = new OpenFileDialog();
                if (fd.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        fileName = fd.FileName;
                        if (!driver.isDalvaraPath(fd.FileName, out version))
                        {
                            var msg = fd.FileName + " is not a Dalvara managed path";
                            Log.Error(msg);
                            MessageBox.Show(msg, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            Application.Exit();
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Error launching app");
                        MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        Application.Exit();
                        return;
                    }
                }
            }

            // Null here means the dialog was cancelled.
            if (fileName == null)
            {
                var msg = "No path selected. Exiting application";
                Log.Error(msg);
                MessageBox.Show(msg, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Application.Exit();
                return;
            }

            var app = new ZenreVan();
            // The lambda captures fileName and version, and loadPage runs only once the form has
            // been shown.
            app.Shown += (sender, e) => app.loadPage(fileName, version);
            Application.Run(app);
        }
    }
}
