using System.Runtime.InteropServices;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using Avalonia.Platform;
using Belbero.Controls;

namespace Belbero.Tests;

public class EnergyChartTests
{
    // A 110×86 chart on black: room for 10 bars of 8 px every 11 px, bars and grid in the band y 3..83.
    // The added values come once a first frame is drawn.
    static int[,] Render(long[] values, long[]? added = null)
    {
        var chart = new EnergyChart();
        foreach (var v in values) chart.Values.Add(v);
        var window = new Window { Width = 110, Height = 86, Background = Brushes.Black, Content = chart };
        window.Show();
        if (added != null)
        {
            window.CaptureRenderedFrame()!.Dispose();
            foreach (var v in added) chart.Values.Add(v);
        }
        using var fb = window.CaptureRenderedFrame()!.Lock();
        int r = fb.Format == PixelFormat.Bgra8888 ? 2 : 0; // Skia's frame is Rgba8888 or Bgra8888
        var bytes = new byte[fb.RowBytes * fb.Size.Height];
        Marshal.Copy(fb.Address, bytes, 0, bytes.Length);
        window.Close();
        var px = new int[fb.Size.Width, fb.Size.Height]; // 0xRRGGBB
        for (int y = 0; y < fb.Size.Height; y++)
            for (int x = 0; x < fb.Size.Width; x++)
            {
                int i = y * fb.RowBytes + x * 4;
                px[x, y] = bytes[i + r] << 16 | bytes[i + 1] << 8 | bytes[i + 2 - r];
            }
        return px;
    }

    static bool Ember(int rgb) => rgb >> 16 > 0x80 && (rgb & 0xFF) < 0x40;

    static IEnumerable<int> Xs(int[,] px) => Enumerable.Range(0, px.GetLength(0));
    static IEnumerable<int> Ys(int[,] px) => Enumerable.Range(0, px.GetLength(1));

    [AvaloniaFact]
    public void Bars_are_right_aligned_newest_last_and_scaled_to_the_largest()
    {
        var px = Render([2, 4, 8]);

        // The three bars take the last three of the ten places (x 77, 88, 99), oldest on the left.
        int[] columns = [.. Enumerable.Range(77, 8), .. Enumerable.Range(88, 8), .. Enumerable.Range(99, 8)];
        Assert.Equal(columns, Xs(px).Where(x => Ys(px).Any(y => Ember(px[x, y]))));
        // The largest value fills the 80 px band; the others are scaled against it.
        Assert.Equal([20, 40, 80], new[] { 81, 92, 103 }.Select(x => Ys(px).Count(y => Ember(px[x, y]))));
        // Values added while the chart is on screen are drawn at once.
        Assert.Equal(px, Render([2], [4, 8]));
    }

    [AvaloniaFact]
    public void With_no_values_only_the_grid_is_drawn()
    {
        var px = Render([]);

        // Five full-width lines from y 3 to 83, each straddling two pixel rows; nothing else.
        var lit = Ys(px).Where(y => Xs(px).Any(x => px[x, y] != 0)).ToArray();
        Assert.Equal([2, 3, 22, 23, 42, 43, 62, 63, 82, 83], lit);
        Assert.All(lit, y => Assert.All(Xs(px), x => Assert.Equal(px[0, lit[0]], px[x, y])));
    }
}
