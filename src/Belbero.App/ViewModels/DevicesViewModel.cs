using System.Collections.ObjectModel;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using Belbero.App.Services;

namespace Belbero.App.ViewModels;

/// <summary>The lights panel: one tile per light of the agent, the selected tile and the picked colour.</summary>
public partial class DevicesViewModel : ObservableObject
{
    private readonly BelberoClient _client;

    public DevicesViewModel(BelberoClient client) => _client = client;

    public ObservableCollection<DeviceTileVm> Tiles { get; } = new();

    [ObservableProperty] private DeviceTileVm? _selected;
    private Color _pickedColor;

    /// <summary>The colour picked on the wheel or with the eyedropper: the selected light follows it.</summary>
    public Color PickedColor
    {
        get => _pickedColor;
        set
        {
            SetProperty(ref _pickedColor, value);
            Selected?.SendCommand.Execute(PickedHex);
        }
    }

    string PickedHex => $"#{_pickedColor.R:X2}{_pickedColor.G:X2}{_pickedColor.B:X2}";

    /// <summary>Adds the picked colour to the selected light's favourites, once: at the end of a wheel gesture, or for the eyedropper's pick.</summary>
    public void KeepPickedColor()
    {
        if (Selected is { } tile && !tile.CouleursPerso.Contains(PickedHex)) tile.CouleursPerso.Add(PickedHex);
    }

    /// <summary>The WLED lights, then the Govee ones, each under the name the agent's prefs give it.</summary>
    public async Task LoadAsync()
    {
        var prefs = await _client.GetPrefsAsync();
        string? Name(string id) => prefs.TryGetValue(id, out var p) ? p.Name : null;
        Selected = null;
        Tiles.Clear();
        foreach (var w in await _client.GetWledAsync()) Tiles.Add(new DeviceTileVm(_client, w, Name(w.Ip)));
        foreach (var g in await _client.GetGoveeAsync()) Tiles.Add(new DeviceTileVm(_client, g, Name(g.Device)));
        Renumber();
    }

    /// <summary>Moves a tile to another place of the order; every ToggleIndex follows.</summary>
    public void Move(int from, int to)
    {
        Tiles.Move(from, to);
        Renumber();
    }

    private void Renumber()
    {
        for (var i = 0; i < Tiles.Count; i++) Tiles[i].ToggleIndex = i + 1;
    }

    partial void OnSelectedChanged(DeviceTileVm? oldValue, DeviceTileVm? newValue)
    {
        if (oldValue is not null) oldValue.Selected = false;
        if (newValue is not null) newValue.Selected = true;
    }

    /// <summary>The eyedropper's colour, applied as the wheel's is; the task ends when the light has it.</summary>
    public Task PickedFromScreenAsync(Color color)
    {
        PickedColor = color;
        KeepPickedColor();
        return Selected?.SendCommand.ExecutionTask ?? Task.CompletedTask;
    }
}
