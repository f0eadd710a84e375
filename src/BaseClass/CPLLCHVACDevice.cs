/*
 * Abstract base for a heating and cooling device: a driver fills the flags, readings and setpoint
 * ranges from its controller and implements the commands that write back. Each has-flag says
 * whether its paired value means anything, so a reader checks hasFloorTemp before floorTemp and so
 * on. The four SOLNOTECRange setpoints are created once and only their contents change. modes and
 * fanModes map the names shown to the values the controller takes.
 */
using System.Collections.Generic;

namespace SOLNOTEC.BaseClass
{
    // A heating / cooling device: its temperatures, setpoints, modes and the commands a driver sends.
    public abstract class CPLLCHVACDevice : SOLNOTECBaseDevice
    {
        public bool isCentigrade { get; set; }
        public bool isOn { get; set; }
        public bool hasSync { get; set; }
        public bool hasThermostat { get; set; }
        public bool useSingleSetPoint { get; set; }
        public bool hasSlab { get; set; }
        public bool hasSlabSwitch { get; set; }
        public bool slabOn { get; set; }
        public bool hasFloorTemp { get; set; }
        public double floorTemp { get; set; }
        public bool hasCurrentTemp { get; set; }
        public double currentTemp { get; set; }
        public bool hasHumidity { get; set; }
        public double humidity { get; set; }
        public string currentMode { get; set; } = string.Empty;
        public string acMode { get; set; } = string.Empty;
        public string currentFanMode { get; set; } = string.Empty;

        public SOLNOTECRange heat { get; } = new SOLNOTECRange();
        public SOLNOTECRange cool { get; } = new SOLNOTECRange();
        public SOLNOTECRange auto { get; } = new SOLNOTECRange();
        public SOLNOTECRange slab { get; } = new SOLNOTECRange();

        // Controller name -> value sent.
        public Dictionary<string, string> modes { get; } = new Dictionary<string, string>();
        public Dictionary<string, string> fanModes { get; } = new Dictionary<string, string>();
        /// <summary>
        /// Derived, not stored: a device whose driver adds no fan modes reports no fan.
        /// </summary>
        public bool hasFan => fanModes.Count > 0;

        public abstract void sendModeCommand(string mode);
        public abstract void sendFanCommand(string command);
        public abstract void setHeatTemp(double temp);
        public abstract void setCoolTemp(double temp);
        public abstract void setAutoTemp(double temp);
        public abstract void setSlabTemp(double temp);
        public abstract void setSlabOn(bool on);
        public abstract void sync();
    }
}
