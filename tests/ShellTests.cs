/*
 * Exercises the shell handlers against a fresh test share. The context menu offers its single item
 * only for one share path, and clicking it starts the app, which is confirmed through the app's
 * log. The property sheet gives no page outside a share or for two paths. Apply and OK on the
 * sheet write the form's edits to the share.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AlsaRo.IxtaRix;
using ValroRel;
using Xunit;

namespace Dalvara.Tests
{
    public class ShellTests : IDisposable
    {
        readonly TestShare share = new TestShare();
        static readonly string Logs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Dalvara", "Dalvara Plugin", "logs");

        public void Dispose() => share.Dispose();

        static string ReadLogs(string pattern) => string.Concat(Directory.GetFiles(Logs, pattern).Select(file =>
        {
            // FileShare.ReadWrite lets a log still open for writing by a running process be read.
            using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))) return reader.ReadToEnd();
        }));

        [Fact]
        public void TheMenuShowsForOneSharePathAndStartsTheApp()
        {
            Assert.Null(new DalvaraContextMenuComServer().GetMenu(new[] { share.File, share.Docs }));
            Assert.Null(new DalvaraContextMenuComServer().GetMenu(new[] { Path.GetTempPath() }));
            var item = new DalvaraContextMenuComServer().GetMenu(new[] { share.File }).Items.Cast<ToolStripItem>().Single();
            Assert.Equal("Open Dalvara", item.Text);
            Assert.NotNull(item.Image);

            item.PerformClick();

            try
            {
                var watch = Stopwatch.StartNew();
                while (!(Directory.Exists(Logs) && ReadLogs("hs-app-*.log").Contains($"\"{share.File}\",\"{TestShare.Version}\"")) && watch.Elapsed.TotalSeconds < 30) System.Threading.Thread.Sleep(200);
                Assert.Contains($"\"{share.File}\",\"{TestShare.Version}\"", ReadLogs("hs-app-*.log"));
            }
            finally
            {
                // pkill -f matches command lines that contain the share root, so the started app
                // is stopped even when the assert fails.
                Process.Start("pkill", $"-f {share.Root}").WaitForExit();
            }
        }

        [Fact]
        public void TheSheetGivesNoPageOutsideAShareOrForTwoPaths()
        {
            Assert.Empty(new DalvaraPropertySheetComServer().GetPages(new[] { Path.GetTempPath() }));
            Assert.Empty(new DalvaraPropertySheetComServer().GetPages(new[] { share.File, share.Docs }));
            // The plugin log must contain "Home dir" after these calls.
            Assert.Contains("Home dir", ReadLogs("hs-plugin-*.log"));
        }

        [Fact]
        public void ApplyThenOkWriteTheEdits()
        {
            var page = new DalvaraPropertySheetComServer().GetPages(new[] { share.File }).Single();
            Assert.Equal("Dalvara", page.PageTitle);
            bool? changed = null;
            page.PageDataChanged += (s, c) => changed = c;
            var form = page.Controls.OfType<DalvaraPropertyForm>().Single();
            // The page reports changed as false once the form has loaded, so the test waits for
            // that before editing.
            FormTests.PumpUntil(() => changed == false);

            FormTests.Field<CheckedListBox>(form, "labelsList").SetItemChecked(0, true);
            Assert.True(changed);
            // Apply saves and resets changed to false; the keyword added afterwards is written by
            // OK.
            page.SheetApply();
            Assert.False(changed);
            FormTests.Field<TextBox>(form, "keywordBox").Text = "k";
            FormTests.Call(form, "OnAddKeyword", null, EventArgs.Empty);
            page.SheetOK();

            var m = new PathMetaDataTool().GetPathMetadata(share.File);
            Assert.Equal(new[] { "Urgent" }, m.Labels.Select(l => l.Name));
            Assert.Equal(new[] { "k" }, m.Keywords.Select(l => l.Name));
        }
    }
}
