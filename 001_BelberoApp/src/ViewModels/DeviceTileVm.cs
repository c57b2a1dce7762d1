using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Belbero.App.ViewModels;

/// <summary>One light of the lights panel.</summary>
public partial class DeviceTileVm : ObservableObject
{
    /// <summary>The swatches offered under every tile.</summary>
    public static IReadOnlyList<string> Palette { get; } = new[]
    {
        "#FFFFFF", "#FFD8A8", "#FF7A2E", "#D03B3B", "#FAB219", "#0CA30C", "#2EC4B6", "#4DA3FF", "#8D84B0", "#C04DFF",
    };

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
    public ObservableCollection<string> CouleursPerso { get; } = new();

    [RelayCommand] private void TileToggleCamera() { }
    [RelayCommand] private void TileToggleMicro() { }
    [RelayCommand] private void TileRename() { RenameTileInput = Nom; RenamingTile = true; }
    [RelayCommand] private void TileConfirmRename() { }
    [RelayCommand] private void TileCancelRename() => RenamingTile = false;
}
