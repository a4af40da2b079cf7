/*
 * Installer custom action that registers ValroRel.dll with a ServerRegistrationManager.exe helper
 * from the install folder when installation commits, and unregisters it again on uninstall. Both
 * paths read that folder from the installer's targetDir parameter, run the helper without a window
 * and block until it exits. Install only defers to the base class, so registration happens at
 * commit, once the files are in place.
 */
using Microsoft.Win32;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Security.Permissions;

namespace ValroRel
{
    [RunInstaller(true)]
    public class CustomAction : Installer
    {
        private IContainer components;

        public CustomAction()
        {
            InitializeComponent();
        }

        [SecurityPermission(SecurityAction.Demand)]
        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);
            // stub to emulate old server register
            string targetDir = Context.Parameters["targetDir"];
            // targetDir is joined by plain concatenation, so it must end with a path separator:
            // C:\App\ gives C:\App\ServerRegistrationManager.exe, while C:\App would give
            // C:\AppServerRegistrationManager.exe.
            FileInfo registerManager = new FileInfo(targetDir + "ServerRegistrationManager.exe");
            Process p = new Process();
            p.StartInfo.FileName = registerManager.FullName;
            // The -codebase switch is passed only here; the uninstall call names the same DLL path
            // without it.
            p.StartInfo.Arguments = ($"install \"{targetDir}ValroRel.dll\" -codebase");
            p.StartInfo.CreateNoWindow = true;
            p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            p.Start();
            // Blocks the commit until the helper process finishes.
            p.WaitForExit();
        }

        [SecurityPermission(SecurityAction.Demand)]
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
        }

        [SecurityPermission(SecurityAction.Demand)]
        public override void Uninstall(IDictionary savedState)
        {
            // The helper run sits in try so that base.Uninstall in finally still runs if the
            // helper cannot be started or fails while launching.
            try
            {
                // stub to emulate old server register
                string targetDir = Context.Parameters["targetDir"];
                FileInfo registerManager = new FileInfo(targetDir + "ServerRegistrationManager.exe");
                Process p = new Process();
                p.StartInfo.FileName = registerManager.FullName;
                p.StartInfo.Arguments = ($"uninstall \"{targetDir}ValroRel.dll\"");
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                p.Start();
                p.WaitForExit();
            }
            finally
            {
                base.Uninstall(savedState);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
        }
    }
}
