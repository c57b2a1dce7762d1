/*
 * Builds in code the Avalonia controls used as item templates for the service detail view: a
 * component row with a label, a state text and an action button, and a device tile with a name, a
 * derived status and a toggle button. Each builder binds its texts to the item's own properties.
 * Each button gets its command through ParentCommand from the DataContext of the nearest
 * ItemsControl ancestor and passes the item itself as the parameter. BuildDeviceTemplate wraps
 * BuildDeviceTile so that every HomebridgeDevice item gets its own fresh tile.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Belbero.App.ViewModels;
using Belbero.Contracts;

namespace Belbero.App.Views;

public partial class MainView : UserControl
{
    private partial class TemplateBuilders
    {
        public static object BuildHyperionComponentRow(IServiceProvider services)
        {
            // The label column takes the leftover width, while the state text and the button size
            // to their content.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto"),
                Margin = new Thickness(0, 0, 0, 4),
            };

            var label = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            grid.Children.Add(label);
            Grid.SetColumn(label, 0);
            label.Bind(TextBlock.TextProperty, new Binding("Label"));
            // The brush follows the Ink2 resource through an observable instead of being read
            // once.
            label.Bind(TextBlock.ForegroundProperty, label.GetResourceObservable("Ink2"));

            var value = new TextBlock
            {
                Margin = new Thickness(0, 0, 10, 0),
                VerticalAlignment = VerticalAlignment.Center,
            };
            grid.Children.Add(value);
            Grid.SetColumn(value, 1);
            value.Bind(TextBlock.TextProperty, new Binding("StateText"));
            value.Classes.Add("sub");

            var action = new Button { FontSize = 11 };
            grid.Children.Add(action);
            Grid.SetColumn(action, 2);
            action.Bind(ContentControl.ContentProperty, new Binding("ButtonText"));
            action.Classes.Add("icon");
            action.Bind(Button.CommandProperty, ParentCommand("ToggleComponentCommand"));
            // A Binding with no path passes the row's own DataContext, the component item, to
            // ToggleComponentCommand.
            action.Bind(Button.CommandParameterProperty, new Binding());

            return grid;
        }

        public static object BuildDeviceTile(IServiceProvider services)
        {
            var tile = new Border
            {
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(10, 8, 10, 8),
                Margin = new Thickness(0, 0, 0, 6),
            };
            tile.Bind(Border.BackgroundProperty, tile.GetResourceObservable("Surface3"));
            tile.Bind(Border.BorderBrushProperty, tile.GetResourceObservable("Edge"));

            var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
            tile.Child = grid;

            var texts = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            grid.Children.Add(texts);
            Grid.SetColumn(texts, 0);

            var name = new TextBlock { FontSize = 12 };
            texts.Children.Add(name);
            name.Bind(TextBlock.TextProperty, new Binding("Name"));
            name.Bind(TextBlock.ForegroundProperty, name.GetResourceObservable("Ink"));

            var status = new TextBlock();
            // The converter receives the whole device, since the Binding has no path. A null
            // device or a null On gives "état inconnu", and On true with Brightness 40 gives
            // "allumé · 40 %".
            texts.Children.Add(status);
            // A HomebridgeDevice has no status text: it is read from its On and Brightness.
            status.Bind(TextBlock.TextProperty, new Binding { Converter = new FuncValueConverter<HomebridgeDevice, string>(d =>
                d?.On is not { } on ? "état inconnu" : !on ? "éteint" : d.Brightness is { } b ? $"allumé · {b} %" : "allumé") });
            status.Classes.Add("sub");

            var toggle = new Button
            {
                Content = "Allumer / Éteindre",
                FontSize = 11,
            };
            grid.Children.Add(toggle);
            Grid.SetColumn(toggle, 1);
            toggle.Classes.Add("icon");
            toggle.Bind(Button.CommandProperty, ParentCommand("ToggleDeviceCommand"));
            // As in the component row, the device item itself is the command parameter.
            toggle.Bind(Button.CommandParameterProperty, new Binding());

            return tile;
        }

        public static object BuildDeviceTemplate(IServiceProvider services)
        {
            // The item and namescope arguments are ignored, and the new tile picks up its item
            // through the inherited DataContext.
            return new FuncDataTemplate<HomebridgeDevice>((_, _) => (Control)BuildDeviceTile(services));
        }

        /// <summary>
        /// The path is resolved against the nearest ItemsControl above the control, so the command
        /// comes from the list's view model rather than from the item.
        /// </summary>
        private static Binding ParentCommand(string command) => new Binding("DataContext." + command)
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ItemsControl) },
        };
    }
}
