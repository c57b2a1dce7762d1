using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Belbero.App.ViewModels;

/// <summary>A card whose header opens and closes its details (the licence and account cards).</summary>
public abstract partial class ExpandableCardVm : ObservableObject
{
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Chevron))]
    private bool _isExpanded;
    public string Chevron => IsExpanded ? "▾" : "▸";

    [RelayCommand] private void Toggle() => IsExpanded = !IsExpanded;
}
