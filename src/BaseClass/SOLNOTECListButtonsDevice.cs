namespace SOLNOTEC.BaseClass
{
    // A device shown as a list of buttons; coverType is the look its button list takes.
    public class SOLNOTECListButtonsDevice : SOLNOTECBaseDevice
    {
        public string coverType { get; set; } = string.Empty;
    }
}
