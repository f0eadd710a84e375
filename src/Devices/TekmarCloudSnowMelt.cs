using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Net.Http;

namespace SOLNOTEC.Devices
{
    // Tekmar Cloud snow melt - a snow melt system reached through the Tekmar Cloud mobile REST
    // gateway. It carries its slab and outdoor temperatures, its melt target and on/off.
    public class TekmarCloudSnowMelt : SOLNOTECSnowMeltDevice, IDevice
    {
        private readonly SOLNOTECTekmarCloud host;                                       // owns the REST transport
        private SOLNOTECTimer delay;                                                                     // re-reads the device after a write (lock sGuard)
        private double meltTargetValue = 0;
        private bool hasMeltTargetValue = false;
        private readonly object sGuard = new object();                      // over the reverting state and the timer
        private string reverting = string.Empty;                                       // the mode just written, shown until the device echoes it
        private DateTime revertUntil = DateTime.MinValue;               // how long the written mode is held
        private string buildingValue = string.Empty;
        private string addressValue = string.Empty;
        private string prefixValue = string.Empty;
        private string productValue = string.Empty;
        private string demandValue = string.Empty;

        // Constructor
        internal TekmarCloudSnowMelt(SOLNOTECTekmarCloud host, string building, string address, string id)
        {
            this.host = host;

            // building and address are set first. ID is the host's key, building uid + "|" +
            // trimmed address.
            this.building = building;
            this.address = address;

            ID = id;
            Address = address.Trim();
            SerialNumber = id;

            Manufacturer = "Tekmar";

            isAvailable = true;
            hasMeltGroup = false;
        }

        // Fields
        public string building
        {
            get { return buildingValue; }
            set { buildingValue = value; }
        }

        public string address { get { return addressValue; } private set { addressValue = value; } }

        public string prefix { get { return prefixValue; } set { prefixValue = value; } }

        public string product { get { return productValue; } private set { productValue = value; } }

        public string demand { get { return demandValue; } private set { demandValue = value; } }

        public double meltTarget { get { return meltTargetValue; } private set { meltTargetValue = value; } }

        public bool hasMeltTarget { get { return hasMeltTargetValue; } private set { hasMeltTargetValue = value; } }

        // Device reference
        public override string ToString()
        {
            return string.Format("{0:G}, {1}, {2}, {3}, {4:0.0} C, {5:0.0} C, {6:0.0} C, available {7}", base.ToString(), Model, mode, demand,
                slabTemp, outdoorTemp, meltTarget, isAvailable);
        }

        // Release the re-read timer.
        public void dispose()
        {
            onConsole?.Invoke("TekmarCloudSnowMelt -> " + Address + " - dispose");

            lock (sGuard) { delay?.Dispose(); delay = null; }
        }

        public void setScale(bool celsius)
        {
            onConsole?.Invoke(string.Format("TekmarCloudSnowMelt -> setScale - {0} - celsius {1}", Address, celsius));

            useFahrenheit = !celsius;
        }

        // Converts a reading given in the device's raw scale to the display scale.
        private double convert(double value, bool celsius)
        {
            onConsole?.Invoke(string.Format("TekmarCloudSnowMelt -> convert - {0} - value {1}", Address, value));

            bool displayCelsius = !useFahrenheit;

            // When the raw scale matches the display, the value passes through; otherwise it is
            // converted. Celsius shows one decimal, Fahrenheit whole degrees: raw 50 F shown in
            // Celsius is 10.0, raw 21.46 C shown in Fahrenheit is 71.
            return Math.Round(celsius == displayCelsius ? value : displayCelsius ? SOLNOTECTekmarCloud.toCelsius(value) : SOLNOTECTekmarCloud.toFahrenheit(value), displayCelsius ? 1 : 0);
        }

