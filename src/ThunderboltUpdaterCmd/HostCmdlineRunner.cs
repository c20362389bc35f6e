/*
 * Parses the command line into one of three modes (display controllers, display SSIDs or update
 * firmware) and runs it through controller operations inherited from
 * HostCmdlineThunderboltUpdater. GetComand must be called first. It only sets the mode flags, the
 * optional reboot flag and the firmware file name, which RunComand reads later. Each mode logs a
 * timestamp, loads the controllers, does its work and returns the inherited m_errorCode. A
 * successful run with the reboot flag set schedules a shutdown after SLEEP_TIME_MS.
 */
using System;
using System.Threading;

namespace ThunderboltUpdaterCmd
{
    class HostCmdlineRunner : HostCmdlineThunderboltUpdater
    {
        static HostCmdlineRunner       sm_instance;
        /// <summary>
        /// Empty means no file was given, so Update leaves the firmware file name to the base
        /// class.
        /// </summary>
        private string                 m_filename = "";
        private bool                   m_isUpdate = false;
        private bool                   m_isSsidDisplay = false;
        private bool                   m_isDisplay = false;
        private bool                   m_reboot;

        /// <summary>
        /// Used both as the pause in Update and as the reboot delay, so changing it changes both.
        /// </summary>
        private readonly int SLEEP_TIME_MS = 15000;

        // Constructor
        public HostCmdlineRunner()
        {
        }

        public static HostCmdlineRunner Instance
        {
            get
            {
                if (sm_instance == null)
                {
                    sm_instance = new HostCmdlineRunner();
                }
                return sm_instance;
            }
        }

        public bool GetComand(string[] args)
        {
            bool isGood = false;
            // Accepts one to three arguments. Zero or more than three arguments print help and
            // fail.
            if (args.Length == 0 || args.Length > 3)
            {
                isGood = false;
            }
            else
            {
                String cmd = args[0];

                // Display and SSID modes take no further argument, so any extra argument is
                // rejected.
                if (cmd == "-d" || cmd == "--display")
                {
                    if (args.Length == 1)
                    {
                        m_isDisplay = true;
                        isGood = true;
                    }
                    else
                    {
                        isGood = false;
                    }
                }
                else if (cmd == "-s" || cmd == "--ssid")
                {
                    if (args.Length == 1)
                    {
                        m_isSsidDisplay = true;
                        isGood = true;
                    }
                    else
                    {
                        isGood = false;
                    }
                }
                else if (cmd == "-u" || cmd == "--update")
                {
                    m_isUpdate = true;
                    isGood = true;
                    // Update accepts "-u", "-u -r" or "-u -r file". A second argument other than
                    // -r/--reboot fails, so "-u fw.bin" prints help and returns false.
                    if (args.Length == 2)
                    {
                        if (args[1] == "-r" || args[1] == "--reboot")
                        {
                            m_reboot = true;
                        }
                        else
                        {
                            isGood = false;
                        }
                    }
                    if (args.Length == 3)
                    {
                        if (args[1] == "-r" || args[1] == "--reboot")
                        {
                            m_reboot = true;
                            // The file name is taken only in the three-argument form, after the
                            // reboot switch.
                            m_filename = args[2];
                        }
                        else
                        {
                            isGood = false;
                        }
                    }
                }
                else
                {
                    isGood = false;
                }
            }

            // Every rejected command line prints the usage text here, so callers only need the
            // returned flag.
            if (!isGood)
            {
                PrintHelp();
            }
            return isGood;
        }

