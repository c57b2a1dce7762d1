using System.Text.Json;
using Avalonia.Platform;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Belbero.Contracts;

namespace Belbero.App.ViewModels;

/// <summary>
/// One list of streaming services, the household's or the user's own: its chips (MainView.DeviceCardsAndChips's
/// BuildRemovableServiceChip) and the catalogue's services it lacks (MainView.AddServiceButton's BuildAddServiceButton).
/// </summary>
public partial class StreamingListVm : ObservableObject
{
    private static IReadOnlyList<StreamingService>? _catalogue;
    private readonly Func<string, StreamingService, Task<bool>> _set;
    private readonly Func<Task> _reload;

    /// <param name="set">The agent call that adds ("add") or removes ("remove") a service of this list.</param>
    public StreamingListVm(Func<string, StreamingService, Task<bool>> set, Func<Task> reload)
    {
        _set = set;
        _reload = reload;
    }

    /// <summary>The services the app knows, shipped with it in Assets/streaming.json.</summary>
    public static IReadOnlyList<StreamingService> Catalogue => _catalogue ??= LoadCatalogue();

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Addable))]
    private IReadOnlyList<StreamingService> _services = Array.Empty<StreamingService>();

    /// <summary>The known services not yet in this list.</summary>
    public IReadOnlyList<StreamingService> Addable => Catalogue.Where(c => Services.All(s => s.Id != c.Id)).ToList();

    [RelayCommand] private Task AddServiceAsync(StreamingService? service) => ChangeAsync("add", service);
    [RelayCommand] private Task RemoveStreamingServiceAsync(StreamingService? service) => ChangeAsync("remove", service);

    private async Task ChangeAsync(string action, StreamingService? service)
    {
        if (service is not null && await _set(action, service)) await _reload();
    }

    private static IReadOnlyList<StreamingService> LoadCatalogue()
    {
        using var stream = AssetLoader.Open(new Uri("avares://Belbero.App/Assets/streaming.json"));
        return JsonSerializer.Deserialize<List<StreamingService>>(stream, JsonSerializerOptions.Web)!;
    }
}
