using System.Runtime.InteropServices;
using Avalonia;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;

namespace Belbero.App.Services;

/// <summary>The eyedropper's screen capture and pixel sampling.</summary>
public static class ScreenColorPicker
{
    /// <summary>A capture of the whole screen, or null where none can be taken.</summary>
    public static Task<Bitmap?> CaptureAsync() => Task.FromResult<Bitmap?>(null);

    /// <summary>The colour of the pixel (x, y) of the bitmap.</summary>
    public static Color Sample(Bitmap bitmap, int x, int y)
    {
        var px = new byte[4];
        var handle = GCHandle.Alloc(px, GCHandleType.Pinned);
        try { bitmap.CopyPixels(new PixelRect(x, y, 1, 1), handle.AddrOfPinnedObject(), px.Length, 4); }
        finally { handle.Free(); }
        return bitmap.Format == PixelFormat.Rgba8888
            ? Color.FromArgb(px[3], px[0], px[1], px[2])
            : Color.FromArgb(px[3], px[2], px[1], px[0]);
    }
}
