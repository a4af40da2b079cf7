/*
 * Stand-in for SharpShell's registration tool, which these machines lack. `install DLL -codebase`
 * loads the assembly, finds its shell servers (context menus and property sheets of the SharpShell
 * stand-in) and records each one as Explorer would find it, under HKEY_CURRENT_USER\Software\Classes
 * in Mono's registry; `uninstall DLL` removes those keys again.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;
using SharpShell.Attributes;

namespace ServerRegistrationManager
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2 || (args[0] != "install" && args[0] != "uninstall"))
            {
                Console.Error.WriteLine("usage: ServerRegistrationManager install DLL [-codebase] | uninstall DLL");
                return 2;
            }
            try
            {
                if (!File.Exists(args[1])) throw new FileNotFoundException("no such assembly: " + args[1]);
                var assembly = Assembly.LoadFrom(Path.GetFullPath(args[1]));
                var servers = assembly.GetTypes().Where(t => !t.IsAbstract && (typeof(SharpShell.SharpContextMenu.SharpContextMenu).IsAssignableFrom(t)
                    || typeof(SharpShell.SharpPropertySheet.SharpPropertySheet).IsAssignableFrom(t))).ToList();
                if (servers.Count == 0) throw new Exception("no shell servers in " + args[1]);
                // Keys go only to the current user's classes here; SharpShell's own registration
                // tool writes to HKEY_CLASSES_ROOT, which needs administrator rights.
                using (var classes = Registry.CurrentUser.CreateSubKey(@"Software\Classes"))
                {
                    foreach (var server in servers)
                    {
                        Register(classes, server, args[0] == "install", args.Contains("-codebase"));
                    }
                }
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("ServerRegistrationManager: " + e.Message);
                return 1;
            }
        }

        static void Register(RegistryKey classes, Type server, bool install, bool codebase)
        {
            // Mono gives no GUID to a class without a Guid attribute; one is made from its name as .NET does.
            var guid = server.GUID != Guid.Empty ? server.GUID : new Guid(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(server.FullName)));
            string clsid = guid.ToString("B").ToUpperInvariant();
            string kind = typeof(SharpShell.SharpContextMenu.SharpContextMenu).IsAssignableFrom(server) ? "ContextMenuHandlers" : "PropertySheetHandlers";
            var classNames = server.GetCustomAttributes<COMServerAssociationAttribute>().SelectMany(a =>
                a.AssociationType == AssociationType.AllFilesAndFolders ? new[] { "*", "Directory" }
                : a.AssociationType == AssociationType.Drive ? new[] { "Drive" } : a.Associations).Distinct().ToList();
            var keys = classNames.Select(c => $@"{c}\shellex\{kind}\{server.Name}").Prepend($@"CLSID\{clsid}").ToList();
            if (install)
            {
                using (var inproc = classes.CreateSubKey($@"CLSID\{clsid}\InprocServer32"))
                {
                    // ThreadingModel is not written here, though SharpShell's tool sets it on this
                    // key beside these values.
                    inproc.SetValue("", "mscoree.dll");
                    inproc.SetValue("Class", server.FullName);
                    inproc.SetValue("Assembly", server.Assembly.FullName);
                    if (codebase) inproc.SetValue("CodeBase", new Uri(server.Assembly.Location).AbsoluteUri);
                }
                foreach (var key in keys.Skip(1))
                {
                    using (var handler = classes.CreateSubKey(key)) handler.SetValue("", clsid);
                }
                Console.WriteLine($"Registered {server.Name} {clsid} as {kind} for {string.Join(", ", classNames)}");
            }
            else
            {
                keys.ForEach(key => classes.DeleteSubKeyTree(key, false));
                Console.WriteLine($"Unregistered {server.Name} {clsid}");
            }
        }
    }
}
