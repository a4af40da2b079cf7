/*
 * Stand-in for the SharpShell library, which NuGet does not serve here, and for the side of it
 * that Explorer reaches through COM. It holds only the members that ValroRel uses: the server
 * association attribute, the context menu and property sheet servers and the property page. The
 * public Show/Get/Sheet* calls are what Explorer would do: hand a server the selected paths, ask
 * it for its menu or pages, and drive a page through the sheet's lifecycle.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace SharpShell.Attributes
{
    public enum AssociationType
    {
        AllFilesAndFolders,
        Class,
        Drive,
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class COMServerAssociationAttribute : Attribute
    {
        public COMServerAssociationAttribute(AssociationType associationType, params string[] associations)
        {
            AssociationType = associationType;
            Associations = associations;
        }

        public AssociationType AssociationType { get; }
        public IEnumerable<string> Associations { get; }
    }
}

namespace SharpShell.SharpContextMenu
{
    public abstract class SharpContextMenu
    {
        public IEnumerable<string> SelectedItemPaths { get; private set; } = new string[0];

        protected abstract bool CanShowMenu();

        protected abstract ContextMenuStrip CreateMenu();

        protected void LogError(string message, Exception exception = null)
        {
            Console.Error.WriteLine($"{GetType().Name}: {message} {exception}");
        }

        /// <summary>
        /// What Explorer does on a right click: hands over the selection and asks for the menu,
        /// which is null when the server shows none.
        /// </summary>
        public ContextMenuStrip GetMenu(IEnumerable<string> selectedItemPaths)
        {
            SelectedItemPaths = selectedItemPaths.ToArray();
            return CanShowMenu() ? CreateMenu() : null;
        }
    }
}

namespace SharpShell.SharpPropertySheet
{
    public abstract class SharpPropertySheet
    {
        public IEnumerable<string> SelectedItemPaths { get; private set; } = new string[0];

        protected abstract bool CanShowSheet();

        protected abstract IEnumerable<SharpPropertyPage> CreatePages();

        /// <summary>
        /// What Explorer does when it opens Properties: hands over the selection and asks for the
        /// pages, each initialised with this sheet; none when the server shows no sheet.
        /// </summary>
        public IList<SharpPropertyPage> GetPages(IEnumerable<string> selectedItemPaths)
        {
            SelectedItemPaths = selectedItemPaths.ToArray();
            if (!CanShowSheet()) return new SharpPropertyPage[0];
            var pages = CreatePages().ToList();
            pages.ForEach(page => page.OnPropertyPageInitialised(this));
            return pages;
        }
    }

    public class SharpPropertyPage : UserControl
    {
        public string PageTitle { get; set; }
        public Icon PageIcon { get; set; }

        /// <summary>
        /// Raised when the page marks its data changed or unchanged; the sheet enables or disables
        /// its Apply button with it.
        /// </summary>
        public event EventHandler<bool> PageDataChanged;

        protected void SetPageDataChanged(bool changed)
        {
            PageDataChanged?.Invoke(this, changed);
        }

        protected internal virtual void OnPropertyPageInitialised(SharpPropertySheet parent) { }
        protected virtual void OnPropertyPageKillActive() { }
        protected virtual void OnPropertySheetApply() { }
        protected virtual void OnPropertySheetCancel() { }
        protected virtual void OnPropertySheetClose() { }
        protected virtual void OnPropertySheetOK() { }
        protected virtual void OnRelease() { }

        // The sheet's notifications, as Explorer sends them.
        public void SheetKillActive() => OnPropertyPageKillActive();
        public void SheetApply() => OnPropertySheetApply();
        public void SheetOK() => OnPropertySheetOK();
        public void SheetCancel() => OnPropertySheetCancel();
        public void SheetClose() => OnPropertySheetClose();
        public void SheetRelease() => OnRelease();
    }
}
