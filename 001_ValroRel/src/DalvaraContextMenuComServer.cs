using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Messaging;
using System.Windows.Forms;
using Serilog;
using SharpShell.Attributes;

// To make sure we register with the COM infrastructure, we must mark the
// assembly as [ComVisible].
[assembly: ComVisible(true)]
namespace ValroRel
{
    /// <summary>
    /// The ContextMenuComServer is a shell context menu handler for Dalvara paths
    /// </summary>
    [ComVisible(true)]
    [COMServerAssociation(AssociationType.AllFilesAndFolders)]
    [COMServerAssociation(AssociationType.Class, "NetShare")]
    [COMServerAssociation(AssociationType.Drive)]
    public class DalvaraContextMenuComServer: SharpShell.SharpContextMenu.SharpContextMenu
    {

        private string version = "";
        private DalvaraIoctlDriver driver = new DalvaraIoctlDriver();
        /// <summary>
        /// Determines whether this instance can show the shell context menu.
        /// </summary>
        /// <returns>
        ///   true if it can show the context menu; otherwise, false.
        /// </returns>
        protected override bool CanShowMenu()
        {
            try
            {
                return SelectedItemPaths.Count() == 1 && driver.isDalvaraPath(SelectedItemPaths.First(), out version);
            }
            catch (Exception e)
            {
                LogError(e.Message, e);
            }

            return false;
        }


        /// <summary>
        /// Creates the shell context menu.
        /// </summary>
        /// <returns>
        /// The shell context menu for this instance.
        /// </returns>
        protected override ContextMenuStrip CreateMenu()
        {
            //  Create the menu strip.
            var contextMenuStrip = new ContextMenuStrip();

            ToolStripMenuItem item = new ToolStripMenuItem
            {
                Text = "Open Dalvara",
                Image = Properties.Resources.hs_logo_16
            };

            item.ImageScaling = ToolStripItemImageScaling.SizeToFit;

            item.Click += (sender, args) => launchApp();

            //  Add the item.
            contextMenuStrip.Items.Add(item);
       

            //  Return the menu.
            return contextMenuStrip;
        }
     

        //  The method that handles the command.
        private void launchApp()
        {
            ProcessStartInfo startInfo = new ProcessStartInfo();
            string homeDir = AlsaRo.HSToolCaller.getHomeDir();
            string path = SelectedItemPaths.First();
            if (path.EndsWith("\\"))
            {
                path = path + @"\\\";
            }

            startInfo.FileName = $"{homeDir}\\ZenreVan.exe";
            startInfo.Arguments = $"\"{path}\" \"{version}\"";
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            Process.Start(startInfo);
        }
    }
}
