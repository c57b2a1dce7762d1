using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Belbero.App.ViewModels;

namespace Belbero.App.Views;

public partial class MainView : UserControl
{
    // Punto en que el shell pasa de escritorio a estrecho: bajo ese ancho el
    // diseño de escritorio no cabe y se apila.
    private const double NarrowMaxWidth = 640;
    private bool _narrow;
    private bool _breakpointInit;

    public MainView()
    {
        _builderServices = new BuilderServices(this);
        InitializeComponent();
        // Médias : les quatre listes de résultats
        MediaFilms.ItemTemplate = (IDataTemplate)TemplateBuilders.BuildMediaResultTemplate(_builderServices);
        MediaSeries.ItemTemplate = MediaYoutube.ItemTemplate = MediaMusic.ItemTemplate = MediaFilms.ItemTemplate;
        MediaFilms.ItemsPanel = ItemsPanel(TemplateBuilders.BuildFirstWrapPanel);
        MediaSeries.ItemsPanel = ItemsPanel(TemplateBuilders.BuildSecondWrapPanel);
        MediaYoutube.ItemsPanel = ItemsPanel(TemplateBuilders.BuildThirdWrapPanel);
        MediaMusic.ItemsPanel = ItemsPanel(TemplateBuilders.BuildFourthWrapPanel);
        // Services: the service rows (MainView.ServiceRow), the Hyperion component rows and the Homebridge tiles (MainView.ServiceDetail).
        ServicesList.ItemTemplate = ItemTemplate(TemplateBuilders.BuildServiceRow);
        HyComponentsList.ItemTemplate = ItemTemplate(TemplateBuilders.BuildHyperionComponentRow);
        HbDevicesList.ItemTemplate = (IDataTemplate)TemplateBuilders.BuildDeviceTemplate(_builderServices);
        // Licences, comptes, streaming : cartes et puces des TemplateBuilders.
        LicenseList.ItemTemplate = ItemTemplate(TemplateBuilders.BuildLicenseCard);
        AccountList.ItemTemplate = ItemTemplate(TemplateBuilders.BuildAccountCard);
        foreach (var list in new[] { HouseholdServices, MineServices, HouseholdAddable, MineAddable })
            list.ItemsPanel = ItemsPanel(TemplateBuilders.BuildWrapPanelHost);
        HouseholdServices.ItemTemplate = MineServices.ItemTemplate = ItemTemplate(TemplateBuilders.BuildRemovableServiceChip);
        HouseholdAddable.ItemTemplate = MineAddable.ItemTemplate = ItemTemplate(TemplateBuilders.BuildAddServiceButton);
        // Network and box: their lists take their cards and rows from the TemplateBuilders.
        NetworkList.ItemTemplate = ItemTemplate(TemplateBuilders.BuildNetworkDeviceCard);
        BoxDeviceList.ItemTemplate = (IDataTemplate)TemplateBuilders.BuildBoxDeviceTemplate(_builderServices);
        BoxDeviceList.ItemsPanel = ItemsPanel(TemplateBuilders.BuildFirstWrapPanel);
        PortForwardList.ItemTemplate = ItemTemplate(TemplateBuilders.BuildPortForwardRow);
        // The media cards' placeholder icon (MainView.MediaCard) reads this key.
        Resources["IcoTv"] = BuildTvIconGeometry();

        // Layout adaptativo real: el shell alterna la clase `narrow` y redefine
        // los grids adaptativos (entrada, splits, cabeceras repartidas).
        SizeChanged += (_, e) => ApplyBreakpoint(e.NewSize.Width);
        AttachedToVisualTree += (_, _) => ApplyBreakpoint(Bounds.Width);

        // Autoscroll de las terminales: al cambiar texto, desplaza al fondo.
        var term = this.FindControl<SelectableTextBlock>("TerminalOutput");
        var scroll = this.FindControl<ScrollViewer>("TermScroll");
        if (term is not null && scroll is not null)
            term.PropertyChanged += (_, e) =>
            {
                // Extent is updated only after the next layout pass, so the scroll is posted at
                // Background priority to read the height of the new text.
                if (e.Property == TextBlock.TextProperty)
                    Dispatcher.UIThread.Post(() => scroll.Offset = new Vector(
                        scroll.Offset.X, scroll.Extent.Height), DispatcherPriority.Background);
            };
        var logs = this.FindControl<SelectableTextBlock>("LogsOutput");
        var logsScroll = this.FindControl<ScrollViewer>("LogsScroll");
        if (logs is not null && logsScroll is not null)
            logs.PropertyChanged += (_, e) =>
            {
                if (e.Property == TextBlock.TextProperty)
                    Dispatcher.UIThread.Post(() => logsScroll.Offset = new Vector(
                        logsScroll.Offset.X, logsScroll.Extent.Height), DispatcherPriority.Background);
            };
    }

