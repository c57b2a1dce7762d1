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
    public static Task<Bitmap?> CaptureAsync() => Task.Run(Capture);

    /// <summary>
    /// The X11 root window through libX11: null with no display (or no libX11). Its ZPixmap image
    /// of a 24/32-bit screen holds one B, G, R, unused byte per pixel; the unused byte is made opaque.
    /// </summary>
    private static Bitmap? Capture()
    {
        IntPtr display;
        try { display = XOpenDisplay(IntPtr.Zero); }
        catch (DllNotFoundException) { return null; }
        if (display == IntPtr.Zero) return null;
        try
        {
            var root = XDefaultRootWindow(display);
            XGetWindowAttributes(display, root, out var attr);
            var image = XGetImage(display, root, 0, 0, (uint)attr.Width, (uint)attr.Height, ~0UL, ZPixmap);
            if (image == IntPtr.Zero) return null;
            try
            {
                var img = Marshal.PtrToStructure<XImage>(image);
                var px = new byte[img.BytesPerLine * img.Height];
                Marshal.Copy(img.Data, px, 0, px.Length);
                for (var i = 3; i < px.Length; i += 4) px[i] = 255;
                var handle = GCHandle.Alloc(px, GCHandleType.Pinned);
                try
                {
                    return new Bitmap(PixelFormat.Bgra8888, AlphaFormat.Opaque, handle.AddrOfPinnedObject(),
                        new PixelSize(img.Width, img.Height), new Vector(96, 96), img.BytesPerLine);
                }
                finally { handle.Free(); }
            }
            finally { XDestroyImage(image); }
        }
        finally { XCloseDisplay(display); }
    }

    private const int ZPixmap = 2;
    private const string LibX11 = "libX11.so.6";

    /// <summary>The head of Xlib's XWindowAttributes (x, y, width, height …); Size covers the whole struct.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 256)]
    private struct XWindowAttributes { public int X, Y, Width, Height; }

    /// <summary>The head of Xlib's XImage, up to bits_per_pixel.</summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct XImage
    {
        public int Width, Height, XOffset, Format;
        public IntPtr Data;
        public int ByteOrder, BitmapUnit, BitmapBitOrder, BitmapPad, Depth, BytesPerLine, BitsPerPixel;
    }

    [DllImport(LibX11)] private static extern IntPtr XOpenDisplay(IntPtr name);
    [DllImport(LibX11)] private static extern IntPtr XDefaultRootWindow(IntPtr display);
    [DllImport(LibX11)] private static extern int XGetWindowAttributes(IntPtr display, IntPtr window, out XWindowAttributes attributes);
    [DllImport(LibX11)] private static extern IntPtr XGetImage(IntPtr display, IntPtr drawable, int x, int y, uint width, uint height, ulong planeMask, int format);
    [DllImport(LibX11)] private static extern int XDestroyImage(IntPtr image);
    [DllImport(LibX11)] private static extern int XCloseDisplay(IntPtr display);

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
