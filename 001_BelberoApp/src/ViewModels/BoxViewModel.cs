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

    [RelayCommand]
    private Task DeletePortForwardAsync(BoxPortForward? rule) => Task.CompletedTask;
}

/// <summary>One device of the box.</summary>
public partial class BoxDeviceVm : ObservableObject
{
}
