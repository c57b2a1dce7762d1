using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Belbero.App.ViewModels;

/// <summary>A source slot of the lights panel: one per tile, in the labels column.</summary>
public partial class SourceSlotVm : ObservableObject
{
    [ObservableProperty] private string _nom = "";
    [ObservableProperty] private bool _isEnvelope;
    [ObservableProperty] private int _toggleIndex;
    [ObservableProperty] private double _injectHijack = 1;
    [ObservableProperty] private bool _showInject;
    [ObservableProperty] private bool _showCameraSources;
    [ObservableProperty] private bool _showMicroSources;
    [ObservableProperty] private int _index;
    [ObservableProperty] private IBrush? _couleur;

    /// <summary>The duplex flag ("Couper Micro lors du duplex") shows the slot's hijack level.</summary>
    partial void OnIsEnvelopeChanged(bool value) => ShowInject = value;
}
