using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net.Http;

namespace SOLNOTEC.Devices
{
    // Tekmar Cloud platform - reads the account's buildings and the devices under each of them
    // through the cloud's mobile REST gateway, and writes modes back through the same gateway.
    //
    // Every refresh re-reads the tree: the account's buildings, then each building's systems
    // and device list. Sign-in runs through Azure B2C (email + password); a 401 answer makes
    // the identity client fetch a new access token once before the call is given up.
    public class SOLNOTECTekmarCloud : SOLNOTECBaseActions
    {
        // ---- account constants (Watts B2C tenant) ----
        public const string cApi = "https://gateway.tekmarcontrols.com/";
        public const string cB2CHost = "wattsb2cap02.b2clogin.com";
        public const string cB2CTenant = "wattsb2cap02.onmicrosoft.com";
        public const string cB2CPolicy = "B2C_1A_UnifiedSignUpOrSignIn";
        public const string cClientId = "00000000-0000-0000-0000-000000000000";
        public const string cRedirect = "msal00000000-0000-0000-0000-000000000000://auth";
        public const string cScope = "https://wattsb2cap02.onmicrosoft.com/bcve486api/manage openid offline_access";
        public const int cStaleMinutes = 10;                                                           // a lastMessageDate that has not moved for this long counts the building offline
        public const int cTimeout = 20;                                                                 // seconds per REST call

        // Delegates
        public Action<string> onToken;

        // helpers / state
        private SOLNOTECAzureB2C hB2C;                                                                          // identity + REST client, built on the first sign-in and reused
        private SOLNOTECHttp hHttp;                                                                              // REST client for the gateway
        private bool useCelsius;
        private bool hadTree;
        private volatile bool isDisposed;
        private int missedPollLimit = 2;                                                                             // misses before a device leaves the system
        private readonly object sHttp = new object();                                                  // holds at most one REST call at a time
        private readonly object sClients = new object();
        private readonly object sSignIn = new object();
        private readonly object sPoll = new object();
        private readonly Dictionary<string, SOLNOTECBaseDevice> hDevices = new Dictionary<string, SOLNOTECBaseDevice>();   // building uid + "|" + address -> device
        private readonly Dictionary<string, Building> hBuildings = new Dictionary<string, Building>();              // uid -> tracked building
        private readonly SOLNOTECPolling poller = new SOLNOTECPolling();
        private readonly Stopwatch ticks = Stopwatch.StartNew();
        private string signedInFor = string.Empty;

        // Lifecycle ----------------------------------------------------------------------------
        public SOLNOTECTekmarCloud()
        {
            poller.onTimedout = pollTimedOut;

            // Back off on a failing cloud instead of retrying on the polling cadence.
            poller.backoffMaximum = 120;
        }

        // Currently tracked devices, snapshotted under the lock.
        public List<SOLNOTECBaseDevice> Devices
        {
            get { lock (sClients) { return hDevices.Values.ToList(); } }
        }

        public bool isRefused
        {
            get { return hB2C?.isRefused ?? false; }
        }

        // A device is only dropped after its building has been missed out this many times over.
        public int missedPolls
        {
            get { return missedPollLimit; }
            set { missedPollLimit = value; }
        }

        // Stop polling, drop tracked devices.
        public override void Dispose()
        {
            onConsole?.Invoke("SOLNOTECTekmarCloud -> Dispose");
            try
            {
                // Setting isDisposed first makes every loop, request and write that checks it stop
                // early, so a poll in flight cannot add devices once the platform is disposed.
                isDisposed = true;
                poller.Dispose();

                foreach (SOLNOTECBaseDevice device in Devices)
                    (device as IDevice)?.dispose();

                hHttp?.Dispose();
                hB2C?.Dispose();
                isLinked = false;
            }
            catch (Exception ex) { onException?.Invoke("SOLNOTECTekmarCloud -> Dispose", ex); }
        }

        // Replug the console after Module.Init - the driver wires it before the module parameters exist.
        public void setConsole(Action<string> console)
        {
            onConsole = console;
            onConsole?.Invoke("SOLNOTECTekmarCloud -> setConsole");

            poller.onConsole = console;

            if (hB2C != null)
                hB2C.onConsole = console;

            if (hHttp != null)
                hHttp.onConsole = console;

            foreach (SOLNOTECBaseDevice device in Devices)
                device.onConsole = console;
        }

