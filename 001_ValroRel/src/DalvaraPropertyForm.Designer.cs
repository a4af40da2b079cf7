namespace ValroRel
{
    partial class DalvaraPropertyForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.statusLabel = new System.Windows.Forms.Label();
            this.editor = new System.Windows.Forms.TableLayoutPanel();
            this.labelsList = new System.Windows.Forms.CheckedListBox();
            this.keywordsList = new System.Windows.Forms.ListBox();
            this.keywordBox = new System.Windows.Forms.TextBox();
            this.addKeywordButton = new System.Windows.Forms.Button();
            this.removeKeywordButton = new System.Windows.Forms.Button();
            this.tagsGrid = new System.Windows.Forms.DataGridView();
            this.removeTagButton = new System.Windows.Forms.Button();
            this.sitesList = new System.Windows.Forms.CheckedListBox();
            this.colorsPanel = new System.Windows.Forms.Panel();
            this.importanceBox = new System.Windows.Forms.ComboBox();
            this.ratingBox = new System.Windows.Forms.ComboBox();
            this.expressionBoxes = new DalvaTro.HsTextbox[] { new DalvaTro.HsTextbox(), new DalvaTro.HsTextbox(), new DalvaTro.HsTextbox(), new DalvaTro.HsTextbox() };
            this.expressionValues = new System.Windows.Forms.Label[] { new System.Windows.Forms.Label(), new System.Windows.Forms.Label(), new System.Windows.Forms.Label(), new System.Windows.Forms.Label() };
            this.saveButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.tagsGrid)).BeginInit();
            this.editor.SuspendLayout();
            this.SuspendLayout();
            // 
            // statusLabel
            // 
            this.statusLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.statusLabel.ForeColor = System.Drawing.Color.DarkRed;
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new System.Drawing.Size(350, 30);
            this.statusLabel.Text = "Loading…";
            // 
            // editor
            // 
            this.editor.AutoScroll = true;
            this.editor.ColumnCount = 3;
            this.editor.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 80F));
            this.editor.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.editor.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 70F));
            this.editor.Dock = System.Windows.Forms.DockStyle.Fill;
            this.editor.Enabled = false;
            this.editor.Name = "editor";
            this.AddRow("Labels", this.labelsList, null);
            this.AddRow("Keywords", this.keywordsList, this.removeKeywordButton);
            this.AddRow("", this.keywordBox, this.addKeywordButton);
            this.AddRow("Tags", this.tagsGrid, this.removeTagButton);
            this.AddRow("Keep on site", this.sitesList, null);
            this.AddRow("Colours", this.colorsPanel, null);
            this.AddRow("Importance", this.importanceBox, null);
            this.AddRow("Rating", this.ratingBox, null);
            this.AddRow("SELECTED", this.expressionBoxes[0], this.expressionValues[0]);
            this.AddRow("SELECTED2", this.expressionBoxes[1], this.expressionValues[1]);
            this.AddRow("PROMOTE", this.expressionBoxes[2], this.expressionValues[2]);
            this.AddRow("DEMOTE", this.expressionBoxes[3], this.expressionValues[3]);
            // 
            // labelsList
            // 
            this.labelsList.CheckOnClick = true;
            this.labelsList.Name = "labelsList";
            this.labelsList.Size = new System.Drawing.Size(200, 64);
            // 
            // keywordsList
            // 
            this.keywordsList.FormattingEnabled = true;
            this.keywordsList.Name = "keywordsList";
            this.keywordsList.Size = new System.Drawing.Size(200, 56);
            // 
            // keywordBox
            // 
            this.keywordBox.Name = "keywordBox";
            // 
            // addKeywordButton
            // 
            this.addKeywordButton.Name = "addKeywordButton";
            this.addKeywordButton.Text = "Add";
            this.addKeywordButton.Click += new System.EventHandler(this.OnAddKeyword);
            // 
            // removeKeywordButton
            // 
            this.removeKeywordButton.Name = "removeKeywordButton";
            this.removeKeywordButton.Text = "Remove";
            this.removeKeywordButton.Click += new System.EventHandler(this.OnRemoveKeyword);
            // 
            // tagsGrid
            // 
            this.tagsGrid.ColumnCount = 3;
            this.tagsGrid.Columns[0].HeaderText = "Name";
            this.tagsGrid.Columns[1].HeaderText = "Value";
            this.tagsGrid.Columns[2].HeaderText = "";
            this.tagsGrid.Columns[2].ReadOnly = true;
            this.tagsGrid.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.tagsGrid.RowHeadersVisible = false;
            this.tagsGrid.Name = "tagsGrid";
            this.tagsGrid.Size = new System.Drawing.Size(200, 90);
            // 
            // removeTagButton
            // 
            this.removeTagButton.Name = "removeTagButton";
            this.removeTagButton.Text = "Remove";
            this.removeTagButton.Click += new System.EventHandler(this.OnRemoveTag);
            // 
            // sitesList
            // 
            this.sitesList.CheckOnClick = true;
            this.sitesList.Name = "sitesList";
            this.sitesList.Size = new System.Drawing.Size(200, 48);
            // 
            // colorsPanel
            // 
            this.colorsPanel.Name = "colorsPanel";
            this.colorsPanel.Size = new System.Drawing.Size(190, 28);
            this.colorsPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.OnColorPaint);
            this.colorsPanel.MouseClick += new System.Windows.Forms.MouseEventHandler(this.OnColorClick);
            // 
            // importanceBox
            // 
            this.importanceBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.importanceBox.Name = "importanceBox";
            // 
            // ratingBox
            // 
            this.ratingBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ratingBox.Name = "ratingBox";
            // 
            // saveButton
            // 
            this.saveButton.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.saveButton.Name = "saveButton";
            this.saveButton.Text = "Save";
            this.saveButton.Click += new System.EventHandler(this.OnSaveClick);
            // 
            // DalvaraPropertyForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.editor);
            this.Controls.Add(this.statusLabel);
            this.Controls.Add(this.saveButton);
            this.Name = "DalvaraPropertyForm";
            this.Size = new System.Drawing.Size(350, 450);
            ((System.ComponentModel.ISupportInitialize)(this.tagsGrid)).EndInit();
            this.editor.ResumeLayout(false);
            this.editor.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Adds a row of the editor: its caption, the control, and an optional control beside it.
        /// </summary>
        private void AddRow(string caption, System.Windows.Forms.Control control, System.Windows.Forms.Control side)
        {
            int row = this.editor.RowCount++;
            this.editor.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.editor.Controls.Add(new System.Windows.Forms.Label { Text = caption, AutoSize = true, Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left }, 0, row);
            control.Dock = System.Windows.Forms.DockStyle.Fill;
            this.editor.Controls.Add(control, 1, row);
            if (side != null) this.editor.Controls.Add(side, 2, row);
        }

        #endregion

        private System.Windows.Forms.Label statusLabel;
        private System.Windows.Forms.TableLayoutPanel editor;
        private System.Windows.Forms.CheckedListBox labelsList;
        private System.Windows.Forms.ListBox keywordsList;
        private System.Windows.Forms.TextBox keywordBox;
        private System.Windows.Forms.Button addKeywordButton;
        private System.Windows.Forms.Button removeKeywordButton;
        private System.Windows.Forms.DataGridView tagsGrid;
        private System.Windows.Forms.Button removeTagButton;
        private System.Windows.Forms.CheckedListBox sitesList;
        private System.Windows.Forms.Panel colorsPanel;
        private System.Windows.Forms.ComboBox importanceBox;
        private System.Windows.Forms.ComboBox ratingBox;
        private DalvaTro.HsTextbox[] expressionBoxes;
        private System.Windows.Forms.Label[] expressionValues;
        private System.Windows.Forms.Button saveButton;
    }
}
