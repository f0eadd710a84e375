// A driver's part, run by hand: links a cloud account, then reads one command a line.
// dotnet run --project examples/TekmarCloudExample -- EMAIL PASSWORD [C|F] [--debug]
using SOLNOTEC.BaseClass;
using SOLNOTEC.Devices;
using SOLNOTEC.License;
using System.Globalization;
using System.Reflection;

string email = args[0];
string password = args[1];
// Only a third argument of exactly "F" picks Fahrenheit. A missing one, "C", or "--debug" in that
// place all give Celsius.
bool celsius = args.Length < 3 || args[2] != "F";
string tokenFile = Path.Combine(AppContext.BaseDirectory, "saved-token.txt");
// With no saved token, the empty string is passed to Link. onToken below rewrites the file
// whenever the cloud hands out a token.
string saved = File.Exists(tokenFile) ? File.ReadAllText(tokenFile) : string.Empty;

SOLNOTECTekmarCloud cloud = new SOLNOTECTekmarCloud();
SOLNOTECDebugSwitch debugSwitch = new SOLNOTECDebugSwitch(Assembly.GetExecutingAssembly(), "example", args.Contains("--debug"));

// While debugging is on, the cloud's console lines go to the debug log.
void plug(bool on) => cloud.setConsole(on ? debugSwitch.Log : null);
debugSwitch.onChanged = plug;
debugSwitch.Start();
// Applies the state the switch has after Start, so the console matches it even when no change is
// ever reported.
plug(debugSwitch.isOn);

Console.WriteLine("control system version: " + SOLNOTECHomeVersion.version());

cloud.onAdd = device => Console.WriteLine("added: " + device);
cloud.onUpdate = device => Console.WriteLine("updated: " + device);
cloud.onError = message => Console.WriteLine("error: " + message);
cloud.onInvalidLogin = () => Console.WriteLine("invalid email or password");
cloud.onToken = token => File.WriteAllText(tokenFile, token);

Console.WriteLine("linked: " + cloud.Link(email, password, saved, celsius));

string? line;
while ((line = Console.ReadLine()) != null)
{
    string[] word = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (word.Length == 0)
        continue;

    List<SOLNOTECBaseDevice> devices = cloud.Devices;
    // Device numbers are 1-based, as list prints them: "2" picks devices[1]. A missing,
    // non-numeric or out-of-range number leaves device null.
    SOLNOTECBaseDevice? device = word.Length > 1 && int.TryParse(word[1], out int n) && n >= 1 && n <= devices.Count ? devices[n - 1] : null;
    SOLNOTECSnowMeltDevice? snow = device as SOLNOTECSnowMeltDevice;
    CPLLCHVACDevice? hvac = device as CPLLCHVACDevice;
    string value = word.Length > 2 ? word[2] : string.Empty;
    // Parsed with the invariant culture, so a setpoint is typed with a dot whatever the machine's
    // locale.
    bool number = double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double temp);

    switch (word[0])
    {
        case "list":
            for (int i = 0; i < devices.Count; i++)
                Console.WriteLine($"{i + 1}: {devices[i]}");
            break;
        case "refresh": cloud.Refresh(); break;
        // The when guards send a command to default when it is aimed at the wrong kind of device
        // or lacks a number.
        case "start" when snow != null: snow.setStart(); break;
        case "stop" when snow != null: snow.setStop(); break;
        case "mode" when hvac != null: hvac.sendModeCommand(value); break;
        case "fan" when hvac != null: hvac.sendFanCommand(value); break;
        case "heat" when hvac != null && number: hvac.setHeatTemp(temp); break;
        case "cool" when hvac != null && number: hvac.setCoolTemp(temp); break;
        case "auto" when hvac != null && number: hvac.setAutoTemp(temp); break;
        case "slab" when hvac != null && number: hvac.setSlabTemp(temp); break;
        // Any value other than exactly "on", including none, turns the slab off.
        case "slabon" when hvac != null: hvac.setSlabOn(value == "on"); break;
        case "sync" when hvac != null: hvac.sync(); break;
        case "scale" when word.Length > 1:
            celsius = word[1] != "F";
            // Links again with the same credentials and the token read at start. The tests show
            // that a Link in the other scale converts devices already read.
            Console.WriteLine("linked: " + cloud.Link(email, password, saved, celsius));
            break;
        case "quit":
            cloud.Dispose();
            debugSwitch.Dispose();
            return;
        default:
            Console.WriteLine("not done: " + line + " - see the device numbers with list");
            break;
    }
}

// Reached when input ends; quit returns earlier after the same two disposals.
cloud.Dispose();
debugSwitch.Dispose();