        // Sign in and report whether an access token came back.
        public bool signIn(string email, string password, string saved = "")
        {
            onConsole?.Invoke("SOLNOTECTekmarCloud -> signIn - " + email);

            // A missing token counts as a failed sign-in. Passing force clears a refusal kept from
            // earlier tries with the same email and password.
            return (sign(email, password, saved, true).access() ?? string.Empty).Length > 0;
        }

        // The shared identity client, built on the first call and re-pointed as the module strings change.
        // Called with force for a sign-in the user just asked for, so a saved refusal is not reused.
        private SOLNOTECAzureB2C sign(string email, string password, string saved, bool force)
        {
            onConsole?.Invoke(string.Format("SOLNOTECTekmarCloud -> sign for {0} - force {1}", email, force));

            lock (sSignIn)
            {
                if (hB2C == null)
                {
                    hB2C = new SOLNOTECAzureB2C(cB2CHost, cB2CTenant, cB2CPolicy, cClientId, cRedirect, cScope);
                    hB2C.onError = refuseB2C;
                    hB2C.onInvalidLogin = invalidEmailOrPassword;
                    hB2C.onToken = getB2CToken;

                    hHttp = new SOLNOTECHttp(false, true);
                    hHttp.Link("https://" + cB2CHost, cTimeout, "identity provider");
                }

                hB2C.onConsole = onConsole;
                hB2C.onException = onException;

                hHttp.onConsole = onConsole;
                hHttp.onException = onException;

                // The trimmed email and the password together key the sign-in. The same pair again
                // leaves the identity client linked as it is, so repeated Link calls do not sign
                // in anew.
                string session = (email ?? string.Empty).Trim() + "\n" + password;
                if (session == signedInFor)
                {
                    if (force)
                        hB2C.clearRefusal();

                    return hB2C;
                }

                // The saved value is only handed on for the first sign-in of this instance; a
                // changed email or password links without it.
                bool first = signedInFor.Length == 0;
                signedInFor = session;
                hB2C.Link((email ?? string.Empty).Trim(), password ?? string.Empty, first ? (saved ?? string.Empty) : string.Empty);
                return hB2C;
            }
        }

        // Configure, sign in once, confirm the buildings answer, poll on the chosen cadence.
        public bool Link(string email, string password, string saved, bool celsius)
        {
            onConsole?.Invoke(string.Format("SOLNOTECTekmarCloud -> Link - {0} - celsius {1} - polling {2} s", email, celsius, pollingSeconds));

            bool success = false;

            try
            {
                onBegin?.Invoke();

                // Without force, a refusal kept for the same email and password stays in place.
                sign(email, password, saved, false);

                lock (sClients)
                    useCelsius = celsius;

                // Existing devices switch scale here; new ones take useCelsius when first read.
                isCentigrade = celsius;
                foreach (SOLNOTECBaseDevice device in Devices)
                    (device as IDevice)?.setScale(celsius);

                // Sign in is proven by the account answering - a 401, refused sign-in or dead identity
                // provider all fail here rather than producing a silently empty panel list.
                success = pollTree();

                // If the platform was disposed during the first poll, return without starting the
                // poller or marking the link up.
                if (isDisposed)
                    return success;

                if (success)
                {
                    lock (sClients)
                        hadTree = true;
                }

                // Signing in with nothing usable still counts as linked, but the user is told.
                if (success && Devices.Count == 0)
                    onError?.Invoke("Signed in but no snow melting systems were returned");

                isLinked = success;

                // The poller starts even when the first poll failed; the first later success sets
                // isLinked in pollTimedOut.
                poller.Start(pollingSeconds);
            }
            catch (Exception ex) { onException?.Invoke("SOLNOTECTekmarCloud -> Link", ex); }
            finally { onEnd?.Invoke(); }

            return success;
        }

        // One poll cycle at a time - the poller, Link and a manual Refresh would otherwise walk the tree together.
        private bool pollTree()
        {
            onConsole?.Invoke("SOLNOTECTekmarCloud -> pollTree");

            lock (sPoll)
                return pollOnce();
        }

