/*
 * Loads saved settings into Global.Settings, then runs MainForm as the main window.
 */
using System;
using System.Windows.Forms;

namespace WM_Passwords
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Global.Settings = Settings.Deserialize();
            Application.Run(new MainForm());
        }
    }
}
