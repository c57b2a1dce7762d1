using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Belbero.App.Services;
using Belbero.Contracts;

namespace Belbero.App.ViewModels;

/// <summary>One light of the lights panel: a WLED strip or a Govee lamp of the agent.</summary>
public partial class DeviceTileVm : ObservableObject
{
    /// <summary>The swatches offered under every tile.</summary>
    public static IReadOnlyList<string> Palette { get; } = new[]
    {
        "#FFFFFF", "#FFD8A8", "#FF7A2E", "#D03B3B", "#FAB219", "#0CA30C", "#2EC4B6", "#4DA3FF", "#8D84B0", "#C04DFF",
    };

    private readonly BelberoClient _client;
    private readonly WledDevice? _wled;
    private readonly GoveeDevice? _govee;

    /// <summary>A WLED tile; its 0–255 brightness shows as 1–100, unrounded so it goes back unchanged.</summary>
    public DeviceTileVm(BelberoClient client, WledDevice wled, string? name) : this(client, name ?? wled.Name, "wled", wled.On)
    {
        _wled = wled;
        _lum = Math.Max(1, wled.Brightness * 100 / 255.0);
        _couleur = wled.ColorHex;
    }

    /// <summary>A Govee tile; Online false marks it offline.</summary>
    public DeviceTileVm(BelberoClient client, GoveeDevice govee, string? name) : this(client, name ?? govee.Name, govee.Sku, govee.On == true)
    {
        _govee = govee;
        _lum = Math.Max(1, govee.Brightness ?? 100);
        _horsLigne = govee.Online == false;
    }

    private DeviceTileVm(BelberoClient client, string nom, string codeApp, bool on)
    {
        _client = client;
        _nom = nom;
        _codeApp = codeApp;
        _cameraToggled = on;
    }

    /// <summary>The key of the light's name in the agent's prefs: the WLED address or the Govee device id.</summary>
    public string Id => _wled?.Ip ?? _govee!.Device;

    [ObservableProperty] private string _nom = "";
    [ObservableProperty] private string _codeApp = "";
    [ObservableProperty] private bool _cameraToggled;
    [ObservableProperty] private bool _microToggled;
    [ObservableProperty] private int _toggleIndex;
    [ObservableProperty] private bool _horsLigne;
    [ObservableProperty] private double _lum = 100;
    [ObservableProperty] private bool _couleursVisibles = true;
    [ObservableProperty] private bool _selected;
    [ObservableProperty] private bool _renamingTile;
    [ObservableProperty] private string _renameTileInput = "";
    /// <summary>The light's last colour, "#RRGGBB" (null for a Govee lamp until one is sent).</summary>
    [ObservableProperty] private string? _couleur;
    public ObservableCollection<string> CouleursPerso { get; } = new();

    partial void OnLumChanged(double value) => SendCommand.Execute(null);

    /// <summary>Sends the tile's state (on/off, brightness, and the colour when one is given) to its light.</summary>
    [RelayCommand]
    private Task SendAsync(string? hex)
    {
        if (hex is not null) Couleur = hex;
        return _wled is { } w
            ? _client.PostWledControlAsync(new WledControl(w.Ip, CameraToggled, (int)Math.Round(Lum * 255 / 100), hex))
            : _client.PostGoveeAsync(new GoveeControl(_govee!.Sku, _govee.Device, CameraToggled, (int)Math.Round(Lum), hex));
    }

    [RelayCommand]
    private Task TileToggleCameraAsync()
    {
        CameraToggled = !CameraToggled;
        return SendAsync(null);
    }

    [RelayCommand] private void TileToggleMicro() => MicroToggled = !MicroToggled;
    [RelayCommand] private void TileRename() { RenameTileInput = Nom; RenamingTile = true; }

    /// <summary>Keeps the new name in the agent's prefs; a blank one gives the light its own name back.</summary>
    [RelayCommand]
    private async Task TileConfirmRenameAsync()
    {
        Nom = string.IsNullOrWhiteSpace(RenameTileInput) ? _wled?.Name ?? _govee!.Name : RenameTileInput.Trim();
        RenamingTile = false;
        await _client.PostPrefsAsync(Id, new DevicePrefs(RenameTileInput));
    }

    [RelayCommand] private void TileCancelRename() => RenamingTile = false;
}
