/*
 * Checks how TekmarCloudSnowMelt and TekmarCloudThermostat turn the server's device documents into
 * state, and commands into written values, in both display scales. doc(building, device) is the
 * document a device reads, so the tests assert on what was written there, and change edits it
 * between reads. A written value is held against stale reads until the device echoes it or the
 * write is refused.
 */
using SOLNOTEC.BaseClass;
using SOLNOTEC.Devices;
using System.Text.Json.Nodes;

namespace SOLNOTEC.Tests;

public class DeviceTests : CloudTest
{
    [Fact]
    public void SnowMelt_reads_its_state_converted_from_its_own_scale()
    {
        link();
        TekmarCloudSnowMelt melt = device<TekmarCloudSnowMelt>("Driveway");

        Assert.Equal(("670", SOLNOTECSnowMeltMode.off, "No Load Request"), (melt.Model, melt.mode, melt.demand));
        Assert.Equal((-2.2, 1.7, -3.9), (melt.slabTemp, melt.meltTarget, melt.outdoorTemp));

        // A device counting in Celsius, shown in Fahrenheit; a name without letters is replaced.
        change(state =>
        {
            JsonNode item = state["buildings"]![0]!["devices"]![0]!;
            item["name"] = "123";
            item["rawData"]!["common"]!["value"] = "1";
            item["referenceData"]!["slabTemperature"] = "-5";
        });
        // -5 read as Celsius shows as -5 × 1.8 + 32 = 23 °F. 95 and 77 are 35 and 25 °C in
        // Fahrenheit.
        link(celsius: false);

        Assert.Equal((23.0, 95.0, 77.0), (melt.slabTemp, melt.meltTarget, melt.outdoorTemp));
        // The name "123" has no letters, so the name is built from the building, the words snow
        // melt, the model and a trailing 1.
        Assert.Equal("Home snow melt 670 1", melt.Name);
    }

    [Fact]
    public void SnowMelt_start_and_stop_write_melt_and_hold_it_until_refused()
    {
        link();
        TekmarCloudSnowMelt melt = device<TekmarCloudSnowMelt>("Driveway");
        JsonNode raw = doc(0, 0)["rawData"]!;

        melt.setStart();
        // setStart shows melting at once and writes 1 to rawData.melt.
        Assert.True(melt.isMelting);
        Assert.Equal("1", (string?)raw["melt"]!["value"]);

        // A read that has not caught up yet does not undo the mode just written.
        change(state => raw["melt"]!["value"] = "0");
        link();
        Assert.True(melt.isMelting);

        melt.setStop();
        Assert.False(melt.isMelting);
        Assert.Equal("0", (string?)raw["melt"]!["value"]);

        // The device is read again 5 s after a write.
        change(state => doc(0, 0)["loadDemand"] = "Melting");
        // Nothing calls link here, so only the read scheduled after setStop can pick up the new
        // loadDemand.
        Assert.True(Wait.For(() => melt.demand == "Melting"));

        // A refused write drops the hold, so the next read shows the device as it is.
        change(state => raw.AsObject().Remove("melt"));
        change(state => doc(0, 0)["loadDemand"] = "No Load Request");
        melt.setStart();
        // With the melt key gone, the write fails and is reported through the error callback.
        Assert.Contains(errors, e => e.Contains("could not write melt"));
        link();
        Assert.False(melt.isMelting);
    }

