/*
 * Starts the application on an STA thread with visual styles and opens the main window on the
 * reportcenter page.
 */
using System;
using System.Windows.Forms;

namespace allano
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new MainForm(MainForm.Page("reportcenter"), true));
        }
    }
}
