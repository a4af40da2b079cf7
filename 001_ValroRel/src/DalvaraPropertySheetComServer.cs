using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using AlsaRo;
using Serilog;
using SharpShell.Attributes;

namespace ValroRel
{
    /// <summary>
    /// The PropertySheetComServer is a windows property sheet handler for Dalvara paths
    /// </summary>
    [ComVisible(true)]
    [COMServerAssociation(AssociationType.AllFilesAndFolders)]
    [COMServerAssociation(AssociationType.Class, "NetShare")]
    [COMServerAssociation(AssociationType.Drive)]
    public class DalvaraPropertySheetComServer : SharpShell.SharpPropertySheet.SharpPropertySheet
    {
        static DalvaraPropertySheetComServer() {
            LogUtil.InitLogging("hs-plugin-.log");
        }

        private string version = "";
        private DalvaraIoctlDriver driver = new DalvaraIoctlDriver();

        /// <summary>
        /// Can the shell property sheet.
        /// </summary>
        /// <returns>If the property sheet can be shown, true otherwise false.</returns>
        protected override bool CanShowSheet()
        {
            try
            {
                    // We now only show the pages if the target is to be affected by our Dalvara settings, thus only when certain criteria are met
                return this.SelectedItemPaths.Count() == 1 && this.driver.isDalvaraPath(this.SelectedItemPaths.First(), out this.version);
            }
            catch(Exception e)
            {
                Log.Error(e, e.Message);
            }

            return false;
        }
        /// <summary>
        /// Creates the shell property sheet pages.
        /// </summary>
        /// <returns>
        /// Enumerable set of property sheet pages, that should shown in the sheet.
        /// </returns>
        protected override IEnumerable<SharpShell.SharpPropertySheet.SharpPropertyPage> CreatePages()
        {
            // Grab file path
            string path = this.SelectedItemPaths.First();
            if (path.EndsWith("\\"))
            {
                path = path + "\\";
            }
            //  Create our property sheet pages.
            var dalvaraPage = new DalvaraPropertyPage(path, this.version);

            //  Return the pages.
            return new DalvaraPropertyPage[] { dalvaraPage };
        }

    }
}
