/*
 * Reads the machine's AC and battery state through the Win32 GetSystemPowerStatus call.
 * GetPowerStatus passes an empty SystemPowerStatus by reference for the native call to fill, then
 * returns it or throws with the GetLastError code.
 */
using System;
using System.Runtime.InteropServices;

namespace GarraLia.IOSystem.Services
{
    public class PowerManager
    {
        [DllImport("Kernel32.dll")]
        private static extern bool GetSystemPowerStatus(ref SystemPowerStatus
          systemPowerStatus);
        [DllImport("Kernel32.dll")]
        private static extern int GetLastError();

        public static SystemPowerStatus GetPowerStatus
        {
            get
            {
                SystemPowerStatus sps = new SystemPowerStatus();
                {
                    // A false return means the struct was not filled, so an exception is thrown
                    // instead of returning zeroed fields.
                    if (!GetSystemPowerStatus(ref sps))
                    {
                        throw new ApplicationException("Could not get system power status. Error: " + GetLastError().ToString());
                    }
                }
                return sps;
            }
        }

        public enum ACLineStatus : byte
        {
            Offline = (byte)0,
            Online = (byte)1,
            Unknown = (byte)255
        }

        /// <summary>
        /// Values other than Unknown are single bits that can appear together, e.g. 9 = High (1)
        /// plus Charging (8), which matches no single named member.
        /// </summary>
        public enum BatteryFlag : byte
        {
            High = (byte)1,
            Low = (byte)2,
            Critical = (byte)4,
            Charging = (byte)8,
            NoSystemBattery = (byte)128,
            Unknown = (byte)255
        }

        /// <summary>
        /// The native call fills fields in declaration order and size, so reordering or resizing
        /// them breaks the mapping.
        /// </summary>
        public struct SystemPowerStatus
        {
            public PowerManager.ACLineStatus ACLineStatus;
            public PowerManager.BatteryFlag batteryFlag;
            public byte batteryLifePercent;
            public byte reserved1;
            public int batteryLifeTime;
            public int batteryFullLifeTime;
        }
    
    }
}