    [Fact]
    public void Thermostats_read_capabilities_and_values_from_either_hub_in_either_scale()
    {
        link();
        TekmarCloudThermostat room = device<TekmarCloudThermostat>("Living Room");
        TekmarCloudThermostat floor = device<TekmarCloudThermostat>("Bathroom Floor");
        TekmarCloudThermostat pump = device<TekmarCloudThermostat>("Loft");

        // The keys keep the order the hub lists them, and AUX maps to the hub value FanAuto.
        Assert.Equal(new[] { "OFF", "HEAT", "COOL", "AUX" }, room.modes.Keys);
        Assert.Equal(("FanAuto", true, false), (room.modes["AUX"], room.hasFan, room.hasSlab));
        Assert.Equal((21.0, 5.0, 30.0, 0.5), (room.heat.value, room.heat.min, room.heat.max, room.heat.step));
        Assert.Equal((25.0, 20.5, 40.0, "HEAT"), (room.cool.value, room.currentTemp, room.humidity, room.currentMode));

        // A floor-only thermostat has a slab switch but no modes.
        Assert.True(floor.isFloorOnly && floor.hasSlabSwitch && floor.slabOn);
        Assert.Equal((27.0, 24.5), (floor.slab.value, floor.currentTemp));
        Assert.Empty(floor.modes);

        // A setpoint-control thermostat uses one setpoint, read into auto.
        Assert.True(pump.isSetpointControl && pump.useSingleSetPoint);
        Assert.Equal((21.0, 20.0), (pump.auto.value, pump.currentTemp));

        // Link with the other scale converts every device already read.
        link(celsius: false);
        // Converted values are rounded to whole degrees. For example, 21 °C is 69.8 °F, shown as
        // 70, and 20.5 °C is 68.9, shown as 69.
        Assert.Equal((70.0, 40.0, 90.0, 68.0), (pump.auto.value, pump.auto.min, pump.auto.max, pump.currentTemp));
        Assert.Equal((70.0, 41.0, 86.0, 69.0), (room.heat.value, room.heat.min, room.heat.max, room.currentTemp));
        Assert.Equal(81.0, floor.slab.value);
    }

    [Fact]
    public void Thermostat_commands_write_the_hub_value_and_show_after_the_read()
    {
        link();
        TekmarCloudThermostat room = device<TekmarCloudThermostat>("Living Room");
        TekmarCloudThermostat floor = device<TekmarCloudThermostat>("Bathroom Floor");
        TekmarCloudThermostat pump = device<TekmarCloudThermostat>("Loft");
        JsonObject data = doc(0, 1)["data"]!.AsObject();

        room.sendModeCommand("COOL");
        // sendModeCommand updates currentMode before the hub answers, and sync confirms that the
        // hub holds COOL.
        Assert.Equal("COOL", room.currentMode);
        room.sync();
        Assert.Equal(("COOL", "COOL"), (room.currentMode, (string?)doc(0, 1)["mode"]));

        room.sendModeCommand("AUX");
        // DRY is not in modes, so it is ignored, and AUX, written as FanAuto, stays.
        room.sendModeCommand("DRY");
        room.sync();
        Assert.Equal(("AUX", "FanAuto"), (room.currentMode, (string?)doc(0, 1)["mode"]));

        room.sendFanCommand("FanContinuous");
        room.sync();
        // The fan mode name shown differs from the value written: FanContinuous goes to the hub as
        // CONTINUOUS.
        Assert.Equal(("FanContinuous", "CONTINUOUS"), (room.currentFanMode, (string?)data["fan_mode"]!["value"]));

        room.setHeatTemp(22.5);
        Assert.Equal("22.5", (string?)data["heat_setpoint"]!["value"]);
        room.sendModeCommand("COOL");
        room.setAutoTemp(23);
        // In COOL mode, setAutoTemp writes the cool setpoint, with one decimal.
        Assert.Equal("23.0", (string?)data["cool_setpoint"]!["value"]);

        // A Fahrenheit hub takes whole Fahrenheit degrees, whichever scale is shown.
        pump.setAutoTemp(22);
        // 22 °C is 71.6 °F, written as 72.
        Assert.Equal("72", (string?)doc(1, 1)["data"]!["setpoint"]!["value"]);

        floor.setSlabTemp(28);
        Assert.Equal("28.0", (string?)doc(1, 0)["data"]!["slab_setpoint"]!["value"]);
        floor.setSlabOn(false);
        // Turning the slab off writes mode OFF and clears slabOn.
        Assert.Equal(("OFF", false), ((string?)doc(1, 0)["mode"], floor.slabOn));

        link(celsius: false);
        Assert.Equal("FanContinuous", room.currentFanMode);
        room.setHeatTemp(72);
        pump.setAutoTemp(68);
        // In Fahrenheit, 72 °F is about 22.2 °C and the Celsius hub gets 22.0, while the
        // Fahrenheit hub takes 68 unchanged.
        Assert.Equal(("22.0", "68"), ((string?)data["heat_setpoint"]!["value"], (string?)doc(1, 1)["data"]!["setpoint"]!["value"]));

        // sync reads what changed on the device, once the read has echoed the value held.
        room.sync();
        change(state => data["heat_setpoint"]!["value"] = "19.5");
        room.sync();
        // 19.5 °C is 67.1 °F, shown as 67. The first sync lets the held value be echoed, so the
        // second one takes the device's change.
        Assert.Equal(67.0, room.heat.value);
    }
}
