using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Belbero.App.Services;
using Belbero.Contracts;

namespace Belbero.App.ViewModels;

/// <summary>
/// One device of the network section: its name (the user's from the prefs when it has one), its
/// ad-block and gateway switches, and its Rx/Tx bars.
/// </summary>
public partial class NetDeviceVm : ObservableObject
{
    private readonly BelberoClient _client;
    private readonly Func<Task> _reload;

    /// <summary>The device is known by its IP; reload reads the whole section again.</summary>
    public NetDeviceVm(BelberoClient client, Func<Task> reload, string ip)
    {
        _client = client;
        _reload = reload;
        Ip = ip;
    }

    public string Ip { get; }
    [ObservableProperty] private string _icon = "";
    [ObservableProperty] private string _name = "";
    [ObservableProperty] private string _kind = "";
    [ObservableProperty] private string? _mac;
    [ObservableProperty] private string? _vendor;
    [ObservableProperty] private bool _isEditing;
    [ObservableProperty] private string _editName = "";
    [ObservableProperty, NotifyPropertyChangedFor(nameof(AdblockLabel))] private bool _adblockOn;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(GatewayLabel))] private bool _gatewayOn;
    [ObservableProperty] private bool _busy;
    [ObservableProperty] private string _rxText = "";
    [ObservableProperty] private double _rxFraction;
    [ObservableProperty] private string _txText = "";
    [ObservableProperty] private double _txFraction;

    public string AdblockLabel => AdblockOn ? "Anti-pub activé" : "Anti-pub désactivé";
    public string GatewayLabel => GatewayOn ? "Via le Pi" : "Accès direct";

    /// <summary>The prefs are keyed by the device's MAC, or by its IP when it has none.</summary>
    private string PrefsId => Mac ?? Ip;

    /// <summary>
    /// Takes the device's state from one read of the section; each bar is the device's rate against
    /// the largest of its kind (0 when there is none).
    /// </summary>
    public void Update(NetDevice d, IReadOnlyDictionary<string, DevicePrefs> prefs, NetControlStatus? ctl, BwRow? bw, double maxRx, double maxTx)
    {
        Icon = d.Icon;
        Kind = d.Kind;
        Mac = d.Mac;
        Vendor = d.Vendor;
        Name = prefs.GetValueOrDefault(PrefsId)?.Name ?? d.Name;
        AdblockOn = ctl?.Adblock.Contains(Ip) == true;
        GatewayOn = ctl?.Gateway.Contains(Ip) == true;
        var (rx, tx) = (bw?.RxRate ?? 0, bw?.TxRate ?? 0);
        RxText = "↓ " + Rate(rx);
        TxText = "↑ " + Rate(tx);
        RxFraction = maxRx > 0 ? rx / maxRx : 0;
        TxFraction = maxTx > 0 ? tx / maxTx : 0;
    }

    /// <summary>Bytes per second as text: "6 Mo/s", "80 Ko/s", "512 o/s".</summary>
    private static string Rate(double bytesPerSecond) => bytesPerSecond switch
    {
        >= 1e6 => $"{bytesPerSecond / 1e6:0.#} Mo/s",
        >= 1e3 => $"{bytesPerSecond / 1e3:0.#} Ko/s",
        _ => $"{bytesPerSecond:0} o/s",
    };

    [RelayCommand]
    private void BeginRename()
    {
        EditName = Name;
        IsEditing = true;
    }

    [RelayCommand]
    private async Task SaveRenameAsync()
    {
        IsEditing = false;
        await _client.PostPrefsAsync(PrefsId, new DevicePrefs(EditName));
        await _reload();
    }

    [RelayCommand] private void CancelRename() => IsEditing = false;

    [RelayCommand] private Task ToggleAdblockAsync() => SwitchAsync("adblock", !AdblockOn);
    [RelayCommand] private Task ToggleGatewayAsync() => SwitchAsync("gateway", !GatewayOn);

    /// <summary>Busy (which disables both switches) while the change is posted and read back.</summary>
    private async Task SwitchAsync(string feature, bool on)
    {
        Busy = true;
        await _client.PostNetControlAsync(new NetControlRequest(Ip, feature, on));
        await _reload();
        Busy = false;
    }
}
