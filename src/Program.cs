using System;
using System.Windows.Forms;

namespace FindFs
{
    static class Program
    {
        // The program starts the window of FindFsMainForm; FindFs.MainForm is its earlier version.
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new FindFsMainForm.MainForm());
        }
    }
}
