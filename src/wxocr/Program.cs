using System;
using System.Windows.Forms;

namespace wxocr
{
    internal static class Program
    {
        [System.Runtime.InteropServices.DllImport("shcore.dll")]
        private static extern int SetProcessDpiAwareness(ProcessDpiAwareness value);

        private enum ProcessDpiAwareness
        {
            ProcessDpiUnaware = 0,
            ProcessSystemDpiAware = 1,
            ProcessPerMonitorDpiAware = 2
        }

        [STAThread]
        private static void Main()
        {
            // Per-monitor awareness is set before any window is created, so screen coordinates are
            // physical pixels; the returned HRESULT is ignored. Before Windows 8.1 the library or
            // its entry point is missing, and the program goes on without it.
            if (Environment.OSVersion.Version.Major >= 6)
            {
                try
                {
                    SetProcessDpiAwareness(ProcessDpiAwareness.ProcessPerMonitorDpiAware);
                }
                catch (DllNotFoundException)
                {
                }
                catch (EntryPointNotFoundException)
                {
                }
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Form1.RunOcrDirectly();
        }
    }
}
