/*
 * Holds a hardware, bootloader and firmware number, either parsed from a model string or given
 * directly. Versions are ordered only when all three numbers point the same way. Compare returns
 * null for versions that are neither all greater nor all smaller, and Equals and every comparison
 * operator are built on it, so such a pair is neither less, greater nor equal.
 */
using System;
using System.Xml.Serialization;

namespace Tornevel.PixelPoi.Models
{
    public class DeviceVersion
    {
        public readonly int HardwareVersion;
        public readonly int BootloaderVersion;
        public readonly int FirmwareVersion;

        public DeviceVersion(string model)
        {
            try
            {
                // Group 9 takes the text after the optional tokens, so iPixel 80 HD 3.1.12 gives
                // hardware 3, bootloader 1 and firmware 12. Text that is not three dotted numbers
                // throws and falls to the catch.
                var match = System.Text.RegularExpressions.Regex.Match(model, @"^\w+\s+(\d+)\s?(HD)?(Lite)?(Long)?\s?(Tech)?\s?(i)?(u)?(v)?\s(.*)?$");
                var version = match.Groups[9].Value;
                var versionParts = version.Split('.');

                HardwareVersion = Convert.ToInt32(versionParts[0]);
                BootloaderVersion = Convert.ToInt32(versionParts[1]);
                FirmwareVersion = Convert.ToInt32(versionParts[2]);
            }
            catch
            {
                // No support for bootloader and firmware version checks.

                var match = System.Text.RegularExpressions.Regex.Match(model, @"^\w+\s+(\d+)\s*(HD)?\s+(i)?(u)?(v)?\s?v(.*)?$");
                // Group 6 is the text after a literal "v", so "iPixel 80 HD v2" gives hardware 2;
                // bootloader and firmware stay 0. A failure here propagates to the caller.
                var version = match.Groups[6].Value;

                HardwareVersion = Convert.ToInt32(version);
            }
        }

        public DeviceVersion(int hardware, int bootloader, int firmware)
        {
            this.HardwareVersion = hardware;
            this.BootloaderVersion = bootloader;
            this.FirmwareVersion = firmware;
        }

        public static bool operator >=(DeviceVersion a, DeviceVersion b)
        {
            var result = Compare(a, b);
            return result >= 0 && result.HasValue;
        }

        public static bool operator >(DeviceVersion a, DeviceVersion b)
        {
            var result = Compare(a, b);
            return result > 0 && result.HasValue;
        }

        public static bool operator <=(DeviceVersion a, DeviceVersion b)
        {
            var result =  Compare(a, b);
            return result <= 0 && result.HasValue;
        }

        public static bool operator <(DeviceVersion a, DeviceVersion b)
        {
            var result = Compare(a, b);
            return result < 0 && result.HasValue;
        }

        public static bool operator ==(DeviceVersion a, DeviceVersion b)
        {
            var result = Compare(a, b);
            return result == 0 && result.HasValue;
        }

        public static bool operator !=(DeviceVersion a, DeviceVersion b)
        {
            var result = Compare(a, b);
            // With a null Compare result, != is true while == is false, so the two stay opposites.
            return result != 0 || !result.HasValue;
        }

        public static int? Compare(DeviceVersion a, DeviceVersion b)
        {
            // Casting to object keeps these null tests as reference checks; the overloaded ==
            // would call Compare again and never return.
            if ((object)a == null && (object)b == null)
                return 0;
            // A single null side counts as the greater one.
            if((object)a == null || (object)b == null)
                return (object)a == null ? 1 : -1;

            // For example, H2.B0.F0 against H1.B0.F12 is not equal, not all greater and not all
            // smaller, so Compare returns null.
            if (a.HardwareVersion == b.HardwareVersion
                && a.BootloaderVersion == b.BootloaderVersion
                && a.FirmwareVersion == b.FirmwareVersion)
                return 0;

            if(a.HardwareVersion >= b.HardwareVersion
                && a.BootloaderVersion >= b.BootloaderVersion
                && a.FirmwareVersion >= b.FirmwareVersion)
                return 1;

            if (a.HardwareVersion <= b.HardwareVersion
                && a.BootloaderVersion <= b.BootloaderVersion
                && a.FirmwareVersion <= b.FirmwareVersion)
                return -1;

            return null;
        }

        public override bool Equals(object obj)
        {
            // An argument that is not a DeviceVersion becomes null and counts as greater, so
            // Equals returns false for it.
            var result = Compare(this, obj as DeviceVersion);
            return result == 0 && result.HasValue;
        }

        /// <summary>
        /// Built from the three numbers, so equal versions hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return HardwareVersion ^ (BootloaderVersion << 8) ^ (FirmwareVersion << 16);
        }

        public override string ToString()
        {
            // Formats as H3.B1.F12 for hardware 3, bootloader 1 and firmware 12.
            return string.Format("H{0}.B{1}.F{2}", HardwareVersion, BootloaderVersion, FirmwareVersion);
        }
    }
}
