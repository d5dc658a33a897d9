/*
 * Tests a borderless overlay form by constructing it, checking its window settings and inspecting
 * the private bitmap it paints into. Painted reads that bitmap by reflection. RightmostTextPixel
 * and a green scan find the white text and the mark in the bitmap's top 200 rows. PumpMessages
 * lets queued window messages run. The repaint test clears the bitmap, calls a private handler
 * from a pool thread or the test thread, pumps messages and expects white text again.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

// libgdiplus is not thread-safe, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ShowServerInfo.Tests
{
    public class StickyFormTests
    {
        static Bitmap Painted(frmStickyForm form)
        {
            // GetField returns null if the field is renamed, so a rename fails here with a
            // NullReferenceException rather than an assertion.
            return (Bitmap)typeof(frmStickyForm).GetField("ToDraw", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        // The rightmost white pixel left of the brand mark, or -1 when there is none.
        static int RightmostTextPixel(Bitmap bitmap)
        {
            int right = -1;
            // Stops 50 columns short of the right edge to skip the mark, so a 1000-pixel bitmap is
            // scanned over columns 0 to 949; the bitmap must be at least 200 rows high or GetPixel
            // throws.
            for (int x = 0; x < bitmap.Width - 50; x++)
                for (int y = 0; y < 200; y++)
                    if (bitmap.GetPixel(x, y).ToArgb() == Color.White.ToArgb())
                        right = x;
            return right;
        }

        static void PumpMessages()
        {
            // Ten rounds of a 20 ms sleep followed by DoEvents give messages posted from other
            // threads about 200 ms to arrive and run here.
            for (int i = 0; i < 10; i++)
            {
                System.Threading.Thread.Sleep(20);
                Application.DoEvents();
            }
        }

        [Fact]
        public void StartsAsABorderlessOverlayInsideTheWorkingArea()
        {
            using (frmStickyForm form = new frmStickyForm())
            {
                Rectangle area = Screen.GetWorkingArea(form);
                Assert.Equal(FormBorderStyle.None, form.FormBorderStyle);
                Assert.False(form.ShowInTaskbar);
                Assert.Equal(new Point(5, 5), form.Location);
                // With the location at 5,5, this leaves a 5-pixel margin on every side of the
                // working area.
                Assert.Equal(new Size(area.Width - 10, area.Height - 10), form.ClientSize);
                Assert.Equal(Color.Black, form.BackColor);
                Assert.Equal(Color.Black, form.TransparencyKey);
                Assert.Equal(new Size(16, 16), form.Icon.Size);
            }
        }

        [Fact]
        public void PaintsRightAlignedWhiteTextAndAGreenMarkAtTheRightEdge()
        {
            using (frmStickyForm form = new frmStickyForm())
            {
                Bitmap bitmap = Painted(form);
                // For a 1000-pixel-wide form, the text must end between columns 937 and 943.
                Assert.InRange(RightmostTextPixel(bitmap), form.Width - 63, form.Width - 57);
                bool green = false;
                for (int x = form.Width - 50; x < bitmap.Width; x++)
                    for (int y = 0; y < 200; y++)
                        green |= bitmap.GetPixel(x, y).ToArgb() == Color.Green.ToArgb();
                Assert.True(green);
            }
        }

        // NetworkChange raises the address event on a background thread.
        [Theory]
        [InlineData("AddressChangedCallback", true)]
        [InlineData("PreferenceChangedHandler", false)]
        public void RepaintsAfterAChange(string handler, bool fromBackgroundThread)
        {
            // Makes touching the form from the pool thread throw, so the background case passes
            // only if the handler marshals its repaint.
            Control.CheckForIllegalCrossThreadCalls = true;
            using (frmStickyForm form = new frmStickyForm())
            {
                Bitmap bitmap = Painted(form);
                PumpMessages();
                using (Graphics gfx = Graphics.FromImage(bitmap))
                    gfx.Clear(Color.Black);
                PumpMessages();
                // Shows the form does not repaint on its own, so any text found later was drawn
                // because of the handler.
                Assert.Equal(-1, RightmostTextPixel(bitmap));

                Action raise = () => typeof(frmStickyForm).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, null });
                // EndInvoke waits for the pool thread and rethrows any exception raised in the
                // handler.
                if (fromBackgroundThread)
                    raise.EndInvoke(raise.BeginInvoke(null, null));
                else
                    raise();
                PumpMessages();
                Assert.NotEqual(-1, RightmostTextPixel(bitmap));
            }
        }
    }
}
