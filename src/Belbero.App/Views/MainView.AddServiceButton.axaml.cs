/*
 * Builds, in code, an Avalonia button that adds a service and a data template for box device
 * cards, each as a static factory that takes a service provider. The button takes its icon, its
 * name and its command parameter from its own data item. It gets the command from the data context
 * of the ItemsControl that contains it.
 */
using System;
using System.Web;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Threading;
using Belbero.App.ViewModels;
using Belbero.Contracts;

namespace Belbero.App.Views;

public partial class MainView : UserControl
{
    private partial class TemplateBuilders
    {
        public static object BuildAddServiceButton(IServiceProvider serviceProvider)
        {
            var button = new Button
            {
                Margin = new Thickness(0, 0, 6, 6),
                Padding = new Thickness(9, 4, 9, 4),
            };
            button.Classes.Add("icon");
            // The command is looked up on the nearest ItemsControl ancestor's DataContext rather
            // than on the button's own item, so every button in the list shares one
            // AddServiceCommand.
            button.Bind(Button.CommandProperty, new Binding("DataContext.AddServiceCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(ItemsControl),
                },
            });
            // An empty-path binding passes the current item itself, so the shared command receives
            // the item this button was built for.
            button.Bind(Button.CommandParameterProperty, new Binding());

            var panel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 6,
            };
            // The panel places a plus sign, the item's icon and its name side by side, 6 units
            // apart.
            button.Content = panel;

            panel.Children.Add(new TextBlock
            {
                Text = "＋",
                FontSize = 11,
                VerticalAlignment = VerticalAlignment.Center,
            });

            var iconText = new TextBlock
            {
                FontSize = 12,
                VerticalAlignment = VerticalAlignment.Center,
            };
            iconText.Bind(TextBlock.TextProperty, new Binding("Icon"));
            panel.Children.Add(iconText);

            var nameText = new TextBlock
            {
                FontSize = 11,
                VerticalAlignment = VerticalAlignment.Center,
            };
            nameText.Bind(TextBlock.TextProperty, new Binding("Name"));
            panel.Children.Add(nameText);

            return button;
        }

        public static object BuildBoxDeviceTemplate(IServiceProvider serviceProvider)
        {
            // The template matches only BoxDeviceVm items. The cast throws if BuildBoxDeviceCard returns
            // something that is not a Control.
            return new FuncDataTemplate<BoxDeviceVm>((_, _) => (Control)BuildBoxDeviceCard(serviceProvider));
        }
    }
}
