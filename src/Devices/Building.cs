using System.Collections.Generic;

namespace SOLNOTEC.Devices
{
    // One building of the account as SOLNOTECTekmarCloud tracks it between polls.
    public class Building
    {
        public string uid = string.Empty;
        public string name = string.Empty;
        public string lastMessage = string.Empty;      // lastMessageDate as last read
        public double lastSeenAt;                       // minutes on the cloud's clock when lastMessage last changed
        public int missedPolls;
        public bool hasOutdoorTemp;
        public double outdoorTemp;                      // as the gateway gives it
        public HashSet<string> reported = new HashSet<string>();   // addresses already reported unknown
    }
}
