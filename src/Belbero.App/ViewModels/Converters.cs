using System.Globalization;
using Avalonia;
using Avalonia.Data.Converters;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;

namespace Belbero.App.ViewModels;

/// <summary>A bool → one of two values: the one for true, or the one for anything else.</summary>
public abstract class BoolConverter(object whenTrue, object whenFalse) : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value is true ? whenTrue : whenFalse;
    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}

/// <summary>true → Accent, false → the muted Neutral colour (borders, fills and texts).</summary>
public sealed class BoolToAccentBrush() : BoolConverter(new SolidColorBrush(Color.Parse("#FF7A2E")), new SolidColorBrush(Color.Parse("#6A6480")))
{
    public static readonly BoolToAccentBrush Instance = new();
}

/// <summary>true → fully opaque, false → dimmed.</summary>
public sealed class BoolToDimOpacity() : BoolConverter(1.0, 0.45)
{
    public static readonly BoolToDimOpacity Instance = new();
}

public sealed class BoolToOnOff() : BoolConverter("Allumé", "Éteint")
{
    public static readonly BoolToOnOff Instance = new();
}

/// <summary>Colour of the online dot: Good when online, Critical otherwise.</summary>
public sealed class BoolToStateColor() : BoolConverter(Color.Parse("#0ca30c"), Color.Parse("#d03b3b"))
{
    public static readonly BoolToStateColor Instance = new();
}

public sealed class BoolToOnlineLabel() : BoolConverter("En ligne", "Hors ligne")
{
    public static readonly BoolToOnlineLabel Instance = new();
}

/// <summary>A number greater than zero → true (a list with items).</summary>
public sealed class PositiveToBool : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is IConvertible c && c.ToDouble(culture) > 0;
    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}

/// <summary>
/// A device's picture key → its image, Assets/Devices/{key}.png; a key with no picture shows the
/// blank placeholder.
/// </summary>
public sealed class DeviceImageConverter : IValueConverter
{
    public static readonly DeviceImageConverter Instance = new();
    private readonly Dictionary<string, Bitmap> _cache = new();

    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        var key = (value as string ?? "").Trim().ToLowerInvariant();
        if (_cache.TryGetValue(key, out var bmp)) return bmp;
        var uri = new Uri($"avares://Belbero.App/Assets/Devices/{key}.png");
        if (key.Length == 0 || !AssetLoader.Exists(uri)) uri = new Uri("avares://Belbero.App/Assets/Devices/placeholder.png");
        using var stream = AssetLoader.Open(uri);
        return _cache[key] = new Bitmap(stream);
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}
