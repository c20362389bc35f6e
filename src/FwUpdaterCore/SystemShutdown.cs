using System.Diagnostics;

namespace FwUpdaterCore
{
    public class SystemShutdown
    {
        /// <summary>
        /// Asks Windows' shutdown.exe to restart the PC after delayMs and returns at once.
        /// </summary>
        public static void Init(int delayMs)
        {
            Process.Start("shutdown.exe", "/r /t " + (delayMs / 1000));
        }
    } // class SystemShutdown
}
