using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;

/// <summary>
/// The styles of /Styles/Theme.axaml: the markup is empty and the constructor builds every
/// resource and style through PopulateThemeStyles.
/// </summary>
public partial class ThemeStyles : Styles
{
    public ThemeStyles()
    {
        AvaloniaXamlLoader.Load(this);
        PopulateThemeStyles(null!, this);
    }

    /// <summary>The dark palette and the two radio button templates that the styles name.</summary>
    private static class XamlClosure_1
    {
        private static object Solid(uint argb) => new ImmutableSolidColorBrush(argb);

        public static object Build_1(IServiceProvider? sp) => Solid(0xFF0F0D14);  // Plane
        public static object Build_2(IServiceProvider? sp) => Solid(0xFF16141C);  // Surface
        public static object Build_3(IServiceProvider? sp) => Solid(0xFF1E1B26);  // Surface2
        public static object Build_4(IServiceProvider? sp) => Solid(0xFF252229);  // Surface3
        public static object Build_5(IServiceProvider? sp) => Solid(0xFF1A1730);  // SurfaceHi
        public static object Build_6(IServiceProvider? sp) => Solid(0xFF2B2830);  // Edge
        public static object Build_7(IServiceProvider? sp) => Solid(0xFF3D3946);  // EdgeStrong
        public static object Build_8(IServiceProvider? sp) => Solid(0xFF2B2830);  // Grid
        public static object Build_9(IServiceProvider? sp) => Solid(0xFFF2EFF7);  // Ink
        public static object Build_10(IServiceProvider? sp) => Solid(0xFFC9C3D9); // Ink2
        public static object Build_11(IServiceProvider? sp) => Solid(0xFF8D84B0); // Ink3
        public static object Build_12(IServiceProvider? sp) => Solid(0xFFFF7A2E); // Accent
        public static object Build_13(IServiceProvider? sp) => Solid(0xFFFF9D63); // AccentHi
        public static object Build_14(IServiceProvider? sp) => Solid(0xFF3A2418); // AccentDim
        public static object Build_15(IServiceProvider? sp) => Solid(0xFF0CA30C); // Good
        public static object Build_16(IServiceProvider? sp) => Solid(0xFFFAB219); // Warning
        public static object Build_17(IServiceProvider? sp) => Solid(0xFFFF7A2E); // Serious
        public static object Build_18(IServiceProvider? sp) => Solid(0xFFD03B3B); // Critical
        public static object Build_19(IServiceProvider? sp) => Solid(0xFF6A6480); // Neutral

        public static object Build_20(IServiceProvider? sp) => new LinearGradientBrush // BrandGrad
        {
            StartPoint = new RelativePoint(0, 0, RelativeUnit.Relative),
            EndPoint = new RelativePoint(1, 1, RelativeUnit.Relative),
            GradientStops = { new GradientStop(Color.Parse("#FF7A2E"), 0), new GradientStop(Color.Parse("#D03B3B"), 1) },
        };

        /// <summary>Chip: a rounded Border named chipRoot around the content.</summary>
        public static object Build_21(IServiceProvider sp) => RadioTemplate("chipRoot", new CornerRadius(12));

        /// <summary>Environment button: a Border named envRoot around the content.</summary>
        public static object Build_22(IServiceProvider sp) => RadioTemplate("envRoot", new CornerRadius(8));

        private static TemplateResult<Control> RadioTemplate(string name, CornerRadius radius)
        {
            var scope = new NameScope();
            var root = new Border
            {
                Name = name,
                CornerRadius = radius,
                BorderThickness = new Thickness(1),
                [!Decorator.PaddingProperty] = new TemplateBinding(TemplatedControl.PaddingProperty),
                Child = new ContentPresenter
                {
                    Name = "PART_ContentPresenter",
                    [!ContentPresenter.ContentProperty] = new TemplateBinding(ContentControl.ContentProperty),
                    [!ContentPresenter.ContentTemplateProperty] = new TemplateBinding(ContentControl.ContentTemplateProperty),
                    [!ContentPresenter.ForegroundProperty] = new TemplateBinding(TemplatedControl.ForegroundProperty),
                    HorizontalContentAlignment = Avalonia.Layout.HorizontalAlignment.Center,
                    VerticalContentAlignment = Avalonia.Layout.VerticalAlignment.Center,
                },
            };
            // Template priority, so the :pointerover and :checked styles on the named border win.
            root.SetValue(Border.BackgroundProperty, Brushes.Transparent, BindingPriority.Template);
            root.SetValue(Border.BorderBrushProperty, Solid(0xFF3D3946), BindingPriority.Template);
            scope.Register(name, root);
            scope.Register("PART_ContentPresenter", root.Child);
            return new TemplateResult<Control>(root, scope);
        }
    }
}
