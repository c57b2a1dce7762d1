/*
 * Builds Avalonia item-template visuals in code. There are two device-style cards that pair a
 * fixed monitor glyph with a label bound to the whole data item, two factories that each return an
 * empty WrapPanel, and a rounded chip that shows an item's Icon and Name beside a remove button.
 * Colors come from resource observables (Surface2, Surface3, Edge, EdgeStrong, Ink), so they
 * follow resource changes such as a theme switch. No builder reads its IServiceProvider argument.
 * Every call returns new controls, so template instances are never shared between items.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Belbero.App.ViewModels;

namespace Belbero.App.Views;

public partial class MainView : UserControl
{
    private partial class TemplateBuilders
    {
        /// <summary>
        /// Compared with BuildSurface3Card, this card uses the Surface2 background, 6 instead of 7
        /// vertical padding and a 5 instead of 6 bottom margin. Its label also ends in an ellipsis
        /// when it runs out of width.
        /// </summary>
        public static object BuildSurface2Card(IServiceProvider serviceProvider)
        {
            var border = new Border
            {
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(10, 6, 10, 6),
                Margin = new Thickness(0, 0, 0, 5)
            };
            // The brush is bound to the resource observable rather than read once, so it updates
            // whenever the resource changes.
            border.Bind(Border.BackgroundProperty, border.GetResourceObservable("Surface2"));
            border.Bind(Border.BorderBrushProperty, border.GetResourceObservable("Edge"));

            var label = new TextBlock
            {
                FontSize = 12,
                VerticalAlignment = VerticalAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            // An empty Binding targets the DataContext itself, which is the item. A string item
            // therefore shows as-is, and any other object shows through its string conversion.
            label.Bind(TextBlock.TextProperty, new Binding());
            label.Bind(TextBlock.ForegroundProperty, label.GetResourceObservable("Ink"));

            var panel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8
            };
            panel.Children.Add(new TextBlock
            {
                Text = "🖥",
                FontSize = 13,
                VerticalAlignment = VerticalAlignment.Center
            });
            panel.Children.Add(label);

            border.Child = panel;
            return border;
        }

        /// <summary>
        /// This label has no trimming, so long text is clipped instead of ending in an ellipsis.
        /// </summary>
        public static object BuildSurface3Card(IServiceProvider serviceProvider)
        {
            var border = new Border
            {
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(10, 7, 10, 7),
                Margin = new Thickness(0, 0, 0, 6)
            };
            border.Bind(Border.BackgroundProperty, border.GetResourceObservable("Surface3"));
            border.Bind(Border.BorderBrushProperty, border.GetResourceObservable("Edge"));

            var label = new TextBlock
            {
                FontSize = 12,
                VerticalAlignment = VerticalAlignment.Center
            };
            label.Bind(TextBlock.TextProperty, new Binding());
            label.Bind(TextBlock.ForegroundProperty, label.GetResourceObservable("Ink"));

            var panel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8
            };
            panel.Children.Add(new TextBlock
            {
                Text = "🖥",
                FontSize = 13,
                VerticalAlignment = VerticalAlignment.Center
            });
            panel.Children.Add(label);

            border.Child = panel;
            return border;
        }

        /// <summary>
        /// Each call returns a new panel because a control can have only one parent, so a single
        /// panel cannot host items for two lists.
        /// </summary>
        public static object BuildWrapPanelHost(IServiceProvider serviceProvider)
        {
            return new WrapPanel();
        }

        public static object BuildRemovableServiceChip(IServiceProvider serviceProvider)
        {
            // The corner radius of 14 rounds the small padded border into a pill shape. The right
            // and bottom margins space chips apart when they wrap.
            var border = new Border
            {
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(14),
                Padding = new Thickness(9, 4, 9, 4),
                Margin = new Thickness(0, 0, 6, 6)
            };
            border.Bind(Border.BackgroundProperty, border.GetResourceObservable("Surface3"));
            border.Bind(Border.BorderBrushProperty, border.GetResourceObservable("EdgeStrong"));

            var icon = new TextBlock
            {
                FontSize = 12,
                VerticalAlignment = VerticalAlignment.Center
            };
            icon.Bind(TextBlock.TextProperty, new Binding("Icon"));

            var name = new TextBlock
            {
                FontSize = 11,
                VerticalAlignment = VerticalAlignment.Center
            };
            name.Bind(TextBlock.TextProperty, new Binding("Name"));
            name.Bind(TextBlock.ForegroundProperty, name.GetResourceObservable("Ink"));

            var removeButton = new Button
            {
                Content = "✕",
                FontSize = 9,
                Padding = new Thickness(4, 0, 4, 0)
            };
            // The "icon" class lets style selectors for that class restyle this small button.
            removeButton.Classes.Add("icon");
            // Inside the template the DataContext is the chip's item, so the command is resolved
            // on the DataContext of the nearest ItemsControl ancestor. Without the RelativeSource,
            // the lookup would run against the item and find no command.
            removeButton.Bind(Button.CommandProperty, new Binding("DataContext.RemoveStreamingServiceCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(ItemsControl)
                }
            });
            // The command parameter is the item itself, which tells the command which entry to
            // remove.
            removeButton.Bind(Button.CommandParameterProperty, new Binding());

            var panel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 6
            };
            panel.Children.Add(icon);
            panel.Children.Add(name);
            panel.Children.Add(removeButton);

            border.Child = panel;
            return border;
        }

        /// <summary>
        /// This returns a new WrapPanel exactly as BuildWrapPanelHost does.
        /// </summary>
        public static object BuildWrapPanelContainer(IServiceProvider serviceProvider)
        {
            return new WrapPanel();
        }
    }
}
