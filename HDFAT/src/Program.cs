using System;
using System.Windows.Forms;

namespace HDFAT
{
    /// <summary>
    /// The start of HDFAT: with arguments it runs the command line, without them the main window.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// The main form is built in both modes, since the command line runs through it too.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            MainForm mainForm = new MainForm();
            if (args.Length > 0)
            {
                // RunAsConsoleApp does not check the license itself.
                if (mainForm.IsLicensed())
                    mainForm.RunAsConsoleApp(args);
                else
                    mainForm.LicenseRequiredMessage();
            }
            else
            {
                Application.Run(mainForm);
            }
        }
    }
}
