using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.VisualTree;
using Belbero.App.Services;
using Belbero.App.ViewModels;
using Belbero.Contracts;

namespace Belbero.App.Views;

public partial class MainView : UserControl
{
    #region Processus

    /// <summary>
    /// Holds the factory that creates the service row template used inside this view.
    /// </summary>
    private partial class TemplateBuilders
    {
        /// <summary>
        /// Builds one service row as a bordered card holding a four-column grid: dot, text stack,
        /// label, button strip. Columns 0, 2 and 3 size to content, and column 1 is Star, so the
        /// name and detail text get whatever width is left. On a narrow row that text is squeezed
        /// first, while the label and buttons keep their full size. The Surface3, Edge and Ink
        /// static resources are looked up once through serviceProvider when the row is built, so
        /// later changes to those resources do not reach rows that already exist. The 6 bottom
        /// margin is the only spacing between stacked rows.
        /// </summary>
        public static object BuildServiceRow(System.IServiceProvider serviceProvider) => new Avalonia.Controls.Border
        {
            [Avalonia.Controls.Border.BackgroundProperty] = new Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension((object)"Surface3").ProvideValue(serviceProvider),
            [Avalonia.Controls.Border.BorderBrushProperty] = new Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension((object)"Edge").ProvideValue(serviceProvider),
            BorderThickness = new Avalonia.Thickness(1d, 1d, 1d, 1d),
            CornerRadius = new Avalonia.CornerRadius(6d, 6d, 6d, 6d),
            Padding = new Avalonia.Thickness(10d, 8d, 10d, 8d),
            Margin = new Avalonia.Thickness(0d, 0d, 0d, 6d),
            Child = new Avalonia.Controls.Grid
            {
                ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition { Width = new Avalonia.Controls.GridLength(0d, Avalonia.Controls.GridUnitType.Auto) },
                    new ColumnDefinition { Width = new Avalonia.Controls.GridLength(1d, Avalonia.Controls.GridUnitType.Star) },
                    new ColumnDefinition { Width = new Avalonia.Controls.GridLength(0d, Avalonia.Controls.GridUnitType.Auto) },
                    new ColumnDefinition { Width = new Avalonia.Controls.GridLength(0d, Avalonia.Controls.GridUnitType.Auto) }
                },
                Children =
                {
                    new Avalonia.Controls.Shapes.Ellipse
                    {
                        // The fill is bound to a property of the row's DataContext through a
                        // change-notifying accessor, so the dot recolours only if the item raises
                        // PropertyChanged for that property. The 10 right margin is the only gap
                        // between the 9×9 dot and the text column.
                        [!Avalonia.Controls.Shapes.Shape.FillProperty] = new Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new Avalonia.Data.CompiledBindingPathBuilder().Property(CompiledAvaloniaXaml.XamlIlHelpers.ServiceStateBrushInfo(), new System.Func<System.WeakReference<object>, Avalonia.Data.Core.IPropertyInfo, Avalonia.Data.Core.Plugins.IPropertyAccessor>(Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)).Build()).ProvideValue(serviceProvider),
                        [Avalonia.Controls.Grid.ColumnProperty] = 0,
                        Width = 9d,
                        Height = 9d,
                        VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                        Margin = new Avalonia.Thickness(0d, 0d, 10d, 0d)
                    },
                    new Avalonia.Controls.StackPanel
                    {
                        [Avalonia.Controls.Grid.ColumnProperty] = 1,
                        VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                        Children =
                        {
                            new Avalonia.Controls.TextBlock
                            {
                                // Readable label line (Summary) bound to the row item. It keeps
                                // the Ink brush and fixed 12 size here, while the technical name
                                // below takes its look from the "sub" style class instead.
                                [!Avalonia.Controls.TextBlock.TextProperty] = new Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new Avalonia.Data.CompiledBindingPathBuilder().Property(CompiledAvaloniaXaml.XamlIlHelpers.ServiceSummaryInfo(), new System.Func<System.WeakReference<object>, Avalonia.Data.Core.IPropertyInfo, Avalonia.Data.Core.Plugins.IPropertyAccessor>(Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)).Build()).ProvideValue(serviceProvider),
                                [Avalonia.Controls.TextBlock.ForegroundProperty] = new Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension((object)"Ink").ProvideValue(serviceProvider),
                                FontSize = 12d
                            },
                            new Avalonia.Controls.TextBlock
                            {
                                [!Avalonia.Controls.TextBlock.TextProperty] = new Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new Avalonia.Data.CompiledBindingPathBuilder().Property(CompiledAvaloniaXaml.XamlIlHelpers.ServiceNameInfo(), new System.Func<System.WeakReference<object>, Avalonia.Data.Core.IPropertyInfo, Avalonia.Data.Core.Plugins.IPropertyAccessor>(Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)).Build()).ProvideValue(serviceProvider),
                                Classes = { "sub" }
                            }
                        }
                    },
                    new Avalonia.Controls.TextBlock
                    {
                        [Avalonia.Controls.Grid.ColumnProperty] = 2,
                        [!Avalonia.Controls.TextBlock.TextProperty] = new Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new Avalonia.Data.CompiledBindingPathBuilder().Property(CompiledAvaloniaXaml.XamlIlHelpers.ServiceStateTextInfo(), new System.Func<System.WeakReference<object>, Avalonia.Data.Core.IPropertyInfo, Avalonia.Data.Core.Plugins.IPropertyAccessor>(Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)).Build()).ProvideValue(serviceProvider),
                        Classes = { "flabel" },
                        Margin = new Avalonia.Thickness(0d, 0d, 10d, 0d)
                    },
                    new Avalonia.Controls.StackPanel
                    {
                        [Avalonia.Controls.Grid.ColumnProperty] = 3,
                        Orientation = Avalonia.Layout.Orientation.Horizontal,
                        Spacing = 4d,
                        Children =
                        {
                            new Avalonia.Controls.Button
                            {
                                // Each button's Command comes from the DataContext of the nearest
                                // ItemsControl ancestor, cast to MainViewModel, not from the row's
                                // own item. The row must therefore sit inside an ItemsControl
                                // whose DataContext is a MainViewModel, or these buttons get no
                                // command. Level 0 picks the closest ItemsControl, so wrapping the
                                // row in another ItemsControl would redirect every command to that
                                // one's DataContext. The empty-path CommandParameter passes the
                                // row's own DataContext, so each shared command receives the item
                                // the row was built for. The web button alone binds IsVisible to a
                                // property of the item, so it can disappear per row while the
                                // other four always show.
                                Content = "🌐",
                                Classes = { "icon" },
                                FontSize = 11d,
                                [Avalonia.Controls.ToolTip.TipProperty] = "Ouvrir l'interface web",
                                [!Avalonia.Visual.IsVisibleProperty] = new Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new Avalonia.Data.CompiledBindingPathBuilder().Property(CompiledAvaloniaXaml.XamlIlHelpers.ServiceHasWebInfo(), new System.Func<System.WeakReference<object>, Avalonia.Data.Core.IPropertyInfo, Avalonia.Data.Core.Plugins.IPropertyAccessor>(Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)).Build()).ProvideValue(serviceProvider),
                                [!Avalonia.Controls.Button.CommandProperty] = new Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new Avalonia.Data.CompiledBindingPathBuilder().Ancestor(typeof(Avalonia.Controls.ItemsControl), 0).Property((Avalonia.Data.Core.IPropertyInfo)Avalonia.StyledElement.DataContextProperty, new System.Func<System.WeakReference<object>, Avalonia.Data.Core.IPropertyInfo, Avalonia.Data.Core.Plugins.IPropertyAccessor>(Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateAvaloniaPropertyAccessor)).TypeCast<Belbero.App.ViewModels.MainViewModel>().Property(CompiledAvaloniaXaml.XamlIlHelpers.OpenWebCommandInfo(), new System.Func<System.WeakReference<object>, Avalonia.Data.Core.IPropertyInfo, Avalonia.Data.Core.Plugins.IPropertyAccessor>(Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)).Build()).ProvideValue(serviceProvider),
                                [!Avalonia.Controls.Button.CommandParameterProperty] = new Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension().ProvideValue(serviceProvider)
                            },
                            new Avalonia.Controls.Button
                            {
                                Content = "Détails",
                                Classes = { "icon" },
                                FontSize = 11d,
                                [Avalonia.Controls.ToolTip.TipProperty] = "Vue expert",
                                [!Avalonia.Controls.Button.CommandProperty] = new Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new Avalonia.Data.CompiledBindingPathBuilder().Ancestor(typeof(Avalonia.Controls.ItemsControl), 0).Property((Avalonia.Data.Core.IPropertyInfo)Avalonia.StyledElement.DataContextProperty, new System.Func<System.WeakReference<object>, Avalonia.Data.Core.IPropertyInfo, Avalonia.Data.Core.Plugins.IPropertyAccessor>(Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateAvaloniaPropertyAccessor)).TypeCast<Belbero.App.ViewModels.MainViewModel>().Property(CompiledAvaloniaXaml.XamlIlHelpers.OpenDetailsCommandInfo(), new System.Func<System.WeakReference<object>, Avalonia.Data.Core.IPropertyInfo, Avalonia.Data.Core.Plugins.IPropertyAccessor>(Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)).Build()).ProvideValue(serviceProvider),
                                [!Avalonia.Controls.Button.CommandParameterProperty] = new Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension().ProvideValue(serviceProvider)
                            },
                            new Avalonia.Controls.Button
                            {
                                Content = "▶",
                                Classes = { "icon" },
                                FontSize = 11d,
                                [Avalonia.Controls.ToolTip.TipProperty] = "Démarrer",
                                [!Avalonia.Controls.Button.CommandProperty] = new Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new Avalonia.Data.CompiledBindingPathBuilder().Ancestor(typeof(Avalonia.Controls.ItemsControl), 0).Property((Avalonia.Data.Core.IPropertyInfo)Avalonia.StyledElement.DataContextProperty, new System.Func<System.WeakReference<object>, Avalonia.Data.Core.IPropertyInfo, Avalonia.Data.Core.Plugins.IPropertyAccessor>(Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateAvaloniaPropertyAccessor)).TypeCast<Belbero.App.ViewModels.MainViewModel>().Property(CompiledAvaloniaXaml.XamlIlHelpers.StartCommandInfo(), new System.Func<System.WeakReference<object>, Avalonia.Data.Core.IPropertyInfo, Avalonia.Data.Core.Plugins.IPropertyAccessor>(Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)).Build()).ProvideValue(serviceProvider),
                                [!Avalonia.Controls.Button.CommandParameterProperty] = new Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension().ProvideValue(serviceProvider)
                            },
                            new Avalonia.Controls.Button
                            {
                                Content = "■",
                                Classes = { "icon" },
                                FontSize = 11d,
                                [Avalonia.Controls.ToolTip.TipProperty] = "Arrêter",
                                [!Avalonia.Controls.Button.CommandProperty] = new Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new Avalonia.Data.CompiledBindingPathBuilder().Ancestor(typeof(Avalonia.Controls.ItemsControl), 0).Property((Avalonia.Data.Core.IPropertyInfo)Avalonia.StyledElement.DataContextProperty, new System.Func<System.WeakReference<object>, Avalonia.Data.Core.IPropertyInfo, Avalonia.Data.Core.Plugins.IPropertyAccessor>(Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateAvaloniaPropertyAccessor)).TypeCast<Belbero.App.ViewModels.MainViewModel>().Property(CompiledAvaloniaXaml.XamlIlHelpers.StopCommandInfo(), new System.Func<System.WeakReference<object>, Avalonia.Data.Core.IPropertyInfo, Avalonia.Data.Core.Plugins.IPropertyAccessor>(Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)).Build()).ProvideValue(serviceProvider),
                                [!Avalonia.Controls.Button.CommandParameterProperty] = new Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension().ProvideValue(serviceProvider)
                            },
                            new Avalonia.Controls.Button
                            {
                                Content = "↻",
                                Classes = { "icon" },
                                FontSize = 11d,
                                [Avalonia.Controls.ToolTip.TipProperty] = "Redémarrer",
                                [!Avalonia.Controls.Button.CommandProperty] = new Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new Avalonia.Data.CompiledBindingPathBuilder().Ancestor(typeof(Avalonia.Controls.ItemsControl), 0).Property((Avalonia.Data.Core.IPropertyInfo)Avalonia.StyledElement.DataContextProperty, new System.Func<System.WeakReference<object>, Avalonia.Data.Core.IPropertyInfo, Avalonia.Data.Core.Plugins.IPropertyAccessor>(Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateAvaloniaPropertyAccessor)).TypeCast<Belbero.App.ViewModels.MainViewModel>().Property(CompiledAvaloniaXaml.XamlIlHelpers.RestartCommandInfo(), new System.Func<System.WeakReference<object>, Avalonia.Data.Core.IPropertyInfo, Avalonia.Data.Core.Plugins.IPropertyAccessor>(Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)).Build()).ProvideValue(serviceProvider),
                                [!Avalonia.Controls.Button.CommandParameterProperty] = new Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension().ProvideValue(serviceProvider)
                            }
                        }
                    }
                }
            }
        };
    }

    #endregion
}
