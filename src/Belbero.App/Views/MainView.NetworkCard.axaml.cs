/*
 * Builds in code, not XAML, the visual tree of one network device card, used as a template inside
 * MainView. BuildNetworkDeviceCard takes the service provider from the XAML loader and finds the
 * root MainView, which it uses to hook layout handlers and look up theme brushes. It then stacks
 * two grids: an identity row (icon, name with inline rename, kind badge, MAC and vendor, IP) and a
 * control row (adblock and gateway toggles, a disabled VPN button, receive and transmit bars).
 * Every value is bound by property name to the item's DataContext, so the helpers only create
 * controls and keep no state.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Belbero.App.ViewModels;

namespace Belbero.App.Views;

public partial class MainView : UserControl
{
    private partial class TemplateBuilders
    {
        // Device card: identity row, then per-device network controls.
        public static object BuildNetworkDeviceCard(IServiceProvider serviceProvider)
        {
            // Both casts yield null if the provider lacks the service or the root is not a
            // MainView, and every later use of view accepts null.
            var view = (serviceProvider.GetService(typeof(IRootObjectProvider)) as IRootObjectProvider)?.RootObject as MainView;

            var netInfo = new Grid { Classes = { "netInfo" }, VerticalAlignment = VerticalAlignment.Center };
            // netInfo declares no rows or columns itself, so when no MainView was found its
            // children all share the grid's single default cell.
            if (view != null) netInfo.Loaded += view.OnAdaptiveGridLoaded;

            netInfo.Children.Add(new Image
            {
                Classes = { "netIcon" }, Width = 30, Height = 30, VerticalAlignment = VerticalAlignment.Center,
                [!Image.SourceProperty] = new Binding("Icon") { Converter = DeviceImageConverter.Instance },
            });

            // This read-only stack and the edit stack below bind IsVisible to opposite values of
            // IsEditing, so only one of them shows at a time.
            var nameView = new StackPanel
            {
                Classes = { "netName" }, Orientation = Orientation.Horizontal, Spacing = 4, Margin = new Thickness(10, 0, 0, 0),
                [!Visual.IsVisibleProperty] = new Binding("!IsEditing"), VerticalAlignment = VerticalAlignment.Center,
            };
            // CharacterEllipsis cuts long device names with an ellipsis instead of letting them
            // wrap into the row.
            var nameText = new TextBlock
            {
                [!TextBlock.TextProperty] = new Binding("Name"),
                VerticalAlignment = VerticalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis,
            };
            // The brush is copied in once at build time rather than bound as a dynamic resource.
            SetResource(nameText, TextBlock.ForegroundProperty, view, "Ink");
            nameView.Children.Add(nameText);
            var renameButton = IconButton("✎", "BeginRenameCommand");
            ToolTip.SetTip(renameButton, "Renommer");
            nameView.Children.Add(renameButton);
            netInfo.Children.Add(nameView);

            var nameEdit = new StackPanel
            {
                Classes = { "netName" }, Orientation = Orientation.Horizontal, Spacing = 4, Margin = new Thickness(10, 0, 0, 0),
                [!Visual.IsVisibleProperty] = new Binding("IsEditing"), VerticalAlignment = VerticalAlignment.Center,
            };
            var editBox = new TextBox { [!TextBox.TextProperty] = new Binding("EditName"), Width = 150, FontSize = 12 };
            // KeyBinding does not inherit the item's DataContext, so its command binding reaches
            // the DataContext through the text box as Source.
            editBox.KeyBindings.Add(new KeyBinding
            {
                Gesture = KeyGesture.Parse("Enter"),
                [!KeyBinding.CommandProperty] = new Binding("DataContext.SaveRenameCommand") { Source = editBox },
            });
            nameEdit.Children.Add(editBox);
            nameEdit.Children.Add(IconButton("✓", "SaveRenameCommand"));
            nameEdit.Children.Add(IconButton("✕", "CancelRenameCommand"));
            netInfo.Children.Add(nameEdit);

            // 0x33000000 is ARGB black with alpha 0x33, a translucent dark badge behind the device
            // kind.
            netInfo.Children.Add(new Border
            {
                Classes = { "netKind" }, Background = new ImmutableSolidColorBrush(0x33000000), CornerRadius = new CornerRadius(4),
                Padding = new Thickness(6, 2), Margin = new Thickness(0, 0, 10, 0), VerticalAlignment = VerticalAlignment.Center,
                Child = new TextBlock { [!TextBlock.TextProperty] = new Binding("Kind"), Classes = { "sub" }, FontSize = 10 },
            });

            netInfo.Children.Add(new StackPanel
            {
                Classes = { "netMeta" }, VerticalAlignment = VerticalAlignment.Center,
                Children =
                {
                    new TextBlock { [!TextBlock.TextProperty] = new Binding("Mac"), Classes = { "flabel" }, FontSize = 11 },
                    new TextBlock { [!TextBlock.TextProperty] = new Binding("Vendor"), Classes = { "sub" }, FontSize = 10 },
                },
            });

            netInfo.Children.Add(new TextBlock
            {
                Classes = { "netIp", "flabel" }, [!TextBlock.TextProperty] = new Binding("Ip"),
                VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Right,
            });

            // The control children are told apart only by their classes nc0, nc1, nc2 and ncBw,
            // which the styles use to place them.
            var netCtl = new Grid { Classes = { "netCtl" } };
            if (view != null) netCtl.Loaded += view.OnAdaptiveGridLoaded;
            netCtl.Children.Add(DeviceToggle("nc0", "AdblockLabel", "AdblockOn", "ToggleAdblockCommand", "Filtrage des pubs (DNS) pour cet appareil"));
            netCtl.Children.Add(DeviceToggle("nc1", "GatewayLabel", "GatewayOn", "ToggleGatewayCommand", "Router le trafic de cet appareil via le Pi (opt-in)"));
            // No command is bound and IsEnabled is fixed at false, so this button stays inert
            // whatever the view model holds.
            var vpnButton = new Button
            {
                Classes = { "nc2" }, FontSize = 11, Padding = new Thickness(10, 4),
                Content = "VPN / Proxy (à venir)", IsEnabled = false,
            };
            ToolTip.SetTip(vpnButton, "Backend non prêt");
            netCtl.Children.Add(vpnButton);
            // Receive is drawn in blue and transmit in orange.
            netCtl.Children.Add(new StackPanel
            {
                Classes = { "ncBw" }, Spacing = 3, VerticalAlignment = VerticalAlignment.Center,
                Children =
                {
                    BandwidthRow("RxText", "RxFraction", 0xFF4DA3FF),
                    BandwidthRow("TxText", "TxFraction", 0xFFFFA24D),
                },
            });

            var card = new Border
            {
                BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(6),
                Padding = new Thickness(10, 8), Margin = new Thickness(0, 0, 0, 6),
                Child = new StackPanel { Spacing = 8, Children = { netInfo, netCtl } },
            };
            SetResource(card, Border.BackgroundProperty, view, "Surface3");
            SetResource(card, Border.BorderBrushProperty, view, "Edge");
            return card;
        }

        /// <summary>
        /// When view is null or the key is not found, the property is left untouched and the
        /// control keeps its style or default value.
        /// </summary>
        private static void SetResource(AvaloniaObject target, AvaloniaProperty property, MainView? view, string key)
        {
            if (view?.FindResource(key) is { } value) target.SetValue(property, value);
        }

        /// <summary>
        /// The command is bound by name against the DataContext, and the glyph is plain text
        /// content.
        /// </summary>
        private static Button IconButton(string glyph, string command) => new()
        {
            Content = glyph, Classes = { "icon" }, FontSize = 10, Padding = new Thickness(5, 1),
            [!Button.CommandProperty] = new Binding(command),
        };

        /// <summary>
        /// Label text, enabled state and background all come from the view model: the button is
        /// disabled while Busy is true, and the on flag goes through BoolToAccentBrush to colour
        /// it.
        /// </summary>
        private static Button DeviceToggle(string cls, string label, string on, string command, string tip)
        {
            var button = new Button
            {
                Classes = { cls }, FontSize = 11, Padding = new Thickness(10, 4),
                Foreground = new ImmutableSolidColorBrush(0xFFFFFFFF),
                [!ContentControl.ContentProperty] = new Binding(label),
                [!InputElement.IsEnabledProperty] = new Binding("!Busy"),
                [!TemplatedControl.BackgroundProperty] = new Binding(on) { Converter = BoolToAccentBrush.Instance },
                [!Button.CommandProperty] = new Binding(command),
            };
            ToolTip.SetTip(button, tip);
            return button;
        }

        /// <summary>
        /// The label sits in a fixed 86-wide Auto column and the bar fills the remaining width.
        /// With Maximum 1, the fraction is read as a share: 0.25 fills a quarter of the bar, and
        /// values outside 0 to 1 are clamped by RangeBase.
        /// </summary>
        private static Grid BandwidthRow(string text, string fraction, uint color) => new()
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*"),
            Children =
            {
                new TextBlock
                {
                    // Grid.Column is an attached property, set here through the object
                    // initializer's indexer.
                    [Grid.ColumnProperty] = 0, [!TextBlock.TextProperty] = new Binding(text),
                    Classes = { "sub" }, FontSize = 10, Width = 86,
                },
                new ProgressBar
                {
                    [Grid.ColumnProperty] = 1, Minimum = 0, Maximum = 1, MinWidth = 0,
                    [!RangeBase.ValueProperty] = new Binding(fraction),
                    Height = 6, Foreground = new ImmutableSolidColorBrush(color),
                },
            },
        };
    }
}
