using System.Diagnostics;

namespace Belbero.App.Services;

/// <summary>What the app asks of the operating system.</summary>
public static class PlatformServices
{
    /// <summary>Hands the URL to the system's opener (browser); a failure is ignored.</summary>
    public static void OpenUrl(string url)
    {
        try
        {
            if (OperatingSystem.IsWindows()) Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            else Process.Start(OperatingSystem.IsMacOS() ? "open" : "xdg-open", url);
        }
        catch { /* pas d'ouvreur sur ce système */ }
    }
}
