/*
 * Supplies the program's entry point and a settings object, created on first use, that reads the
 * name, version and release flag from the application settings. Main runs a system-support check
 * first. It then passes the arguments to the HostCmdlineRunner singleton to parse and, only if
 * parsing succeeds, to run. Every other path returns 1.
 */
using System;

namespace ThunderboltUpdaterCmd
{
    class HostCmdlineAppSettings
    {
        /// <summary>
        /// Shared instance, created on the first read of Instance and reused after that.
        /// </summary>
        static HostCmdlineAppSettings sm_instance;

        // Constructor
        public HostCmdlineAppSettings()
        {
        }

        //
        // Properties
        //

        public static HostCmdlineAppSettings Instance
        {
            get
            {
                if (sm_instance == null)
                {
                    sm_instance = new HostCmdlineAppSettings();
                }
                return sm_instance;
            }
        }

        public string UpdaterUtilityName
        {
            get { return Properties.Settings.Default.Name; }
        }

        public string AppNameAndVersion
        {
            get
            {
                if (IsCustomerReleased)
                {
                    try
                    {
                        // A null Version setting makes Parse throw ArgumentNullException, which
                        // returns the error text in place of a name and version.
                        var ver = Version.Parse(Properties.Settings.Default.Version);
                        var shortVer = ver.Major + "." + ver.Minor;
                        return Properties.Settings.Default.Name + " " + shortVer;
                    }
                    catch (ArgumentNullException)
                    {
                        return "Error: App Vesrion Unknown";
                    }
                }
                else // Return full length version number of App
                {
                    return Properties.Settings.Default.Name + " " + Properties.Settings.Default.Version;
                }
            }
        }

        public Boolean IsCustomerReleased
        {
            get { return Properties.Settings.Default.IsCustomerReleased; }
        }
    } // class HostCmdlineAppSettings

    class HostCmdlineMainProgram
    {
        static int Main(string[] args)
        {
            if (FwUpdaterCore.HpSystem.Instance.IsSupported) // Check Utility Support
            {
                if (HostCmdlineRunner.Instance.GetComand(args))
                {
                    // The runner's result becomes the process exit code.
                    return HostCmdlineRunner.Instance.RunComand();
                }
            }
            else
            {
                Console.WriteLine(FwUpdaterCore.Properties.Resource.UtilityForHpSystemUsesOnly);
            }
            return 1; // utility closed with error.
        }
    }
}
