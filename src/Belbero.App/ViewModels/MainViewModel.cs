using System.Collections.ObjectModel;
using Avalonia.Data.Converters;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Belbero.App.Services;
using Belbero.Contracts;

namespace Belbero.App.ViewModels;

/// <summary>
/// The state of MainView. It creates the app's one BelberoClient and hands it to every section.
/// </summary>
public partial class MainViewModel : ViewModelBase
{
    /// <summary>"#RRGGBB" → Color, for the palette and favourite swatches; text that isn't a colour is transparent.</summary>
    public static readonly IValueConverter HexToColor =
        new FuncValueConverter<string?, Color>(hex => Color.TryParse(hex, out var c) ? c : Colors.Transparent);

    public MainViewModel()
    {
        Client = new BelberoClient();
        Devices = new DevicesViewModel(Client);
        Media = new MediaViewModel(Client);
        HouseholdStreaming = new((a, s) => Client.SetHouseholdStreamingAsync(a, s), RefreshStreamingAsync);
        MineStreaming = new((a, s) => Client.SetMineStreamingAsync(a, s), RefreshStreamingAsync);
        Box = new BoxViewModel(Client);
    }

    public BelberoClient Client { get; }

    /// <summary>Loads every section from the agent; the app runs it once at start.</summary>
    public async Task LoadAsync()
    {
        await RefreshServicesAsync();
        await Task.WhenAll(RefreshLicensesAsync(), RefreshStreamingAsync());
        await Task.WhenAll(RefreshNetworkAsync(), Box.LoadAsync());
        await LoadLightsAsync();
    }

    // ---------------- Lumières ----------------
    public DevicesViewModel Devices { get; }
    public ObservableCollection<SourceSlotVm> SourceSlots { get; } = new();
    public ObservableCollection<SourceSlotVm> CameraSourcesFromConnections { get; } = new();
    public ObservableCollection<SourceSlotVm> MicroSourcesFromConnections { get; } = new();
    [ObservableProperty] private bool _belbeRoRunning;
    [ObservableProperty] private string? _belbeRoSourceNom;
    [ObservableProperty] private string? _belbeRoMicroSourceNom;
    [ObservableProperty] private bool _hostPcRequis;
    [ObservableProperty] private string _drufoHostPcInput = "";
    [ObservableProperty] private bool _showCameraSources;
    [ObservableProperty] private bool _showMicroSources;
    /// <summary>The mode chosen in the panel's header menu: Maître (true) or Esclave.</summary>
    [ObservableProperty] private bool _modeMaitre = true;
    private readonly Dictionary<string, SourceSlotVm> _slots = new();

