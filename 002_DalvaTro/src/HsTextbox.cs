/*
 * A text box that raises an event each time its window receives WM_KILLFOCUS.
 */
using System;
using System.Windows.Forms;

namespace DalvaTro
{
	public class HsTextbox : TextBox
	{
		public event EventHandler OnNativeLostFocusHandler;

		private static int WM_KILL_FOCUS = 0x0008;

	    protected virtual void OnNativeLostFocus()
	    {
		    OnNativeLostFocusHandler?.Invoke(this, new EventArgs());
	    }
	    
	    protected override void WndProc(ref Message m)
	    {
		    if (m.Msg == WM_KILL_FOCUS)
		    {
			    OnNativeLostFocus();
		    }
			
		    // The event fires before base processing, so handlers run ahead of the standard focus
		    // handling.
		    base.WndProc(ref m);
	    }

	}
}
