/*
 * Builds, in code, the visual tree of one device card: a layered header with a picture and state
 * badges, a name row that swaps between read and edit modes, address details, and a collapsible
 * network settings section. Every binding without an explicit Source resolves against the
 * DataContext that the card's controls inherit, so whoever hosts the returned Border must give it
 * one device item as its data context. Display state lives only in that item: IsRenaming,
 * ShowSettings, HasStaticIp and IsOnline drive visibility and looks, and the bound commands act on
 * the item. The method keeps no state between calls, so each call yields an independent card.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Threading;
using Belbero.App.ViewModels;

namespace Belbero.App.Views;

public partial class MainView : UserControl
{
    private partial class TemplateBuilders
    {
        /// <summary>
        /// Constructs a fresh, unattached tree on each call; resource lookups and bindings resolve
        /// only once the card joins a visual tree and receives its data context.
        /// </summary>
        public static object BuildBoxDeviceCard(IServiceProvider serviceProvider)
        {
            var body = new StackPanel { Spacing = 8 };

            var card = new Border
            {
                Padding = new Thickness(12),
                Margin = new Thickness(0, 0, 12, 12),
                Width = 232,
                Child = body
            };
            // The card class lets style selectors set the border's look without touching this
            // layout code.
            card.Classes.Add("card");

            // A plain Panel overlays its children in the same cell, so the cover fills the header
            // and the badges added after it draw on top, placed in corners by their alignments;
            // adding the cover last would hide them.
            var header = new Panel();
            body.Children.Add(header);

            // Device picture
            var cover = new Border
            {
                CornerRadius = new CornerRadius(8),
                Height = 88
            };
            // Taken as an observable rather than read once, so the background follows later
            // changes to the Surface3 resource; a value appears only once the cover sits under a
            // resource provider.
            cover.Bind(Border.BackgroundProperty, cover.GetResourceObservable("Surface3"));
            // Only the cover and its picture follow this opacity; the badges are siblings in the
            // header, so they keep their own look whatever BoolToDimOpacity returns.
            cover.Bind(Visual.OpacityProperty, new Binding("IsOnline") { Converter = BoolToDimOpacity.Instance });

            var picture = new Image
            {
                Stretch = Stretch.Uniform,
                Margin = new Thickness(10)
            };
            // The picture comes from DeviceType through DeviceImageConverter, and Uniform stretch
            // keeps its aspect ratio within 68 pixels of height (the 88-pixel cover minus 10
            // pixels of margin at top and bottom).
            picture.Bind(Image.SourceProperty, new Binding("DeviceType") { Converter = DeviceImageConverter.Instance });
            cover.Child = picture;
            header.Children.Add(cover);

            // Online state badge
            var stateRow = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 5
            };

            var stateDot = new Ellipse
            {
                Width = 8,
                Height = 8,
                VerticalAlignment = VerticalAlignment.Center
            };
            var stateBrush = new SolidColorBrush();
            // A brush is not a control and has no DataContext of its own. The binding's source is
            // the dot, so "DataContext.IsOnline" resolves from the dot's context and the colour
            // follows the device state.
            stateBrush.Bind(SolidColorBrush.ColorProperty, new Binding("DataContext.IsOnline")
            {
                Converter = BoolToStateColor.Instance,
                Source = stateDot
            });
            stateDot.Fill = stateBrush;
            stateRow.Children.Add(stateDot);

            var stateLabel = new TextBlock
            {
                Foreground = new ImmutableSolidColorBrush(0xFFFFFFFF),
                FontSize = 10
            };
            // Label and dot both derive from IsOnline, each through its own converter, so the text
            // and the colour change together.
            stateLabel.Bind(TextBlock.TextProperty, new Binding("IsOnline") { Converter = BoolToOnlineLabel.Instance });
            stateRow.Children.Add(stateLabel);

            var stateBadge = new Border
            {
                Background = new ImmutableSolidColorBrush(0xCC1A1730),
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(7, 3, 7, 3),
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(6),
                Child = stateRow
            };
            header.Children.Add(stateBadge);

            // Fixed address badge
            var fixedIpBadge = new Border
            {
                Background = new ImmutableSolidColorBrush(0xCC00713F),
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(6, 2, 6, 2),
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(6),
                Child = new TextBlock
                {
                    Text = "IP fixe",
                    Foreground = new ImmutableSolidColorBrush(0xFF7CFFB0),
                    FontSize = 10
                }
            };
            // Shown only while HasStaticIp is true; the pin and unpin buttons further down follow
            // the same flag.
            fixedIpBadge.Bind(Visual.IsVisibleProperty, new Binding("HasStaticIp"));
            header.Children.Add(fixedIpBadge);

            // Name, read-only
            var nameRow = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
            // The leading ! negates the bound value, so this row and the edit row below, bound to
            // IsRenaming, are never shown together; for any true or false value exactly one of
            // them is visible.
            nameRow.Bind(Visual.IsVisibleProperty, new Binding("!IsRenaming"));

            var nameText = new TextBlock
            {
                FontSize = 13,
                TextWrapping = TextWrapping.Wrap,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(nameText, 0);
            // Wrapping plus the star column lets a long name take several lines while the rename
            // button keeps its Auto width on the right.
            nameText.Bind(TextBlock.TextProperty, new Binding("DisplayName"));
            nameText.Classes.Add("h1");
            nameRow.Children.Add(nameText);

            var renameButton = new Button
            {
                Content = "✎",
                FontSize = 10,
                Padding = new Thickness(6, 2, 6, 2),
                VerticalAlignment = VerticalAlignment.Top
            };
            Grid.SetColumn(renameButton, 1);
            renameButton.Classes.Add("icon");
            ToolTip.SetTip(renameButton, "Renommer");
            // The button swaps nothing itself: the rows switch only when the item's IsRenaming
            // value changes.
            renameButton.Bind(Button.CommandProperty, new Binding("StartRenameCommand"));
            nameRow.Children.Add(renameButton);

            body.Children.Add(nameRow);

            // Name, editing
            var editRow = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto") };
            editRow.Bind(Visual.IsVisibleProperty, new Binding("IsRenaming"));

            var nameBox = new TextBox { FontSize = 12 };
            Grid.SetColumn(nameBox, 0);
            // TextBox text binds two-way by default in Avalonia, so typing writes back into
            // EditName.
            nameBox.Bind(TextBox.TextProperty, new Binding("EditName"));
            var enterBinding = new KeyBinding { Gesture = KeyGesture.Parse("Enter") };
            // Same pattern as the state brush: a KeyBinding is not a control, so the command path
            // goes through the text box's DataContext; Enter then runs the same command as the ✓
            // button.
            enterBinding.Bind(KeyBinding.CommandProperty, new Binding("DataContext.ConfirmRenameCommand")
            {
                Source = nameBox
            });
            nameBox.KeyBindings.Add(enterBinding);
            editRow.Children.Add(nameBox);

            var confirmButton = new Button
            {
                Content = "✓",
                FontSize = 10,
                Padding = new Thickness(6, 2, 6, 2),
                Margin = new Thickness(4, 0, 0, 0)
            };
            Grid.SetColumn(confirmButton, 1);
            confirmButton.Classes.Add("icon");
            confirmButton.Bind(Button.CommandProperty, new Binding("ConfirmRenameCommand"));
            editRow.Children.Add(confirmButton);

            var cancelButton = new Button
            {
                Content = "✕",
                FontSize = 10,
                Padding = new Thickness(6, 2, 6, 2),
                Margin = new Thickness(4, 0, 0, 0)
            };
            Grid.SetColumn(cancelButton, 2);
            cancelButton.Classes.Add("icon");
            cancelButton.Bind(Button.CommandProperty, new Binding("CancelRenameCommand"));
            editRow.Children.Add(cancelButton);

            body.Children.Add(editRow);

            // Details
            var addressText = new TextBlock { FontSize = 11 };
            addressText.Bind(TextBlock.TextProperty, new Binding("IpAddress"));
            addressText.Classes.Add("sub");
            body.Children.Add(addressText);

            var summaryText = new TextBlock { FontSize = 11 };
            summaryText.Bind(TextBlock.TextProperty, new Binding("Summary"));
            summaryText.Classes.Add("flabel");
            body.Children.Add(summaryText);

            var settingsButton = new Button
            {
                Content = "Modifier",
                FontSize = 11,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Center
            };
            settingsButton.Classes.Add("icon");
            // The button only runs ToggleSettingsCommand; the panel below opens and closes through
            // ShowSettings.
            settingsButton.Bind(Button.CommandProperty, new Binding("ToggleSettingsCommand"));
            body.Children.Add(settingsButton);

            // Network settings
            var settingsPanel = new StackPanel { Spacing = 6 };
            // A collapsed panel is still built and bound, so its bindings stay live and show
            // current values as soon as it becomes visible.
            settingsPanel.Bind(Visual.IsVisibleProperty, new Binding("ShowSettings"));

            var networkText = new TextBlock { FontSize = 11 };
            // StringFormat wraps the value, so a NetworkName of "Maison" shows as "Réseau :
            // Maison".
            networkText.Bind(TextBlock.TextProperty, new Binding("NetworkName") { StringFormat = "Réseau : {0}" });
            networkText.Classes.Add("sub");
            settingsPanel.Children.Add(networkText);

            // SelectableTextBlock derives from TextBlock, so TextBlock.TextProperty binds it, and
            // it lets the user select and copy the address; the font list falls back to any
            // monospace face when Consolas is absent.
            var macText = new SelectableTextBlock
            {
                FontFamily = new FontFamily("Consolas, monospace"),
                FontSize = 10
            };
            macText.Bind(TextBlock.TextProperty, new Binding("MacAddress"));
            macText.Classes.Add("sub");
            settingsPanel.Children.Add(macText);

            var pinButton = new Button
            {
                Content = "📌 Fixer cette IP",
                FontSize = 11,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Center
            };
            pinButton.Classes.Add("primary");
            // Pin and unpin buttons take opposite sides of HasStaticIp, so only the action that
            // applies is offered.
            pinButton.Bind(Visual.IsVisibleProperty, new Binding("!HasStaticIp"));
            pinButton.Bind(Button.CommandProperty, new Binding("PinIpCommand"));
            settingsPanel.Children.Add(pinButton);

            var unpinButton = new Button
            {
                Content = "Retirer l'IP fixe",
                FontSize = 11,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Center
            };
            unpinButton.Classes.Add("icon");
            unpinButton.Bind(Visual.IsVisibleProperty, new Binding("HasStaticIp"));
            unpinButton.Bind(Button.CommandProperty, new Binding("UnpinIpCommand"));
            settingsPanel.Children.Add(unpinButton);

            body.Children.Add(settingsPanel);

            // Only the outer Border is returned; every other control is reached through it and
            // driven by its bound data.
            return card;
        }
    }
}
