/*
 * Holds one device's identity and description strings, which start empty rather than null, plus an
 * availability flag and console and exception delegates a platform may wire; ToString joins three
 * of the strings into one reference.
 */
using System;

namespace SOLNOTEC.BaseClass
{
    // One device of a platform, as a driver shows it.
    public class SOLNOTECBaseDevice
    {
        // Delegates
        public Action<string> onConsole;
        public Action<string, Exception> onException;

        // Fields
        public string ID { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string Address { get; set; } = string.Empty;
        public string SerialNumber { get; set; } = string.Empty;
        public string Manufacturer { get; set; } = string.Empty;
        public string Model { get; set; } = string.Empty;
        public string FirmwareVersion { get; set; } = string.Empty;
        public bool isAvailable { get; set; }

        // Device reference, e.g. "Tekmar Driveway (3)".
        public override string ToString()
        {
            // With nothing set, the empty defaults give "  ()" rather than failing on null.
            return string.Format("{0} {1} ({2})", Manufacturer, Name, Address);
        }
    }
}