        // Reads the account's building list and each building under it; when the list does not
        // answer, every tracked building takes a missed poll.
        private bool pollOnce()
        {
            onConsole?.Invoke("SOLNOTECTekmarCloud -> pollOnce");

            // Any failure comes back as null, and so does a body that is not a JSON array.
            JArray answer = request("GET", cApi + "api/Building", null) as JArray;

            if (answer == null)
            {
                // Every tracked building takes one missed poll; its devices go unavailable only
                // once missedPolls is reached.
                foreach (Building entry in trackedBuildings())
                    missNext(entry);

                isOnline = false;
                return false;
            }

            bool gotOne = false;
            HashSet<string> answered = new HashSet<string>();

            foreach (JObject entry in answer.OfType<JObject>())
            {
                // Returning true on disposal keeps a cancelled cycle from being counted as a
                // failure.
                if (isDisposed)
                    return true;

                string uid = text(entry, "uid");
                if (uid.Length == 0)
                    continue;

                answered.Add(uid);

                Building stored;

                lock (sClients)
                {
                    if (!hBuildings.TryGetValue(uid, out stored))
                    {
                        stored = new Building { uid = uid };
                        hBuildings[uid] = stored;
                    }

                    stored.name = text(entry, "name");
                }

                // With more than one building, device names carry the building name as a prefix.
                if (pollBuilding(stored, entry, answer.Count > 1))
                    gotOne = true;
            }

            // Devices of a building the list no longer carries are reported unavailable.
            remove((SOLNOTECBaseDevice d) => !answered.Contains((d as IDevice)?.building ?? string.Empty));

            // Devices of a building dropped from the list go unavailable at once, without waiting
            // for missedPolls. They stay tracked and come back on a later answer.
            isOnline = gotOne;

            // An account with no buildings counts as a success; buildings that all fail count as a
            // failure. E.g. 0 buildings gives true, 2 buildings whose trees both fail gives false.
            return gotOne || answered.Count == 0;
        }

        // Marks every tracked device the filter picks as unavailable and tells the observers.
        private void remove(Func<SOLNOTECBaseDevice, bool> absent)
        {
            onConsole?.Invoke("SOLNOTECTekmarCloud -> remove");

            foreach (SOLNOTECBaseDevice device in Devices.Where(absent))
            {
                device.isAvailable = false;
                update(device);
            }
        }

        // Snapshot of the tracked buildings under the lock.
        private List<Building> trackedBuildings()
        {
            onConsole?.Invoke("SOLNOTECTekmarCloud -> trackedBuildings");

            lock (sClients)
                return hBuildings.Values.ToList();
        }

        // Reads one building: its systems (outdoor temperature), its device tree and each device.
        // The building counts online while its lastMessageDate keeps moving and it is not
        // reported offline. Returns true when at least one device answered or the tree is empty.
        private bool pollBuilding(Building entry, JObject item, bool several)
        {
            onConsole?.Invoke("SOLNOTECTekmarCloud -> pollBuilding - " + entry.name + " " + text(item, "connectionStatus") + " " + text(item, "lastMessageDate"));

            string lastMessage = text(item, "lastMessageDate");
            // Stopwatch minutes are monotonic, so a clock change on the processor cannot make a
            // building look stale or fresh.
            double now = ticks.Elapsed.TotalMinutes;

            // lastMessageDate is compared only as text. What ages is the local time of its last
            // change, not the date the gateway reports.
            if (lastMessage != entry.lastMessage)
            {
                entry.lastMessage = lastMessage;
                entry.lastSeenAt = now;
            }

            // The building is offline when the date is empty, has not changed for cStaleMinutes
            // (10 minutes after the last change), or connectionStatus is "Offline" in any case.
            bool online = lastMessage.Length > 0 && now - entry.lastSeenAt < cStaleMinutes
                        && !text(item, "connectionStatus").Equals("Offline", StringComparison.OrdinalIgnoreCase);

            // The building's systems carry the outdoor temperature shared by every device in it.
            JObject answer = request("GET", cApi + "api/Device/" + entry.uid + "/systems", null) as JObject;
            // A failed systems call keeps the previous outdoor temperature.
            if (answer != null)
            {
                entry.hasOutdoorTemp = text(answer["outdoorTemperature"], out double rawOutdoor);
                entry.outdoorTemp = rawOutdoor;
            }

            JArray answers = request("GET", cApi + "api/Device/" + entry.uid + "/tree", null) as JArray;

            if (answers == null)
            {
                // An unreadable tree is one missed poll; returning false makes the caller count
                // this building as not answered.
                missNext(entry);
                return false;
            }

            bool anyAnswers = false;
            HashSet<string> answered = new HashSet<string>();

            foreach (JObject snowmelt in answers.OfType<JObject>())
            {
                if (isDisposed)
                    return true;

                string address = text(snowmelt, "address");
                // Blank addresses are skipped. The key uses the trimmed address, while the request
                // uses the address as given.
                if (address.Trim().Length == 0)
                    continue;

                answered.Add(entry.uid + "|" + address.Trim());

                JObject reads = request("GET", cApi + "api/Device/" + entry.uid + "?snowMeltAddress=" + escape(address), null) as JObject;

                // A device whose read fails keeps its last state and, being in answered, is not
                // reported gone.
                if (reads == null)
                    continue;

                anyAnswers = true;

                pollSystem(entry, address, reads, online, several);
            }

            if (anyAnswers || answers.Count == 0)
            {
                // Misses reset only when a device answered or the tree is empty, so a tree whose
                // every device read fails still counts a miss.
                entry.missedPolls = 0;
            }
            else
            {
                missNext(entry);
            }

            // Devices of this building that the tree no longer carries are reported unavailable.
            remove((SOLNOTECBaseDevice d) => (d as IDevice)?.building == entry.uid && !answered.Contains(d.ID));

            // The removal above relies on each device's ID equalling its key, building uid + "|" +
            // trimmed address.
            return anyAnswers || answers.Count == 0;
        }

