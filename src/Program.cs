/*
 * Runs the sticky form on a single-threaded apartment thread and keeps the message loop going
 * until it closes.
 */
using System;
using System.Windows.Forms;

namespace ShowServerInfo
{
    class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            Application.Run(new frmStickyForm());
        }
    }
}
