/*
 * Plays Explorer, the host that these machines lack, for ValroRel's shell extension, and the
 * Windows installer for its custom action:
 *   ShellHost menu PATH...              shows the context menu that the extension gives
 *   ShellHost sheet PATH...             shows a property sheet with the extension's pages
 *   ShellHost install|uninstall [DIR]   runs the installer class with targetDir DIR (default: here)
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SharpShell.SharpPropertySheet;
using ValroRel;

namespace ShellHost
{
    /// <summary>
    /// Dispatches on the first argument; the remaining arguments are the paths, or for install and
    /// uninstall the optional target directory.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Windows Forms needs the main thread in a single-threaded apartment.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            var paths = args.Skip(1).ToArray();
            switch (args.FirstOrDefault())
            {
                case "menu":
                    return ShowMenu(paths);
                case "sheet":
                    return ShowSheet(paths);
                case "install":
                case "uninstall":
                    // With no directory given, the directory of this program is used as the
                    // target.
                    return RunInstaller(args[0], paths.FirstOrDefault() ?? AppDomain.CurrentDomain.BaseDirectory);
            }
            // Exit codes: 2 for bad usage, 1 when the extension offers nothing for the selection,
            // 0 otherwise.
            Console.Error.WriteLine("usage: ShellHost menu|sheet PATH... | ShellHost install|uninstall [TARGETDIR]");
            return 2;
        }

        static int ShowMenu(string[] paths)
        {
            Application.EnableVisualStyles();
            // A null menu means the extension offers no menu for these paths, and the program
            // exits with 1.
            var menu = new DalvaraContextMenuComServer().GetMenu(paths);
            if (menu == null)
            {
                Console.WriteLine("The extension shows no menu for this selection.");
                return 1;
            }
            var window = new Form { Text = "Explorer - " + string.Join(", ", paths), ClientSize = new Size(400, 160), ContextMenuStrip = menu };
            window.Controls.Add(new Label { Text = "Right-click for the context menu", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
            // The menu opens by itself at point (40, 40) when the window first appears, so no
            // right-click is needed to see it.
            window.Shown += (s, e) => menu.Show(window, new Point(40, 40));
            // Only top-level items get this handler; clicking one closes the window, which ends
            // Application.Run so the method returns 0.
            foreach (ToolStripItem item in menu.Items)
            {
                item.Click += (s, e) => window.Close();
            }
            Application.Run(window);
            return 0;
        }

        static int ShowSheet(string[] paths)
        {
            Application.EnableVisualStyles();
            var pages = new DalvaraPropertySheetComServer().GetPages(paths);
            if (pages.Count == 0)
            {
                Console.WriteLine("The extension shows no property page for this selection.");
                return 1;
            }
            // The window title uses the first path's file name, for example C:/docs/a.txt gives
            // "a.txt Properties".
            Application.Run(new PropertySheetWindow(Path.GetFileName(paths[0]), pages));
            return 0;
        }

        static int RunInstaller(string verb, string targetDir)
        {
            var action = new CustomAction { Context = new InstallContext() };
            // TrimEnd followed by one appended slash leaves exactly one trailing forward slash, so
            // "C:/app" and "C:/app//" both become "C:/app/".
            action.Context.Parameters["targetDir"] = targetDir.TrimEnd('/') + "/";
            // The same state table is passed to Install and then Commit, in that order; uninstall
            // starts from a fresh, empty table.
            var state = new Hashtable();
            if (verb == "install")
            {
                action.Install(state);
                action.Commit(state);
            }
            else
            {
                action.Uninstall(state);
            }
            return 0;
        }
    }

    /// <summary>
    /// The sheet that Explorer shows: the pages as tabs, and OK, Cancel and Apply, which is
    /// enabled while a page says that its data changed.
    /// </summary>
    class PropertySheetWindow : Form
    {
        /// <summary>
        /// Apply starts disabled and follows the changed flag of whichever page raised
        /// PageDataChanged last.
        /// </summary>
        readonly Button apply = new Button { Text = "Apply", Enabled = false };

        public PropertySheetWindow(string title, IList<SharpPropertyPage> pages)
        {
            Text = title + " Properties";
            ClientSize = new Size(420, 620);
            var tabs = new TabControl { Dock = DockStyle.Fill, ImageList = new ImageList() };
            foreach (var page in pages)
            {
                // Pages without an icon fall back to the generic application icon; ImageIndex
                // points at the image just added, so tab and icon stay paired.
                tabs.ImageList.Images.Add(page.PageIcon ?? SystemIcons.Application);
                var tab = new TabPage(page.PageTitle) { ImageIndex = tabs.ImageList.Images.Count - 1 };
                page.Dock = DockStyle.Fill;
                tab.Controls.Add(page);
                tabs.TabPages.Add(tab);
                page.PageDataChanged += (s, changed) => apply.Enabled = changed;
            }
            // Tabs are added in page order, so the deselected tab's index is also the index of the
            // page being left, which is told SheetKillActive.
            tabs.Deselecting += (s, e) => pages[e.TabPageIndex].SheetKillActive();
            var ok = new Button { Text = "OK" };
            var cancel = new Button { Text = "Cancel" };
            ok.Click += (s, e) => Finish(pages, page => page.SheetOK());
            cancel.Click += (s, e) => Finish(pages, page => page.SheetCancel());
            // Apply notifies every page but closes nothing, and leaves the button's state to the
            // pages' change events.
            apply.Click += (s, e) => pages.ToList().ForEach(page => page.SheetApply());
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            // With right-to-left flow the first control sits furthest right, so the buttons read
            // OK, Cancel, Apply from left to right.
            buttons.Controls.AddRange(new Control[] { apply, cancel, ok });
            Controls.Add(tabs);
            Controls.Add(buttons);
        }

        /// <summary>
        /// Each page is notified, then closed, then released, one page at a time, before the window
        /// itself closes.
        /// </summary>
        void Finish(IList<SharpPropertyPage> pages, Action<SharpPropertyPage> notify)
        {
            foreach (var page in pages)
            {
                notify(page);
                page.SheetClose();
                page.SheetRelease();
            }
            Close();
        }
    }
}
