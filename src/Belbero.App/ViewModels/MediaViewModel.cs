/*
 * Runs media searches and turns the results into four tile lists (films, series, YouTube, music),
 * which are emptied and refilled on each search. The section visibility flags are computed from
 * the list counts, so they are re-announced by hand after each refill. Each tile starts
 * downloading its poster as soon as it is built and hands the decoded bitmap to the UI thread. A
 * tile's launch reports through the parent's single LaunchNote, so every tile shares one launch
 * message. Searches cannot overlap, but launches can.
 */
using System.Collections.ObjectModel;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Belbero.App.Services;
using Belbero.Contracts;

namespace Belbero.App.ViewModels;

/// <summary>
/// Recherche de films, séries, vidéos YouTube et musiques, avec lancement sur l'Apple TV.
/// Les affiches sont chargées directement depuis leur URL.
/// </summary>
public partial class MediaViewModel : ObservableObject
{
    private readonly BelberoClient _client;

    public MediaViewModel(BelberoClient client)
    {
        _client = client;
        _query = "";
        _status = "Recherchez un film, une série, une vidéo YouTube ou une musique.";
        _warnings = "";
        _launchNote = "";
        Films = new ObservableCollection<MediaResultVm>();
        Series = new ObservableCollection<MediaResultVm>();
        Youtube = new ObservableCollection<MediaResultVm>();
        Music = new ObservableCollection<MediaResultVm>();
    }

    public ObservableCollection<MediaResultVm> Films { get; }
    public ObservableCollection<MediaResultVm> Series { get; }
    public ObservableCollection<MediaResultVm> Youtube { get; }
    public ObservableCollection<MediaResultVm> Music { get; }
    public bool HasFilms => Films.Count > 0;
    public bool HasSeries => Series.Count > 0;
    public bool HasYoutube => Youtube.Count > 0;
    public bool HasMusic => Music.Count > 0;

    [ObservableProperty] private string _query;
    [ObservableProperty] private string _status;
    [ObservableProperty] private bool _isSearching;
    [ObservableProperty] private string _warnings;
    [ObservableProperty] private bool _hasWarnings;
    [ObservableProperty] private string _launchNote;

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task SearchAsync()
    {
        // A null or blank query returns at once and leaves the current results and status
        // untouched; for example "  " trims to "".
        var q = (Query ?? "").Trim();
        if (string.IsNullOrEmpty(q)) return;
        IsSearching = true;
        Status = $"Recherche « {q} »…";
        LaunchNote = "";
        try
        {
            // A null result clears all four sections through Fill and selects the "unavailable"
            // status below.
            var result = await _client.SearchMediaAsync(q);
            Fill(Films, result?.Films);
            Fill(Series, result?.Tv);
            Fill(Youtube, result?.Youtube);
            Fill(Music, result?.Music);
            // The Has* properties read Count and raise no change events of their own, so they are
            // notified once all four lists are refilled.
            NotifySections();
            var warns = result?.Warnings ?? new List<string>();
            HasWarnings = warns.Count > 0;
            // For example, warnings ["a", "b"] give "⚠ a · b".
            Warnings = HasWarnings ? "⚠ " + string.Join(" · ", warns) : "";
            // For example, 3 films and 2 songs give "5 résultats.".
            var total = Films.Count + Series.Count + Youtube.Count + Music.Count;
            Status = result == null
                ? "Recherche indisponible (agent injoignable)."
                : total == 0 ? "Aucun résultat." : $"{total} résultats.";
        }
        finally
        {
            // This runs even if the client call throws, so the search indicator is cleared; the
            // exception still reaches the command.
            IsSearching = false;
        }
    }

    private void Fill(ObservableCollection<MediaResultVm> col, IReadOnlyList<MediaItem>? items)
    {
        // The old tiles are copied before Clear so their bitmaps are disposed only after the tiles
        // have left the bound list.
        var old = col.ToList();
        col.Clear();
        foreach (var tile in old) tile.Poster?.Dispose();
        if (items == null) return;
        foreach (var it in items) col.Add(new MediaResultVm(_client, it, this));
    }

    private void NotifySections()
    {
        OnPropertyChanged(nameof(HasFilms));
        OnPropertyChanged(nameof(HasSeries));
        OnPropertyChanged(nameof(HasYoutube));
        OnPropertyChanged(nameof(HasMusic));
    }

    public void SetLaunchNote(string note) => LaunchNote = note;
}

/// Une vignette de résultat (film/série/vidéo), avec son affiche et son bouton « Lire sur l'Apple TV ».
public partial class MediaResultVm : ObservableObject
{
    private readonly BelberoClient _client;
    private readonly MediaViewModel _parent;
    private readonly MediaItem _item;

    public MediaResultVm(BelberoClient client, MediaItem item, MediaViewModel parent)
    {
        _client = client;
        _item = item;
        _parent = parent;
        Title = item.Title;
        Subtitle = item.Subtitle ?? "";
        ImageUrl = item.ImageUrl;
        // The returned task is discarded because LoadPosterAsync catches its own failures.
        if (HasImage) _ = LoadPosterAsync(ImageUrl!);
    }

    public string Title { get; }
    public string Subtitle { get; }
    public string? ImageUrl { get; }
    public bool HasImage => !string.IsNullOrWhiteSpace(ImageUrl);

    [ObservableProperty] private Bitmap? _poster;
    [ObservableProperty] private bool _launching;

    /// <summary>
    /// One shared client serves every tile, and each download has a 10-second limit.
    /// </summary>
    private static readonly HttpClient PosterHttp = new() { Timeout = TimeSpan.FromSeconds(10) };

    private async Task LoadPosterAsync(string url)
    {
        try
        {
            var bytes = await PosterHttp.GetByteArrayAsync(url);
            var bmp = new Bitmap(new MemoryStream(bytes));
            // The bitmap is decoded off the UI thread and only the property assignment is posted
            // to it.
            Dispatcher.UIThread.Post(() => Poster = bmp);
        }
        catch { /* pas d'affiche dispo */ }
    }

    /// <summary>
    /// Several tiles, or repeated clicks, may launch at once; the shared note shows whichever
    /// launch finishes last.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = true)]
    private async Task LaunchAsync()
    {
        Launching = true;
        _parent.SetLaunchNote($"Lancement de « {Title} » sur l'Apple TV…");
        try
        {
            var res = await _client.LaunchMediaAsync(new MediaLaunchRequest(_item.Kind, _item.Id, Title, null));
            // For example, Success true, Message "OK" and App "X" give "▶ OK (X)".
            _parent.SetLaunchNote(res == null
                ? "Échec du lancement (agent injoignable)."
                : (res.Success ? "▶ " : "✗ ") + res.Message + (res.App != null ? $" ({res.App})" : ""));
        }
        finally
        {
            Launching = false;
        }
    }
}
