/*
 * Builds, in code, the visual tree of one account card in the main view. It has a clickable header
 * row showing a chevron, the username, a device summary and a role badge, and below it a details
 * panel with status, phone, a role picker, linked devices, declared streaming services, guest
 * access toggles and a delete action. Every changing value is a compiled binding to a property
 * descriptor from XamlIlHelpers, resolved against the card's data context, and brushes are static
 * resources looked up through the same service provider. That provider is passed down to the item
 * templates for devices, service chips and access buttons, so nested builders resolve resources
 * the same way.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Core;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Media;
using Avalonia.Styling;
using CompiledAvaloniaXaml;
using Belbero.App.ViewModels;
using Belbero.Contracts;

namespace Belbero.App.Views;

public partial class MainView : UserControl
{
    private partial class TemplateBuilders
    {
        /// <summary>
        /// Resolves a static resource by key through StaticResourceExtension with the caller's
        /// provider, so the lookup runs while the card is built. The result is an untyped object,
        /// which is why callers apply it with SetValue rather than in object initializers.
        /// </summary>
        static object? Resource(IServiceProvider sp, string key) =>
            new StaticResourceExtension(key).ProvideValue(sp);

        /// <summary>
        /// Builds a one-step compiled path to the given property, read through an
        /// INotifyPropertyChanged accessor so the target updates when the source raises change
        /// events. With negate set, a Not step is added first and the boolean is inverted: a
        /// HasDevices of true yields false.
        /// </summary>
        static CompiledBinding BindingFor(IServiceProvider sp, IPropertyInfo property, bool negate = false)
        {
            var path = new CompiledBindingPathBuilder();
            if (negate) path = path.Not();
            path = path.Property(property, PropertyInfoAccessorFactory.CreateInpcPropertyAccessor);
            return new CompiledBindingExtension(path.Build()).ProvideValue(sp);
        }

        /// <summary>
        /// Field captions share the "flabel" class, so their look comes from styles rather than
        /// from local values.
        /// </summary>
        static TextBlock Label(string text)
        {
            var t = new TextBlock { Text = text };
            t.Classes.Add("flabel");
            return t;
        }

        public static object BuildAccountCard(IServiceProvider sp)
        {
            var card = new Border
            {
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8),
                Margin = new Thickness(0, 0, 0, 8),
            };
            // Background and border brush are set after construction because Resource returns an
            // object, not a typed brush.
            card.SetValue(Border.BackgroundProperty, Resource(sp, "Surface3"));
            card.SetValue(Border.BorderBrushProperty, Resource(sp, "Edge"));

            var body = new StackPanel();
            card.Child = body;

            // Header: toggles the details
            var header = new Button
            {
                Background = Brushes.Transparent,
                BorderThickness = new Thickness(0),
                Padding = new Thickness(12, 10, 12, 10),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                Cursor = new Cursor(StandardCursorType.Hand),
            };
            // The header is a stretched, transparent button, so a click anywhere on the row runs
            // the bound toggle command.
            header.Bind(Button.CommandProperty, BindingFor(sp, XamlIlHelpers.AccountToggleCommandInfo()));
            body.Children.Add(header);

            // Columns are chevron (Auto), username (* taking the remaining width), device summary
            // (Auto) and role badge (Auto), which pushes the summary and badge to the right edge.
            var headerGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto") };
            header.Content = headerGrid;

            var chevron = new TextBlock
            {
                FontSize = 14,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 10, 0),
            };
            Grid.SetColumn(chevron, 0);
            // The chevron glyph comes from the view model, so it changes with the expanded state
            // without any code here.
            chevron.Bind(TextBlock.TextProperty, BindingFor(sp, XamlIlHelpers.AccountChevronInfo()));
            chevron.SetValue(TextBlock.ForegroundProperty, Resource(sp, "Accent"));
            headerGrid.Children.Add(chevron);

            var username = new TextBlock { FontSize = 14, VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(username, 1);
            username.Bind(TextBlock.TextProperty, BindingFor(sp, XamlIlHelpers.AccountUsernameInfo()));
            username.Classes.Add("h1");
            headerGrid.Children.Add(username);

            var deviceSummary = new TextBlock
            {
                FontSize = 10,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 10, 0),
            };
            Grid.SetColumn(deviceSummary, 2);
            deviceSummary.Bind(TextBlock.TextProperty, BindingFor(sp, XamlIlHelpers.AccountDeviceSummaryInfo()));
            deviceSummary.Classes.Add("sub");
            headerGrid.Children.Add(deviceSummary);

            var roleBadge = new Border
            {
                CornerRadius = new CornerRadius(5),
                Padding = new Thickness(8, 3, 8, 3),
                VerticalAlignment = VerticalAlignment.Center,
            };
            Grid.SetColumn(roleBadge, 3);
            roleBadge.SetValue(Border.BackgroundProperty, Resource(sp, "SurfaceHi"));
            headerGrid.Children.Add(roleBadge);

            var roleText = new TextBlock { FontSize = 11 };
            roleText.Bind(TextBlock.TextProperty, BindingFor(sp, XamlIlHelpers.AccountRoleBadgeInfo()));
            roleText.Classes.Add("flabel");
            roleText.SetValue(TextBlock.ForegroundProperty, Resource(sp, "AccentHi"));
            roleBadge.Child = roleText;

            // Details, shown when expanded
            var details = new StackPanel { Spacing = 12, Margin = new Thickness(12, 0, 12, 14) };
            // The whole details panel follows the expanded flag; while it is false, none of the
            // sections below are shown.
            details.Bind(Visual.IsVisibleProperty, BindingFor(sp, XamlIlHelpers.AccountIsExpandedInfo()));
            body.Children.Add(details);

            var separator = new Border { Height = 1, Margin = new Thickness(0, 0, 0, 2) };
            separator.SetValue(Border.BackgroundProperty, Resource(sp, "Edge"));
            details.Children.Add(separator);

            var splitInfo = new Grid();
            splitInfo.Classes.Add("splitInfo");
            // The grid gets no column definitions here, and the role column below gets only the
            // "second" class and no column index. Its layout is left to OnAdaptiveGridLoaded,
            // which is attached only when the provider's root object is a MainView.
            if ((sp.GetService(typeof(IRootObjectProvider)) as IRootObjectProvider)?.RootObject is MainView view)
                splitInfo.Loaded += view.OnAdaptiveGridLoaded;
            details.Children.Add(splitInfo);

            var infoColumn = new StackPanel { Spacing = 4 };
            Grid.SetColumn(infoColumn, 0);
            splitInfo.Children.Add(infoColumn);

            infoColumn.Children.Add(Label("Statut"));

            var verified = new TextBlock { FontSize = 12 };
            verified.Bind(TextBlock.TextProperty, BindingFor(sp, XamlIlHelpers.VerifiedLabelProperty()));
            verified.SetValue(TextBlock.ForegroundProperty, Resource(sp, "Ink2"));
            infoColumn.Children.Add(verified);

            var phoneLabel = Label("Téléphone");
            phoneLabel.Margin = new Thickness(0, 6, 0, 0);
            infoColumn.Children.Add(phoneLabel);

            var phone = new TextBlock { FontSize = 12 };
            phone.Bind(TextBlock.TextProperty, BindingFor(sp, XamlIlHelpers.AccountCardPhoneProperty()));
            phone.SetValue(TextBlock.ForegroundProperty, Resource(sp, "Ink2"));
            infoColumn.Children.Add(phone);

            var roleColumn = new StackPanel { Spacing = 6 };
            roleColumn.Classes.Add("second");
            splitInfo.Children.Add(roleColumn);

            roleColumn.Children.Add(Label("Rôle"));

            var roleGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto"), ColumnSpacing = 8 };
            roleColumn.Children.Add(roleGrid);

            var roleChoice = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch };
            Grid.SetColumn(roleChoice, 0);
            // The list and the current choice are separate bindings. SelectedItem feeds the card's
            // selected role, and the role is applied by the button's own command.
            roleChoice.Bind(ItemsControl.ItemsSourceProperty, BindingFor(sp, XamlIlHelpers.AccountCardRoleChoicesProperty()));
            roleChoice.Bind(SelectingItemsControl.SelectedItemProperty, BindingFor(sp, XamlIlHelpers.AccountCardSelectedRoleProperty()));
            roleGrid.Children.Add(roleChoice);

            var applyRole = new Button { Content = "Appliquer", FontSize = 11 };
            Grid.SetColumn(applyRole, 1);
            applyRole.Classes.Add("icon");
            applyRole.Bind(Button.CommandProperty, BindingFor(sp, XamlIlHelpers.AccountCardApplyRoleCommandProperty()));
            roleGrid.Children.Add(applyRole);

            // Devices
            var devicesPanel = new StackPanel { Spacing = 6 };
            details.Children.Add(devicesPanel);

            devicesPanel.Children.Add(Label("Appareils liés à ce compte"));

            var devices = new ItemsControl
            {
                ItemTemplate = new FuncDataTemplate<object>((_, _) => (Control)BuildSurface2Card(sp)),
            };
            devices.Bind(ItemsControl.ItemsSourceProperty, BindingFor(sp, XamlIlHelpers.AccountCardDevicesProperty()));
            // This list and the "no devices" text below bind to the same HasDevices flag, one of
            // them negated, so one of the two is visible at any time.
            devices.Bind(Visual.IsVisibleProperty, BindingFor(sp, XamlIlHelpers.AccountCardHasDevicesProperty()));
            devicesPanel.Children.Add(devices);

            var noDevices = new TextBlock { Text = "Aucun appareil connu pour l'instant.", FontSize = 11 };
            noDevices.Classes.Add("sub");
            noDevices.Bind(Visual.IsVisibleProperty, BindingFor(sp, XamlIlHelpers.AccountCardHasDevicesProperty(), negate: true));
            devicesPanel.Children.Add(noDevices);

            // Declared streaming services
            var servicesPanel = new StackPanel { Spacing = 6 };
            // The whole services section, caption included, is hidden when the account declares no
            // services.
            servicesPanel.Bind(Visual.IsVisibleProperty, BindingFor(sp, XamlIlHelpers.AccountCardHasServicesProperty()));
            details.Children.Add(servicesPanel);

            servicesPanel.Children.Add(Label("Ses services de streaming (déclarés)"));

            var services = new ItemsControl
            {
                ItemsPanel = new FuncTemplate<Panel>(() => (Panel)BuildWrapPanelHost(sp)),
                ItemTemplate = new FuncDataTemplate<StreamingService>((_, _) => (Control)BuildRemovableServiceChip(sp)),
            };
            services.Bind(ItemsControl.ItemsSourceProperty, BindingFor(sp, XamlIlHelpers.AccountCardServicesProperty()));
            servicesPanel.Children.Add(services);

            // Guest access to household services
            var accessPanel = new StackPanel { Spacing = 6 };
            // The access section has its own visibility flag, separate from the expanded state.
            accessPanel.Bind(Visual.IsVisibleProperty, BindingFor(sp, XamlIlHelpers.AccountCardShowAccessProperty()));
            details.Children.Add(accessPanel);

            accessPanel.Children.Add(Label("Accès aux services du foyer (ce que cet invité peut lancer)"));

            var access = new ItemsControl();
            access.Bind(ItemsControl.ItemsSourceProperty, BindingFor(sp, XamlIlHelpers.AccountCardAccessItemsProperty()));

            // Both styles are scoped to this ItemsControl, so they reach only the access buttons
            // inside it. The "on" style is added second; for a button carrying both classes, its
            // three setters take effect over the base ones.
            var accessOff = new Style(x => x.OfType<Button>().Class("access"));
            accessOff.Add(new Setter(TemplatedControl.BorderBrushProperty, Resource(sp, "Edge")));
            accessOff.Add(new Setter(TemplatedControl.ForegroundProperty, Resource(sp, "Ink2")));
            accessOff.Add(new Setter(TemplatedControl.BackgroundProperty, Resource(sp, "Surface2")));
            access.Styles.Add(accessOff);

            var accessOn = new Style(x => x.OfType<Button>().Class("access").Class("on"));
            accessOn.Add(new Setter(TemplatedControl.BorderBrushProperty, Resource(sp, "Accent")));
            accessOn.Add(new Setter(TemplatedControl.ForegroundProperty, Resource(sp, "AccentHi")));
            accessOn.Add(new Setter(TemplatedControl.BackgroundProperty, Resource(sp, "SurfaceHi")));
            access.Styles.Add(accessOn);

            access.ItemsPanel = new FuncTemplate<Panel>(() => (Panel)BuildWrapPanelContainer(sp));
            // Each ServiceAccessVm item becomes a button built by BuildAccessButton, which sets
            // the "on" class that these styles react to.
            access.ItemTemplate = new FuncDataTemplate<ServiceAccessVm>((_, _) => (Control)BuildAccessButton(sp));
            accessPanel.Children.Add(access);

            var accessHint = new TextBlock
            {
                Text = "Founder = tout · Admins = accès de repli à tout · Invité = uniquement ce qui est coché ici.",
                FontSize = 10,
                TextWrapping = TextWrapping.Wrap,
            };
            accessHint.Classes.Add("sub");
            accessPanel.Children.Add(accessHint);

            // Actions
            var actions = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
                Spacing = 8,
            };
            details.Children.Add(actions);

            var delete = new Button { Content = "🗑 Supprimer le compte", FontSize = 11 };
            delete.Classes.Add("icon");
            // Deletion runs through the bound command; this view adds no confirmation of its own.
            delete.Bind(Button.CommandProperty, BindingFor(sp, XamlIlHelpers.AccountCardDeleteCommandProperty()));
            actions.Children.Add(delete);

            return card;
        }

        /// <summary>
        /// One household service on a guest's card: an "access" button, with "on" while the guest
        /// may launch it; a click asks the agent to switch it.
        /// </summary>
        public static object BuildAccessButton(IServiceProvider sp)
        {
            var button = new Button { FontSize = 11, Margin = new Thickness(0, 0, 6, 6), Padding = new Thickness(9, 4, 9, 4) };
            button.Classes.Add("access");
            // Content and state are set when a ServiceAccessVm arrives as data context, not at
            // construction, because the template builds the button before any item is attached.
            button.DataContextChanged += (_, _) =>
            {
                // A data context of any other type, or null, returns early and leaves the button's
                // content and classes as they were.
                if (button.DataContext is not ServiceAccessVm item) return;
                button.Content = $"{item.Service.Icon} {item.Service.Name}";
                // The initial "on" state is copied from Allowed. The handler below keeps it in
                // sync afterwards, reacting only to changes of Allowed and ignoring every other
                // property.
                button.Classes.Set("on", item.Allowed);
                item.PropertyChanged += (_, e) =>
                {
                    if (e.PropertyName == nameof(ServiceAccessVm.Allowed)) button.Classes.Set("on", item.Allowed);
                };
            };
            // Unlike the rest of the card, this binding is resolved by name against the item's
            // data context instead of through a compiled path.
            button.Bind(Button.CommandProperty, new Binding(nameof(ServiceAccessVm.ToggleCommand)));
            return button;
        }
    }
}
