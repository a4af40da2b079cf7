/*
 * Runs the installer's custom action against the built install folder and checks the two shell
 * handler keys through Mono's folder layout for the registry. Install followed by Commit must
 * register both handlers, and Uninstall must remove both. If targetDir points at a folder without
 * the programs, Commit throws Win32Exception.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using ValroRel;
using Xunit;

namespace Dalvara.Tests
{
    public class InstallerTests
    {
        // Mono keeps HKEY_CURRENT_USER as folders under ~/.mono/registry and caches the keys that a
        // process has read, so what the registration tool's process wrote is read from there.
        static bool Registered(string handler) => Directory.Exists(Path.Combine(Environment.GetEnvironmentVariable("HOME"),
            ".mono", "registry", "CurrentUser", "software", "classes", "*", "shellex", handler.ToLowerInvariant()));

        [Fact]
        public void CommitRegistersTheServersAndUninstallRemovesThem()
        {
            var action = new CustomAction { Context = new InstallContext() };
            // targetDir is given as the install folder with a trailing slash.
            action.Context.Parameters["targetDir"] = TestShare.Install + "/";

            // Install runs first and Commit second, and only after Commit are the handlers checked
            // as registered.
            action.Install(new Hashtable());
            action.Commit(new Hashtable());
            Assert.True(Registered("ContextMenuHandlers/DalvaraContextMenuComServer"));
            Assert.True(Registered("PropertySheetHandlers/DalvaraPropertySheetComServer"));

            action.Uninstall(new Hashtable());
            Assert.False(Registered("ContextMenuHandlers/DalvaraContextMenuComServer"));
            Assert.False(Registered("PropertySheetHandlers/DalvaraPropertySheetComServer"));

            // The temp folder holds no installed programs, so Commit fails with Win32Exception.
            action.Context.Parameters["targetDir"] = Path.GetTempPath();
            Assert.Throws<Win32Exception>(() => action.Commit(new Hashtable()));
        }
    }
}
