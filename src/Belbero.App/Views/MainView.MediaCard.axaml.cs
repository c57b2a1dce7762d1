/*
 * Builds, in code rather than XAML, the visual tree for one media result card and several empty
 * WrapPanel hosts, each returned as an object from a static method that ignores its
 * IServiceProvider argument. The card is a fixed-width bordered stack of a cover area, title,
 * subtitle and launch button, filled from the data context through bindings to Poster, Title,
 * Subtitle, Launching and LaunchCommand. Theme values (Surface3, IcoTv) come from resource
 * observables, so they follow resource changes.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Path = Avalonia.Controls.Shapes.Path;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace Belbero.App.Views;

public partial class MainView
{
    private partial class TemplateBuilders
    {
        public static object BuildMediaResultCard(IServiceProvider services)
        {
            var card = new Border
            {
                Padding = new Thickness(10),
                Margin = new Thickness(0, 0, 12, 12),
                Width = 180
            };
            card.Classes.Add("card");

            var stack = new StackPanel { Spacing = 8 };
            card.Child = stack;

            var cover = new Border
            {
                CornerRadius = new CornerRadius(6),
                Height = 240,
                ClipToBounds = true
            };
            cover.Bind(Border.BackgroundProperty, cover.GetResourceObservable("Surface3"));
            stack.Children.Add(cover);

            var coverPanel = new Panel();
            cover.Child = coverPanel;

            // The placeholder icon shares the Panel with the poster; the poster is added later and
            // draws on top, so the icon shows only where no poster image covers it.
            var iconBox = new Viewbox { Width = 46, Height = 46 };
            coverPanel.Children.Add(iconBox);

            // The 24x24 canvas gives the path data a fixed coordinate space, which the Viewbox
            // scales to 46x46, about 1.9 times.
            var iconCanvas = new Canvas { Width = 24, Height = 24 };
            iconBox.Child = iconCanvas;

            var icon = new Path
            {
                Stroke = new ImmutableSolidColorBrush(0xFF6A6480),
                StrokeThickness = 1.4
            };
            icon.Bind(Path.DataProperty, icon.GetResourceObservable("IcoTv"));
            iconCanvas.Children.Add(icon);

            // The cover is 160 wide (180 minus 10 padding on each side) by 240 tall; UniformToFill
            // fills it and crops the overflow, which ClipToBounds hides.
            var poster = new Image { Stretch = Stretch.UniformToFill };
            poster.Bind(Image.SourceProperty, new Binding("Poster"));
            coverPanel.Children.Add(poster);

            var title = new TextBlock
            {
                FontSize = 13,
                TextWrapping = TextWrapping.Wrap,
                MaxLines = 2
            };
            title.Bind(TextBlock.TextProperty, new Binding("Title"));
            title.Classes.Add("h1");
            stack.Children.Add(title);

            var subtitle = new TextBlock
            {
                FontSize = 11,
                TextWrapping = TextWrapping.Wrap,
                MaxLines = 1
            };
            subtitle.Bind(TextBlock.TextProperty, new Binding("Subtitle"));
            subtitle.Classes.Add("sub");
            stack.Children.Add(subtitle);

            var launchButton = new Button
            {
                Content = "▶ Lancer sur l'Apple TV",
                FontSize = 11,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Center
            };
            launchButton.Classes.Add("primary");
            // The button is disabled while Launching is true, so a launch cannot be started again
            // until it clears.
            launchButton.Bind(InputElement.IsEnabledProperty,
                new Binding("Launching") { Converter = BoolConverters.Not });
            launchButton.Bind(Button.CommandProperty, new Binding("LaunchCommand"));
            stack.Children.Add(launchButton);

            return card;
        }

        /// <summary>
        /// Each call returns a new panel, because a control can have only one parent.
        /// </summary>
        public static object BuildEmptyWrapPanel(IServiceProvider services)
        {
            return new WrapPanel();
        }

        public static object BuildEmptyWrapPanelTwo(IServiceProvider services)
        {
            return new WrapPanel();
        }

        public static object BuildEmptyWrapPanelThree(IServiceProvider services)
        {
            return new WrapPanel();
        }

        public static object BuildEmptyWrapPanelFour(IServiceProvider services)
        {
            return new WrapPanel();
        }
    }
}