        // One missed poll for the whole building; once the limit is reached every device built
        // from it is reported unavailable.
        private void missNext(Building entry)
        {
            onConsole?.Invoke(string.Format("SOLNOTECTekmarCloud -> missNext - {0} - {1}", entry.name, entry.missedPolls + 1));

            // The counter keeps climbing past the limit, so every further miss reports the devices
            // again.
            entry.missedPolls++;

            // With the default of 2, the first miss changes nothing and the second marks the
            // devices unavailable; a limit of 0 or 1 marks them on the first miss.
            if (entry.missedPolls < missedPolls)
                return;

            foreach (SOLNOTECBaseDevice device in Devices.Where((SOLNOTECBaseDevice d) => (d as IDevice)?.building == entry.uid))
            {
                device.isAvailable = false;
                update(device);
            }
        }

        // Folds one device answer into the device list: creates a device on first sight, otherwise
        // re-reads in place and notifies observers only when a displayed value changed.
        private void pollSystem(Building entry, string address, JObject snowmelt, bool online, bool several)
        {
            // E.g. building "b7" and address " 3 " give "b7|3".
            string key = entry.uid + "|" + address.Trim();

            onConsole?.Invoke("SOLNOTECTekmarCloud -> pollSystem - " + key + " " + text(snowmelt, "deviceType") + " " + text(snowmelt, "productName"));

            SOLNOTECBaseDevice panel;

            lock (sClients)
                hDevices.TryGetValue(key, out panel);

            if (panel == null)
            {
                // The device type picks the class; an unrecognised one is reported once.
                string category = text(snowmelt, "deviceType").ToLowerInvariant();

                // "snow" is tested first, so a type naming both snow and thermostat becomes a snow
                // melt device.
                if (category.Contains("snow"))
                {
                    panel = new TekmarCloudSnowMelt(this, entry.uid, address, key);
                }
                else if (category.Contains("thermostat") || category.Contains("heat pump"))
                {
                    panel = new TekmarCloudThermostat(this, entry.uid, address, key, category.Contains("heat pump"));
                }
                else
                {
                    lock (sClients)
                    {
                        // This is keyed on the raw address per building, so each unrecognised
                        // device is reported once for the life of its building entry.
                        if (entry.reported.Contains(address))
                            return;

                        entry.reported.Add(address);
                    }

                    onError?.Invoke("Tekmar Cloud " + address.Trim() + " skipped - unrecognised product " + text(snowmelt, "productName") + " (" + text(snowmelt, "deviceType") + ")");
                    return;
                }

                panel.onConsole = onConsole;
                panel.onException = onException;

                ((IDevice)panel).building = entry.uid;
                ((IDevice)panel).prefix = several ? entry.name + " " : string.Empty;

                ((IDevice)panel).readAnswer(snowmelt, useCelsius, online, entry);

                lock (sClients)
                {
                    // If the platform was disposed while the new device was read, the device is
                    // dropped and onAdd never fires.
                    if (isDisposed)
                        return;

                    hDevices[key] = panel;
                }

                onConsole?.Invoke(string.Format("SOLNOTECTekmarCloud -> added new device - {0}", panel));

                // A new device only raises onAdd, not onUpdate.
                onAdd?.Invoke(panel);
                return;
            }

            // Change is judged on the device's ToString and Name; a value that neither shows does
            // not raise onUpdate.
            string before = string.Format("{0} - {1}", panel, panel.Name);

            ((IDevice)panel).prefix = several ? entry.name + " " : string.Empty;
            ((IDevice)panel).readAnswer(snowmelt, useCelsius, online, entry);

            if (string.Format("{0} - {1}", panel, panel.Name) != before)
                update(panel);
        }