    /// <summary>
    /// What the TemplateBuilders ask of their service provider: this view as the root
    /// object, and a parent stack (the view, then the application) where static resources are found.
    /// </summary>
    private sealed class BuilderServices(MainView view)
        : IServiceProvider, IRootObjectProvider, IAvaloniaXamlIlParentStackProvider
    {
        public object RootObject => view;
        public object IntermediateRootObject => view;
        public IEnumerable<object> Parents => Application.Current is { } app ? [view, app] : [view];
        public object? GetService(Type serviceType) => serviceType.IsInstanceOfType(this) ? this : null;
    }

    private readonly BuilderServices _builderServices;

    /// <summary>An item template whose control is made by one of the TemplateBuilders.</summary>
    private IDataTemplate ItemTemplate(Func<IServiceProvider, object> build) =>
        new FuncDataTemplate<object>((_, _) => (Control)build(_builderServices));

    /// <summary>An items panel made by one of the TemplateBuilders.</summary>
    private ITemplate<Panel?> ItemsPanel(Func<IServiceProvider, object> build) =>
        new FuncTemplate<Panel?>(() => (Panel)build(_builderServices));

    // Definición de columnas/filas de cada grid adaptativo (escritorio y
    // estrecho). Al cambiar de ancho se reaplican sobre los grids con clase.
    private static readonly (string Cls, string Cols, string Rows, string ColsN, string RowsN)[] AdaptiveGrids =
    {
        ("splitMain",      "300,*",        "",                     "*",   "Auto,*"),
        ("splitWheel",     "270,*",        "",                     "*",   "Auto,*"),
        ("splitLogs",      "*,*",          "",                     "*",   "*,*"),
        ("splitInfo",      "*,*",          "",                     "*",   "Auto,Auto"),
        ("head4",          "Auto,*,Auto,Auto", "",                 "Auto,*", "Auto,Auto"),
        ("licRow",         "*,160,Auto",   "",                     "*",   "Auto,Auto,Auto"),
        ("pfRow",          "*,90,90,120,90,Auto", "",              "*,*", "Auto,Auto,Auto,Auto"),
        ("logsHead",       "Auto,Auto,*,Auto", "",                 "Auto,*,Auto,Auto", ""),
        ("quadGrid",       "*,*,*,*",       "",                    "*,*", "Auto,Auto"),
        ("quadGridTight",  "*,*,*,*",       "",                    "*,*", "Auto,Auto"),
        ("netInfo",        "40,*,Auto,150,120", "",                "Auto,*", "Auto,Auto"),
        ("netCtl",         "Auto,Auto,Auto,*,200", "",             "Auto,Auto,*", "Auto,Auto"),
    };

    private void ApplyBreakpoint(double width)
    {
        // Before the control has been laid out, its width is 0, so a zero width says nothing about
        // the real size and picking a mode from it would be wrong.
        if (width <= 0) return; // sin layout todavía: no decidir.
        var narrow = width < NarrowMaxWidth;
        // The first real width must always apply a mode, even when it matches the default of
        // _narrow, because the grids and the class have not been set yet.
        if (_breakpointInit && narrow == _narrow) return; // sin cambio de modo
        _breakpointInit = true;
        _narrow = narrow;
        if (narrow) Classes.Add("narrow");
        else Classes.Remove("narrow");
        ReflowGrids();
    }

    /// <summary>Reaplica Columns/Rows a todos los grids adaptativos del shell.</summary>
    private void ReflowGrids()
    {
        foreach (var g in this.GetVisualDescendants().OfType<Grid>())
            ApplyGridDefs(g);
    }

