// Plain stand-in for UIKit.UIApplication (iOS can't be built here): Main runs the app delegate's
// builder with a single-view lifetime in a phone-sized desktop window.
using Avalonia;
using Avalonia.Controls;
using Avalonia.iOS;
using Avalonia.Threading;

namespace UIKit;

public static class UIApplication
{
    /// <summary>Creates <paramref name="delegateType"/>, sets its app up with a single-view lifetime
    /// and shows the view in a window; returns when that window closes.</summary>
    public static void Main(string[] args, string? principalClassName, Type delegateType)
    {
        var appDelegate = (IAvaloniaAppDelegate)Activator.CreateInstance(delegateType)!;
        var lifetime = new SingleViewLifetime();
        appDelegate.CreateAppBuilder().SetupWithLifetime(lifetime);

        var window = new Window { Title = "Belbero", Width = 390, Height = 844, Content = lifetime.MainView };
        using var closed = new CancellationTokenSource();
        window.Closed += (_, _) => closed.Cancel();
        window.Show();
        Dispatcher.UIThread.MainLoop(closed.Token);
    }
}
