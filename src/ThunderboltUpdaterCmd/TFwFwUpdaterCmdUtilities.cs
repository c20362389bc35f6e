/*
 * Writes messages to updater.log, opened in append mode relative to the working directory.
 * LogAndConsoleOutput also echoes each message to the console.
 */
using System;
using System.IO;

namespace ThunderboltUpdaterCmd
{
    class TFwFwUpdaterCmdUtilities
    {
        // log output to file
        public static void LogFile(String msg)
        {
            // Each call opens and closes the file, so every line is flushed before the method
            // returns.
            using (StreamWriter filelog = new StreamWriter("updater.log", true))
            {
                filelog.WriteLine(msg);
            }
        }

        public static void LogAndConsoleOutput(String msg)
        {
            Console.WriteLine(msg);
            using (StreamWriter filelog = new StreamWriter("updater.log", true))
            {
                filelog.WriteLine(msg);
            }
        }
        
    } // class TFwFwUpdaterCmdUtilities
}
