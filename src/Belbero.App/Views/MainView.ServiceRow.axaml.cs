/*
 * Builds the visual tree for one service row as a bordered card holding a status dot, two lines of
 * text, a state label and a strip of action buttons. Each call creates a fresh tree, so rows share
 * no controls or state. The dot, the texts and the web button's visibility bind to properties of
 * the row's own data item. The buttons instead find the nearest ItemsControl ancestor, read its
 * DataContext as a MainViewModel and bind to that view model's commands. Each button passes the
 * row item itself as the command parameter, so one set of commands serves every row.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Media;
using Avalonia.VisualTree;
using Belbero.App.Services;
using Belbero.App.ViewModels;
using Belbero.Contracts;
using CompiledAvaloniaXaml;

namespace Belbero.App.Views;

public partial class MainView : UserControl
{
    #region Processus

    private partial class TemplateBuilders
    {
        /// <summary>
        /// The serviceProvider is handed to every ProvideValue call, so the static resources
        /// (Surface3, Edge, Ink) and the bindings are resolved in the caller's context. The grid
        /// has four columns: Auto, Star, Auto, Auto. Only column 1 stretches, so the text stack
        /// takes whatever width remains after the dot, the state label and the buttons. For
        /// example, a 500-wide row loses 2 to the border and 20 to the padding, leaving 478. The
        /// dot takes 9 plus a 10 margin, so with a 70-wide label and a 150-wide button strip,
        /// column 1 gets 249. The bottom margin of 6 spaces stacked rows apart.
        /// </summary>
        public static object BuildServiceRow(IServiceProvider serviceProvider) => new Border
        {
            [Border.BackgroundProperty] = new StaticResourceExtension("Surface3").ProvideValue(serviceProvider),
            [Border.BorderBrushProperty] = new StaticResourceExtension("Edge").ProvideValue(serviceProvider),
            BorderThickness = new Thickness(1d, 1d, 1d, 1d),
            CornerRadius = new CornerRadius(6d, 6d, 6d, 6d),
            Padding = new Thickness(10d, 8d, 10d, 8d),
            Margin = new Thickness(0d, 0d, 0d, 6d),
            Child = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition { Width = new GridLength(0d, GridUnitType.Auto) },
                    new ColumnDefinition { Width = new GridLength(1d, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0d, GridUnitType.Auto) },
                    new ColumnDefinition { Width = new GridLength(0d, GridUnitType.Auto) }
                },
                Children =
                {
                    new Ellipse
                    {
                        // Fill uses an INPC property accessor, so the dot's colour follows the
                        // item's state brush whenever the item raises PropertyChanged for it, and
                        // the row does not need to be rebuilt. The dot is a fixed 9×9 circle,
                        // centred vertically. Its right margin of 10 keeps it apart from the text
                        // stack in column 1. The state label in column 2 gets the same 10 right
                        // margin, which separates it from the buttons.
                        [!Shape.FillProperty] = new CompiledBindingExtension(new CompiledBindingPathBuilder().Property(XamlIlHelpers.ServiceStateBrushInfo(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor).Build()).ProvideValue(serviceProvider),
                        [Grid.ColumnProperty] = 0,
                        Width = 9d,
                        Height = 9d,
                        VerticalAlignment = VerticalAlignment.Center,
                        Margin = new Thickness(0d, 0d, 10d, 0d)
                    },
                    new StackPanel
                    {
                        [Grid.ColumnProperty] = 1,
                        VerticalAlignment = VerticalAlignment.Center,
                        Children =
                        {
                            new TextBlock
                            {
                                // Readable label line (Summary) bound to the row item. It keeps
                                // the Ink brush and fixed 12 size here, while the technical name
                                // below takes its look from the "sub" style class instead.
                                [!TextBlock.TextProperty] = new CompiledBindingExtension(new CompiledBindingPathBuilder().Property(XamlIlHelpers.ServiceSummaryInfo(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor).Build()).ProvideValue(serviceProvider),
                                [TextBlock.ForegroundProperty] = new StaticResourceExtension("Ink").ProvideValue(serviceProvider),
                                FontSize = 12d
                            },
                            new TextBlock
                            {
                                [!TextBlock.TextProperty] = new CompiledBindingExtension(new CompiledBindingPathBuilder().Property(XamlIlHelpers.ServiceNameInfo(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor).Build()).ProvideValue(serviceProvider),
                                Classes = { "sub" }
                            }
                        }
                    },
                    new TextBlock
                    {
                        [Grid.ColumnProperty] = 2,
                        [!TextBlock.TextProperty] = new CompiledBindingExtension(new CompiledBindingPathBuilder().Property(XamlIlHelpers.ServiceStateTextInfo(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor).Build()).ProvideValue(serviceProvider),
                        Classes = { "flabel" },
                        Margin = new Thickness(0d, 0d, 10d, 0d)
                    },
                    new StackPanel
                    {
                        [Grid.ColumnProperty] = 3,
                        Orientation = Orientation.Horizontal,
                        Spacing = 4d,
                        Children =
                        {
                            new Button
                            {
                                // Only this web button has its visibility bound, through the
                                // has-web property of the row item. The other four buttons always
                                // show in this template. Each Command binding climbs to the first
                                // ItemsControl ancestor (index 0) and reads its DataContext, which
                                // must be a MainViewModel for the command property to be found.
                                // The empty CompiledBindingExtension on CommandParameter binds to
                                // the row's own DataContext, so the command receives the exact
                                // service item being displayed. The buttons sit in a horizontal
                                // panel spaced 4 apart, and all use the "icon" class with size 11.
                                Content = "🌐",
                                Classes = { "icon" },
                                FontSize = 11d,
                                [ToolTip.TipProperty] = "Ouvrir l'interface web",
                                [!Visual.IsVisibleProperty] = new CompiledBindingExtension(new CompiledBindingPathBuilder().Property(XamlIlHelpers.ServiceHasWebInfo(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor).Build()).ProvideValue(serviceProvider),
                                [!Button.CommandProperty] = new CompiledBindingExtension(new CompiledBindingPathBuilder().Ancestor(typeof(ItemsControl), 0).Property(StyledElement.DataContextProperty, PropertyInfoAccessorFactory.CreateAvaloniaPropertyAccessor).TypeCast<MainViewModel>().Property(XamlIlHelpers.OpenWebCommandInfo(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor).Build()).ProvideValue(serviceProvider),
                                [!Button.CommandParameterProperty] = new CompiledBindingExtension().ProvideValue(serviceProvider)
                            },
                            new Button
                            {
                                Content = "Détails",
                                Classes = { "icon" },
                                FontSize = 11d,
                                [ToolTip.TipProperty] = "Vue expert",
                                [!Button.CommandProperty] = new CompiledBindingExtension(new CompiledBindingPathBuilder().Ancestor(typeof(ItemsControl), 0).Property(StyledElement.DataContextProperty, PropertyInfoAccessorFactory.CreateAvaloniaPropertyAccessor).TypeCast<MainViewModel>().Property(XamlIlHelpers.OpenDetailsCommandInfo(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor).Build()).ProvideValue(serviceProvider),
                                [!Button.CommandParameterProperty] = new CompiledBindingExtension().ProvideValue(serviceProvider)
                            },
                            new Button
                            {
                                Content = "▶",
                                Classes = { "icon" },
                                FontSize = 11d,
                                [ToolTip.TipProperty] = "Démarrer",
                                [!Button.CommandProperty] = new CompiledBindingExtension(new CompiledBindingPathBuilder().Ancestor(typeof(ItemsControl), 0).Property(StyledElement.DataContextProperty, PropertyInfoAccessorFactory.CreateAvaloniaPropertyAccessor).TypeCast<MainViewModel>().Property(XamlIlHelpers.StartCommandInfo(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor).Build()).ProvideValue(serviceProvider),
                                [!Button.CommandParameterProperty] = new CompiledBindingExtension().ProvideValue(serviceProvider)
                            },
                            new Button
                            {
                                Content = "■",
                                Classes = { "icon" },
                                FontSize = 11d,
                                [ToolTip.TipProperty] = "Arrêter",
                                [!Button.CommandProperty] = new CompiledBindingExtension(new CompiledBindingPathBuilder().Ancestor(typeof(ItemsControl), 0).Property(StyledElement.DataContextProperty, PropertyInfoAccessorFactory.CreateAvaloniaPropertyAccessor).TypeCast<MainViewModel>().Property(XamlIlHelpers.StopCommandInfo(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor).Build()).ProvideValue(serviceProvider),
                                [!Button.CommandParameterProperty] = new CompiledBindingExtension().ProvideValue(serviceProvider)
                            },
                            new Button
                            {
                                Content = "↻",
                                Classes = { "icon" },
                                FontSize = 11d,
                                [ToolTip.TipProperty] = "Redémarrer",
                                [!Button.CommandProperty] = new CompiledBindingExtension(new CompiledBindingPathBuilder().Ancestor(typeof(ItemsControl), 0).Property(StyledElement.DataContextProperty, PropertyInfoAccessorFactory.CreateAvaloniaPropertyAccessor).TypeCast<MainViewModel>().Property(XamlIlHelpers.RestartCommandInfo(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor).Build()).ProvideValue(serviceProvider),
                                [!Button.CommandParameterProperty] = new CompiledBindingExtension().ProvideValue(serviceProvider)
                            }
                        }
                    }
                }
            }
        };
    }

    #endregion
}
