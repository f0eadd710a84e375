namespace SOLNOTEC.BaseClass
{
    // A setpoint with its limits and step.
    public class SOLNOTECRange
    {
        public double min { get; set; }
        public double max { get; set; }
        public double step { get; set; }
        public double value { get; set; }
    }
}
