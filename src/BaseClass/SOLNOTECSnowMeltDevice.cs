namespace SOLNOTEC.BaseClass
{
    // A snow melt system: its mode, its slab and outdoor temperatures, and start / stop.
    public abstract class SOLNOTECSnowMeltDevice : SOLNOTECBaseDevice
    {
        public SOLNOTECSnowMeltMode mode { get; set; } = SOLNOTECSnowMeltMode.off;
        public bool isOn { get; set; }
        public bool isMelting => mode == SOLNOTECSnowMeltMode.on;
        public bool useFahrenheit { get; set; }
        public bool hasMeltGroup { get; set; }
        public bool hasSlabTemp { get; set; }
        public double slabTemp { get; set; }
        public bool hasOutdoorTemp { get; set; }
        public double outdoorTemp { get; set; }

        public abstract void setStart();
        public abstract void setStop();
    }
}
