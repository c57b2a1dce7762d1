/*
 * View model behind one service's detail screen. The constructor sorts the service into hyperion,
 * homebridge or generic by its name prefix, and LoadAsync fetches the logs and then the state of
 * the matching panel. Each command sends one request through the client and then reloads the state
 * it touched, so the bound properties show what the server reports rather than a local guess.
 * Start, stop and restart also ask the parent view model to refresh before the logs reload.
 * HyperionComponentVm is an immutable row, and only components with a known label get one.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Belbero.App.Services;
using Belbero.Contracts;

namespace Belbero.App.ViewModels;

public partial class ServiceDetailViewModel : ObservableObject
{
    private readonly BelberoClient _client;
    private readonly MainViewModel _parent;

    [ObservableProperty] private string _logs = "Chargement…";

    // Hyperion
    [ObservableProperty] private bool _hyOn;
    [ObservableProperty] private bool _hyImmersion;
    [ObservableProperty] private double _hyBrightness = 100;
    [ObservableProperty] private string? _hyActiveSource;
    public ObservableCollection<HyperionComponentVm> HyComponents { get; } = new();

    // Maison connectée (Homebridge)
    [ObservableProperty] private bool _hbConfigured = true;
    [ObservableProperty] private string _hbMessage = "";
    public ObservableCollection<HomebridgeDevice> Devices { get; } = new();

    public ServiceDetailViewModel(BelberoClient client, ServiceItem service, MainViewModel parent)
    {
        _client = client;
        _parent = parent;
        Service = service;
        // The prefix match ignores case, so "Hyperion-ng" gives hyperion and "HomeBridge" gives
        // homebridge; any other name is generic and loads only logs.
        Kind = service.Name.StartsWith("hyperion", StringComparison.OrdinalIgnoreCase) ? "hyperion"
             : service.Name.StartsWith("homebridge", StringComparison.OrdinalIgnoreCase) ? "homebridge"
             : "generic";
    }

    public ServiceItem Service { get; }
    public string Kind { get; } // hyperion | homebridge | generic
    public bool IsHyperion => Kind == "hyperion";
    public bool IsHomebridge => Kind == "homebridge";

    public async Task LoadAsync()
    {
        // Logs load for every kind, and at most one panel follows because Kind holds a single
        // value.
        await RefreshLogsAsync();
        if (IsHyperion) await LoadHyperionAsync();
        if (IsHomebridge) await LoadHomebridgeAsync();
    }

    // ---------------- Logs (tous) ----------------
    [RelayCommand]
    private async Task RefreshLogsAsync()
    {
        var logs = await _client.GetLogsAsync(Service.Name, 150);
        // The pattern matches only a non-null result with at least one line, so a null result and
        // an empty list both show the placeholder.
        Logs = logs is { Lines.Count: > 0 } l ? string.Join("\n", l.Lines) : "(pas de logs)";
    }

    [RelayCommand] private Task StartServiceAsync() => ServiceActionAsync(ServiceAction.Start);
    [RelayCommand] private Task StopServiceAsync() => ServiceActionAsync(ServiceAction.Stop);
    [RelayCommand] private Task RestartServiceAsync() => ServiceActionAsync(ServiceAction.Restart);

    /// <summary>
    /// The order is action, then the parent refresh so the service list shows the new status, then
    /// this service's logs.
    /// </summary>
    private async Task ServiceActionAsync(ServiceAction action)
    {
        await _client.ApplyActionAsync(Service.Name, action);
        await _parent.RefreshFromDetailAsync();
        await RefreshLogsAsync();
    }

    // ---------------- Hyperion ----------------
    private async Task LoadHyperionAsync()
    {
        var s = await _client.GetHyperionAsync();
        if (s is null) return;
        HyOn = s.On;
        HyImmersion = s.Immersion;
        HyBrightness = s.Brightness;
        // Used only when the server sends no source, and immersion is checked before On: On=true
        // with Immersion=false gives "En attente".
        HyActiveSource = s.ActiveSource ?? (s.Immersion ? "Capture écran (immersion)" : s.On ? "En attente" : "Éteint");

        // Rows are rebuilt on each load instead of being updated in place, because
        // HyperionComponentVm has no setters.
        HyComponents.Clear();
        foreach (var c in s.Components)
        {
            var label = HyperionComponentVm.LabelFor(c.Name);
            // A name that LabelFor does not know returns null, and that component is left out.
            if (label is not null) HyComponents.Add(new HyperionComponentVm(c.Name, label, c.Enabled));
        }
    }

    [RelayCommand]
    private async Task HyPowerOnAsync() { await _client.PostHyperionAsync(new HyperionControl("on")); await LoadHyperionAsync(); }

    [RelayCommand]
    private async Task HyPowerOffAsync() { await _client.PostHyperionAsync(new HyperionControl("off")); await LoadHyperionAsync(); }

    [RelayCommand]
    private async Task ToggleImmersionAsync()
    {
        // The direction comes from the last loaded HyImmersion, so a reload after the post brings
        // the flag back in line.
        await _client.PostHyperionAsync(new HyperionControl(HyImmersion ? "immersion_off" : "immersion_on"));
        await LoadHyperionAsync();
    }

    [RelayCommand]
    private async Task ClearOverrideAsync() { await _client.PostHyperionAsync(new HyperionControl("clear")); await LoadHyperionAsync(); }

    [RelayCommand]
    private async Task ApplyBrightnessAsync()
        => await _client.PostHyperionAsync(new HyperionControl("brightness", ((int)HyBrightness).ToString(System.Globalization.CultureInfo.InvariantCulture)));

    [RelayCommand]
    private async Task ToggleComponentAsync(HyperionComponentVm? c)
    {
        if (c is null) return;
        // Enabled is the snapshot from the last load, and the reload replaces this row with one
        // built from the new state.
        await _client.PostHyperionAsync(new HyperionControl(c.Enabled ? "component_off" : "component_on", c.Name));
        await LoadHyperionAsync();
    }

    // ---------------- Homebridge ----------------
    private async Task LoadHomebridgeAsync()
    {
        var (configured, devices) = await _client.GetHomebridgeAsync();
        HbConfigured = configured;
        // The list is cleared before the configured check, so an unconfigured response leaves it
        // empty.
        Devices.Clear();
        if (!configured)
        {
            HbMessage = "Identifiants Homebridge non configurés. Crée un utilisateur Belbero dans l'interface Homebridge (port 8581), puis renseigne-les sur le Pi.";
            return;
        }
        foreach (var d in devices) Devices.Add(d);
        HbMessage = devices.Count == 0 ? "Aucun appareil contrôlable trouvé." : "";
    }

    [RelayCommand]
    private void OpenHomebridgeUi() => PlatformServices.OpenUrl("http://192.168.1.150:8581");

    [RelayCommand]
    private async Task ToggleDeviceAsync(HomebridgeDevice? d)
    {
        if (d is null) return;
        // A null On counts as off, so toggling such a device sends On=true.
        await _client.PostHomebridgeAsync(d.UniqueId, new HomebridgeControl(!(d.On ?? false)));
        await LoadHomebridgeAsync();
    }
}

public sealed class HyperionComponentVm
{
    public HyperionComponentVm(string name, string label, bool enabled)
    {
        Name = name; Label = label; Enabled = enabled;
    }
    public string Name { get; }
    public string Label { get; }
    public bool Enabled { get; }
    public string StateText => Enabled ? "activé" : "désactivé";
    public string ButtonText => Enabled ? "Désactiver" : "Activer";

    /// <summary>
    /// Maps known component names to display labels and returns null for any other name, which
    /// LoadHyperionAsync uses as its filter.
    /// </summary>
    public static string? LabelFor(string component) => component switch
    {
        "LEDDEVICE" => "Sortie LED",
        "V4L" => "Capture HDMI (source immersion)",
        "GRABBER" => "Capture écran interne",
        "SMOOTHING" => "Lissage des transitions",
        "BLACKBORDER" => "Détection bandes noires",
        "AUDIO" => "Réactif au son",
        _ => null
    };
}
