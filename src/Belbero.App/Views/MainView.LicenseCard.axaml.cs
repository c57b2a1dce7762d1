/*
 * Builds, in code rather than markup, the visual tree for one expandable license card, and takes
 * every changing value from bindings against the data context, so the returned control keeps no
 * state of its own. The header button runs ToggleCommand, and the details panel shows or hides
 * with IsExpanded. Colors come from resource observables, so they follow changes to those
 * resources. The device list reuses BuildSurface2Card for each entry and forwards the same service
 * provider.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Belbero.App.Services;
using Belbero.App.ViewModels;

namespace Belbero.App.Views;

public partial class MainView : UserControl
{
    private partial class TemplateBuilders
    {
        /// <summary>
        /// The service provider is not used directly here; it is only passed on to the device item
        /// template, whose factory casts the returned object to Control.
        /// </summary>
        public static object BuildLicenseCard(IServiceProvider serviceProvider)
        {
            var card = new Border
            {
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8),
                Margin = new Thickness(0, 0, 0, 8)
            };
            // A resource observable, unlike a one-time lookup, resolves the key from the card's
            // place in the tree and pushes a new brush whenever that resource changes.
            card.Bind(Border.BackgroundProperty, card.GetResourceObservable("Surface3"));
            card.Bind(Border.BorderBrushProperty, card.GetResourceObservable("Edge"));

            var root = new StackPanel();
            card.Child = root;

            // Header: toggles the card open and closed
            var header = new Button
            {
                Background = Brushes.Transparent,
                BorderThickness = new Thickness(0),
                Padding = new Thickness(12, 10, 12, 10),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                Cursor = new Cursor(StandardCursorType.Hand)
            };
            // Bindings without a Source resolve against the inherited DataContext, so the card's
            // data context must expose ToggleCommand, Chevron, Name and the other paths used
            // below.
            header.Bind(Button.CommandProperty, new Binding("ToggleCommand"));
            root.Children.Add(header);

            // The four columns hold the chevron, the name, the device summary and the role badge;
            // the star column takes the leftover width and pushes the last two to the right edge.
            var headerGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto")
            };
            header.Content = headerGrid;

            var chevron = new TextBlock
            {
                FontSize = 14,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 10, 0)
            };
            Grid.SetColumn(chevron, 0);
            // The chevron text comes from the data context, so the view itself tracks nothing
            // about whether the card is open.
            chevron.Bind(TextBlock.TextProperty, new Binding("Chevron"));
            chevron.Bind(TextBlock.ForegroundProperty, chevron.GetResourceObservable("Accent"));
            headerGrid.Children.Add(chevron);

            var name = new TextBlock
            {
                FontSize = 14,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(name, 1);
            name.Bind(TextBlock.TextProperty, new Binding("Name"));
            name.Classes.Add("h1");
            headerGrid.Children.Add(name);

            var deviceSummary = new TextBlock
            {
                FontSize = 10,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 10, 0)
            };
            Grid.SetColumn(deviceSummary, 2);
            deviceSummary.Bind(TextBlock.TextProperty, new Binding("DeviceSummary"));
            deviceSummary.Classes.Add("sub");
            headerGrid.Children.Add(deviceSummary);

            var badge = new Border
            {
                CornerRadius = new CornerRadius(5),
                Padding = new Thickness(8, 3, 8, 3),
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(badge, 3);
            badge.Bind(Border.BackgroundProperty, badge.GetResourceObservable("SurfaceHi"));
            headerGrid.Children.Add(badge);

            var badgeText = new TextBlock
            {
                FontSize = 11
            };
            badgeText.Bind(TextBlock.TextProperty, new Binding("RoleBadge"));
            badgeText.Classes.Add("flabel");
            badgeText.Bind(TextBlock.ForegroundProperty, badgeText.GetResourceObservable("AccentHi"));
            badge.Child = badgeText;

            // Details shown while the card is expanded
            var details = new StackPanel
            {
                Spacing = 12,
                Margin = new Thickness(12, 0, 12, 14)
            };
            // Collapsing only hides the details panel, so its children and their bindings stay in
            // place while the card is closed.
            details.Bind(Visual.IsVisibleProperty, new Binding("IsExpanded"));
            root.Children.Add(details);

            var separator = new Border
            {
                Height = 1,
                Margin = new Thickness(0, 0, 0, 2)
            };
            separator.Bind(Border.BackgroundProperty, separator.GetResourceObservable("Edge"));
            details.Children.Add(separator);

            var devicesSection = new StackPanel
            {
                Spacing = 6
            };
            details.Children.Add(devicesSection);

            var devicesLabel = new TextBlock
            {
                Text = "Machines associées à cette licence"
            };
            devicesLabel.Classes.Add("flabel");
            devicesSection.Children.Add(devicesLabel);

            var devicesList = new ItemsControl();
            devicesList.Bind(ItemsControl.ItemsSourceProperty, new Binding("Devices"));
            // HasDevices and the negated "!HasDevices" on the empty message below are
            // complementary, so exactly one of the list and the message is visible at a time.
            devicesList.Bind(Visual.IsVisibleProperty, new Binding("HasDevices"));
            // The factory ignores both arguments and builds a fresh control per item; the template
            // host makes each device item that control's data context.
            devicesList.ItemTemplate = new FuncDataTemplate<object>((_, _) => (Control)BuildSurface2Card(serviceProvider));
            devicesSection.Children.Add(devicesList);

            var noDevices = new TextBlock
            {
                Text = "Aucune machine encore connectée avec cette licence.",
                FontSize = 11
            };
            noDevices.Classes.Add("sub");
            // The "!" prefix inverts the boolean from HasDevices before it reaches IsVisible.
            noDevices.Bind(Visual.IsVisibleProperty, new Binding("!HasDevices"));
            devicesSection.Children.Add(noDevices);

            var keySection = new StackPanel
            {
                Spacing = 4
            };
            details.Children.Add(keySection);

            var keyLabel = new TextBlock
            {
                Text = "Clé d'accès (à transmettre à la personne)"
            };
            keyLabel.Classes.Add("flabel");
            keySection.Children.Add(keyLabel);

            var keyBox = new Border
            {
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(10, 7, 10, 7)
            };
            keyBox.Bind(Border.BackgroundProperty, keyBox.GetResourceObservable("Surface2"));
            keySection.Children.Add(keyBox);

            // The key is shown in a SelectableTextBlock so the user can select and copy it.
            // Wrapping keeps a long key inside the box, and the font list falls back to any
            // monospace face when Consolas is missing.
            var keyText = new SelectableTextBlock
            {
                FontFamily = new FontFamily("Consolas, monospace"),
                FontSize = 11,
                TextWrapping = TextWrapping.Wrap
            };
            keyText.Bind(TextBlock.TextProperty, new Binding("Key"));
            keyText.Bind(TextBlock.ForegroundProperty, keyText.GetResourceObservable("Ink2"));
            keyBox.Child = keyText;

            var actions = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
                Spacing = 8
            };
            details.Children.Add(actions);

            var revoke = new Button
            {
                Content = "🗑 Révoquer",
                FontSize = 11
            };
            revoke.Classes.Add("icon");
            // The button runs RevokeCommand on the card's data context with no command parameter.
            revoke.Bind(Button.CommandProperty, new Binding("RevokeCommand"));
            actions.Children.Add(revoke);

            // The outer Border is returned, and its DataContext is inherited from whatever hosts
            // the template.
            return card;
        }
    }
}
