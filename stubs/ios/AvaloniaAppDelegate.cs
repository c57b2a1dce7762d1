// Plain stand-in for Avalonia.iOS's AvaloniaAppDelegate<TApp> (iOS can't be built here): only the
// member Belbero.iOS.cs overrides, and the builder UIApplication.Main runs.
namespace Avalonia.iOS;

/// <summary>The app delegate base: the host builds <typeparamref name="TApp"/> through <see cref="CustomizeAppBuilder"/>.</summary>
public class AvaloniaAppDelegate<TApp> : IAvaloniaAppDelegate where TApp : Application, new()
{
    /// <summary>Lets the app add to the builder; the base returns it as it is.</summary>
    protected virtual AppBuilder CustomizeAppBuilder(AppBuilder builder) => builder;

    // The desktop platform takes the place of UseiOS().
    AppBuilder IAvaloniaAppDelegate.CreateAppBuilder() => CustomizeAppBuilder(AppBuilder.Configure<TApp>().UsePlatformDetect());
}
