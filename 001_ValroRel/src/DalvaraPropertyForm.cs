/*
 * Shows a Dalvara path's metadata and lets the user change it: labels, keywords, tags,
 * keep-on-site, colours, importance, rating and the SELECTED, SELECTED2, PROMOTE and DEMOTE
 * expressions. Inherited values are shown but cannot be removed. It loads through
 * PathMetaDataTool behind the version gate, keeps a deep copy of what it loaded, and saves the
 * difference between that copy and the controls through HSMasterCRUDTool.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using AlsaRo;
using AlsaRo.IxtaRix;
using DalvaTro;
using MelbeRa;
using MelbeRa.PropertyTypes;
using Serilog;

namespace ValroRel
{
    public partial class DalvaraPropertyForm : UserControl
    {
        /// <summary>
        /// The colour ids that COLOR_LOOKUP takes, with the colour each is drawn in.
        /// </summary>
        static readonly Color[] Palette = { Color.Red, Color.Orange, Color.Gold, Color.Green, Color.Blue, Color.Purple, Color.Gray };

        /// <summary>
        /// Used to load metadata, evaluate expressions, and build the colour attribute that is
        /// saved.
        /// </summary>
        readonly PathMetaDataTool tool = new PathMetaDataTool();
        /// <summary>
        /// The baseline that getChangedMetadata and OnItemCheck compare against. It stays null
        /// until a load succeeds.
        /// </summary>
        PathMetadata loaded;
        /// <summary>
        /// True while Fill sets the controls, so the change events they raise neither mark the form
        /// dirty nor block checks.
        /// </summary>
        bool filling;
        /// <summary>
        /// Keyed by colour id, from 1 to Palette.Length. inheritedColors holds inherited non-mask
        /// colours, localColors the path's own, and maskedColors the inherited ids this path hides,
        /// each with its value.
        /// </summary>
        Dictionary<int, IHSValue> inheritedColors, localColors, maskedColors;
        /// <summary>
        /// Ids drawn filled by OnColorPaint.
        /// </summary>
        HashSet<int> shownColors = new HashSet<int>();

        /// <summary>
        /// Raised with true on an edit, with false once Fill finishes, and with true again when a
        /// save fails.
        /// </summary>
        public event EventHandler<bool> onFormDirtyChangedHandler;

        public string FilePath { get; set; }
        public string Version { get; set; }

        bool isAppMode;

        /// <summary>
        /// True in the app, where the form shows its own Save button; false in the property page.
        /// </summary>
        public bool IsAppMode
        {
            get => isAppMode;
            // Sets the backing field and the Save button's visibility in one assignment.
            set => saveButton.Visible = isAppMode = value;
        }

        public DalvaraPropertyForm()
        {
            InitializeComponent();
            // The lambda reads loaded when the event fires, so it always sees the latest load.
            labelsList.ItemCheck += (s, e) => OnItemCheck(labelsList, e, loaded?.Labels);
            sitesList.ItemCheck += (s, e) => OnItemCheck(sitesList, e, loaded?.KeepOnSites);
            // Items are KeywordProperty objects, shown by name and marked when inherited.
            keywordsList.Format += (s, e) => e.Value = ((KeywordProperty)e.ListItem).Name + (((KeywordProperty)e.ListItem).IsInherited ? " (inherited)" : "");
            tagsGrid.CellValueChanged += (s, e) => Dirty();
            // Row.Tag is set only on inherited rows, so those rows cannot be deleted with the
            // Delete key.
            tagsGrid.UserDeletingRow += (s, e) => e.Cancel = e.Row.Tag != null;
            tagsGrid.UserDeletedRow += (s, e) => Dirty();
            // The items follow ImportanceMap's order, so Fill and getChangedMetadata use the
            // selected index to look up a map entry.
            importanceBox.Items.AddRange(MelbeRa.Util.ImportanceMap.Select(p => (object)p.Key).ToArray());
            importanceBox.SelectedIndexChanged += (s, e) => Dirty();
            // Index 0 (blank) stands for rating -1, meaning none. Index n stands for rating n-1,
            // so rating 3 is index 4.
            ratingBox.Items.AddRange(new object[] { "", "0", "1", "2", "3", "4", "5" });
            ratingBox.SelectedIndexChanged += (s, e) => Dirty();
            foreach (var box in expressionBoxes)
            {
                // Each expression is checked when its box loses focus, not on every keystroke.
                box.OnNativeLostFocusHandler += (s, e) => CheckExpression((HsTextbox)s);
            }
        }

        void Dirty()
        {
            if (!filling) onFormDirtyChangedHandler?.Invoke(this, true);
        }

        /// <summary>
        /// BeginInvoke only posts the action, so a worker thread does not wait for it. It needs a
        /// window handle, which LoadForm makes sure of.
        /// </summary>
        void OnUi(Action action)
        {
            if (InvokeRequired) BeginInvoke(action);
            else action();
        }

        void ShowError(Exception e)
        {
            Log.Error(e, e.Message);
            OnUi(() => MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error));
        }

        /// <summary>
        /// Loads the path's metadata off the UI thread and fills the controls on it. The task ends
        /// once the metadata is read, so it never waits for the UI thread.
        /// </summary>
        public Task LoadForm()
        {
            // A version that is missing, cannot be parsed or is not supported shows a message, and
            // nothing is read.
            var version = ValroRel.Util.ParseVersion(Version ?? "");
            if (version == null || !ValroRel.Util.IsHsVersionSupported(version))
            {
                OnUi(() =>
                {
                    statusLabel.Text = $"Dalvara version \"{Version}\" is not supported.";
                    editor.Enabled = false;
                });
                // An already finished task, so callers can await either path the same way.
                return Task.FromResult(0);
            }
            // Without a handle, InvokeRequired is false on any thread and BeginInvoke fails.
            // Creating the handle here lets OnUi marshal before the control is shown.
            if (!IsHandleCreated) CreateHandle();
            return Task.Run(() =>
            {
                try
                {
                    var metadata = tool.GetPathMetadata(FilePath);
                    // The baseline is set on the worker thread before Fill is posted, so
                    // getChangedMetadata sees it once the controls are filled.
                    loaded = MelbeRa.Util.DeepClone(metadata);
                    OnUi(() => Fill(metadata));
                }
                catch (Exception e)
                {
                    // After a failed read, the controls and the editor's enabled state are left as
                    // they were.
                    ShowError(e);
                }
            });
        }

        void Fill(PathMetadata m)
        {
            // Change events raised while filling are ignored until filling is cleared at the end.
            filling = true;
            // Lists every available name and checks those the path has, local or inherited.
            FillChecks(labelsList, m.AllLabels.Select(l => l.Name), m.Labels);
            FillChecks(sitesList, m.AllSites.Select(s => s.Name), m.KeepOnSites);
            keywordsList.Items.Clear();
            keywordsList.Items.AddRange(m.Keywords.ToArray());
            tagsGrid.Rows.Clear();
            foreach (var tag in m.Tags)
            {
                // Rows.Add returns the new row's index. The third column is read-only and only
                // marks inherited rows.
                var row = tagsGrid.Rows[tagsGrid.Rows.Add(tag.Name, tag.Value, tag.IsInherited ? "inherited" : "")];
                if (tag.IsInherited)
                {
                    // A non-null Tag marks an inherited row, which removal, deletion and
                    // getChangedMetadata all skip.
                    row.Tag = tag;
                    row.ReadOnly = true;
                    row.DefaultCellStyle.ForeColor = SystemColors.GrayText;
                }
            }
            ReadColors(m, out localColors, out maskedColors);
            // Mask entries are left out, so only colours that are really inherited remain.
            inheritedColors = m.InheritedColor.Value.Where(c => !c.Value.IsMask()).ToDictionary(c => c.Key, c => c.Value);
            shownColors = m.Color.EffectiveColors();
            colorsPanel.Invalidate();
            // FindIndex returns -1 when the loaded importance is not in the map, and this falls
            // back to the first item.
            importanceBox.SelectedIndex = Math.Max(0, MelbeRa.Util.ImportanceMap.FindIndex(p => p.Value == m.Importance.Value));
            // Clamped to the seven items, so rating 9 shows as index 6 and rating -1 as blank.
            ratingBox.SelectedIndex = Math.Max(0, Math.Min(6, m.Rating.Value + 1));
            var attributes = BoolAttributes(m);
            for (int i = 0; i < expressionBoxes.Length; i++)
            {
                expressionBoxes[i].Text = ShownExpression(attributes[i]);
                // Tag holds the last accepted text. CheckExpression compares against it and
                // getChangedMetadata reads it.
                expressionBoxes[i].Tag = expressionBoxes[i].Text;
                // The label always shows the local attribute's value, even when the box shows the
                // inherited expression.
                expressionValues[i].Text = attributes[i].Local.ExpressionValue ? "TRUE" : "FALSE";
            }
            statusLabel.Text = "";
            editor.Enabled = true;
            filling = false;
            onFormDirtyChangedHandler?.Invoke(this, false);
        }

        static void FillChecks(CheckedListBox list, IEnumerable<string> names, IEnumerable<MetadataProperty> set)
        {
            list.Items.Clear();
            foreach (var name in names)
            {
                // Names are matched exactly and case-sensitively.
                list.Items.Add(name, set.Any(p => p.Name == name));
            }
        }

        // An inherited item stays checked; any other check is an edit.
        void OnItemCheck(CheckedListBox list, ItemCheckEventArgs e, IEnumerable<MetadataProperty> loadedSet)
        {
            if (filling) return;
            // Unchecking an item that the loaded set holds as non-removable is turned back into a
            // check, without marking the form dirty.
            if (e.NewValue == CheckState.Unchecked && loadedSet != null && loadedSet.Any(p => p.Name == (string)list.Items[e.Index] && !p.CanBeRemoved))
            {
                e.NewValue = CheckState.Checked;
                return;
            }
            Dirty();
        }

        /// <summary>
        /// The order matches expressionBoxes and the designer rows: SELECTED, SELECTED2, PROMOTE,
        /// DEMOTE.
        /// </summary>
        static (BoolExprAttributeProperty Local, BoolExprAttributeProperty Inherited)[] BoolAttributes(PathMetadata m) => new[]
        {
            (m.Selected, m.InheritedSelected), (m.Selected2, m.InheritedSelected2), (m.Promote, m.InheritedPromote), (m.Demote, m.InheritedDemote),
        };

        /// <summary>
        /// Shows the local expression, falling back to the inherited one, then to "".
        /// </summary>
        static string ShownExpression((BoolExprAttributeProperty Local, BoolExprAttributeProperty Inherited) attribute) =>
            attribute.Local.Value ?? attribute.Inherited.Value ?? "";

        /// <summary>
        /// A path's local colours, and the inherited ones that it masks with the value to mask.
        /// </summary>
        static void ReadColors(PathMetadata m, out Dictionary<int, IHSValue> local, out Dictionary<int, IHSValue> masked)
        {
            local = m.LocalColor.Value.Where(c => !c.Value.IsMask()).ToDictionary(c => c.Key, c => c.Value);
            // Each masked id takes the inherited value for that id, or an int value of 1 when
            // nothing is inherited.
            masked = m.LocalColor.Value.Where(c => c.Value.IsMask()).ToDictionary(c => c.Key,
                c => m.InheritedColor.Value.Where(i => i.Key == c.Key).Select(i => i.Value).FirstOrDefault() ?? new HSValue<int>(1));
        }

        void OnColorClick(object sender, MouseEventArgs e)
        {
            // Swatches are 20 pixels wide, placed every 26 pixels from x=4. X=60 gives 56/26=2, so
            // id 3. A click in a gap counts for the swatch to its left.
            int id = (e.X - 4) / 26 + 1;
            // Ignored before a load, while saving, and to the right of the last swatch.
            if (id < 1 || id > Palette.Length || !editor.Enabled) return;
            // Toggles the id. A local colour is removed, a masked one is unmasked, an inherited
            // one gets masked with its value, and any other id is added locally with value 1.
            if (!localColors.Remove(id) && !maskedColors.Remove(id))
            {
                if (inheritedColors.TryGetValue(id, out var inherited)) maskedColors[id] = inherited;
                else localColors[id] = new HSValue<int>(1);
            }
            // An id is shown if it is local, or inherited and not masked.
            if (localColors.ContainsKey(id) || (inheritedColors.ContainsKey(id) && !maskedColors.ContainsKey(id))) shownColors.Add(id);
            else shownColors.Remove(id);
            colorsPanel.Invalidate();
            Dirty();
        }

        void OnColorPaint(object sender, PaintEventArgs e)
        {
            for (int id = 1; id <= Palette.Length; id++)
            {
                // Same geometry as OnColorClick, so each click falls on the swatch drawn there.
                var rect = new RectangleF(4 + (id - 1) * 26, 4, 20, 20);
                using (var brush = new SolidBrush(Palette[id - 1]))
                using (var pen = new Pen(Palette[id - 1], 2))
                {
                    if (shownColors.Contains(id)) e.Graphics.FillRoundedRectangle(brush, rect, 5);
                    else e.Graphics.DrawRoundedRectangle(pen, rect, 5);
                }
            }
        }

        void OnAddKeyword(object sender, EventArgs e)
        {
            var name = keywordBox.Text.Trim();
            // Blank names are ignored, as is a second copy of a removable keyword. A name that
            // only exists as inherited can still be added.
            if (name == "" || keywordsList.Items.Cast<KeywordProperty>().Any(k => k.Name == name && k.CanBeRemoved)) return;
            keywordsList.Items.Add(new KeywordProperty(FilePath, name));
            keywordBox.Text = "";
            Dirty();
        }

        void OnRemoveKeyword(object sender, EventArgs e)
        {
            // Inherited keywords cannot be removed.
            if (keywordsList.SelectedItem is KeywordProperty keyword && keyword.CanBeRemoved)
            {
                keywordsList.Items.Remove(keyword);
                Dirty();
            }
        }

        void OnRemoveTag(object sender, EventArgs e)
        {
            var row = tagsGrid.CurrentRow;
            // The grid's new-row placeholder and inherited rows are left alone.
            if (row != null && !row.IsNewRow && row.Tag == null)
            {
                tagsGrid.Rows.Remove(row);
                Dirty();
            }
        }

        /// <summary>
        /// Keeps a boolean expression only when it evaluates to a boolean, and shows its value;
        /// any other expression is shown as an error and the box goes back to what it held.
        /// </summary>
        void CheckExpression(HsTextbox box)
        {
            var text = box.Text.Trim();
            // Only reacts when the trimmed text differs from the last accepted text.
            if (filling || text == (string)box.Tag) return;
            // Boxes and value labels are paired by array position.
            var valueLabel = expressionValues[Array.IndexOf(expressionBoxes, box)];
            try
            {
                // Empty text is accepted without being evaluated, and clears the value label. An
                // expression that fails to evaluate skips the rest.
                valueLabel.Text = text == "" ? "" : tool.evaluateBooleanExpression(text, FilePath) ? "TRUE" : "FALSE";
                box.Tag = text;
                statusLabel.Text = "";
                Dirty();
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
                statusLabel.Text = e.Message;
                // Restores the last accepted text, so a bad expression never reaches
                // getChangedMetadata.
                box.Text = (string)box.Tag;
            }
        }

        /// <summary>
        /// What the controls hold that differs from what was loaded, or null when nothing does.
        /// </summary>
        public MetadataChanges getChangedMetadata()
        {
            // Null until a load has succeeded.
            if (loaded == null) return null;
            var changes = new MetadataChanges();
            // Checked names become new properties, and Diff compares them to the loaded ones by
            // name.
            Diff(changes, loaded.Labels, labelsList.CheckedItems.Cast<string>().Select(n => (MetadataProperty)new LabelProperty(FilePath, n)));
            Diff(changes, loaded.KeepOnSites, sitesList.CheckedItems.Cast<string>().Select(n => (MetadataProperty)new KeepOnSiteProperty(FilePath, n)));
            Diff(changes, loaded.Keywords, keywordsList.Items.Cast<KeywordProperty>());
            // Only editable rows with a non-empty name count. A null value is read as "".
            var tags = tagsGrid.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow && r.Tag == null && !string.IsNullOrEmpty(r.Cells[0].Value as string))
                .Select(r => new TagProperty<string>(FilePath, (string)r.Cells[0].Value, r.Cells[1].Value as string ?? "")).ToList();
            var loadedTags = loaded.Tags.Where(t => t.CanBeRemoved).ToList();
            // Tags are matched by name against the loaded removable tags. For example, loaded
            // {a=1, b=2} against the grid {a=1, b=3, c=4} gives c added, b updated, and nothing
            // removed.
            changes.Added.AddRange(tags.Where(t => !loadedTags.Any(l => l.Name == t.Name)));
            changes.Removed.AddRange(loadedTags.Where(l => !tags.Any(t => t.Name == l.Name)));
            changes.Updated.AddRange(tags.Where(t => loadedTags.Any(l => l.Name == t.Name && l.Value != t.Value)));

            // Reads the map entry at the selected index. A negative value is sent as a removal,
            // any other value as an update.
            int importance = MelbeRa.Util.ImportanceMap[Math.Max(0, importanceBox.SelectedIndex)].Value;
            if (importance != loaded.Importance.Value)
                (importance < 0 ? changes.Removed : changes.Updated).Add(new ImportanceAttributeProperty(FilePath, importance));
            // Index 0 gives -1, so clearing the rating sends a removal.
            int rating = ratingBox.SelectedIndex - 1;
            if (rating != loaded.Rating.Value)
                (rating < 0 ? changes.Removed : changes.Updated).Add(new RatingAttributeProperty(FilePath, rating));
            var attributes = BoolAttributes(loaded);
            for (int i = 0; i < expressionBoxes.Length; i++)
            {
                var text = (string)expressionBoxes[i].Tag;
                // Skipped when the accepted text equals what Fill showed. Empty text removes the
                // attribute, and any other text updates it along with its evaluated truth.
                if (text == ShownExpression(attributes[i])) continue;
                (text == "" ? changes.Removed : changes.Updated).Add(new BoolExprAttributeProperty(FilePath, attributes[i].Local.Name, text == "" ? null : text, expressionValues[i].Text == "TRUE"));
            }

            // Rebuilt from the baseline for comparison. If either set differs, both full lists are
            // sent.
            ReadColors(loaded, out var oldLocal, out var oldMasked);
            if (!SameColors(oldLocal, localColors) || !SameColors(oldMasked, maskedColors))
            {
                changes.Colors = localColors.ToList();
                changes.MaskedColors = maskedColors.ToList();
            }
            return changes.IsEmpty ? null : changes;
        }

        /// <summary>
        /// Equal when the counts match and every key has the same value string.
        /// </summary>
        static bool SameColors(Dictionary<int, IHSValue> a, Dictionary<int, IHSValue> b) =>
            a.Count == b.Count && a.All(c => b.TryGetValue(c.Key, out var v) && v.ValueAsString() == c.Value.ValueAsString());

        // Local items that the controls hold and the loaded copy lacks are added; the reverse are removed.
        static void Diff(MetadataChanges changes, IEnumerable<MetadataProperty> before, IEnumerable<MetadataProperty> now)
        {
            // Only removable items take part, so inherited ones are never added or removed.
            var local = before.Where(p => p.CanBeRemoved).ToList();
            var current = now.Where(p => p.CanBeRemoved).ToList();
            // A checked name that matches any loaded item, inherited included, is not added.
            changes.Added.AddRange(current.Where(p => !local.Any(l => l.Name == p.Name) && !before.Any(b => b.Name == p.Name)));
            changes.Removed.AddRange(local.Where(l => !current.Any(p => p.Name == l.Name)));
        }

        /// <summary>
        /// Shows that a save is running and holds edits until the reload is done.
        /// </summary>
        public void showProgress()
        {
            statusLabel.Text = "Saving…";
            editor.Enabled = false;
        }

        /// <summary>
        /// Writes the changes through HSMasterCRUDTool; it throws on the first failure.
        /// </summary>
        public void saveMetaData(MetadataChanges changes)
        {
            // A null set of changes does nothing.
            if (changes == null) return;
            var master = HSMasterCRUDTool.getInstance();
            // Writes go in order: added, removed, updated, then colours. If one throws, the ones
            // before it have already been written.
            changes.Added.ForEach(master.CreateProperty);
            changes.Removed.ForEach(master.DeleteProperty);
            changes.Updated.ForEach(p => master.UpdateProperty(p, FilePath));
            if (changes.Colors != null)
            {
                // All colours go out as one attribute update built from both lists.
                master.UpdateProperty(tool.GetUpdateColorAttribute(changes.Colors, changes.MaskedColors, FilePath), FilePath);
            }
        }

        /// <summary>
        /// Saves what changed off the UI thread, then reloads. A failure is logged and shown, and
        /// the edits stay with the form marked dirty so that they can be saved again.
        /// </summary>
        public Task SaveForm()
        {
            // Reads the controls, so SaveForm must be called on the UI thread, and the diff is
            // taken before the editor is disabled.
            var changes = getChangedMetadata();
            showProgress();
            // Task.Run with an async body returns a task that completes only when the inner
            // LoadForm task does.
            return Task.Run(() =>
            {
                try
                {
                    saveMetaData(changes);
                }
                catch (Exception e)
                {
                    // Re-enables the controls and reports the form as dirty, so the user can
                    // retry.
                    OnUi(() =>
                    {
                        statusLabel.Text = e.Message;
                        editor.Enabled = true;
                        onFormDirtyChangedHandler?.Invoke(this, true);
                    });
                    ShowError(e);
                    return Task.FromResult(0);
                }
                // The reload refills the controls from what was saved and reports the form as
                // clean.
                return LoadForm();
            });
        }

        void OnSaveClick(object sender, EventArgs e)
        {
            // The task is not awaited, because SaveForm handles its own failures.
            SaveForm();
        }
    }

    /// <summary>
    /// What getChangedMetadata found: properties to create, delete and update, and the local and
    /// masked colours when they changed.
    /// </summary>
    public class MetadataChanges
    {
        public List<MetadataProperty> Added { get; } = new List<MetadataProperty>();
        public List<MetadataProperty> Removed { get; } = new List<MetadataProperty>();
        public List<MetadataProperty> Updated { get; } = new List<MetadataProperty>();
        /// <summary>
        /// Null means the colours did not change. When they did, both lists are set together.
        /// </summary>
        public List<KeyValuePair<int, IHSValue>> Colors { get; set; }
        public List<KeyValuePair<int, IHSValue>> MaskedColors { get; set; }

        /// <summary>
        /// Only Colors is checked, since MaskedColors is always set along with it.
        /// </summary>
        public bool IsEmpty => Added.Count + Removed.Count + Updated.Count == 0 && Colors == null;
    }
}
