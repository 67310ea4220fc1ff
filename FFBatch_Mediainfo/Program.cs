/*
 * Starts the application by holding a named global mutex, pointing multicore JIT profiling at the
 * startup folder when portable.ini exists there or at FFMediaInfo under roaming AppData otherwise,
 * then running Form1.
 */
using System;
using System.IO;
using System.Runtime;
using System.Threading;
using System.Windows.Forms;

namespace FFBatch_Mediainfo
{
    internal static class Program
    {
        private static string appGuid = "b192cce0-bd6a-4fa6-be37-86c08806a55f";

        [STAThread]
        private static void Main()
        {
            // The using block keeps the mutex held until Application.Run returns.
            using (new Mutex(false, "Global\\" + Program.appGuid))
            {
                if (File.Exists(Application.StartupPath + "\\portable.ini"))
                    ProfileOptimization.SetProfileRoot(Application.StartupPath);
                else
                    ProfileOptimization.SetProfileRoot(Path.Combine(Environment.GetEnvironmentVariable("appdata"), "FFMediaInfo"));
                ProfileOptimization.StartProfile("FFMediainfo.Startup.Profile");
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new Form1());
            }
        }
    }
}
