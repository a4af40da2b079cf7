/*
 * Hosts a single DalvaraPropertyForm, filling the window in app mode, so its own Save button is
 * shown. loadPage hands the form a path and version and starts loading it.
 */
namespace ZenreVan
{
    using System.Drawing;
    using System.Windows.Forms;
    using ValroRel;

    /// <summary>
    /// The app's window: one DalvaraPropertyForm in app mode, opened on a path.
    /// </summary>
    public class ZenreVan : Form
    {
        private readonly DalvaraPropertyForm dalvaraPropertyForm = new DalvaraPropertyForm
        {
            Dock = DockStyle.Fill,
            IsAppMode = true,
        };

        public ZenreVan()
        {
            Text = "Dalvara";
            ClientSize = new Size(420, 640);
            Controls.Add(dalvaraPropertyForm);
        }

        public void loadPage(string fileName, string version)
        {
            dalvaraPropertyForm.FilePath = fileName;
            dalvaraPropertyForm.Version = version;
            Text = "Dalvara - " + fileName;
            // Loading runs in the background; this call returns without waiting for it.
            dalvaraPropertyForm.LoadForm();
        }
    }
}