        // Applies one device answer.
        void IDevice.readAnswer(JObject item, bool celsius, bool available, Building entry)
        {
            onConsole?.Invoke(string.Format("TekmarCloudSnowMelt -> readAnswer - {0} - available {1}", Address, available));

            try
            {
                lock (sGuard)
                {
                    // The host scale is reapplied on every read, so the display follows the host's
                    // current setting.
                    useFahrenheit = !celsius;

                    // The raw blocks carry the device's own scale and the melt state.
                    JObject raw = item?["rawData"] as JObject;
                    // Readings count as Celsius only when rawData.common.value is "1"; anything
                    // else, including a missing value, is read as Fahrenheit.
                    bool rawCelsius = SOLNOTECTekmarCloud.text(raw?["common"] as JObject, "value") == "1";

                    Model = SOLNOTECTekmarCloud.text(item, "modelName");
                    product = SOLNOTECTekmarCloud.text(item, "productName");
                    FirmwareVersion = SOLNOTECTekmarCloud.text(item, "hardwareVersion");
                    isAvailable = available;

                    demand = SOLNOTECTekmarCloud.text(item, "loadDemand");

                    // A name without letters is replaced so the system stays identifiable.
                    string chosen = SOLNOTECTekmarCloud.text(item, "name").Trim();
                    // E.g. an empty name or "123" becomes "snow melt" plus model and address.
                    if (!chosen.Any(char.IsLetter)) { chosen = "snow melt " + Model + " " + Address; }
                    // prefix is set by the host before this read, so the building name appears
                    // from the first read.
                    Name = prefix + chosen;

                    string meltLabel = SOLNOTECTekmarCloud.text(raw?["melt"] as JObject, "value") == "1" ? "Snow melt" : "Off";

                    // A mode just written is shown until the device echoes it or the hold runs out.
                    if (reverting.Length > 0)
                    {
                        // The hold clears when the device reports the written label or after the
                        // 45 seconds set in Write.
                        if (DateTime.UtcNow > revertUntil || reverting == meltLabel)
                            reverting = string.Empty;
                    }

                    if (reverting.Length > 0)
                        meltLabel = reverting;

                    // A load request other than "No Load Request" also counts as melting.
                    bool meltRelayStillRequesting = demand.Length > 0 && !demand.Equals("No Load Request", StringComparison.OrdinalIgnoreCase);
                    // A pending load request turns the mode on even while "Off" is held.
                    mode = meltLabel == "Snow melt" || meltRelayStillRequesting ? SOLNOTECSnowMeltMode.on : SOLNOTECSnowMeltMode.off;
                    isOn = isMelting;

                    JObject reference = item?["referenceData"] as JObject;

                    hasSlabTemp = SOLNOTECTekmarCloud.text(reference?["slabTemperature"], out double source);
                    // Slab temperature, melt target and outdoor temperature all convert from the
                    // device's own raw scale.
                    if (hasSlabTemp) { slabTemp = convert(source, rawCelsius); }

                    hasMeltTarget = SOLNOTECTekmarCloud.text(raw?["calibrationTemp"]?["value"], out source);
                    if (hasMeltTarget) { meltTarget = convert(source, rawCelsius); }

                    // Outdoor temperature is the building's; without a building or a reading it is
                    // marked absent.
                    hasOutdoorTemp = entry != null && entry.hasOutdoorTemp;
                    if (hasOutdoorTemp) { outdoorTemp = convert(entry.outdoorTemp, rawCelsius); }
                }
            }
            catch (Exception ex) { onException?.Invoke("TekmarCloudSnowMelt -> " + Address + " - readAnswer", ex); }
        }

        // Writes the melt mode, shows it straight away and re-reads the device a few seconds later.
        private void Write(string value)
        {
            onConsole?.Invoke("TekmarCloudSnowMelt -> " + Address + " - Write - " + value);

            if (host.isCanceled())
                return;

            lock (sGuard)
            {
                // The mode is shown at once and held 45 seconds, so a poll that still sees the old
                // state does not flip it back.
                reverting = value;
                revertUntil = DateTime.UtcNow.AddSeconds(TekmarCloudThermostat.cHoldSeconds);

                mode = value == "Snow melt" ? SOLNOTECSnowMeltMode.on : SOLNOTECSnowMeltMode.off;
                isOn = isMelting;
            }

            // host.write runs outside sGuard, so a read can apply while the call waits.
            if (!host.write(this, "melt", value))
            {
                // A refused write drops the hold, so the next read shows the device's real state.
                lock (sGuard) { reverting = string.Empty; }
            }

            lock (sGuard)
            {
                delay?.Dispose();
                // Replacing the timer means quick repeated writes lead to one re-read, a few
                // seconds after the last.
                delay = new SOLNOTECTimer(timerElapsed, TekmarCloudThermostat.cReadSeconds, false, false);
            }
        }

        public override void setStart()
        {
            onConsole?.Invoke("TekmarCloudSnowMelt -> " + Address + " - setStart");

            Write("Snow melt");
        }

        public override void setStop()
        {
            onConsole?.Invoke("TekmarCloudSnowMelt -> " + Address + " - setStop");

            Write("Off");
        }

        private void timerElapsed()
        {
            host.pollDevice(this);
        }
    }
}
