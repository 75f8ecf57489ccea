/*
 * Reads the machine's battery and AC power state through the Win32 GetSystemPowerStatus call.
 * GetPowerStatus passes a fresh SystemPowerStatus by reference for the call to fill in, then
 * returns it. When the call reports failure, it throws ApplicationException carrying the
 * GetLastError code.
 */
using GarraLia.ServiceCommon.Utils;
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace GarraLia.ServiceCommon.Environment
{
    /// <summary>
    /// http://pinvoke.net/default.aspx/kernel32.getsystempowerstatus
    /// </summary>
    public class PowerManager
    {
        public enum ACLineStatus : byte
        {
            Offline = 0,
            Online = 1,
            Unknown = 255
        }

        public enum BatteryFlag : byte
        {
            High = 1,
            Low = 2,
            Critical = 4,
            Charging = 8,
            NoSystemBattery = 128,
            Unknown = 255
        }

        /// <summary>
        /// Keep the field order and sizes as declared, because the native call writes into this
        /// layout in sequence.
        /// </summary>
        public struct SystemPowerStatus
        {
            public ACLineStatus ACLineStatus;
            public BatteryFlag batteryFlag;
            public byte batteryLifePercent;
            public byte reserved1;
            public int batteryLifeTime;
            public int batteryFullLifeTime;
        }

        [DllImport("Kernel32.dll")]
        private static extern int GetLastError();

        [DllImport("Kernel32.dll")]
        private static extern bool GetSystemPowerStatus(ref SystemPowerStatus systemPowerStatus);

        public static SystemPowerStatus GetPowerStatus
        {
            get
            {
                SystemPowerStatus _systemPowerStatus = new SystemPowerStatus();
                if (!GetSystemPowerStatus(ref _systemPowerStatus))
                {
                    // The message includes the number from GetLastError.
                    throw new ApplicationException("Could not get system power status. Error: " + GetLastError());
                }
                return _systemPowerStatus;
            }
        }
    }
}
