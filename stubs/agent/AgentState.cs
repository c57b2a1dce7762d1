// Plain stand-in for the Belbero agent (the home Pi's server is outside code that can't be had here):
// the household it pretends to run, read from seed.json at start and then kept in memory only.
using System.Text.Json;
using System.Text.Json.Serialization;
using Belbero.Contracts;

namespace Belbero.Agent;

public sealed class Account
{
    public string Username { get; set; } = "";
    public string Role { get; set; } = "invite";
    public string Phone { get; set; } = "";
    public string Email { get; set; } = "";
    public string Password { get; set; } = "";
    public bool Verified { get; set; }
    public List<string> DeviceList { get; set; } = new();
    public List<StreamingService> Services { get; set; } = new();
    public List<string>? AllowedServices { get; set; }

    public AccountInfo Info() => new(Username, Role, Phone, DeviceList.Count, Verified,
        DeviceList.ToList(), Services.ToList(), AllowedServices?.ToList());
}

public sealed record ProjectSeed(string Id, string Nom, List<string> Services, List<string> Actions);

/// <summary>The body of POST /api/sound/set.</summary>
public sealed record SoundLevel(int Level);

/// <summary>Who sent a request: an account (no key = the local owner, or a login token) or a licence key.</summary>
public sealed record Who(string Name, string Role, Account? Account, LicenseInfo? License);

/// <summary>The whole state; every handler reads and writes it under lock(state).</summary>
public sealed class AgentState
{
    public List<string> ApiKeys { get; set; } = new();
    public bool HomebridgeConfigured { get; set; }
    public bool GoveeConfigured { get; set; }
    public List<ServiceStatus> Services { get; set; } = new();
    public Dictionary<string, List<string>> Logs { get; set; } = new();
    public List<ProjectSeed> Projects { get; set; } = new();
    public HyperionInfo Hyperion { get; set; } = null!;
    public List<HomebridgeDevice> Homebridge { get; set; } = new();
    public List<GoveeDevice> Govee { get; set; } = new();
    public List<WledDevice> Wled { get; set; } = new();
    public List<NetDevice> Network { get; set; } = new();
    public Dictionary<string, DevicePrefs> Prefs { get; set; } = new();
    public List<string> Adblock { get; set; } = new();
    public List<string> Gateway { get; set; } = new();
    /// <summary>Per IP: [rx bytes/s, tx bytes/s].</summary>
    public Dictionary<string, double[]> Traffic { get; set; } = new();
    public Dictionary<string, string> VpnUnits { get; set; } = new();
    public string OutboundRemote { get; set; } = "";
    public BoxInfo Box { get; set; } = null!;
    public List<LicenseInfo> Licenses { get; set; } = new();
    public List<Account> Accounts { get; set; } = new();
    public List<StreamingService> Household { get; set; } = new();
    public Dictionary<string, string> Config { get; set; } = new();
    public AppleTvState AppleTv { get; set; } = null!;
    public XgimiState Xgimi { get; set; } = null!;
    public BambuStatus Bambu { get; set; } = null!;
    public List<MediaItem> Media { get; set; } = new();

    // Run-time only.
    public readonly Dictionary<string, string> Tokens = new(); // login token -> username
    public readonly DateTime Started = DateTime.UtcNow;
    public int? MutedVolume;
    public bool SoundConfigured = true;
    public int AdblockRefreshes;

    public double Uptime => (DateTime.UtcNow - Started).TotalSeconds;

    public static AgentState Load(string path)
    {
        // The seed writes enum names ("Running"); the HTTP answers keep the default (numbers).
        var opts = new JsonSerializerOptions(JsonSerializerDefaults.Web) { Converters = { new JsonStringEnumConverter() } };
        var s = JsonSerializer.Deserialize<AgentState>(File.ReadAllText(path), opts)!;
        s.Config = s.Config.ToDictionary(kv => ConfigKey(kv.Key), kv => kv.Value);
        return s;
    }

    /// <summary>"Bambu.Host", "bambu_host" and "BAMBU-HOST" are the same setting.</summary>
    public static string ConfigKey(string k) => new(k.ToLowerInvariant().Where(char.IsLetterOrDigit).ToArray());

    public bool Configured(string prefix) => Config.Any(kv => kv.Key.StartsWith(prefix) && kv.Value != "");

    public IntegrationStatus Integrations() => new(
        Config.ContainsKey("bambuhost") && Config.ContainsKey("bambuserial"),
        Config.GetValueOrDefault("bambuhost"), Config.GetValueOrDefault("bambuserial"), Config.GetValueOrDefault("bambumodel"),
        Configured("tmdb"), Configured("youtube"), Configured("brevo"), Configured("telegram"));

    public Account Owner => Accounts.First(a => a.Role == "owner");
    public Account? FindAccount(string name) => Accounts.FirstOrDefault(a => a.Username.Equals(name, StringComparison.OrdinalIgnoreCase));

    /// <summary>Null when the key is neither blank, a configured key, a login token nor a licence key.</summary>
    public Who? Identify(string key, string deviceName)
    {
        if (key == "" || ApiKeys.Contains(key)) return new(Owner.Username, Owner.Role, Owner, null);
        if (Tokens.TryGetValue(key, out var user) && FindAccount(user) is { } a) return new(a.Username, a.Role, a, null);
        var i = Licenses.FindIndex(l => l.Key == key);
        if (i < 0) return null;
        var devices = Licenses[i].DeviceList ?? [];
        if (deviceName != "" && !devices.Contains(deviceName)) Licenses[i] = Licenses[i] with { DeviceList = [.. devices, deviceName] };
        return new(Licenses[i].Name, Licenses[i].Role, null, Licenses[i]);
    }

    public ServiceStatus? Service(string name) => Services.FirstOrDefault(s => s.Name == name);

    public void Log(string unit, string line)
    {
        if (!Logs.TryGetValue(unit, out var lines)) Logs[unit] = lines = new();
        lines.Add($"{DateTime.Now:MMM dd HH:mm:ss} belbero {line}");
    }

    /// <summary>Start/Restart leave the unit running, Stop leaves it dead; each adds a journal line.</summary>
    public bool Apply(string name, ServiceAction action)
    {
        var i = Services.FindIndex(s => s.Name == name);
        if (i < 0) return false;
        var s = Services[i];
        Services[i] = action == ServiceAction.Stop ? s with { State = ServiceState.Inactive, SubState = "dead" }
                                                   : s with { State = ServiceState.Running, SubState = "running" };
        Log(name, $"systemd[1]: {action switch { ServiceAction.Start => "Started", ServiceAction.Stop => "Stopped", _ => "Restarted" }} {s.Description}.");
        return true;
    }

    public bool Running(string unit) => Service(unit)?.State == ServiceState.Running;

    public HyperionInfo HyperionNow() => Hyperion with
    {
        ActiveSource = !Hyperion.On ? "Éteint" : Hyperion.CurrentEffect != "" ? "Effet : " + Hyperion.CurrentEffect
                     : Hyperion.Immersion ? "Capture HDMI (immersion)" : "En attente"
    };

    /// <summary>The catalogue item as answered: poster served by this stand-in, provider the household has.</summary>
    public MediaItem Present(MediaItem m, string baseUrl) => m with
    {
        ImageUrl = $"{baseUrl}/api/media/poster/{m.Id}.png",
        HouseholdProvider = m.Providers.Flatrate.FirstOrDefault(p => Household.Any(h => h.Name.Equals(p, StringComparison.OrdinalIgnoreCase)))
    };

    public static string NewId(string prefix) => prefix + Guid.NewGuid().ToString("N")[..8];
}