        // True once the platform is disposed.
        internal bool isCanceled()
        {
            return isDisposed;
        }

        internal void update(SOLNOTECBaseDevice device)
        {
            onConsole?.Invoke(string.Format("SOLNOTECTekmarCloud -> update - {0}", device));

            onUpdate?.Invoke(device);
        }

        // Polls the whole account straight away.
        public void Refresh()
        {
            onConsole?.Invoke("SOLNOTECTekmarCloud -> Refresh");

            poller.PollNow();
        }

        // Timer callback - one poll cycle, reported back to the poller for its back-off.
        private void pollTimedOut()
        {
            onConsole?.Invoke("SOLNOTECTekmarCloud -> pollTimedOut");

            try
            {
                // No identity client yet means Link has not run; the poller is told neither
                // success nor failure.
                if (isDisposed || hB2C == null)
                    return;

                bool had;

                lock (sClients)
                    had = hadTree;

                bool success = pollTree();

                // A poll that succeeds after a failed Link brings the link up here.
                if (success && !had)
                {
                    lock (sClients) { hadTree = true; }
                    isLinked = true;
                }

                // Failed lets the poller back off up to its backoffMaximum.
                if (success)
                    poller.Succeeded();

                else
                    poller.Failed();
            }
            catch (Exception ex)
            {
                onException?.Invoke("SOLNOTECTekmarCloud -> pollTimedOut", ex);
            }
        }

        // Called by a device for a re-read of its own answer only.
        internal void pollDevice(IDevice device)
        {
            onConsole?.Invoke("SOLNOTECTekmarCloud -> pollDevice - " + device.address);

            try
            {
                Building from;

                lock (sClients)
                    hBuildings.TryGetValue(device.building, out from);

                // pollDevice does not take sPoll, so it can run beside a full poll cycle.
                if (from == null || isDisposed)
                    return;

                JObject item = request("GET", cApi + "api/Device/" + from.uid + "?snowMeltAddress=" + escape(device.address), null) as JObject;

                if (item == null)
                    return;

                SOLNOTECBaseDevice panel = device as SOLNOTECBaseDevice;
                string before = panel.ToString();

                // The device's current availability is passed back, so a single re-read never
                // changes it. The outdoor temperature comes from the building's last systems read.
                device.readAnswer(item, useCelsius, panel.isAvailable, from);

                if (panel.ToString() != before)
                    update(panel);
            }
            catch (Exception ex)
            {
                onException?.Invoke("SOLNOTECTekmarCloud -> pollDevice", ex);
            }
        }

        // Keeps an address URI-safe.
        private static string escape(string text)
        {
            return Uri.EscapeDataString(text ?? string.Empty);
        }

        // Writes one property of a device; reports a refused write.
        internal bool write(IDevice device, string field, string value)
        {
            onConsole?.Invoke("SOLNOTECTekmarCloud -> write - " + device.address + " " + field + " = " + value);

            // Any 2xx counts as written; value goes as the body exactly as given.
            if (request("PUT", cApi + "api/Device/" + device.building + "?snowMeltAddress=" + escape(device.address) + "&property=" + field, value) != null)
                return true;

            onError?.Invoke("Tekmar Cloud " + device.address.Trim() + " - could not write " + field + " " + value + " - refused");
            return false;
        }

