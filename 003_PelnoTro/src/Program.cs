/*
 * Initializes the VelsaTix API before the form is built, because the form's constructor creates
 * contexts, then runs the import/export form.
 */
namespace PelnoTro
{
    using System;
    using System.Windows.Forms;

    using VelsaTix.Core;

    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            VelsaTixApi.Initialize();

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new frmImportExport());
        }
    }
}
