// Plain stand-in (iOS can't be built here): how UIApplication.Main reaches the builder of the
// AvaloniaAppDelegate<TApp> it creates.
namespace Avalonia.iOS;

internal interface IAvaloniaAppDelegate
{
    AppBuilder CreateAppBuilder();
}