        // One REST call expecting JSON back; returns null on any failure - missing sign-in,
        // transport error, non-2xx answer or unparseable body. A 401 makes the identity client
        // drop its token and the call is tried once more.
        private JToken request(string method, string uri, string body)
        {
            onConsole?.Invoke("SOLNOTECTekmarCloud -> request - " + method + " " + uri);

            SOLNOTECAzureB2C identity = hB2C;
            SOLNOTECHttp http = hHttp;

            if (identity == null || http == null || isDisposed)
                return null;

            // There are at most two tries. A 401 on the first drops the token and retries; a 401
            // on the second is handled as any other non-2xx.
            for (int attempt = 0; attempt < 2; attempt++)
            {
                string token = identity.access() ?? string.Empty;
                // Without a token no call is made.
                if (token.Length == 0)
                    return null;

                Dictionary<string, string> headers = new Dictionary<string, string> { { "Authorization", "Bearer " + token } };

                bool answered;
                int status;
                string reason;
                string answer;

                // One call at a time keeps the header set and the answer together.
                lock (sHttp)
                {
                    // GET carries the token in the client's default headers, set and cleared
                    // inside the lock so no other call sees them. PUT passes its headers per call.
                    if (method == "GET")
                    {
                        http.AddDefaultHeader("Authorization", "Bearer " + token);
                        answer = http.getString(uri, 1);
                        http.ClearDefaultHeaders();
                    }
                    else
                    {
                        answer = http.putString(uri, body ?? string.Empty, headers, "application/json");
                    }

                    answered = http.Answered;
                    status = http.Status;
                    reason = http.NoAnswerReason;
                }

                // A call that got no answer is not retried here; the next poll tries again.
                if (!answered)
                {
                    onConsole?.Invoke("SOLNOTECTekmarCloud -> request - " + uri + " not answered - " + reason + " - will try again later");
                    return null;
                }

                if (status == 401 && attempt == 0)
                {
                    identity.invalidate();
                    continue;
                }

                if (status < 200 || status > 299)
                {
                    onConsole?.Invoke(string.Format("SOLNOTECTekmarCloud -> request - {0} answered with {1} - {2}", uri, status, answer));
                    return null;
                }

                // A non-GET answer is wrapped as a string value, so a 2xx with an empty body is
                // still non-null and counts as written.
                if (method != "GET")
                    return new JValue(answer ?? string.Empty);

                try
                {
                    // An empty body parses as an empty object, so callers that expect an array see
                    // null.
                    return JToken.Parse(string.IsNullOrWhiteSpace(answer) ? "{}" : answer);
                }
                catch (Exception ex)
                {
                    onConsole?.Invoke("SOLNOTECTekmarCloud -> request - " + uri + " - could not read the answer - " + ex.Message + " - will try again later");
                }

                return null;
            }

            return null;
        }

        // Field readers shared by the devices - the gateway hands numbers back as text or as
        // numbers, so these collapse them to the types the device surface wants.
        internal static string text(JObject item, string key)
        {
            return text(item?[key]);
        }

        internal static string text(JToken token)
        {
            if (token == null || token.Type == JTokenType.Null)
                return string.Empty;

            JValue value = token as JValue;

            // Strings and other non-numeric values return their text; objects and arrays return
            // their JSON.
            if (value == null || value.Value == null || !(value.Value is IFormattable formattable))
                return token.ToString();

            // Numbers use the invariant culture, so 21.5 stays "21.5" where the local culture
            // would write "21,5".
            return formattable.ToString(null, CultureInfo.InvariantCulture);
        }

        internal static bool text(JToken token, out double number)
        {
            number = 0;

            if (token == null || token.Type == JTokenType.Null)
                return false;

            // NaN is refused even though the text "NaN" parses; infinities pass.
            return double.TryParse(text(token), NumberStyles.Float, CultureInfo.InvariantCulture, out number) && !double.IsNaN(number);
        }

        internal static double toCelsius(double fahrenheit)
        {
            // E.g. 50 F gives 10 C, and 212 F gives 100 C.
            return (fahrenheit - 32) * 5 / 9;
        }

        internal static double toFahrenheit(double celsius)
        {
            // E.g. 20 C gives 68 F.
            return celsius * 9 / 5 + 32;
        }

        // Callback adapters for SOLNOTECAzureB2C.

        private void refuseB2C(string message)
        {
            onError?.Invoke("Tekmar Cloud sign-in - " + message);
        }

        private void invalidEmailOrPassword()
        {
            onInvalidLogin?.Invoke();
        }

        private void getB2CToken(string url)
        {
            onToken?.Invoke(url);
        }
    }
}
