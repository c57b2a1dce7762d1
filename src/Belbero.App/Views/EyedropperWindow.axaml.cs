/*
 * Picks a colour from a screenshot. PickAsync captures the screen, shows this window modally over
 * the capture, and returns the colour the user chose. Pointer moves map the window position onto
 * screenshot pixels and refresh a magnified crop and a hex readout. A press samples that pixel and
 * closes the window, while Escape closes it with no colour. _result carries the choice from the
 * handlers back to PickAsync once the dialog has closed.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Belbero.App.Services;

namespace Belbero.App.Views;

public partial class EyedropperWindow : Window
{
    private readonly Bitmap? _shot;
    /// <summary>
    /// Stays null unless a press samples a colour.
    /// </summary>
    private Color? _result;
    private const int CropSize = 30; // zone source capturée autour du curseur (comme la loupe)

    // Designer
    public EyedropperWindow() : this(null) { }

    public EyedropperWindow(Bitmap? shot)
    {
        InitializeComponent();
        _shot = shot;

        if (_shot != null)
        {
            Shot.Source = _shot;
            // With no interpolation, the enlarged 30×30 crop shows hard pixel blocks instead of a
            // blur.
            RenderOptions.SetBitmapInterpolationMode(LoupeImg, BitmapInterpolationMode.None);
        }

        PointerMoved += OnMove;
        PointerPressed += OnPress;
        KeyDown += (_, e) =>
        {
            if (e.Key == Key.Escape) { _result = null; Close(); }
        };
    }

    /// <summary>Capture l'écran puis ouvre la pipette ; renvoie la couleur choisie ou null.</summary>
    public static async Task<Color?> PickAsync(Window owner)
    {
        // The bitmap is disposed only after the dialog has closed and _result has been read.
        using var shot = await ScreenColorPicker.CaptureAsync();   // null si pas de capture
        if (shot == null) return null;                       // ← l'UI n'ouvre pas
        var w = new EyedropperWindow(shot);
        await w.ShowDialog(owner);
        return w._result;
    }

    private (int X, int Y) ToSource(Point p)
    {
        if (_shot == null) return (0, 0);
        var w = Root.Bounds.Width;
        var h = Root.Bounds.Height;
        if (w <= 0 || h <= 0) return (0, 0);
        // Scales proportionally, as if the shot were stretched over Root. For example, X 480 in a
        // 960-wide Root over a 1920-pixel shot gives 960. The clamp keeps a point on the right or
        // bottom edge inside the image.
        var sx = (int)(p.X / w * _shot.PixelSize.Width);
        var sy = (int)(p.Y / h * _shot.PixelSize.Height);
        return (Math.Clamp(sx, 0, _shot.PixelSize.Width - 1), Math.Clamp(sy, 0, _shot.PixelSize.Height - 1));
    }

    private void OnMove(object? s, PointerEventArgs e)
    {
        if (_shot == null) return;

        // Loupe zoom sur la zone source
        var p = e.GetPosition(Root);
        var (sx, sy) = ToSource(p);
        const int half = CropSize / 2;
        // Centres the crop on the cursor but keeps the 30-pixel square inside the shot. For
        // example, sx 5 gives 0, and sx 1910 on a width of 1920 gives 1890. Max(0, …) prevents a
        // negative upper bound when the shot is narrower than CropSize.
        var left = Math.Clamp(sx - half, 0, Math.Max(0, _shot.PixelSize.Width - CropSize));
        var top = Math.Clamp(sy - half, 0, Math.Max(0, _shot.PixelSize.Height - CropSize));
        try
        {
            LoupeImg.Source = new CroppedBitmap(_shot, new PixelRect(left, top, CropSize, CropSize));
        }
        catch { }

        // The loupe and the colour tag are offset from the cursor, with the tag 156 pixels lower
        // than the loupe.
        Canvas.SetLeft(Loupe, p.X + 24);
        Canvas.SetTop(Loupe, p.Y + 24);

        // Couleur sous le curseur -> tuile hex
        var color = ScreenColorPicker.Sample(_shot, sx, sy);
        Swatch.Background = new SolidColorBrush(color);
        // Only RGB is shown; alpha is left out.
        HexText.Text = $"#{color.R:X2}{color.G:X2}{color.B:X2}";
        Canvas.SetLeft(ColorTag, p.X + 24);
        Canvas.SetTop(ColorTag, p.Y + 180);
    }

    private void OnPress(object? s, PointerPressedEventArgs e)
    {
        // Without a screenshot, a click just closes the window and _result stays null.
        if (_shot == null) { Close(); return; }
        var (sx, sy) = ToSource(e.GetPosition(Root));
        _result = ScreenColorPicker.Sample(_shot, sx, sy);
        Close();
    }
}