    private void ApplyGridDefs(Grid grid)
    {
        foreach (var def in AdaptiveGrids)
        {
            // Each grid takes the first class match in AdaptiveGrids, and grids with none of the
            // listed classes are left untouched.
            if (!grid.Classes.Contains(def.Cls)) continue;
            var cols = _narrow ? def.ColsN : def.Cols;
            var rows = _narrow ? def.RowsN : def.Rows;
            grid.ColumnDefinitions = new ColumnDefinitions(cols);
            // An empty entry leaves the grid with no row definitions, which gives a single row.
            // This is how the desktop layout turns the stacked rows of the narrow layout back into
            // one line.
            grid.RowDefinitions = string.IsNullOrEmpty(rows)
                ? new RowDefinitions()
                : new RowDefinitions(rows);
            return;
        }
    }

    // Alternado de modo: todo grid adaptativo aplica su definición al
    // cargarse y se reaplica también al cambiar el modo (ver ApplyBreakpoint).
    private void OnAdaptiveGridLoaded(object? sender, RoutedEventArgs e)
    {
        // A grid that is created after the mode changes, such as a template that loads later, is
        // not reached by ReflowGrids, so it applies the current mode here when it loads.
        if (sender is Grid grid)
            ApplyGridDefs(grid);
    }

    // Rueda HSV: traduce la posición del puntero a HUE (ángulo alrededor del
    // centro) y SATURACIÓN (distancia radial).
    private void OnWheelPressed(object? sender, PointerPressedEventArgs e) => OnWheelPointer(sender, e);
    private void OnWheelMoved(object? sender, PointerEventArgs e) => OnWheelPointer(sender, e);

    private void OnWheelPointer(object? sender, PointerEventArgs e)
    {
        if (sender is not Canvas canvas) return;
        var p = e.GetCurrentPoint(canvas);
        // Moves without the left button held are ignored, so hovering does not change the color.
        if (!p.Properties.IsLeftButtonPressed) return;
        // The wheel is assumed to be square, so the width alone gives the radius. For example, a
        // width of 270 puts the centre c at 135.
        var size = canvas.Bounds.Width;            // rueda cuadrada
        var c = size / 2;
        var dx = p.Position.X - c;
        var dy = p.Position.Y - c;
        var dist = Math.Sqrt(dx * dx + dy * dy);
        // Any point past the rim is clamped to full saturation. For example, a distance of 200
        // with c equal to 135 gives 1.0.
        var sat = Math.Min(dist / c, 1.0);         // saturación plena en el borde
        // Atan2 returns an angle in the range -180 to 180 degrees. Adding 360 and taking the
        // remainder by 360 maps it to 0 to 360, so -90 becomes 270. Because Y grows downward, the
        // hue increases clockwise.
        var hue = (Math.Atan2(dy, dx) * 180.0 / Math.PI + 360.0) % 360.0;
        if (canvas.DataContext is DevicesViewModel vm)
            vm.PickedColor = new HsvColor(1, hue, sat, 1).ToRgb();
        // Anillo selector siguiendo el tono pulsado
        var r = Math.Min(dist, c);
        var a = Math.Atan2(dy, dx);
        // The selector's half size is subtracted so that the centre of the ring, not its top-left
        // corner, sits on the picked point.
        Canvas.SetLeft(WheelSelector, c + Math.Cos(a) * r - WheelSelector.Width / 2);
        Canvas.SetTop(WheelSelector, c + Math.Sin(a) * r - WheelSelector.Height / 2);
    }

    // One wheel gesture keeps one favourite: the colour where the left button is released.
    private void OnWheelReleased(object? sender, PointerReleasedEventArgs e)
    {
        if (e.InitialPressMouseButton == MouseButton.Left && sender is Canvas { DataContext: DevicesViewModel vm })
            vm.KeepPickedColor();
    }

    // Cuentagotas: color tomado de la pantalla y entregado al panel de
    // dispositivos.
    private async void OnEyedropper(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not MainViewModel vm) return;
        // The eyedropper needs an owning Window. When the view is hosted without one, nothing
        // happens.
        if (TopLevel.GetTopLevel(this) is not Window owner) return;
        var picked = await EyedropperWindow.PickAsync(owner);
        if (picked.HasValue)
            await vm.Devices.PickedFromScreenAsync(picked.Value);
    }

    // Pill de dispositivo = zona principal de la fila: un tap fija el
    // Selected del panel de dispositivos.
    private void OnDeviceTileTapped(object? sender, TappedEventArgs e)
    {
        if (sender is Control { DataContext: DeviceTileVm tile }
            && DataContext is MainViewModel vm)
            vm.Devices.Selected = tile;
    }
}
