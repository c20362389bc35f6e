/*
 * Runs the command-line Thunderbolt update. LoadControllers reads the controllers from HostPc and
 * records a failure code, the two display methods print each controller's name with its version or
 * SSID, and UpdateFiemware loads one firmware image and flashes it into every controller in turn.
 * The methods share m_controllers and m_errorCode, so LoadControllers must run first, and
 * UpdateFiemware does nothing once any error code is set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FwUpdaterCore.Properties;
using HostMachine;

namespace ThunderboltUpdaterCmd
{
    class HostCmdlineThunderboltUpdater
    {
        // Exit codes; 1 is kept by Main for an unsupported system and rejected arguments.
        protected const int ERROR_NONE = 0;
        protected const int ERROR_CONTROLLER_LOAD_FAIL = 2;
        protected const int ERROR_CONTROLLER_DETECT_FAIL = 3;
        protected const int ERROR_FW_PACKAGE_UNPACKING = 4;
        protected const int ERROR_FW_UPDATE_FAIL = 5;

        /// <summary>
        /// Every path that sets this returns at once, and UpdateFiemware does not run after a load
        /// error, so it keeps the first failure.
        /// </summary>
        protected int                  m_errorCode = ERROR_NONE;
        /// <summary>
        /// The default image is ThunderboltFw.bin beside the program, not in the working folder.
        /// SetFwFileName replaces it and must be called before UpdateFiemware.
        /// </summary>
        private string                 m_fwFileName = Path.Combine(AppContext.BaseDirectory, "ThunderboltFw.bin");
        private List<TbtController>    m_controllers = new List<TbtController>();

        public void SetFwFileName(string fileName)
        {
            m_fwFileName = fileName;
        }

        public void LoadControllers()
        {
            TFwFwUpdaterCmdUtilities.LogAndConsoleOutput(HostCmdlineAppSettings.Instance.AppNameAndVersion);
            TFwFwUpdaterCmdUtilities.LogAndConsoleOutput(Resource.TbtControllerDetecting);
            try
            {
                // HostPc.Controllers throws on an unreadable controller line. That case is kept
                // apart from finding none: a load failure gives 2 and an empty list gives 3.
                m_controllers = HostPc.Controllers;
            }
            catch (Exception)
            {
                m_errorCode = ERROR_CONTROLLER_LOAD_FAIL;
                TFwFwUpdaterCmdUtilities.LogAndConsoleOutput(Resource.TbtControllerLoadFail);
                return;
            }
            if (m_controllers.Count == 0)
            {
                m_errorCode = ERROR_CONTROLLER_DETECT_FAIL;
                TFwFwUpdaterCmdUtilities.LogAndConsoleOutput(Resource.TbtControllerDetectFail);
            }
        }

        public void DisplayControllersList()
        {
            foreach (TbtController controller in m_controllers)
            {
                TFwFwUpdaterCmdUtilities.LogAndConsoleOutput(controller.Name + string.Format(Resource.TbtControllerDeviceVerMsg, controller.Version));
            }
        }

        public void DisplayControllerSsids()
        {
            foreach (TbtController controller in m_controllers)
            {
                TFwFwUpdaterCmdUtilities.LogAndConsoleOutput(controller.Name + " | SSID: " + controller.Ssid);
            }
        }

        public void UpdateFiemware()
        {
            // Skips flashing when loading failed, and also when no controllers were found.
            if (m_errorCode != ERROR_NONE)
            {
                return;
            }

            FirmwareImage image;
            try
            {
                image = FirmwareImage.Load(m_fwFileName);
            }
            catch (Exception)
            {
                m_errorCode = ERROR_FW_PACKAGE_UNPACKING;
                TFwFwUpdaterCmdUtilities.LogAndConsoleOutput(Resource.FilePackageErrorUnpacking);
                return;
            }

            TFwFwUpdaterCmdUtilities.LogAndConsoleOutput(Resource.TbtControllerReadyForUpdate);
            foreach (TbtController controller in m_controllers)
            {
                TFwFwUpdaterCmdUtilities.LogAndConsoleOutput(string.Format(Resource.TbtControllerHostVerMsg, controller.Name, image.Version));
                TFwFwUpdaterCmdUtilities.LogAndConsoleOutput(Resource.TbtUpdateStartReady);
                // Read before flashing because Flash overwrites controller.Version with the
                // image's version, so the completion message shows, for example, 56.00 then 58.00.
                string previousVersion = controller.Version;
                try
                {
                    HostPc.Flash(controller, image);
                }
                catch (Exception)
                {
                    // The first refused controller ends the loop. Controllers flashed before it
                    // keep the new version, and later controllers are not tried.
                    m_errorCode = ERROR_FW_UPDATE_FAIL;
                    TFwFwUpdaterCmdUtilities.LogAndConsoleOutput(Resource.FwUpdateFaile);
                    return;
                }
                TFwFwUpdaterCmdUtilities.LogAndConsoleOutput(string.Format(Resource.FwUpdateComplete, previousVersion, controller.Version));
            }
            TFwFwUpdaterCmdUtilities.LogAndConsoleOutput(Resource.FwUpdateSuccess);
            TFwFwUpdaterCmdUtilities.LogAndConsoleOutput(Resource.WarningFlashingCompleted);
        }
    } // class HostCmdlineThunderboltUpdater
}
