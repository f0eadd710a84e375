/*
 * Drives a TekmarCloud link through the shared CloudTest fixture: link, change and doc edit the
 * server's state, and added, updated, errors and invalidLogins collect the callbacks. The tests
 * cover device discovery, refused logins, token renewal, availability, console wiring and
 * disposal. They also check the retry timing of SOLNOTECPolling on its own.
 */
using SOLNOTEC.Devices;
using SOLNOTEC.Support;
using System.Text.Json.Nodes;

namespace SOLNOTEC.Tests;

public class CloudTests : CloudTest
{
    [Fact]
    public void Link_reports_every_known_device_once_and_the_unknown_one_as_an_error()
    {
        Assert.True(link());
        Assert.True(cloud.isLinked && cloud.isOnline);
        Assert.Equal(new[] { "Home Driveway", "Home Living Room", "Cabin Bathroom Floor", "Cabin Loft" }, added.Select(d => d.Name));
        Assert.IsType<TekmarCloudSnowMelt>(added[0]);

        // The second link adds nothing new, so added stays at 4. The unsupported Boiler 285 is
        // reported as an error only once across both links.
        Assert.True(link());
        Assert.Equal(4, added.Count);
        Assert.Single(errors, e => e.Contains("Boiler 285"));
    }

    [Fact]
    public void A_wrong_password_is_refused_once_until_signIn_asks_again()
    {
        Assert.False(link(password: "wrong"));
        Assert.Equal(1, invalidLogins);
        Assert.False(cloud.isLinked);
        Assert.True(cloud.isRefused);

        // The refusal is kept: Link makes no new password try.
        Assert.False(link(password: "wrong"));
        Assert.Equal(1, invalidLogins);

        // signIn is the path that tries a password again. It counts a second refusal, then
        // succeeds, and signing in alone reports no devices.
        Assert.False(cloud.signIn(Email, "wrong"));
        Assert.Equal(2, invalidLogins);
        Assert.True(cloud.signIn(Email, Password));
        Assert.Empty(added);
    }

    [Fact]
    public void Refresh_shows_a_server_change_after_a_401_renews_the_token()
    {
        link();
        TekmarCloudThermostat room = device<TekmarCloudThermostat>("Living Room");
        change(state =>
        {
            state["buildings"]![0]!["devices"]![1]!["data"]!["heat_setpoint"]!["value"] = "22.5";
            // Clearing the server's tokens makes the next request get a 401. Refresh must renew
            // the token and retry, leaving exactly one token.
            TekmarCloudServer.accessTokens.Clear();
        });

        cloud.Refresh();

        // The update arrives asynchronously, so the test waits for it under the list's lock.
        Assert.True(Wait.For(() => { lock (updated) return updated.Contains(room); }));
        Assert.Equal(22.5, room.heat.value);
        Assert.Single(TekmarCloudServer.accessTokens);
    }

    [Fact]
    public void Devices_go_unavailable_when_their_building_is_offline_dropped_or_its_tree_missed()
    {
        link();
        TekmarCloudThermostat room = device<TekmarCloudThermostat>("Living Room");
        TekmarCloudThermostat floor = device<TekmarCloudThermostat>("Bathroom Floor");

        // Building 1 holds Bathroom Floor and building 0 holds Living Room, so only the floor goes
        // unavailable.
        change(state => state["buildings"]![1]!["connectionStatus"] = "Offline");
        link();
        Assert.False(floor.isAvailable);
        Assert.True(room.isAvailable);

        change(state => state["buildings"]![1]!["connectionStatus"] = "Online");
        link();
        Assert.True(floor.isAvailable);

        // When a building vanishes from the answer, its devices become unavailable too.
        change(state => state["buildings"]!.AsArray().RemoveAt(1));
        link();
        Assert.False(floor.isAvailable);

        // A tree that fails counts a miss; the second miss (missedPolls) marks the devices.
        change(state => state["buildings"]![0]!.AsObject().Remove("devices"));
        link();
        // One miss is tolerated, so the room stays available.
        Assert.True(room.isAvailable);
        link();
        Assert.False(room.isAvailable);
    }

    [Fact]
    public void SetConsole_replugs_every_part_and_Dispose_stops_adding_devices()
    {
        link();
        List<string> lines = new List<string>();
        // The one sink reaches the cloud, its HTTP client and each device, as the three prefixes
        // below show.
        cloud.setConsole(line => { lock (lines) lines.Add(line); });

        device<TekmarCloudThermostat>("Living Room").sync();

        Assert.Contains(lines, l => l.StartsWith("SOLNOTECTekmarCloud -> pollDevice"));
        Assert.Contains(lines, l => l.StartsWith("SOLNOTECHttp -> send"));
        Assert.Contains(lines, l => l.StartsWith("Address 2 "));

        cloud.Dispose();
        JsonObject copy = doc(0, 1).DeepClone().AsObject();
        copy["address"] = "9";
        change(state => state["buildings"]![0]!["devices"]!.AsArray().Add(copy));
        // After Dispose, Link answers false and the copy added at address 9 is never reported.
        Assert.False(link());
        Assert.Equal(4, added.Count);
    }

    [Fact]
    public void Poller_backs_off_while_failing_and_returns_to_its_cadence()
    {
        List<DateTime> calls = new List<DateTime>();
        using SOLNOTECPolling poller = new SOLNOTECPolling { backoffMaximum = 2 };
        poller.onTimedout = () =>
        {
            lock (calls)
            {
                calls.Add(DateTime.UtcNow);
                if (calls.Count < 3) poller.Failed(); else poller.Succeeded();
            }
        };

        poller.Start(1);

        Assert.True(Wait.For(() => { lock (calls) return calls.Count >= 4; }, 15));
        double[] gaps = calls.Zip(calls.Skip(1), (a, b) => (b - a).TotalSeconds).ToArray();
        // After each failure the gap is about 2 s, given backoffMaximum 2 with a 1 s cadence.
        // After the success it returns to about 1 s. The ranges leave slack for timer jitter.
        Assert.InRange(gaps[0], 1.8, 2.6);
        Assert.InRange(gaps[1], 1.8, 2.6);
        Assert.InRange(gaps[2], 0.8, 1.6);
    }
}
