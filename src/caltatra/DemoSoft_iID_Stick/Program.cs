/*
 * Starts the Windows Forms message loop with MainForm as its main window.
 */
using System;
using System.Windows.Forms;

namespace caltatra.DemoSoft_iID_Stick
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new MainForm());
        }
    }
}
