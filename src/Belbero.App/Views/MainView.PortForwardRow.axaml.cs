/*
 * Hand-built factories for MainView's templates, each taking the template's service provider and
 * returning a new control tree as object. Four of them return empty wrap panels. The port-forward
 * row is a four-column grid. Its text cells bind to properties of the row's item, and its delete
 * button reaches up to the enclosing ItemsControl's BoxViewModel for the command, passing the item
 * itself as the parameter. The media-result template defers card construction until each use.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using Avalonia.Media;
using CompiledAvaloniaXaml;
using Belbero.App.ViewModels;

namespace Belbero.App.Views;

public partial class MainView : UserControl
{
    private partial class TemplateBuilders
    {
        /// <summary>
        /// The four wrap panel builders ignore serviceProvider and return a fresh empty WrapPanel
        /// per call, so no panel instance is shared between the items that use them.
        /// </summary>
        public static object BuildFirstWrapPanel(IServiceProvider serviceProvider)
        {
            return new WrapPanel();
        }

        public static object BuildSecondWrapPanel(IServiceProvider serviceProvider)
        {
            return new WrapPanel();
        }

        public static object BuildThirdWrapPanel(IServiceProvider serviceProvider)
        {
            return new WrapPanel();
        }

        public static object BuildFourthWrapPanel(IServiceProvider serviceProvider)
        {
            return new WrapPanel();
        }

        public static object BuildPortForwardRow(IServiceProvider serviceProvider)
        {
            // The star column gives the name all remaining width, and the three auto columns
            // shrink to their content. The 5-unit bottom margin spaces consecutive rows apart.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(new GridLength(1.0, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(0.0, GridUnitType.Auto)),
                    new ColumnDefinition(new GridLength(0.0, GridUnitType.Auto)),
                    new ColumnDefinition(new GridLength(0.0, GridUnitType.Auto))
                },
                Margin = new Thickness(0.0, 0.0, 0.0, 5.0)
            };

            var nameText = new TextBlock();
            grid.Children.Add(nameText);
            Grid.SetColumn(nameText, 0);
            // Without an explicit source, this binding reads from the row's DataContext, which is
            // the port-forward item. The INPC accessor refreshes the text when the item raises a
            // property change.
            nameText.Bind(TextBlock.TextProperty, new CompiledBindingExtension(
                new CompiledBindingPathBuilder()
                    .Property(XamlIlHelpers.PortForwardNameInfo(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build()));
            // The "Ink" resource is resolved through the template's service provider. If the value
            // is not an IBrush, Foreground keeps its default.
            if (new StaticResourceExtension("Ink").ProvideValue(serviceProvider) is IBrush ink)
            {
                nameText.Foreground = ink;
            }
            nameText.VerticalAlignment = VerticalAlignment.Center;

            var protocolText = new TextBlock();
            grid.Children.Add(protocolText);
            Grid.SetColumn(protocolText, 1);
            protocolText.Bind(TextBlock.TextProperty, new CompiledBindingExtension(
                new CompiledBindingPathBuilder()
                    .Property(XamlIlHelpers.ProtocolInfo(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build()));
            protocolText.Classes.Add("sub");
            protocolText.Margin = new Thickness(0.0, 0.0, 10.0, 0.0);
            protocolText.VerticalAlignment = VerticalAlignment.Center;

            var externalPortText = new TextBlock();
            grid.Children.Add(externalPortText);
            Grid.SetColumn(externalPortText, 2);
            externalPortText.Classes.Add("flabel");
            externalPortText.VerticalAlignment = VerticalAlignment.Center;
            externalPortText.Margin = new Thickness(0.0, 0.0, 10.0, 0.0);
            externalPortText.Bind(TextBlock.TextProperty, new CompiledBindingExtension(
                new CompiledBindingPathBuilder()
                    .Property(XamlIlHelpers.ExternalPortInfo(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build())
            {
                // StringFormat prefixes the number, so an ExternalPort of 8080 displays as "ext
                // 8080".
                StringFormat = "ext {0}"
            });

            var deleteButton = new Button();
            grid.Children.Add(deleteButton);
            Grid.SetColumn(deleteButton, 3);
            deleteButton.Content = "✕";
            deleteButton.Classes.Add("icon");
            deleteButton.FontSize = 11.0;
            // The row's DataContext is the item, not the view model that owns the command. The
            // path therefore climbs to the nearest ItemsControl ancestor (level 0), takes its
            // DataContext, and casts it to BoxViewModel before reading DeletePortForwardCommand.
            deleteButton.Bind(Button.CommandProperty, new CompiledBindingExtension(
                new CompiledBindingPathBuilder()
                    .Ancestor(typeof(ItemsControl), 0)
                    .Property(StyledElement.DataContextProperty, PropertyInfoAccessorFactory.CreateAvaloniaPropertyAccessor)
                    .TypeCast<BoxViewModel>()
                    .Property(XamlIlHelpers.DeletePortForwardCommandInfo(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build()));
            // An empty compiled binding yields the DataContext itself, so the command receives the
            // row's own item and knows which entry to delete.
            deleteButton.Bind(Button.CommandParameterProperty, new CompiledBindingExtension());

            // Returned as object because the template infrastructure calling these builders works
            // with untyped content.
            return grid;
        }

        public static object BuildMediaResultTemplate(IServiceProvider serviceProvider)
        {
            // Applies to MediaResultVm items. The card is built through BuildMediaResultCard each time
            // the template is used, so each item gets its own controls.
            return new DataTemplate
            {
                DataType = typeof(MediaResultVm),
                Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV2<Control>(BuildMediaResultCard, serviceProvider)
            };
        }
    }
}
