/*
 * Starts the Avalonia app `App` with platform detection, the Inter font and the desktop lifetime.
 */
using Avalonia;

namespace Belbero.App;

internal static class Program
{
    [STAThread]
    public static void Main(string[] args) => AppBuilder.Configure<App>()
        .UsePlatformDetect()
        .WithInterFont()
        .StartWithClassicDesktopLifetime(args);
}
