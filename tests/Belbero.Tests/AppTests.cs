using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using Avalonia.iOS;
using Avalonia.Media;
using Avalonia.Threading;
using Belbero.App.ViewModels;
using Belbero.App.Views;

namespace Belbero.Tests;

public class AppTests
{
    [AvaloniaFact]
    public void Desktop_start_shows_MainView_in_the_themed_window()
    {
        // App takes its desktop branch as Program's classic lifetime gives it; the headless
        // session's own App (Application.Current) holds the loaded theme.
        var lifetime = new ClassicDesktopStyleApplicationLifetime();
        new Belbero.App.App { ApplicationLifetime = lifetime }.OnFrameworkInitializationCompleted();
        var window = Assert.IsType<MainWindow>(lifetime.MainWindow);
        window.Show();
        Dispatcher.UIThread.RunJobs();

        Assert.Equal("Belbero", window.Title);
        Assert.NotNull(window.Icon);
        var view = Assert.IsType<MainView>(window.Content);
        Assert.IsType<MainViewModel>(view.DataContext);
        // The theme's keys resolve, and MainView's background is the theme's Surface.
        Assert.Equal(Color.Parse("#16141C"), Assert.IsAssignableFrom<ISolidColorBrush>(view.Background).Color);
        Assert.IsAssignableFrom<IBrush>(window.Background);
        Assert.True(view.TryFindResource("IcoTv", out var ico) && ico is Geometry);
        window.Close();
    }

    [AvaloniaFact]
    public void Single_view_start_gives_MainView_the_shared_view_model()
    {
        // App takes its single-view branch as the iOS head's host (stubs/ios) gives it.
        var lifetime = new SingleViewLifetime();
        new Belbero.App.App { ApplicationLifetime = lifetime }.OnFrameworkInitializationCompleted();
        var view = Assert.IsType<MainView>(lifetime.MainView);
        Assert.IsType<MainViewModel>(view.DataContext);
    }

    [AvaloniaFact]
    public void MainView_takes_narrow_class_under_640_and_drops_it_above()
    {
        var window = new Window { Width = 500, Height = 600, Content = new MainView { DataContext = new MainViewModel() } };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        var view = (MainView)window.Content!;
        Assert.Contains("narrow", view.Classes);

        window.Width = 1000;
        Dispatcher.UIThread.RunJobs();
        Assert.DoesNotContain("narrow", view.Classes);
        window.Close();
    }
}
