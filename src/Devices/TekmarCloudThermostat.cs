/*
 * Mirrors one hub thermostat's state from JSON answers and sends user changes back through the
 * parent cloud object. readAnswer() parses each answer under syncLock, in this order: on the first
 * answer, or after setScale() changes the scale, setSupports() works out the unit's kind, its mode
 * and fan tables and the range limits; then setpoints, mode, fan, temperatures and humidity are
 * copied, converted from the hub's scale to the controller's by scale2hub(). Each set or send
 * method changes the local value at once, formats it with hub2String() and calls sendToDevice().
 * sendToDevice() records the sent text in pendingValues for cHoldSeconds, writes it through the
 * cloud and starts readTimer to poll the device. skipValue() makes readAnswer() ignore a field
 * while its pending text is still unconfirmed and unexpired.
 */
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SOLNOTEC.Devices {
    /// <summary>
    /// One thermostat reached through the cloud hub. Reads arrive through readAnswer(); the set and
    /// send methods change local state at once and hold the sent value, so reads that are not yet
    /// current do not undo it.
    /// </summary>
    public class TekmarCloudThermostat : CPLLCHVACDevice, IDevice {
        private readonly SOLNOTECTekmarCloud cloud;
        private readonly object syncLock = new object();
        /// <summary>
        /// Key is the hub field name; value is the sent text and the UTC time it stops overriding
        /// reads. sendToDevice() writes entries and skipValue() removes them.
        /// </summary>
        private readonly Dictionary<string, KeyValuePair<string, DateTime>> pendingValues = new Dictionary<string, KeyValuePair<string, DateTime>>();
        /// <summary>
        /// Scale of the hub's numbers, taken from the "scales" section on each answer; isCentigrade
        /// is the controller's scale.
        /// </summary>
        private bool hubCelsius;
        /// <summary>
        /// How long a sent value wins over reads that still show the old value.
        /// </summary>
        public const int cHoldSeconds = 45;
        /// <summary>
        /// Delay passed to the timer that polls the device after a write.
        /// </summary>
        public const int cReadSeconds = 5;
        /// <summary>
        /// False until setSupports() has run; setScale() clears it so the next answer rebuilds the
        /// ranges.
        /// </summary>
        private bool supportsSet;
        /// <summary>
        /// Last non-zero slab setpoint, sent again by setSlabOn(true), since switching the slab off
        /// writes slabOffValue in its place.
        /// </summary>
        private double lastSlabSetpoint;
        private SOLNOTECTimer readTimer;
        /// <summary>
        /// Text of the slab_setpoint info entry whose func is OFF; empty when there is none.
        /// </summary>
        private string slabOffValue = string.Empty;
        private string addressValue = string.Empty;
        private string typeValue = string.Empty;
        private string productValue = string.Empty;
        private bool setpointControl;
        private bool floorOnly;
        private double airTempValue;
        private bool airTempPresent;
        private string demandValue = string.Empty;
        /// <summary>
        /// setSupports() can later turn setpoint control on but never off. Address is trimmed,
        /// while address keeps the raw text. isAvailable stays true until the first answer supplies
        /// connected.
        /// </summary>
        internal TekmarCloudThermostat(SOLNOTECTekmarCloud parent, string building, string address, string serial, bool isSetpointControl) {
            cloud = parent;
            this.building = building;
            setAddress(address);
            setSetpointControl(isSetpointControl);
            ID = serial;
            Address = address.Trim();
            SerialNumber = serial;
            Manufacturer = "Tekmar";
            hasSync = true;
            isAvailable = true;
        }

        public string building { get; set; } = string.Empty;

        public string address => addressValue;
        private void setAddress(string value) {
            addressValue = value;
        }
        public string prefix { get; set; } = string.Empty;

        public string type => typeValue;
        private void setType(string value) {
            typeValue = value;
        }
        public string product => productValue;
        private void setProduct(string value) {
            productValue = value;
        }
        public bool isSetpointControl => setpointControl;
        private void setSetpointControl(bool value) {
            setpointControl = value;
        }
        public bool isFloorOnly => floorOnly;
        private void setFloorOnly(bool value) {
            floorOnly = value;
        }
        public double airTemp => airTempValue;
        private void setAirTemp(double value) {
            airTempValue = value;
        }
        public bool hasAirTemp => airTempPresent;
        private void setHasAirTemp(bool value) {
            airTempPresent = value;
        }
        public string demand => demandValue;
        private void setDemand(string value) {
            demandValue = value;
        }
        /// <summary>
        /// Empty demand or "OFF" in any case counts as not calling.
        /// </summary>
        public bool isCalling => (demand.Length > 0) && !demand.Equals("OFF", StringComparison.OrdinalIgnoreCase);

        public override string ToString() {
            // The label is TUXnet for setpoint control, slab_setpoint for floor-only units,
            // otherwise SBXnet; the floor and slab part appears only when hasSlab is set.
            return $@"{base.ToString()}
Model {Model}
{(isSetpointControl ? "TUXnet" : (isFloorOnly ? "slab_setpoint" : "SBXnet "))}, Mode {currentMode}, Fan {currentFanMode}, Heat {heat.value}, Cool {cool.value}, Auto {auto.value}, Demand {demand}, {(hasSlab ? $"Floor {floorTemp}, Slab {slab.value} on {slabOn}, " : string.Empty)}Air {airTemp}, Temp {currentTemp}, Humidity {humidity}, Available {isAvailable}";
        }

        /// <summary>
        /// Only the poll timer is stopped; pendingValues keeps its entries.
        /// </summary>
        public void dispose() {
            onConsole?.Invoke($"Address {Address}:{nameof(dispose)}()");
            lock (syncLock) {
                readTimer?.Dispose(); readTimer = null;
            }
        }

        /// <summary>
        /// Converts a hub reading to the controller's scale only when the two scales differ, then
        /// rounds to half degrees in Celsius or whole degrees in Fahrenheit; e.g. 21.3 C gives
        /// 42.6, rounded to 43, halved to 21.5, and 70.5 F gives 71.
        /// </summary>
        private double scale2hub(double hubTemp) {
            onConsole?.Invoke($"Address {Address} {nameof(scale2hub)} {hubTemp}");
            double temp = hubCelsius == isCentigrade ? hubTemp : (isCentigrade ? SOLNOTECTekmarCloud.toCelsius(hubTemp) : SOLNOTECTekmarCloud.toFahrenheit(hubTemp));
            return isCentigrade ? Math.Round(temp * 2, MidpointRounding.AwayFromZero) / 2 : Math.Round(temp, MidpointRounding.AwayFromZero);
        }
        /// <summary>
        /// Formats a controller value for the hub. Half degrees are written with "0.0#" when
        /// hubCelsius is set, otherwise whole degrees, always in invariant culture so the decimal
        /// point is '.'; e.g. 21 gives "21.0" and 70.4 gives "70".
        /// </summary>
        private string hub2String(double roundedTemp) {
            onConsole?.Invoke($"Address {Address} {nameof(hub2String)} {roundedTemp}");
            // Converts the opposite way to scale2hub(), from the controller's scale to the hub's.
            double temp = hubCelsius == isCentigrade ? roundedTemp : (hubCelsius ? SOLNOTECTekmarCloud.toCelsius(roundedTemp) : SOLNOTECTekmarCloud.toFahrenheit(roundedTemp));
            return hubCelsius ? (Math.Round(temp * 2, MidpointRounding.AwayFromZero) / 2).ToString("0.0#", CultureInfo.InvariantCulture) : Math.Round(temp, MidpointRounding.AwayFromZero).ToString("0", CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Sets a range's limits from the hub's min and max, or from the given Fahrenheit defaults,
        /// converted when hubCelsius is set. Limits are snapped inward to the step. The 0.0001 keeps
        /// a value already on a step from moving a whole step; e.g. 4.5 C gives 9 - 0.0001, ceiled
        /// to 9, times 0.5, which is 4.5.
        /// </summary>
        private void setLimits(SOLNOTECRange range, JObject scales, double minF, double maxF) {
            onConsole?.Invoke($"Address {Address} {nameof(setLimits)} {minF}, {maxF}");
            if (!SOLNOTECTekmarCloud.text(scales?["min"], out double minimum)) {
                minimum = hubCelsius ? SOLNOTECTekmarCloud.toCelsius(minF) : minF;
            }

            if (!SOLNOTECTekmarCloud.text(scales?["max"], out double maximum)) {
                maximum = hubCelsius ? SOLNOTECTekmarCloud.toCelsius(maxF) : maxF;
            }

            // The step follows the controller's scale, not the hub's, because the limits are
            // compared with controller values.
            double step = isCentigrade ? 0.5 : 1;
            range.min = Math.Ceiling(scale2hub(minimum) / step - 0.0001) * step;
            range.max = Math.Floor(scale2hub(maximum) / step + 0.0001) * step;
            range.step = step;
            // A value outside the new limits is reset to 21 C or 70 F.
            if (range.value < range.min || range.value > range.max) {
                range.value = (isCentigrade ? 21 : 70);
            }
        }
        public void setScale(bool celsius) {
            onConsole?.Invoke($"Address {Address} {nameof(setScale)} {celsius}");
            lock (syncLock) {
                // Returning early keeps supportsSet, so an unchanged scale causes no rebuild.
                if (isCentigrade == celsius) {
                    return;
                }

                isCentigrade = celsius;
                // Makes the next readAnswer() rerun setSupports, so the ranges are rebuilt in the new
                // scale.
                supportsSet = false;
            }
        }

        private static JObject getSection(JObject data, string key) {
            return data?["data"]?[key] as JObject;
        }
        /// <summary>
        /// Matching ignores case and surrounding spaces; unknown or empty text maps to "OFF".
        /// "fanauto" maps to "AUX", the key setSupports() gives to the FanAuto mode.
        /// </summary>
        private static string mapMode(string value) {
            string text = (value ?? string.Empty).Trim().ToLowerInvariant();
            return text switch {
                "heat_setpoint" => "HEAT",
                "heat" => "HEAT",
                "cool_setpoint" => "COOL",
                "cool" => "COOL",
                "aux" => "AUX",
                "fanauto" => "AUX",
                "orc" => "Auto",
                "fan_mode" => "Auto",
                _ => "OFF"
            };
        }
        /// <summary>
        /// Returns true only while a pending entry exists, has not expired and differs from the
        /// read text. A matching read or expiry removes the entry so later reads apply. Comparison
        /// is exact text; e.g. after "72" is sent, a read of "70" ten seconds later is skipped and
        /// a read of "72" clears the entry.
        /// </summary>
        private bool skipValue(string key, string text) {
            onConsole?.Invoke($"Address {Address} {nameof(skipValue)} {key} {text}");
            if (!pendingValues.TryGetValue(key, out KeyValuePair<string, DateTime> value)) {
                return false;
            }

            if (DateTime.UtcNow > value.Value || value.Key == text) {
                pendingValues.Remove(key);
                return false;
            }

            return true;
        }
        private static string getValue(JObject value) {
            return SOLNOTECTekmarCloud.text(value?["value"]);
        }
        void IDevice.readAnswer(JObject data, bool Celsius, bool connected, Building building) {
            onConsole?.Invoke($"Address {Address} update, isAvailable {connected}");
            try {
                // The whole update runs under syncLock; an exception goes to onException and
                // leaves fields already set in place.
                lock (syncLock) {
                    // The caller's flag overwrites any scale set by setScale(); the ranges are
                    // rebuilt only while supportsSet is false.
                    isCentigrade = Celsius;
                    JObject scales = getSection(data, "scales");
                    // Only the exact text "Celsius" marks a Celsius hub.
                    hubCelsius = getValue(scales) == "Celsius";
                    if (!supportsSet) {
                        setSupports(data);
                    }

                    setType(SOLNOTECTekmarCloud.text(data, "type"));
                    setProduct(SOLNOTECTekmarCloud.text(data, "product"));
                    FirmwareVersion = SOLNOTECTekmarCloud.text(data, "firmware_version");
                    isAvailable = connected;
                    setDemand(SOLNOTECTekmarCloud.text(data, "demand"));
                    processName(SOLNOTECTekmarCloud.text(data, "name"));
                    JObject section = getSection(data, "heat_setpoint");
                    // A skipped or unparsable value leaves heat unchanged.
                    if (!skipValue("heat_setpoint", getValue(section)) && SOLNOTECTekmarCloud.text(section?["value"], out double result)) {
                        heat.value = scale2hub(result);
                    }

                    section = getSection(data, "cool_setpoint");
                    if (!skipValue("cool_setpoint", getValue(section)) && SOLNOTECTekmarCloud.text(section?["value"], out result)) {
                        cool.value = scale2hub(result);
                    }

                    section = getSection(data, "setpoint");
                    if (!skipValue("setpoint", getValue(section)) && SOLNOTECTekmarCloud.text(section?["value"], out result)) {
                        auto.value = scale2hub(result);
                    }

                    section = getSection(data, "slab_setpoint");
                    if (hasSlab && !skipValue("slab_setpoint", getValue(section))) {
                        // A missing or zero slab value means the slab is off; lastSlabSetpoint
                        // keeps the last on value for setSlabOn(true).
                        bool slabSet = SOLNOTECTekmarCloud.text(section?["value"], out result) && result != 0;
                        if (slabSet) {
                            slab.value = scale2hub(result);
                            lastSlabSetpoint = slab.value;
                        }

                        // Floor-only units take slabOn from the mode below instead.
                        if (!isFloorOnly) {
                            slabOn = slabSet;
                        }
                    }

                    // Setpoint-control units never read mode from the hub; they keep the "HEAT"
                    // set in setSupports().
                    if (!isSetpointControl && !skipValue("mode", SOLNOTECTekmarCloud.text(data, "mode"))) {
                        currentMode = mapMode(SOLNOTECTekmarCloud.text(data, "mode"));
                        acMode = currentMode;
                        isOn = currentMode != "OFF";
                        if (isFloorOnly) {
                            slabOn = isOn;
                        }
                    }

                    if (!isSetpointControl && !isFloorOnly) {
                        // On two-setpoint units auto mirrors the active setpoint, cool in COOL and
                        // heat otherwise; this runs even when the mode read was skipped.
                        auto.value = currentMode == "COOL" ? cool.value : heat.value;
                    }

                    section = getSection(data, "fan_mode");
                    if (hasFan && !skipValue("fan_mode", getValue(section)) && getValue(section).Length > 0) {
                        // A fan value of 0 means FanAuto; any other value, as the CONTINUOUS that
                        // fanModes sends, means continuous.
                        currentFanMode = ((SOLNOTECTekmarCloud.text(section?["value"], out result) && result == 0) ? "FanAuto" : "FanContinuous");
                    }

                    JObject inputs = data?["inputTemperatures"] as JObject;
                    setHasAirTemp(SOLNOTECTekmarCloud.text(inputs?["airTemperature"], out result));
                    if (hasAirTemp) {
                        setAirTemp(scale2hub(result));
                    }

                    // The short circuit makes result hold the inputs slab_setpoint value when
                    // present, otherwise floorTemperature.
                    hasFloorTemp = SOLNOTECTekmarCloud.text(inputs?["slab_setpoint"], out result) || SOLNOTECTekmarCloud.text(inputs?["floorTemperature"], out result);
                    if (hasFloorTemp) {
                        floorTemp = scale2hub(result);
                    }

                    bool floorFirst = isFloorOnly && hasFloorTemp;
                    // Precedence is floor temperature on floor-only units, then air, then floor,
                    // then outdoor; with none present hasCurrentTemp is false and currentTemp
                    // keeps its old value.
                    hasCurrentTemp = floorFirst || hasAirTemp || hasFloorTemp || SOLNOTECTekmarCloud.text(data?["outdoorTemperature"], out result);
                    if (floorFirst) {
                        currentTemp = floorTemp;
                    } else if (hasAirTemp) {
                        currentTemp = airTemp;
                    } else if (hasFloorTemp) {
                        currentTemp = floorTemp;
                    } else if (SOLNOTECTekmarCloud.text(data?["outdoorTemperature"], out result)) {
                        currentTemp = scale2hub(result);
                    }

                    // Only readings above 0 and up to 100 are accepted.
                    hasHumidity = (SOLNOTECTekmarCloud.text(inputs?["indoorHumidity"], out result) && (result > 0) && (result <= 100));
                    if (hasHumidity) {
                        humidity = result;
                    }
                }
            } catch (Exception exception) {
                onException?.Invoke("Address " + Address + ":readAnswer()", exception);
            }
        }
        private void processName(string input) {
            onConsole?.Invoke($"Address {Address} {nameof(processName)} {input}");
            string text = (input ?? string.Empty).Trim();
            // A name without letters, such as empty or digits only, is replaced by a label built
            // from the unit kind, Model and Address; prefix is always added in front.
            if (!text.Any(char.IsLetter)) {
                text = (isSetpointControl ? "SOLNOTEC_TU" : "SOLNOTEC_SBX") + " " + Model + " " + Address;
            }

            Name = prefix + text;
        }
        /// <summary>
        /// Infers the unit's kind from which data sections are present; e.g. only setpoint means
        /// setpoint control, and slab_setpoint without heat and cool means floor-only.
        /// </summary>
        private void setSupports(JObject data) {
            onConsole?.Invoke($"Address {Address} {nameof(setSupports)} initial");
            Model = SOLNOTECTekmarCloud.text(data, "model");
            JObject heatSection = getSection(data, "heat_setpoint");
            JObject coolSection = getSection(data, "cool_setpoint");
            JObject slabSection = getSection(data, "slab_setpoint");
            JObject setpointSection = getSection(data, "setpoint");
            JObject modeSection = getSection(data, "mode");
            JObject fanSection = getSection(data, "fan_mode");
            setSetpointControl(isSetpointControl || ((setpointSection != null) && (heatSection == null) && (coolSection == null)));
            hasSlab = !isSetpointControl && (slabSection != null);
            setFloorOnly(hasSlab && (heatSection == null) && (coolSection == null));
            hasThermostat = !isFloorOnly;
            useSingleSetPoint = isSetpointControl;
            setLimits(heat, heatSection, 40.0, 95.0);
            setLimits(cool, coolSection, 50.0, 100.0);
            setLimits(slab, slabSection, 40.0, 122.0);
            // Auto uses the setpoint section's limits, falling back to the heat section.
            setLimits(auto, setpointSection ?? heatSection, 40.0, 190.0);
            lastSlabSetpoint = slab.value;
            slabOffValue = string.Empty;
            // If several entries have func OFF, the last one wins.
            foreach (JObject item in ((slabSection?["info"] as JArray) ?? new JArray()).OfType<JObject>()) {
                if (SOLNOTECTekmarCloud.text(item, "func").Equals("OFF", StringComparison.OrdinalIgnoreCase)) {
                    slabOffValue = SOLNOTECTekmarCloud.text(item, "value");
                }
            }
            // Floor-only units switch the slab through mode; other units need an off value to
            // write.
            hasSlabSwitch = hasSlab && (isFloorOnly || (slabOffValue.Length > 0));
            modes.Clear();
            // Keys are the controller's mode names and values the hub text to send. OFF is always
            // present, a missing info list counts as OFF and HEAT, and e.g. OFF, HEAT, COOL gives
            // those three keys.
            if (!isSetpointControl && !isFloorOnly) {
                IEnumerable<JObject> source = ((modeSection?["info"] as JArray) ?? new JArray()).OfType<JObject>();
                List<string> list = source.Select(x => SOLNOTECTekmarCloud.text(x, "value")).ToList();
                if (list.Count == 0) {
                    list = new List<string> { "OFF", "HEAT" };
                }

                modes.Add("OFF", "OFF");
                if (list.Contains("HEAT", StringComparer.OrdinalIgnoreCase)) {
                    modes["HEAT"] = "HEAT";
                }

                if (list.Contains("COOL", StringComparer.OrdinalIgnoreCase)) {
                    modes["COOL"] = "COOL";
                }

                if (list.Contains("FanAuto", StringComparer.OrdinalIgnoreCase)) {
                    modes["AUX"] = "FanAuto";
                }
            }

            currentMode = (isSetpointControl ? "HEAT" : "OFF");
            fanModes.Clear();
            // Fan modes are offered only when a fan section exists and the unit has no slab.
            if (fanSection != null && !hasSlab) {
                fanModes.Add("FanAuto", "0");
                fanModes.Add("FanContinuous", "CONTINUOUS");
                currentFanMode = "FanAuto";
            }

            supportsSet = true;
        }
        /// <summary>
        /// The pending entry is stored before the write so an answer arriving during the write is
        /// held back. A failed write removes it so reads apply at once, and the timer is restarted
        /// in either case. When canceled, nothing is sent, but the caller's local change stays.
        /// </summary>
        private void sendToDevice(string key, string value) {
            onConsole?.Invoke($"Address {Address} {nameof(sendToDevice)} {key} {value}");
            if (cloud.isCanceled()) {
                return;
            }

            lock (syncLock) {
                pendingValues[key] = new KeyValuePair<string, DateTime>(value, DateTime.UtcNow.AddSeconds(cHoldSeconds));
            }

            if (!cloud.write(this, key, value)) {
                lock (syncLock) {
                    pendingValues.Remove(key);
                }
            }

            lock (syncLock) {
                readTimer?.Dispose();
                readTimer = new SOLNOTECTimer(TimerElapsed, cReadSeconds, false, false);
            }
        }

        public override void sendModeCommand(string mode) {
            onConsole?.Invoke($"Address {Address} {nameof(sendModeCommand)}, mode = {mode}");
            // Only keys of modes are accepted; anything else, including null, is ignored.
            if (!modes.TryGetValue(mode ?? string.Empty, out string value)) {
                return;
            }

            currentMode = mode;
            isOn = mode != "OFF";
            sendToDevice("mode", value);
        }

        public override void sendFanCommand(string command) {
            onConsole?.Invoke($"Address {Address} {nameof(sendFanCommand)}, command = {command}");
            if (!fanModes.TryGetValue(command ?? string.Empty, out string value)) {
                return;
            }

            currentFanMode = command;
            sendToDevice("fan_mode", value);
        }

        public override void setHeatTemp(double temp) {
            onConsole?.Invoke($"Address {Address} {nameof(setHeatTemp)}, temp = {temp}");
            heat.value = temp;
            sendToDevice("heat_setpoint", hub2String(temp));
        }

        public override void setCoolTemp(double temp) {
            onConsole?.Invoke($"Address {Address} {nameof(setCoolTemp)}, temp = {temp}");
            cool.value = temp;
            sendToDevice("cool_setpoint", hub2String(temp));
        }

        public override void setAutoTemp(double temp) {
            onConsole?.Invoke($"Address {Address} {nameof(setAutoTemp)}, temp = {temp}");
            // Two-setpoint units have no setpoint field of their own, so the value goes to cool in
            // COOL mode and to heat otherwise.
            if (!isSetpointControl) {
                if (currentMode == "COOL") {
                    setCoolTemp(temp);
                } else {
                    setHeatTemp(temp);
                }
            } else {
                auto.value = temp;
                sendToDevice("setpoint", hub2String(temp));
            }
        }

        public override void setSlabTemp(double temp) {
            onConsole?.Invoke($"Address {Address} {nameof(setSlabTemp)}, temp = {temp}");
            if (!hasSlab) {
                return;
            }

            slab.value = temp;
            lastSlabSetpoint = temp;
            sendToDevice("slab_setpoint", hub2String(temp));
        }

        public override void setSlabOn(bool on) {
            onConsole?.Invoke($"Address {Address} {nameof(setSlabOn)} on = {on}, FloorOnly = {isFloorOnly}");
            if (!hasSlabSwitch) {
                return;
            }

            slabOn = on;
            // Floor-only units switch the slab by writing mode HEAT or OFF; others write the last
            // slab setpoint to switch on, or slabOffValue to switch off.
            if (isFloorOnly) {
                currentMode = (on ? "HEAT" : "OFF");
                sendToDevice("mode", on ? "HEAT" : "OFF");
            } else {
                sendToDevice("slab_setpoint", on ? hub2String(lastSlabSetpoint) : slabOffValue);
            }
        }

        /// <summary>
        /// Polls on demand; TimerElapsed() does the same after a write.
        /// </summary>
        public override void sync() {
            onConsole?.Invoke($"Address {Address} {nameof(sync)}");
            cloud.pollDevice(this);
        }
        private void TimerElapsed() {
            cloud.pollDevice(this);
        }
    }
}
