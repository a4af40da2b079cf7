/*
 * Hosts a DalvaraPropertyForm as a property sheet page and ties the form's load and save work to
 * the sheet's lifecycle events. The constructor hands the form the file path and version, and
 * initialisation starts an asynchronous load. Edits made in the form raise a dirty event that sets
 * the page's changed state. Apply clears that state and starts an asynchronous save. OK saves the
 * changed metadata directly. Load and save tasks are collected in one shared list, and failures
 * are logged and shown in a message box.
 */
using SharpShell.Attributes;
using SharpShell.SharpPropertySheet;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using MelbeRa;
using Serilog;
using System.Threading.Tasks;
using System.Diagnostics.Eventing.Reader;
using AlsaRo;

namespace ValroRel
{
    public class DalvaraPropertyPage : SharpShell.SharpPropertySheet.SharpPropertyPage
    {
        /// <summary>
        /// Holds every load and save task started by this page, in start order, so
        /// waitForTaskCompletion can wait on all of them together. Tasks are only ever added to
        /// this list.
        /// </summary>
        List<Task> tasks = new List<Task>();

        /// <summary>
        /// Initializes a new instance of the <see cref="DalvaraPropertyPage"/> class.
        /// </summary>
        public DalvaraPropertyPage(string path, string version)
        {
            //  Create the control.
            InitializeComponent();

            // These values must be set before the sheet initialises the page, because LoadForm
            // runs from OnPropertyPageInitialised and uses the form as configured here.
            dalvaraPropertyForm.FilePath = path;
            dalvaraPropertyForm.Version = version;
            dalvaraPropertyForm.IsAppMode = false;
            // Passes the form's dirty flag straight to the sheet's changed state. True enables the
            // Apply button and false disables it.
            dalvaraPropertyForm.onFormDirtyChangedHandler += (sender, e) => { base.SetPageDataChanged(e); };
        }

        protected override void OnPropertyPageInitialised(SharpPropertySheet parent)
        {
            base.OnPropertyPageInitialised(parent);
            // The load task is not awaited, so the page can be shown before loading finishes. Its
            // outcome is only observed if the task list is waited on.
            var task = dalvaraPropertyForm.LoadForm();
            tasks.Add(task);
        }

        /// <summary>
        /// Called when the selection in the property page is no longer current.
        /// </summary>
        protected override void OnPropertyPageKillActive()
        {
            //  Let the base do whatever it needs to do.
            base.OnPropertyPageKillActive();
        }

        /// <summary>
        /// Called when the main OK button is clicked.
        /// </summary>
        protected override void OnPropertySheetApply()
        {
            //  Let the base do whatever it needs to do.
            base.OnPropertySheetApply();
            // Runs after the base handler, so the save starts only once the sheet has processed
            // Apply.
            saveForm();
        }

        /// <summary>
        /// Called when the main cancel button is clicked.
        /// </summary>
        protected override void OnPropertySheetCancel()
        {
            //  Let the base do whatever it needs to do.
            base.OnPropertySheetCancel();
        }

        /// <summary>
        /// Called just before the property sheet is closed.
        /// </summary>
        protected override void OnPropertySheetClose()
        {
            //  Let the base do whatever it needs to do.
            base.OnPropertySheetClose();
        }

        /// <summary>
        /// Called when the property sheet is OK'd (closed).
        /// </summary>
        protected override void OnPropertySheetOK()
        {
            //  Let the base do whatever it needs to do.
            base.OnPropertySheetOK();
            try
            {
                // Waits for the load and any Apply save, so OK reads what they left.
                waitForTaskCompletion();
                // Changed metadata is read before showProgress is called, so it reflects the
                // form's values at the moment OK was pressed.
                var metadata = dalvaraPropertyForm.getChangedMetadata();
                dalvaraPropertyForm.showProgress();
                dalvaraPropertyForm.saveMetaData(metadata);
            }
            catch (Exception e)
            {
                // Any exception thrown by the three calls above is logged with its stack trace and
                // then shown to the user.
                Log.Error(e, e.Message);
                MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        protected override void OnRelease()
        {
            base.OnRelease();
        }

        private void saveForm()
        {
            try
            {
                // The changed flag is cleared before the save starts, so Apply is disabled while
                // the save runs.
                base.SetPageDataChanged(false);
                // Only exceptions thrown before SaveForm returns its task reach the catch below. A
                // failure inside the returned task does not.
                Task task = dalvaraPropertyForm.SaveForm();
                tasks.Add(task);
            }
            catch (Exception e)
            {
                // Restores the changed state so Apply is enabled again and the user can retry the
                // save.
                base.SetPageDataChanged(true);
                Log.Error(e, e.Message);
                MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }

        private void waitForTaskCompletion()
        {
            // With an empty task list, Task.WhenAll returns a task that has already completed, so
            // no wait happens.
            var whenAllTask = Task.WhenAll(tasks);

            // Check if the task has completed
            if (!whenAllTask.IsCompleted && !whenAllTask.IsFaulted)
            {
                // Wait for the task to complete
                whenAllTask.Wait();
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // components stays null unless the designer adds container-managed components, so this
            // check only disposes a container that exists.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;
        private DalvaraPropertyForm dalvaraPropertyForm;

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DalvaraPropertyPage));
            this.dalvaraPropertyForm = new DalvaraPropertyForm();
            this.SuspendLayout();
            // 
            // dalvaraPropertyForm
            // 
            this.dalvaraPropertyForm.AutoSize = true;
            this.dalvaraPropertyForm.BackColor = System.Drawing.SystemColors.Window;
            this.dalvaraPropertyForm.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dalvaraPropertyForm.FilePath = "";
            this.dalvaraPropertyForm.IsAppMode = false;
            this.dalvaraPropertyForm.Location = new System.Drawing.Point(0, 0);
            this.dalvaraPropertyForm.Name = "dalvaraPropertyForm";
            this.dalvaraPropertyForm.Size = new System.Drawing.Size(350, 450);
            this.dalvaraPropertyForm.TabIndex = 0;
            this.dalvaraPropertyForm.Margin = new System.Windows.Forms.Padding(0);
            this.dalvaraPropertyForm.Version = "";
            // 
            // DalvaraPropertyPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.dalvaraPropertyForm);
            this.PageIcon = ((System.Drawing.Icon)(resources.GetObject("$this.PageIcon")));
            this.Margin = new System.Windows.Forms.Padding(6);
            this.Name = "DalvaraPropertyPage";
            this.PageTitle = "Dalvara";
            this.Size = new System.Drawing.Size(350, 450);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
