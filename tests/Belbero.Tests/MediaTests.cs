// The Médias section of the real MainView and MediaViewModel against the agent stand-in.
#pragma warning disable xUnit1051 // the client calls run with their default tokens, as the app makes them
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Belbero.App.ViewModels;
using Belbero.App.Views;
using CommunityToolkit.Mvvm.Input;

namespace Belbero.Tests;

/// <summary>
/// Unlike the other classes, these tests build MainViewModel and MainView by hand. This lets one
/// test point the client at an unreachable address.
/// </summary>
public sealed class MediaTests(AgentFixture agent) : IClassFixture<AgentFixture>
{
    (Window, MainView, MediaViewModel) Open(string url)
    {
        // The client is configured with the given URL and an empty second argument before the view
        // binds to the view model.
        var vm = new MainViewModel();
        vm.Client.Configure(url, "");
        var view = new MainView { DataContext = vm };
        var window = new Window { Width = 1200, Height = 900, Content = view };
        window.Show();
        // Checking the ChipMedia chip opens the Médias section. RunJobs lets the layout apply.
        view.FindControl<RadioButton>("ChipMedia")!.IsChecked = true;
        Dispatcher.UIThread.RunJobs();
        return (window, view, vm.Media);
    }

    /// <summary>Types the query and presses Enter in the view's query box, then waits for the search.</summary>
    static async Task Search(Window window, MainView view, MediaViewModel media, string query)
    {
        var box = view.FindControl<TextBox>("MediaQuery")!;
        // The box gets focus first, so the Enter key sent to the window reaches it and starts the
        // search.
        box.Focus();
        box.Text = query;
        window.KeyPress(Key.Enter, RawInputModifiers.None, PhysicalKey.Enter, null);
        // Waits for the search, then runs the dispatcher so the lists and status are updated.
        await media.SearchCommand.ExecutionTask!;
        Dispatcher.UIThread.RunJobs();
    }

    [AvaloniaFact]
    public async Task Search_fills_the_lists_with_posters_and_launch_sets_the_note()
    {
        var (window, view, media) = Open(agent.Url);
        await Search(window, view, media, "dune");

        // Two films, one YouTube item and one music item make the 4 results. No series are found,
        // so the series list is hidden.
        Assert.Equal("4 résultats.", media.Status);
        Assert.Equal(2, media.Films.Count);
        Assert.Single(media.Youtube);
        Assert.Single(media.Music);
        Assert.False(media.HasSeries);
        Assert.False(view.FindControl<ItemsControl>("MediaSeries")!.IsVisible);

        // The films list shows its cards through the view's own template, in a wrap panel.
        var films = view.FindControl<ItemsControl>("MediaFilms")!;
        // The films list lays out its cards in a wrap panel.
        Assert.IsType<WrapPanel>(films.ItemsPanelRoot);
        var card = films.GetLogicalDescendants().OfType<Border>().First(b => b.Classes.Contains("card"));
        Assert.Contains(card.GetLogicalDescendants().OfType<TextBlock>(), t => t.Text == "Dune");

        // Posters come from the stand-in's ImageUrl.
        for (var i = 0; i < 300 && media.Films.Any(f => f.Poster is null); i++)
        {
            // Posters load after the search. Polling up to 300 times at 100 ms waits at most 30 s.
            await Task.Delay(100);
            Dispatcher.UIThread.RunJobs();
        }
        Assert.All(media.Films, f => Assert.NotNull(f.Poster));

        // Each film card holds a single button, whose async command launches the film.
        var launch = card.GetLogicalDescendants().OfType<Button>().Single();
        await ((IAsyncRelayCommand)launch.Command!).ExecuteAsync(null);
        Assert.Equal("▶ « Dune » lancé sur l'Apple TV. (Canal+)", media.LaunchNote);
        Assert.Equal("Dune", (await agent.Client().GetAppleTvAsync())!.Title);
        window.Close();
    }

    [AvaloniaFact]
    public async Task No_match_empty_query_and_unreachable_agent()
    {
        var (window, view, media) = Open(agent.Url);
        await Search(window, view, media, "zzzz");
        Assert.Equal("Aucun résultat.", media.Status);

        // An empty query changes nothing.
        media.Status = "avant";
        // A blank query leaves Status at the value set just before, so the search returned without
        // changing anything.
        media.Query = " ";
        await media.SearchCommand.ExecuteAsync(null);
        Assert.Equal("avant", media.Status);
        window.Close();

        // Nothing listens on port 1 of the loopback address, so the search fails and sets the
        // unreachable status.
        var (w2, v2, unreachable) = Open("http://127.0.0.1:1");
        await Search(w2, v2, unreachable, "dune");
        Assert.Equal("Recherche indisponible (agent injoignable).", unreachable.Status);
        w2.Close();
    }
}
