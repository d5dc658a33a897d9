/*
 * Paints a borderless window that covers almost the whole working area and uses black as its
 * transparency key, so only the drawn text shows over the desktop. The constructor sizes the
 * window, sends it to the bottom of the z-order and subscribes to network-address and
 * user-preference changes, and both handlers only request a repaint. Each paint rebuilds the
 * shared ToDraw bitmap with FillBitmap. FillBitmap draws a rotated label along the right edge,
 * then stacks the machine, user, IPv4 and OS lines with DrawOutlineText, passing the running Y
 * offset from one call to the next.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Net;
using System.Net.NetworkInformation;
using Microsoft.Win32;
using System.Drawing.Drawing2D;

namespace ShowServerInfo
{
    public partial class frmStickyForm : Form
    {
        #region "Imports"

        [DllImport("user32.dll", SetLastError = true)]
        static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("dwmapi.dll")]
        static extern void DwmExtendFrameIntoClientArea(
                         IntPtr hWnd,
                         ref int[] pMargins);
        
        [DllImport("User32.dll")]
        static extern IntPtr FindWindow(String lpClassName, String lpWindowName);

        [DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr FindWindowEx(IntPtr hwndParent,
            IntPtr hwndChildAfter,
            string lpszClass,
            string lpszWindow);

        [DllImport("user32.dll")]
        static extern int SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        [DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr SendMessage(IntPtr hWnd, Int32 Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        static extern bool SetWindowPos(IntPtr hWnd,
                          IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        /// <summary>
        /// Used as hWndInsertAfter in the constructor's SetWindowPos call, which also passes the
        /// NOMOVE, NOSIZE and NOACTIVATE flags, so only the z-order changes and the window does not
        /// take focus.
        /// </summary>
        static readonly IntPtr HWND_BOTTOM = new IntPtr(1);
        const int WM_COMMAND = 0x0111;
        const int MIN_ALL = 419;
        const int MIN_ALL_UNDO = 416;
        const uint SWP_NOSIZE = 0x0001;
        const uint SWP_NOMOVE = 0x0002;
        const uint SWP_NOACTIVATE = 0x0010;
        
        #endregion

        /// <summary>
        /// Off-screen buffer that gets the client size once, in the constructor, and is not
        /// reallocated afterward; OnPaint redraws all of it and then copies it to the screen.
        /// </summary>
        private Bitmap ToDraw = null;

        public frmStickyForm()
        {
            this.InitializeComponent();
            BackColor = System.Drawing.Color.Black;
            StartPosition = FormStartPosition.Manual;
            // A 1920x1040 working area gives a 1910x1030 client area placed at screen point (5,5).
            ClientSize = new Size(Screen.GetWorkingArea(this).Width-10, Screen.GetWorkingArea(this).Height-10);
            // Pixels that are exactly black become see-through, so the cleared background and the
            // pure-black pixels of the outline pen and of the "Tools" fill disappear.
            TransparencyKey = BackColor;
            Location = new Point(5, 5);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Visible = true;
            ToDraw = new Bitmap(this.ClientSize.Width, this.ClientSize.Height);
            int intStyle = GetWindowLong(this.Handle, -20);
            SetWindowPos(this.Handle, HWND_BOTTOM, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE |  SWP_NOACTIVATE);
            FillBitmap(ToDraw);
            OnResize(null);

            NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(AddressChangedCallback);
            SystemEvents.UserPreferenceChanged += new UserPreferenceChangedEventHandler(PreferenceChangedHandler);
        }

        #region event_handlers
        private void PreferenceChangedHandler(object sender, UserPreferenceChangedEventArgs e)
        {
            this.Invalidate();
        }

        private void AddressChangedCallback(object sender, EventArgs e)
        {
            // NetworkChange raises this on a background thread, so the form is invalidated on its own thread.
            this.BeginInvoke(new MethodInvoker(this.Invalidate));
        }
        #endregion

        #region DrawRoutines
        /// <summary>
        /// Each paint re-queries DNS, the network interfaces and the environment, and the bitmap
        /// copied at (0,0) is all the form shows.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            FillBitmap(ToDraw);
            e.Graphics.DrawImage(ToDraw, 0, 0);
        }

        private void FillBitmap(Bitmap ToDraw )
        {
            using(Graphics gfx = Graphics.FromImage(ToDraw))
            {
                int Line = 0;
                gfx.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                gfx.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                gfx.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                gfx.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                // Clearing to the transparency-key color erases the previous frame and leaves
                // every pixel that is not drawn afterward transparent.
                gfx.Clear(this.BackColor);
                using (SolidBrush FontColor = new SolidBrush(Color.White))
                {
                    using (Font Line1Font = new Font("Verdana", 23, FontStyle.Regular))
                    {
                        using (Font Line2Font = new Font("Verdana", 23, FontStyle.Regular))
                        {
                            using (Font Line3Font = new Font("Verdana", 18, FontStyle.Regular))
                            {
                                using (Font Line4Font = new Font("Verdana", 27, FontStyle.Bold))
                                {
                                    DrawStringOutline(gfx, "Lorretra", Line4Font);
                                    Line = DrawOutlineText(Environment.MachineName, Line, gfx, Line4Font);
                                    Line = DrawOutlineText(Environment.UserDomainName + "\\" + Environment.UserName, Line, gfx, Line2Font);
                                    IPHostEntry ipEntry = Dns.GetHostEntry(Dns.GetHostName());

                                    NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();
                                    IPInterfaceProperties adapterProperties;
                                    // Each IPv4 address of an adapter that is up gets its own
                                    // line, in enumeration order; adapters that are down and IPv6
                                    // addresses add no lines.
                                    foreach (NetworkInterface adapter in adapters)
                                    {
                                        adapterProperties = adapter.GetIPProperties();
                                        foreach (UnicastIPAddressInformation ip in adapterProperties.UnicastAddresses)
                                        {
                                            if (adapter.OperationalStatus == OperationalStatus.Up && ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                                            {
                                                Line = DrawOutlineText(ip.Address.ToString() + ": " + adapter.Name, Line, gfx, Line2Font);
                                            }
                                        }
                                    }
                                    // Adds a 10-pixel gap between the address block and the OS
                                    // line.
                                    Line += 10;
                                    Line = DrawOutlineText(Environment.OSVersion.ToString(), Line, gfx, Line3Font);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws the text as a white path with a 2-pixel black outline at vertical offset Y. The
        /// value returned is Y plus the path's lowest point, because the +10 and the -10 cancel:
        /// with Y=40 and a path bottom of 35, it returns 75.
        /// </summary>
        private int DrawOutlineText(string Text, int Y, Graphics gfx, Font TextFont)
        {
            using (GraphicsPath Text_Graphicspath = new GraphicsPath())
            {
                using (Pen Text_BlackPen = new Pen(System.Drawing.Color.Black, 2))
                {
                    Text_BlackPen.LineJoin = System.Drawing.Drawing2D.LineJoin.Round;

                    using (Brush FontFill = new SolidBrush(Color.White))
                    {
                        using (StringFormat stringFormat = new StringFormat())
                        {
                            // The path is laid out from the origin of the client rectangle, so
                            // long text wraps at the client width, and the font size is taken as
                            // the em height in pixels.
                            Text_Graphicspath.AddString(Text, TextFont.FontFamily, (int)TextFont.Style, TextFont.Size, this.ClientRectangle, stringFormat);
                            // The rightmost path point lands at Width - 60: with Width 1000 and a
                            // maximum X of 300, the shift is 640 and the text ends at 940. Text
                            // that yields no path points makes Max throw.
                            gfx.TranslateTransform(this.Width - (int)Text_Graphicspath.PathPoints.Max(X => X.X) - 60, Y);
                            gfx.DrawPath(Text_BlackPen, Text_Graphicspath);
                            gfx.FillPath(FontFill, Text_Graphicspath);
                            // Clears the translation so the next drawing on this shared Graphics
                            // starts from the identity transform instead of adding to the offset.
                            gfx.ResetTransform();
                            Y += (int)(Text_Graphicspath.PathPoints.Max(X => X.Y) + 10);
                        }
                    }
                }
            }

            return Y - 10;
        }

        /// <summary>
        /// Draws the given text, then a fixed "Tools" label, both turned 90 degrees so they read
        /// from top to bottom. The transforms are prepended, so a point is rotated, then scaled,
        /// then translated: a glyph point (x, y) ends at (Width + 5 - 1.3y, 1.3x), which puts the
        /// glyphs left of Width + 5.
        /// </summary>
        private void DrawStringOutline(Graphics gfx, string Text, Font Line4Font)
        {
            using (GraphicsPath Text_Graphicspath = new GraphicsPath())
            {
                using (Pen Text_WhitePen = new Pen(System.Drawing.Color.White, 2))
                {
                    Text_WhitePen.LineJoin = System.Drawing.Drawing2D.LineJoin.Round;

                    using (Brush FontFill = new SolidBrush(Color.Green))
                    {
                        using (StringFormat stringFormat = new StringFormat())
                        {
                            Text_Graphicspath.AddString(Text, Line4Font.FontFamily, (int)Line4Font.Style, Line4Font.Size, this.ClientRectangle, stringFormat);
                            gfx.TranslateTransform(this.Width + 5, 0);
                            gfx.ScaleTransform(1.3F, 1.3F);
                            gfx.RotateTransform(90);
                            gfx.DrawPath(Text_WhitePen, Text_Graphicspath);
                            gfx.FillPath(FontFill, Text_Graphicspath);
                            gfx.ResetTransform();
                        }
                    }
                }
            }

            using (Font Line3Font = new Font("Verdana", 18, FontStyle.Regular))
            {
                using (GraphicsPath Text_Graphicspath = new GraphicsPath())
                {
                    using (Pen Text_WhitePen = new Pen(System.Drawing.Color.White, 2))
                    {
                        Text_WhitePen.LineJoin = System.Drawing.Drawing2D.LineJoin.Round;
                        using (Brush FontFill = new SolidBrush(Color.Black))
                        {
                            using (StringFormat stringFormat = new StringFormat())
                            {
                                // Its black fill matches the transparency key, so only the white
                                // outline stays visible; this label is anchored 25 pixels further
                                // left than the first one and starts 86 pixels down.
                                Text_Graphicspath.AddString("Tools", Line3Font.FontFamily, (int)Line3Font.Style, Line3Font.Size, this.ClientRectangle, stringFormat);
                                gfx.TranslateTransform(this.Width - 20, 86);
                                gfx.ScaleTransform(1.3F, 1.3F);
                                gfx.RotateTransform(90);
                                gfx.DrawPath(Text_WhitePen, Text_Graphicspath);
                                gfx.FillPath(FontFill, Text_Graphicspath);
                                gfx.ResetTransform();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Right-aligns the text within a band one line tall, from x 0 to Width - 50, and returns y
        /// plus the font Height; for example, y 0 with a Height of 37 returns 37.
        /// </summary>
        private int DrawText(Graphics gfx, string Text, int y, Font Line1Font, SolidBrush FontColor)
        {
            gfx.DrawString(Text, Line1Font, FontColor, new Rectangle(0, y, this.Width - 50, Line1Font.Height), new StringFormat { Alignment = StringAlignment.Far });
            y = y + Line1Font.Height;
            return y;
        }
        #endregion
    }
}
