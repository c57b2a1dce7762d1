using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Belbero.App.Services;
using Belbero.Contracts;

namespace Belbero.App.ViewModels;

/// <summary>The box (router) section: its devices and its port forwards.</summary>
public partial class BoxViewModel : ObservableObject
{
    private readonly BelberoClient _client;

    public BoxViewModel(BelberoClient client) => _client = client;

    public ObservableCollection<BoxDeviceVm> Devices { get; } = new();
    public ObservableCollection<BoxPortForward> PortForwards { get; } = new();

    // The add row of a port forward (pfRow).
    public IReadOnlyList<string> Protocols { get; } = ["TCP", "UDP"];
    [ObservableProperty] private string _newPfName = "";
    [ObservableProperty] private string _newPfProtocol = "TCP";
    [ObservableProperty] private string _newPfExternalPort = "";
    [ObservableProperty] private string _newPfInternalIp = "";
    [ObservableProperty] private string _newPfInternalPort = "";

    /// <summary>Reads the box: the device cards are updated in place (by MAC), the port forwards listed again.</summary>
    public async Task LoadAsync()
    {
        if (await _client.GetBoxAsync() is not { } box) return; // agent injoignable : la section reste telle quelle
        foreach (var gone in Devices.Where(v => box.Devices.All(d => d.Mac != v.MacAddress)).ToList()) Devices.Remove(gone);
        foreach (var d in box.Devices)
        {
            var card = Devices.FirstOrDefault(v => v.MacAddress == d.Mac);
            if (card is null) Devices.Add(card = new BoxDeviceVm(d.Mac, ActAsync));
            card.Update(d, box.Dhcp.Reservations.Any(r => r.Mac.Equals(d.Mac, StringComparison.OrdinalIgnoreCase)));
        }
        PortForwards.Clear();
        foreach (var rule in box.PortForwards) PortForwards.Add(rule);
    }

    /// <summary>Posts one action to the box, then reads it again.</summary>
    private async Task ActAsync(BoxActionRequest request)
    {
        await _client.PostBoxActionAsync(request);
        await LoadAsync();
    }

    [RelayCommand]
    private Task DeletePortForwardAsync(BoxPortForward? rule) =>
        rule is null ? Task.CompletedTask : ActAsync(new("delete_pf", null, null, null, null, null, null, null, rule.Id));

    /// <summary>A row with an empty name or a port that isn't a number sends nothing.</summary>
    [RelayCommand]
    private Task AddPortForwardAsync() =>
        string.IsNullOrWhiteSpace(NewPfName) || !int.TryParse(NewPfExternalPort, out var external) || !int.TryParse(NewPfInternalPort, out var internalPort)
            ? Task.CompletedTask
            : ActAsync(new("add_pf", null, null, NewPfName, NewPfProtocol, external, NewPfInternalIp, internalPort, null));
}

/// <summary>One device of the box.</summary>
public partial class BoxDeviceVm : ObservableObject
{
    private readonly Func<BoxActionRequest, Task> _act;

    /// <summary>The device is known by its MAC; act posts a box action and reloads the box.</summary>
    public BoxDeviceVm(string mac, Func<BoxActionRequest, Task> act)
    {
        MacAddress = mac;
        _act = act;
    }

    public string MacAddress { get; }
    [ObservableProperty] private bool _isOnline;
    [ObservableProperty] private string _deviceType = "";
    /// <summary>The device's MAC has a DHCP reservation.</summary>
    [ObservableProperty] private bool _hasStaticIp;
    [ObservableProperty] private string _displayName = "";
    [ObservableProperty] private bool _isRenaming;
    [ObservableProperty] private string _editName = "";
    [ObservableProperty] private string _ipAddress = "";
    [ObservableProperty] private string _summary = "";
    [ObservableProperty] private bool _showSettings;
    [ObservableProperty] private string _networkName = "";

    /// <summary>A device the box lists without an IP is offline.</summary>
    public void Update(BoxDevice d, bool hasStaticIp)
    {
        IsOnline = d.Ip != "";
        DeviceType = d.Iface;
        HasStaticIp = hasStaticIp;
        DisplayName = d.Name;
        IpAddress = d.Ip;
        Summary = d.Iface switch { "wifi" => $"Wi-Fi {d.Band}".TrimEnd(), "eth" => "Ethernet", var other => other };
        NetworkName = d.Ssid == "" ? Summary : d.Ssid;
    }

    [RelayCommand]
    private void StartRename()
    {
        EditName = DisplayName;
        IsRenaming = true;
    }

    [RelayCommand]
    private Task ConfirmRenameAsync()
    {
        IsRenaming = false;
        return _act(new("rename", MacAddress, null, EditName, null, null, null, null, null));
    }

    [RelayCommand] private void CancelRename() => IsRenaming = false;
    [RelayCommand] private void ToggleSettings() => ShowSettings = !ShowSettings;
    [RelayCommand] private Task PinIpAsync() => _act(new("pin", MacAddress, IpAddress, null, null, null, null, null, null));
    [RelayCommand] private Task UnpinIpAsync() => _act(new("unpin", MacAddress, null, null, null, null, null, null, null));
}
