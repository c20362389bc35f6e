/*
 * Decides whether the program runs on an HP PC: a lazily created shared instance exposes
 * IsSupported, which reads the manufacturer through HostPc on each call and accepts two names,
 * ignoring case.
 */
using System;

namespace FwUpdaterCore
{
    public class HpSystem
    {
        static HpSystem sm_instance;

        // Constructor
        public HpSystem()
        {
        }

        public static HpSystem Instance
        {
            get
            {
                if (sm_instance == null)
                {
                    sm_instance = new HpSystem();
                }
                return sm_instance;
            }
        }

        /// <summary>
        /// True when the PC's firmware tables name HP as its manufacturer.
        /// </summary>
        public bool IsSupported
        {
            get
            {
                string manufacturer = HostMachine.HostPc.Manufacturer;
                // A PC file with no Manufacturer key gives null, which matches neither name, so
                // the PC counts as unsupported.
                return string.Equals(manufacturer, "HP", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(manufacturer, "Hewlett-Packard", StringComparison.OrdinalIgnoreCase);
            }
        }
    } // class HpSystem
}