    /// <summary>The lights panel: whether the agent answers, its lights, and one source slot per tile.</summary>
    public async Task LoadLightsAsync()
    {
        BelbeRoRunning = await Client.PingAsync();
        await Devices.LoadAsync();
        // Only what a slot shows rebuilds them, not a brightness drag or a name being typed.
        foreach (var t in Devices.Tiles)
            t.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName is nameof(DeviceTileVm.Nom) or nameof(DeviceTileVm.ToggleIndex) or nameof(DeviceTileVm.CameraToggled)
                    or nameof(DeviceTileVm.MicroToggled) or nameof(DeviceTileVm.Couleur))
                    SyncSlots();
            };
        SyncSlots();
    }

    /// <summary>A source slot dropped onto another takes its place; the tiles follow the new order.</summary>
    public void MoveSlot(SourceSlotVm from, SourceSlotVm to)
    {
        Devices.Move(SourceSlots.IndexOf(from), SourceSlots.IndexOf(to));
        SyncSlots();
    }

    /// <summary>The tile whose slot this is.</summary>
    public DeviceTileVm TileOf(SourceSlotVm slot) => Devices.Tiles[SourceSlots.IndexOf(slot)];

    /// <summary>
    /// The slots follow the tiles: one per tile in their order (kept by light, with its flags), the
    /// camera and micro lists holding those whose tile has that switch on.
    /// </summary>
    private void SyncSlots()
    {
        SourceSlots.Clear();
        CameraSourcesFromConnections.Clear();
        MicroSourcesFromConnections.Clear();
        foreach (var t in Devices.Tiles)
        {
            if (!_slots.TryGetValue(t.Id, out var s)) _slots[t.Id] = s = new SourceSlotVm();
            s.Nom = t.Nom;
            s.Index = s.ToggleIndex = t.ToggleIndex;
            s.ShowCameraSources = t.CameraToggled;
            s.ShowMicroSources = t.MicroToggled;
            s.Couleur = Color.TryParse(t.Couleur, out var c) ? new SolidColorBrush(c) : null;
            SourceSlots.Add(s);
            if (t.CameraToggled) CameraSourcesFromConnections.Add(s);
            if (t.MicroToggled) MicroSourcesFromConnections.Add(s);
        }
        ShowCameraSources = CameraSourcesFromConnections.Count > 0;
        ShowMicroSources = MicroSourcesFromConnections.Count > 0;
        BelbeRoSourceNom = CameraSourcesFromConnections.FirstOrDefault()?.Nom;
        BelbeRoMicroSourceNom = MicroSourcesFromConnections.FirstOrDefault()?.Nom;
    }

    // ---------------- Services ----------------
    public ObservableCollection<ServiceItem> Services { get; } = new();
    [ObservableProperty] private ServiceDetailViewModel? _detail;

    /// <summary>Called by the detail after an action, so the list shows the new state.</summary>
    public Task RefreshFromDetailAsync() => RefreshServicesAsync();

    [RelayCommand]
    private async Task RefreshServicesAsync()
    {
        IReadOnlyList<ServiceStatus> all;
        try { all = await Client.GetServicesAsync(); }
        catch { return; } // agent injoignable : la liste reste telle quelle
        // Existing rows are updated in place, so their dot only recolours when the state changes.
        foreach (var gone in Services.Where(s => all.All(a => a.Name != s.Name)).ToList()) Services.Remove(gone);
        foreach (var s in all)
        {
            var row = Services.FirstOrDefault(x => x.Name == s.Name);
            if (row is null) Services.Add(new ServiceItem(s));
            else row.Update(s);
        }
    }

    [RelayCommand]
    private void OpenWeb(ServiceItem? service)
    {
        if (service?.WebUrl is { } url) PlatformServices.OpenUrl(url);
    }

    [RelayCommand]
    private async Task OpenDetailsAsync(ServiceItem? service)
    {
        if (service is null) return;
        Detail = new ServiceDetailViewModel(Client, service, this);
        await Detail.LoadAsync();
    }

    /// <summary>Back from the detail to the services list.</summary>
    [RelayCommand] private void CloseDetail() => Detail = null;

    [RelayCommand] private Task StartAsync(ServiceItem? service) => ServiceActionAsync(service, ServiceAction.Start);
    [RelayCommand] private Task StopAsync(ServiceItem? service) => ServiceActionAsync(service, ServiceAction.Stop);
    [RelayCommand] private Task RestartAsync(ServiceItem? service) => ServiceActionAsync(service, ServiceAction.Restart);

    private async Task ServiceActionAsync(ServiceItem? service, ServiceAction action)
    {
        if (service is null) return;
        try { await Client.ApplyActionAsync(service.Name, action); }
        catch { /* agent injoignable */ }
        await RefreshServicesAsync();
    }

    // ---------------- Médias ----------------
    public MediaViewModel Media { get; }

    // ---------------- Terminal ----------------
    [ObservableProperty] private string _terminalCommand = "";
    [ObservableProperty] private string _terminalOutput = "";

    /// <summary>
    /// Runs the command on the agent and appends its line, its output and, when not 0, its exit
    /// code to the terminal; an empty command sends nothing.
    /// </summary>
    [RelayCommand]
    private async Task RunTerminalAsync()
    {
        var command = TerminalCommand.Trim();
        if (command.Length == 0) return;
        TerminalCommand = "";
        var r = await Client.ExecAsync(command);
        var output = r?.Output.TrimEnd('\n') is { Length: > 0 } o ? o + "\n" : "";
        TerminalOutput += $"$ {command}\n{output}" + (r is { ExitCode: not 0 } ? $"(code de sortie {r.ExitCode})\n" : "");
    }

    // ---------------- Licences, comptes, streaming ----------------
    public ObservableCollection<LicenseCardVm> Licenses { get; } = new();
    /// <summary>The roles a new licence can take (the licRow's role choice).</summary>
    public IReadOnlyList<string> LicenseRoles { get; } = new[] { "invite", "admin" };
    [ObservableProperty] private string _newLicenseName = "";
    [ObservableProperty] private string _newLicenseRole = "invite";

    private async Task RefreshLicensesAsync()
    {
        var all = await Client.GetLicensesAsync();
        Licenses.Clear();
        foreach (var l in all) Licenses.Add(new LicenseCardVm(Client, l, RefreshLicensesAsync));
    }

    /// <summary>The licRow's button: an empty name sends nothing; the new licence opens on its key.</summary>
    [RelayCommand]
    private async Task CreateLicenseAsync()
    {
        if (string.IsNullOrWhiteSpace(NewLicenseName)) return;
        if (await Client.CreateLicenseAsync(NewLicenseName.Trim(), NewLicenseRole) is not { } created) return;
        NewLicenseName = "";
        await RefreshLicensesAsync();
        if (Licenses.FirstOrDefault(l => l.Key == created.Key) is { } card) card.IsExpanded = true;
    }

    public ObservableCollection<AccountCardVm> Accounts { get; } = new();

    private async Task RefreshAccountsAsync()
    {
        var all = await Client.GetAccountsAsync();
        Accounts.Clear();
        foreach (var a in all) Accounts.Add(new AccountCardVm(Client, a, HouseholdStreaming.Services, RefreshAccountsAsync));
    }

    public StreamingListVm HouseholdStreaming { get; }
    public StreamingListVm MineStreaming { get; }

    /// <summary>Reloads both streaming lists, then the accounts, whose guest access lists the household's services.</summary>
    private async Task RefreshStreamingAsync()
    {
        if (await Client.GetStreamingAsync() is { } registry)
        {
            HouseholdStreaming.Services = registry.Household;
            MineStreaming.Services = registry.Mine;
        }
        await RefreshAccountsAsync();
    }

    // ---------------- Réseau ----------------
    public ObservableCollection<NetDeviceVm> Network { get; } = new();

    /// <summary>Reads the network section: devices, prefs, switches and throughput; cards are updated in place (by IP).</summary>
    private async Task RefreshNetworkAsync()
    {
        if (await Client.GetNetworkAsync() is not { } net) return; // agent injoignable
        var prefs = await Client.GetPrefsAsync();
        var ctl = await Client.GetNetControlAsync();
        var rows = (await Client.GetThroughputAsync())?.Rows ?? [];
        double maxRx = rows.Select(r => r.RxRate).DefaultIfEmpty().Max(), maxTx = rows.Select(r => r.TxRate).DefaultIfEmpty().Max();
        foreach (var gone in Network.Where(n => net.Devices.All(d => d.Ip != n.Ip)).ToList()) Network.Remove(gone);
        foreach (var d in net.Devices)
        {
            var card = Network.FirstOrDefault(n => n.Ip == d.Ip);
            if (card is null) Network.Add(card = new NetDeviceVm(Client, RefreshNetworkAsync, d.Ip));
            card.Update(d, prefs, ctl, rows.FirstOrDefault(r => r.Ip == d.Ip), maxRx, maxTx);
        }
    }

    // ---------------- Box ----------------
    public BoxViewModel Box { get; }
}
