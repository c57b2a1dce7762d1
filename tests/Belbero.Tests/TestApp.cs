using Avalonia;
using Avalonia.Headless;

[assembly: AvaloniaTestApplication(typeof(Belbero.Tests.TestApp))]

namespace Belbero.Tests;

/// <summary>The app itself on the headless platform.</summary>
public static class TestApp
{
    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<Belbero.App.App>()
        .UseSkia().UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });
}
