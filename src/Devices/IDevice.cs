using Newtonsoft.Json.Linq;

namespace SOLNOTEC.Devices
{
    // A device SOLNOTECTekmarCloud builds from a gateway answer and keeps up to date.
    public interface IDevice
    {
        // Uid of the building the device is in.
        string building { get; set; }

        // Put before the device's name, e.g. the building's name when the account has several.
        string prefix { get; set; }

        // The address as the gateway gives it.
        string address { get; }

        void dispose();

        void setScale(bool celsius);

        // Applies one device answer; celsius is the display scale.
        void readAnswer(JObject item, bool celsius, bool available, Building building);
    }
}
