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
    [ObservableProperty] private Color _pickedColor;

    public Task PickedFromScreenAsync(Color color)
    {
        PickedColor = color;
        return Task.CompletedTask;
    }
}
