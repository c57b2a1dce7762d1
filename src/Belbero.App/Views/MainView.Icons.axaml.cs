/*
 * Supplies the main view's icon shapes, each static method parsing one fixed SVG-style path string
 * with StreamGeometry.Parse; as the methods are expression-bodied, each call parses again and
 * returns a new Geometry.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Belbero.App.ViewModels;

namespace Belbero.App.Views;

public partial class MainView : UserControl
{
    /// <summary>
    /// Large-arc flag 1 sweeps the long way between the end points, leaving a gap at the top for
    /// the vertical stroke.
    /// </summary>
    private static Geometry BuildPowerIconGeometry() =>
        StreamGeometry.Parse("M12 3 L12 11 M6.4 6.4 A7 7 0 1 0 17.6 6.4");

    private static Geometry BuildVolumeIconGeometry() =>
        StreamGeometry.Parse("M3 9 H6 L10 5.5 V18.5 L6 15 H3 Z");

    private static Geometry BuildCloseIconGeometry() =>
        StreamGeometry.Parse("M14 9 L20 15 M20 9 L14 15");

    private static Geometry BuildPlayPauseIconGeometry() =>
        StreamGeometry.Parse("M5 5 L11 9.5 L5 14 Z M13.5 5 H15.5 V14 H13.5 Z M17.5 5 H19.5 V14 H17.5 Z");

    private static Geometry BuildTvIconGeometry() =>
        StreamGeometry.Parse("M3.5 5.5 H20.5 V15.5 H3.5 Z M9 18.5 H15");

    private static Geometry BuildChevronLeftIconGeometry() =>
        StreamGeometry.Parse("M14 6 L9 12 L14 18");

    /// <summary>
    /// Ending the arc 0.01 past its start gives a near-full circle, since an arc ending at its own
    /// start draws nothing; the sun icon uses the same offset.
    /// </summary>
    private static Geometry BuildSearchIconGeometry() =>
        StreamGeometry.Parse("M10.5 4.5 A5.5 5.5 0 1 0 10.51 4.5 M14.5 14.5 L19.5 19.5");

    private static Geometry BuildSunIconGeometry() =>
        StreamGeometry.Parse("M12 9.5 A2.5 2.5 0 1 0 12.01 9.5 M12 4 V6 M12 18 V20 M4 12 H6 M18 12 H20 M6.3 6.3 L7.7 7.7 M16.3 16.3 L17.7 17.7 M17.7 6.3 L16.3 7.7 M7.7 16.3 L6.3 17.7");

    private static Geometry BuildArrowRightIconGeometry() =>
        StreamGeometry.Parse("M8 6 L8 18 M8 12 H18 M15 9 L18 12 L15 15");
}
