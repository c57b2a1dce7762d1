/*
 * Builds the theme's dark palette and radio button templates in code. The constructor loads the
 * markup, then fills this `Styles` through `PopulateThemeStyles`. The nested `Palette` supplies
 * the factories: each `Build*` method returns a new immutable brush or template whenever it is
 * called. `RadioTemplate` is shared by the chip and environment button templates; they differ only
 * in the border's name and corner radius.
 */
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
        // The markup is loaded first; the resources and styles built next are added to this same
        // instance.
        AvaloniaXamlLoader.Load(this);
        // Passes null! as the service provider; no palette factory here reads its `sp` parameter.
        PopulateThemeStyles(null!, this);
    }

    /// <summary>The dark palette and the two radio button templates that the styles name.</summary>
    private static class Palette
    {
        /// <summary>
        /// The uint is packed ARGB with alpha in the top byte, so every 0xFF… value below is fully
        /// opaque.
        /// </summary>
        private static object Solid(uint argb) => new ImmutableSolidColorBrush(argb);

        /// <summary>
        /// Every factory takes an `IServiceProvider` only to match the shape of a resource factory;
        /// none of them uses it.
        /// </summary>
        public static object BuildPlane(IServiceProvider? sp) => Solid(0xFF0F0D14);
        public static object BuildSurface(IServiceProvider? sp) => Solid(0xFF16141C);
        public static object BuildSurface2(IServiceProvider? sp) => Solid(0xFF1E1B26);
        public static object BuildSurface3(IServiceProvider? sp) => Solid(0xFF252229);
        public static object BuildSurfaceHi(IServiceProvider? sp) => Solid(0xFF1A1730);
        public static object BuildEdge(IServiceProvider? sp) => Solid(0xFF2B2830);
        public static object BuildEdgeStrong(IServiceProvider? sp) => Solid(0xFF3D3946);
        /// <summary>
        /// `Grid` has the same colour as `Edge`, but it is a separate key so either can change
        /// alone.
        /// </summary>
        public static object BuildGrid(IServiceProvider? sp) => Solid(0xFF2B2830);
        public static object BuildInk(IServiceProvider? sp) => Solid(0xFFF2EFF7);
        public static object BuildInk2(IServiceProvider? sp) => Solid(0xFFC9C3D9);
        public static object BuildInk3(IServiceProvider? sp) => Solid(0xFF8D84B0);
        /// <summary>
        /// The converters repeat this value as a literal in `BoolToAccentBrush`, so changing it
        /// here does not change them.
        /// </summary>
        public static object BuildAccent(IServiceProvider? sp) => Solid(0xFFFF7A2E);
        public static object BuildAccentHi(IServiceProvider? sp) => Solid(0xFFFF9D63);
        public static object BuildAccentDim(IServiceProvider? sp) => Solid(0xFF3A2418);
        public static object BuildGood(IServiceProvider? sp) => Solid(0xFF0CA30C);
        public static object BuildWarning(IServiceProvider? sp) => Solid(0xFFFAB219);
        /// <summary>
        /// `Serious` reuses the `Accent` colour. `Good` and `Critical` match `BoolToStateColor`,
        /// and `Neutral` is `BoolToAccentBrush`'s false value, each written there separately.
        /// </summary>
        public static object BuildSerious(IServiceProvider? sp) => Solid(0xFFFF7A2E);
        public static object BuildCritical(IServiceProvider? sp) => Solid(0xFFD03B3B);
        public static object BuildNeutral(IServiceProvider? sp) => Solid(0xFF6A6480);

        /// <summary>
        /// Relative points run the gradient from the top-left to the bottom-right corner of
        /// whatever it paints, whatever that element's size. It goes from the Accent colour to the
        /// Critical colour.
        /// </summary>
        public static object BuildBrandGrad(IServiceProvider? sp) => new LinearGradientBrush
        {
            StartPoint = new RelativePoint(0, 0, RelativeUnit.Relative),
            EndPoint = new RelativePoint(1, 1, RelativeUnit.Relative),
            GradientStops = { new GradientStop(Color.Parse("#FF7A2E"), 0), new GradientStop(Color.Parse("#D03B3B"), 1) },
        };

        /// <summary>Chip: a rounded Border named chipRoot around the content.</summary>
        public static object BuildChipTemplate(IServiceProvider sp) => RadioTemplate("chipRoot", new CornerRadius(12));

        /// <summary>Environment button: a Border named envRoot around the content.</summary>
        public static object BuildEnvTemplate(IServiceProvider sp) => RadioTemplate("envRoot", new CornerRadius(8));

        /// <summary>
        /// Builds a fresh visual tree on every call, so each templated radio button gets its own
        /// `Border` and presenter.
        /// </summary>
        private static TemplateResult<Control> RadioTemplate(string name, CornerRadius radius)
        {
            // The scope lets styles and the templated control find the template's parts by name.
            var scope = new NameScope();
            // Padding, content, content template and foreground come from the templated control
            // through template bindings, and the content is centred both ways.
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
            // `BuildEdgeStrong` builds its own brush instance here rather than sharing the
            // resource's.
            root.SetValue(Border.BorderBrushProperty, BuildEdgeStrong(null), BindingPriority.Template);
            scope.Register(name, root);
            // `PART_ContentPresenter` is the part name a `ContentControl` template uses for its
            // presenter, so it is registered along with the root.
            scope.Register("PART_ContentPresenter", root.Child);
            // The result pairs the root with its name scope, so the lookups above resolve inside
            // this template.
            return new TemplateResult<Control>(root, scope);
        }
    }
}
