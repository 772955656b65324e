/*
 * Runs the form only in the first instance: creating the named mutex with initial ownership
 * reports whether it already existed, and a later start exits. The static field keeps that mutex
 * referenced while the form runs.
 */
using System;
using System.Windows.Forms;
using System.Threading;

namespace AVTasksManager
{
    static class Program
    {
        private static Mutex _mutex;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            bool firstApp;
            _mutex = new Mutex(true, "AVTasksManagerMutext", out firstApp);
            if (firstApp)
                Application.Run(new MainForm());
            else
                Application.Exit();
        }
    }
}