        public int RunComand()
        {
            int restult = 0;

            // Flags are checked in a fixed order. GetComand sets at most one mode flag per call,
            // and with none set the result stays 0.
            if (m_isDisplay)
            {
                restult = Display();
            }
            else if (m_isSsidDisplay)
            {
                restult = DisplaySsids();
            }
            else if (m_isUpdate)
            {
                restult = Update();
            }


            // A reboot is scheduled only after a zero result, so a failed update leaves the
            // machine running. The message's 15 seconds matches SLEEP_TIME_MS.
            if (m_reboot && restult == 0)
            {
                TFwFwUpdaterCmdUtilities.LogAndConsoleOutput("Windows will reboot in 15 sec");
                FwUpdaterCore.SystemShutdown.Init(SLEEP_TIME_MS);
            }

            return restult;
        }

        public int Display()
        {
            TFwFwUpdaterCmdUtilities.LogAndConsoleOutput("Date and Time : " + DateTime.Now.ToString());
            TFwFwUpdaterCmdUtilities.LogFile(">" + System.Diagnostics.Process.GetCurrentProcess().ProcessName + " --display SSID");

            // Loads the controllers, then prints them. The return code is whatever m_errorCode
            // holds afterwards.
            LoadControllers();
            DisplayControllersList();

            TFwFwUpdaterCmdUtilities.LogAndConsoleOutput(System.Diagnostics.Process.GetCurrentProcess().ProcessName + " return code " + m_errorCode);
            return m_errorCode;
        }

        public int DisplaySsids()
        {
            TFwFwUpdaterCmdUtilities.LogAndConsoleOutput("Date and Time : " + DateTime.Now.ToString());
            TFwFwUpdaterCmdUtilities.LogFile(">" + System.Diagnostics.Process.GetCurrentProcess().ProcessName + " --display SSID");

            LoadControllers();
            DisplayControllerSsids();

            TFwFwUpdaterCmdUtilities.LogAndConsoleOutput(System.Diagnostics.Process.GetCurrentProcess().ProcessName + " return code " + m_errorCode);
            return m_errorCode;
        }

        public int Update()
        {
            TFwFwUpdaterCmdUtilities.LogAndConsoleOutput("Date and Time : " + DateTime.Now.ToString());
            TFwFwUpdaterCmdUtilities.LogFile(">" + System.Diagnostics.Process.GetCurrentProcess().ProcessName + " --update");

            if (!string.IsNullOrEmpty(m_filename))
            {
                // The file name is set before the controllers are loaded and updated.
                SetFwFileName(m_filename);
            }

            LoadControllers();
            // Waits SLEEP_TIME_MS, 15 seconds, between loading the controllers and writing
            // firmware.
            Thread.Sleep(SLEEP_TIME_MS);

            UpdateFiemware();

            TFwFwUpdaterCmdUtilities.LogAndConsoleOutput(System.Diagnostics.Process.GetCurrentProcess().ProcessName + " return code " + m_errorCode);
            return m_errorCode;
        }

        public void PrintHelp()
        {
            // Usage text only. GetComand prints it whenever the arguments are rejected.
            Console.WriteLine("***** **** ***** IXVEVO Thunderbolt(TM) Update Utility Usage***** ****** *****");
            Console.WriteLine("1 - Display all Thunderbolt controllers");
            Console.WriteLine("\t- usage: ThunderboltUpdater.exe --dispaly | usage: ThunderboltUpdater.exe -d");

            Console.WriteLine("2 - Update Thunderbolt controller with default files in /bin");
            Console.WriteLine("\t- usage: ThunderboltUpdater.exe --update | usage: ThunderboltUpdater.exe -u");

            Console.WriteLine("3 - Update Thunderbolt controller with given firmware file");
            Console.WriteLine("\t- usage: ThunderboltUpdater.exe --update filename | usage: ThunderboltUpdater.exe -u  filename");

            Console.WriteLine("3 - Update Thunderbolt controller and reboot after update");
            Console.WriteLine("\t- usage: ThunderboltUpdater.exe --update --reboot filename | usage: ThunderboltUpdater.exe -u -r  filename");

            Console.WriteLine("***** **** ***** ****** ***** ***** ***** **** ***** ***** ****** *****");
        }

    } // class HostCmdlineRunner
}
