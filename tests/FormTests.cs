/*
 * Drives the property form against a real test share. Properties are first written through the
 * master CRUD tool, then the form is loaded for the share's file. Its private controls are read
 * and changed by reflection to check what it shows and what SaveForm writes back. PumpUntil and
 * the DoEvents after loading let the form finish filling its controls on the UI thread before any
 * assertion runs. Each test builds its own share and Dispose deletes it.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AlsaRo;
using AlsaRo.IxtaRix;
using DalvaTro;
using MelbeRa.PropertyTypes;
using ValroRel;
using Xunit;

namespace Dalvara.Tests
{
    public class FormTests : IDisposable
    {
        readonly TestShare share = new TestShare();
        readonly HSMasterCRUDTool master = HSMasterCRUDTool.getInstance();

        public void Dispose() => share.Dispose();

        /// <summary>
        /// GetField returns null for an unknown name, so a renamed control fails the test with
        /// NullReferenceException, not a wrong value.
        /// </summary>
        internal static T Field<T>(object owner, string name) =>
            (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

        /// <summary>
        /// The args go straight to the private method, so event handlers are called as (sender,
        /// EventArgs).
        /// </summary>
        internal static void Call(object owner, string name, params object[] args) =>
            owner.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(owner, args);

        // Pumps the UI thread until the condition holds, as the form fills its controls there.
        internal static void PumpUntil(Func<bool> condition)
        {
            // The wait stops after 30 seconds, and the final assert makes a timeout fail instead
            // of passing silently.
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.Elapsed.TotalSeconds < 30) Application.DoEvents();
            Assert.True(condition());
        }

        /// <summary>
        /// Sets FilePath and Version before LoadForm, waits on its task, then runs one DoEvents
        /// pass so work posted to the UI thread is done; tests pass other versions to reach the
        /// unsupported path.
        /// </summary>
        DalvaraPropertyForm Loaded(string version = TestShare.Version)
        {
            var form = new DalvaraPropertyForm { FilePath = share.File, Version = version };
            form.LoadForm().Wait();
            Application.DoEvents();
            return form;
        }

        static void LoseFocus(HsTextbox box, string text)
        {
            box.Text = text;
            // Calls the protected lost-focus hook directly, because the form acts on expression
            // text there, as ANonBooleanExpressionIsRefused shows.
            typeof(HsTextbox).GetMethod("OnNativeLostFocus", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, null);
        }

        [Fact]
        public void LoadFillsTheControls()
        {
            // The Review label and the owner tag sit on the docs folder, so the file shows them as
            // inherited; keyword, site and rating sit on the file.
            master.CreateProperty(new LabelProperty(share.Docs, "Review"));
            master.CreateProperty(new KeywordProperty(share.File, "k"));
            master.CreateProperty(new TagProperty<string>(share.Docs, "owner", "ann"));
            master.CreateProperty(new KeepOnSiteProperty(share.File, "Paris"));
            master.UpdateProperty(new RatingAttributeProperty(share.File, 3), share.File);

            var form = Loaded();

            var labels = Field<CheckedListBox>(form, "labelsList");
            Assert.Equal(new[] { "Review" }, labels.CheckedItems.Cast<string>());
            // Item 1 is the inherited Review label, and unchecking it is refused, so it stays
            // checked.
            labels.SetItemChecked(1, false);
            Assert.True(labels.GetItemChecked(1));
            Assert.Equal(new[] { "Paris" }, Field<CheckedListBox>(form, "sitesList").CheckedItems.Cast<string>());
            Assert.Equal("k", Field<ListBox>(form, "keywordsList").Items.Cast<KeywordProperty>().Single().Name);
            var tag = Field<DataGridView>(form, "tagsGrid").Rows[0];
            // An inherited tag row shows name, value and the word inherited, and it is read-only.
            Assert.Equal(new object[] { "owner", "ann", "inherited" }, tag.Cells.Cast<DataGridViewCell>().Select(c => c.Value));
            Assert.True(tag.ReadOnly);
            Assert.Equal("3", Field<ComboBox>(form, "ratingBox").Text);
            Assert.True(Field<TableLayoutPanel>(form, "editor").Enabled);
            // Loading alone changes nothing, so there is no changed metadata yet.
            Assert.Null(form.getChangedMetadata());
        }

        [Fact]
        public void EditsOfEachKindAreSavedToTheShare()
        {
            master.CreateProperty(new LabelProperty(share.File, "Review"));
            master.CreateProperty(new KeywordProperty(share.File, "old"));
            master.CreateProperty(new TagProperty<string>(share.File, "t", "1"));
            master.CreateProperty(new KeepOnSiteProperty(share.File, "London"));
            // The colours are set on the folder, so the file starts with inherited colours.
            master.UpdateProperty(new PathMetaDataTool().GetUpdateColorAttribute(AlsaRoTests.Colors(2, 1), AlsaRoTests.Colors(), share.Docs), share.Docs);
            var form = Loaded();
            bool dirty = false;
            form.onFormDirtyChangedHandler += (s, d) => dirty = d;

            var labels = Field<CheckedListBox>(form, "labelsList");
            // Checks Urgent at index 0 and unchecks the file's own Review at index 1; the first
            // edit raises the dirty event with true.
            labels.SetItemChecked(0, true);
            labels.SetItemChecked(1, false);
            Assert.True(dirty);
            var sites = Field<CheckedListBox>(form, "sitesList");
            sites.SetItemChecked(0, false);
            sites.SetItemChecked(1, true);
            Field<TextBox>(form, "keywordBox").Text = "new";
            // Adds "new", then removes index 0, which is the old keyword, as the saved result
            // below holds only "new".
            Call(form, "OnAddKeyword", null, EventArgs.Empty);
            var keywords = Field<ListBox>(form, "keywordsList");
            keywords.SelectedIndex = 0;
            Call(form, "OnRemoveKeyword", null, EventArgs.Empty);
            var tags = Field<DataGridView>(form, "tagsGrid");
            // Changes tag t from 1 to 2 and appends a new n=v row.
            tags.Rows[0].Cells[1].Value = "2";
            tags.Rows.Add("n", "v");
            // Two left clicks on the colour strip at x 10 and x 36; afterwards colour 1 is
            // effective and colour 2 is stored locally as a mask.
            Call(form, "OnColorClick", null, new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0));
            Call(form, "OnColorClick", null, new MouseEventArgs(MouseButtons.Left, 1, 36, 10, 0));
            // Index 3 saves importance 2 and index 6 saves rating 5, so each value is one less
            // than its index.
            Field<ComboBox>(form, "importanceBox").SelectedIndex = 3;
            Field<ComboBox>(form, "ratingBox").SelectedIndex = 6;
            LoseFocus(Field<HsTextbox[]>(form, "expressionBoxes")[2], "EXPRESSION(TRUE AND NOT FALSE)");

            // Finishing the SaveForm task is not the end point; the test pumps until the dirty
            // event reports false before reading the share back.
            form.SaveForm().Wait();
            PumpUntil(() => !dirty);

            var m = new PathMetaDataTool().GetPathMetadata(share.File);
            Assert.Equal(new[] { "Urgent" }, m.Labels.Select(l => l.Name));
            Assert.Equal(new[] { "Paris" }, m.KeepOnSites.Select(l => l.Name));
            Assert.Equal(new[] { "new" }, m.Keywords.Select(l => l.Name));
            Assert.Equal(new[] { "t=2", "n=v" }, m.Tags.Select(t => t.Name + "=" + t.Value));
            Assert.Equal(new[] { 1 }, m.Color.EffectiveColors());
            Assert.True(m.LocalColor.Value.Single(c => c.Key == 2).Value.IsMask());
            Assert.Equal(2, m.Importance.Value);
            Assert.Equal(5, m.Rating.Value);
            Assert.Equal("EXPRESSION(TRUE AND NOT FALSE)", m.Promote.Value);
            Assert.True(m.Promote.ExpressionValue);
        }

        [Fact]
        public void AnUnsupportedOrUnreadableVersionLoadsNothing()
        {
            // The driver still hands back the refused version string exactly as it reads it.
            using (var old = new TestShare("1.0.0 build 1"))
            {
                new DalvaraIoctlDriver().isDalvaraPath(old.File, out var refused);
                Assert.Equal("1.0.0 build 1", refused);
            }
            // Loaded sets Version directly, so both an unsupported version and text without a
            // version go through the form's check, which disables the editor and fills nothing.
            foreach (var version in new[] { "1.0.0 build 1", "no version" })
            {
                var form = Loaded(version);
                Assert.Contains("is not supported", Field<Label>(form, "statusLabel").Text);
                Assert.False(Field<TableLayoutPanel>(form, "editor").Enabled);
                Assert.Empty(Field<CheckedListBox>(form, "labelsList").Items);
            }
        }

        [Fact]
        public void ANonBooleanExpressionIsRefused()
        {
            var form = Loaded();
            var box = Field<HsTextbox[]>(form, "expressionBoxes")[0];

            // "5" is not boolean, so the form shows an error, empties the box and records no
            // change.
            LoseFocus(box, "5");

            Assert.Contains("is not a boolean expression", Field<Label>(form, "statusLabel").Text);
            Assert.Equal("", box.Text);
            Assert.Null(form.getChangedMetadata());
        }

        [Fact]
        public void TheAppWindowShowsThePath()
        {
            master.CreateProperty(new LabelProperty(share.File, "Urgent"));
            // The app window loads the page for a path, hosts the form, and shows the path in its
            // title.
            using (var app = new ZenreVan.ZenreVan())
            {
                app.Show();
                app.loadPage(share.File, TestShare.Version);
                var form = app.Controls.OfType<DalvaraPropertyForm>().Single();
                // The checked label appears only after the form fills on the UI thread, so the
                // test pumps until it does.
                PumpUntil(() => Field<CheckedListBox>(form, "labelsList").CheckedItems.Count == 1);
                Assert.Contains(share.File, app.Text);
                Assert.True(Field<Button>(form, "saveButton").Visible);
            }
        }
    }
}
