using System.Globalization;
using Avalonia;
using Avalonia.Data.Converters;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;

namespace Belbero.App.ViewModels;

/// <summary>true → Accent, false → the muted Neutral colour (borders, fills and texts).</summary>
public sealed class BoolToAccentBrush : IValueConverter
{
    public static readonly BoolToAccentBrush Instance = new();
    private static readonly IBrush On = new SolidColorBrush(Color.Parse("#FF7A2E"));
    private static readonly IBrush Off = new SolidColorBrush(Color.Parse("#6A6480"));
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value is true ? On : Off;
    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}

/// <summary>true → fully opaque, false → dimmed.</summary>
public sealed class BoolToDimOpacity : IValueConverter
{
    public static readonly BoolToDimOpacity Instance = new();
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value is true ? 1.0 : 0.45;
    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}

public sealed class BoolToOnOff : IValueConverter
{
    public static readonly BoolToOnOff Instance = new();
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value is true ? "Allumé" : "Éteint";
    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}

/// <summary>Colour of the online dot: Good when online, Critical otherwise.</summary>
public sealed class BoolToStateColor : IValueConverter
{
    public static readonly BoolToStateColor Instance = new();
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => Color.Parse(value is true ? "#0ca30c" : "#d03b3b");
    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}

public sealed class BoolToOnlineLabel : IValueConverter
{
    public static readonly BoolToOnlineLabel Instance = new();
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value is true ? "En ligne" : "Hors ligne";
    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}

/// <summary>A number greater than zero → true (a list with items).</summary>
public sealed class PositiveToBool : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is IConvertible c && c.ToDouble(culture) > 0;
    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}

public sealed class NotNullToBool : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value is not null;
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
