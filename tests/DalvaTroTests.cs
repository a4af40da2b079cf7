/*
 * Checks two DalvaTro helpers by drawing into a real bitmap and sending window messages. One test
 * shows that filling a rounded rectangle leaves its corners unpainted only when the radius is
 * above zero. The other shows that the text box raises its lost-focus event for the kill-focus
 * message alone, reaching the protected WndProc by reflection.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using DalvaTro;
using Xunit;

namespace Dalvara.Tests
{
    public class DalvaTroTests
    {
        [Fact]
        public void RoundedRectanglesRoundTheirCornersOnlyWithARadius()
        {
            // A new bitmap starts fully transparent, so an alpha of 0 marks a pixel that no fill
            // touched.
            using (var bitmap = new Bitmap(40, 20))
            using (var g = Graphics.FromImage(bitmap))
            {
                g.FillRoundedRectangle(Brushes.Red, new RectangleF(0, 0, 16, 16), 0);
                g.FillRoundedRectangle(Brushes.Red, new RectangleF(24, 0, 16, 16), 6);
                Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(0, 0).ToArgb());
                // Pixel (24,0) is the corner of the square drawn with radius 6, so it stays
                // transparent; (32,8) is that square's centre and is filled.
                Assert.Equal(0, bitmap.GetPixel(24, 0).A);
                Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(32, 8).ToArgb());
            }
        }

        [Fact]
        public void OnlyKillFocusRaisesTheLostFocusEvent()
        {
            using (var box = new HsTextbox())
            {
                int raised = 0;
                box.OnNativeLostFocusHandler += (s, e) => raised++;
                var wndProc = typeof(HsTextbox).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance);
                // 0x0007 is the Win32 set-focus message, which must not raise the event; reading
                // box.Handle creates the window first.
                wndProc.Invoke(box, new object[] { Message.Create(box.Handle, 0x0007, IntPtr.Zero, IntPtr.Zero) });
                Assert.Equal(0, raised);
                wndProc.Invoke(box, new object[] { Message.Create(box.Handle, 0x0008, IntPtr.Zero, IntPtr.Zero) });
                Assert.Equal(1, raised);
            }
        }
    }
}
