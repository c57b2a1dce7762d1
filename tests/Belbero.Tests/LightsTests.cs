// The lights panel (MainView.axaml, its wheel and eyedropper) driven through MainView's own controls
// and handlers, against the agent stand-in; each test checks what the agent's next GET shows, on
// lights no other test here changes the same way.
#pragma warning disable xUnit1051 // the client calls run with their default tokens, as the app makes them
using System.Runtime.InteropServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Input.Raw;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Belbero.App.Services;
using Belbero.App.ViewModels;
using Belbero.App.Views;

namespace Belbero.Tests;

/// <summary>
/// All tests of this class share one AgentFixture. Each test opens MainView on its default section
/// at 1400×1100, and the helpers below send clicks as window-level mouse events at the controls'
/// computed positions.
/// </summary>
public sealed class LightsTests(AgentFixture agent) : IClassFixture<AgentFixture>
{
    /// <summary>
    /// First throws when nothing matches, so a missing control fails the test at the lookup.
    /// </summary>
    static T Find<T>(Visual root, Func<T, bool> match) where T : Visual =>
        root.GetVisualDescendants().OfType<T>().First(match);

    /// <summary>
    /// Converts a point inside c, by default its centre, into window coordinates. The Value access
    /// assumes c sits in w's visual tree.
    /// </summary>
    static Point At(Window w, Visual c, Point? p = null) =>
        c.TranslatePoint(p ?? new Point(c.Bounds.Width / 2, c.Bounds.Height / 2), w)!.Value;

    /// <summary>
    /// The press and release go to the same point. RunJobs lets the dispatcher run the handlers,
    /// but commands are not awaited here, so callers await the command's ExecutionTask themselves.
    /// </summary>
    static void Click(Window w, Visual c, Point? p = null)
    {
        w.MouseDown(At(w, c, p), MouseButton.Left);
        w.MouseUp(At(w, c, p), MouseButton.Left);
        Dispatcher.UIThread.RunJobs();
    }

    static DeviceTileVm Tile(MainViewModel vm, string nom) => vm.Devices.Tiles.Single(t => t.Nom == nom);
    /// <summary>
    /// Finds the tile's card: the Border carrying both the "card" class and the tile as its
    /// DataContext.
    /// </summary>
    static Border Card(Window w, DeviceTileVm tile) => Find<Border>(w, b => b.DataContext == tile && b.Classes.Contains("card"));
    /// <summary>
    /// Reads the agent's current colour for the WLED light at that address.
    /// </summary>
    async Task<string> WledColor(string ip) => (await agent.Client().GetWledAsync()).Single(d => d.Ip == ip).ColorHex;

    [AvaloniaFact]
    public async Task Tiles_show_the_lights_and_their_switch_and_brightness_reach_the_agent()
    {
        // A null section name leaves the view on the section it starts on.
        var (vm, _, window) = await agent.OpenAppAsync(null, 1400, 1100);
        Assert.True(vm.BelbeRoRunning);
        Assert.Equal(["Bande TV", "WLED Cuisine", "Ampoule chambre"], vm.Devices.Tiles.Take(3).Select(t => t.Nom)); // the fourth is renamed by another test
        // ToggleIndex numbers the tiles from 1 in list order.
        Assert.Equal([1, 2, 3, 4], vm.Devices.Tiles.Select(t => t.ToggleIndex));
        // Rounded to three decimals, Lum × 2.55 must give 128, so Lum is about 50.196.
        Assert.Equal(128, Tile(vm, "Bande TV").Lum * 2.55, 3); // WLED's 0–255 as 1–100

        var cuisine = Tile(vm, "WLED Cuisine");
        // The camera toggle button is found by its command, not by its text.
        Click(window, Find<Button>(Card(window, cuisine), b => b.Command == cuisine.TileToggleCameraCommand));
        await cuisine.TileToggleCameraCommand.ExecutionTask!;
        var wled = (await agent.Client().GetWledAsync()).Single(d => d.Ip == "10.20.0.42");
        Assert.Equal((true, 200), (wled.On, wled.Brightness)); // its brightness goes back unchanged
        Assert.Contains(vm.CameraSourcesFromConnections, s => s.Nom == "WLED Cuisine");

        var bulb = Tile(vm, "Ampoule chambre");
        // Setting the slider's value directly triggers the tile's send, which is awaited through
        // SendCommand's task.
        Find<Slider>(Card(window, bulb), _ => true).Value = 30;
        await bulb.SendCommand.ExecutionTask!;
        Assert.Equal(30, (await agent.Client().GetGoveeAsync()).Single(d => d.Sku == "H6008").Brightness);
        window.Close();
    }

    [AvaloniaFact]
    public async Task A_swatch_sends_its_colour_to_its_tile_light()
    {
        var (vm, _, window) = await agent.OpenAppAsync(null, 1400, 1100);
        var tv = Tile(vm, "Bande TV");
        // The swatch button is the one whose DataContext is that hex string.
        Click(window, Find<Button>(Card(window, tv), b => b.DataContext is "#2EC4B6"));
        await tv.SendCommand.ExecutionTask!;
        Assert.Equal("#2EC4B6", await WledColor("10.20.0.41"));
        window.Close();
    }

    [AvaloniaFact]
    public async Task Wheel_pick_goes_to_the_tapped_light_a_drag_keeps_one_favourite_and_nothing_goes_without_a_light()
    {
        var (vm, _, window) = await agent.OpenAppAsync(null, 1400, 1100);
        // The colour wheel is the Canvas bound to vm.Devices.
        var wheel = Find<Canvas>(window, c => c.DataContext == vm.Devices);
        var cuisine = Tile(vm, "WLED Cuisine");
        var before = await WledColor("10.20.0.42");
        Click(window, wheel, new Point(269.9, 135)); // the rim's east point: pure red
        Assert.Equal(Colors.Red, vm.Devices.PickedColor);
        // With no light selected, the pick only sets PickedColor. SendCommand never ran, so its
        // task is null, and the agent's colour is unchanged.
        Assert.Null(cuisine.SendCommand.ExecutionTask);
        Assert.Equal(before, await WledColor("10.20.0.42"));

        // Clicking the card itself at this point inside it selects the tile, both on Devices and
        // on the tile's own flag.
        Click(window, Card(window, cuisine), new Point(120, 60));
        Assert.Same(cuisine, vm.Devices.Selected);
        Assert.True(cuisine.Selected);
        Click(window, wheel, new Point(269.9, 135));
        await cuisine.SendCommand.ExecutionTask!;
        Assert.Equal("#FF0000", await WledColor("10.20.0.42"));
        // A tap on the wheel adds the picked colour to the tile's favourites.
        Assert.Equal(["#FF0000"], cuisine.CouleursPerso);

        window.MouseDown(At(window, wheel, new Point(200, 135)), MouseButton.Left); // one drag, two moves
        foreach (var p in new Point[] { new(135, 200), new(70, 135) })
        {
            window.MouseMove(At(window, wheel, p), RawInputModifiers.LeftMouseButton);
            // Each move sends a colour. Awaiting it keeps the next move from overlapping a send
            // still running.
            await cuisine.SendCommand.ExecutionTask!;
        }
        window.MouseUp(At(window, wheel, new Point(70, 135)), MouseButton.Left);
        var last = vm.Devices.PickedColor;
        // Formats the colour like the agent's values, as uppercase "#RRGGBB". For example, R 255,
        // G 0, B 0 gives "#FF0000".
        var hex = $"#{last.R:X2}{last.G:X2}{last.B:X2}";
        // After the drag the favourites hold red and only the drag's last colour; the colour sent
        // on the first move is not added.
        Assert.Equal(["#FF0000", hex], cuisine.CouleursPerso);
        Assert.Equal(hex, await WledColor("10.20.0.42"));

        // Selecting another tile clears the first tile's selected flag.
        Click(window, Card(window, Tile(vm, "Bande TV")), new Point(120, 60));
        Assert.False(cuisine.Selected);
        window.Close();
    }

    [AvaloniaFact]
    public async Task Eyedropper_sends_the_screen_pixel_to_the_selected_light()
    {
        Assert.SkipWhen(Environment.GetEnvironmentVariable("DISPLAY") is null, "needs an X display: run under xvfb-run");
        // The screen is painted before the app opens. The display handle stays open until the end
        // of the test so the paint holds.
        var screen = PaintScreen(0x336699);
        var (vm, _, window) = await agent.OpenAppAsync(null, 1400, 1100);
        var tv = Tile(vm, "Bande TV");
        vm.Devices.Selected = tv;
        var opened = new TaskCompletionSource<Window>();
        // The class handler catches the eyedropper window when it opens. Disposing it at the end
        // of the test removes the handler.
        using var _ = Window.WindowOpenedEvent.AddClassHandler<EyedropperWindow>((w, _) => opened.TrySetResult(w));
        var picked = new TaskCompletionSource();
        // A change of the tile's colour signals that the pick has been applied.
        tv.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(DeviceTileVm.Couleur)) picked.TrySetResult(); };

        // The eyedropper button is found by its "Pipette" label.
        Click(window, Find<Button>(window, b => b.GetVisualDescendants().OfType<TextBlock>().Any(t => t.Text == "Pipette")));
        var dropper = await opened.Task;
        // The whole screen has one colour, so any point in the eyedropper window samples 0x336699.
        dropper.MouseDown(new Point(10, 10), MouseButton.Left);
        await picked.Task;
        await tv.SendCommand.ExecutionTask!;
        Assert.Equal("#336699", await WledColor("10.20.0.41"));
        Assert.Contains("#336699", tv.CouleursPerso);
        XCloseDisplay(screen);
        window.Close();
    }

    [AvaloniaFact]
    public async Task No_display_gives_no_capture_and_no_eyedropper_window()
    {
        var (_, _, window) = await agent.OpenAppAsync(null, 1400, 1100);
        var display = Environment.GetEnvironmentVariable("DISPLAY");
        // libc's unsetenv removes DISPLAY from the native process environment. The finally block
        // restores it so later tests still find the display.
        unsetenv("DISPLAY");
        try { Assert.Null(await EyedropperWindow.PickAsync(window)); }
        finally { if (display is not null) setenv("DISPLAY", display, 1); }
        // A failed pick leaves no window owned by the main window.
        Assert.Empty(window.OwnedWindows);
        window.Close();
    }

    [AvaloniaFact]
    public void Sample_reads_the_pixel_of_a_bgra_or_rgba_bitmap()
    {
        // Two pixels of four bytes each, so the stride is 8. Sampling x 1 reads 10, 20, 30: as
        // BGRA that is blue 10 and red 30, and as RGBA it is red 10 and blue 30.
        byte[] px = [1, 2, 3, 255, 10, 20, 30, 255]; // two pixels
        // The array is pinned so its address stays fixed while the bitmaps are built over it. It
        // is unpinned in the finally block.
        var h = GCHandle.Alloc(px, GCHandleType.Pinned);
        try
        {
            Bitmap Make(PixelFormat f) => new(f, AlphaFormat.Opaque, h.AddrOfPinnedObject(), new PixelSize(2, 1), new Vector(96, 96), 8);
            Assert.Equal(Color.FromRgb(30, 20, 10), ScreenColorPicker.Sample(Make(PixelFormat.Bgra8888), 1, 0));
            Assert.Equal(Color.FromRgb(10, 20, 30), ScreenColorPicker.Sample(Make(PixelFormat.Rgba8888), 1, 0));
        }
        finally { h.Free(); }
    }

    [AvaloniaFact]
    public async Task Renaming_a_tile_keeps_its_name_in_the_agent_prefs()
    {
        var (vm, _, window) = await agent.OpenAppAsync(null, 1400, 1100);
        var strip = Tile(vm, "Ruban bureau");
        var card = Card(window, strip);
        // The rename button switches the tile into renaming mode.
        Click(window, Find<Button>(card, b => b.Command == strip.TileRenameCommand));
        Assert.True(strip.RenamingTile);
        Find<TextBox>(card, _ => true).Text = "Bureau LED";
        // Only a visible button with the confirm command qualifies. First would otherwise take any
        // matching button, visible or not.
        Click(window, Find<Button>(card, b => b.Command == strip.TileConfirmRenameCommand && b.IsEffectivelyVisible));
        await strip.TileConfirmRenameCommand.ExecutionTask!;
        // The agent's prefs store the new name under that device key.
        Assert.Equal("Bureau LED", (await agent.Client().GetPrefsAsync())["7C:02:A4:C1:38:11:22:02"].Name);
        Assert.Equal(("Bureau LED", false), (strip.Nom, strip.RenamingTile));
        // The source slot at index 3 carries the same new name as the tile.
        Assert.Equal("Bureau LED", vm.SourceSlots[3].Nom);
        window.Close();
    }

    [AvaloniaFact]
    public async Task A_slot_dropped_on_another_takes_its_place_and_its_menu_renames_and_sets_duplex()
    {
        var (vm, _, window) = await agent.OpenAppAsync(null, 1400, 1100);
        var labels = Find<ItemsControl>(window, i => i.ItemsSource == vm.SourceSlots);
        Border Slot(int i) => Find<Border>(labels, b => b.DataContext == vm.SourceSlots[i]);
        var moved = vm.SourceSlots[3];
        var target = At(window, Slot(0));
        // A press on slot 3, then a drag enter and a drop on slot 0 whose text payload is the
        // moved slot's name.
        window.MouseDown(At(window, Slot(3)), MouseButton.Left);
        var data = new DataTransfer();
        data.Add(DataTransferItem.CreateText(moved.Nom));
        window.DragDrop(target, RawDragEventType.DragEnter, data, DragDropEffects.Move);
        window.DragDrop(target, RawDragEventType.Drop, data, DragDropEffects.Move);
        // The moved slot takes index 0 and toggle index 1.
        Assert.Same(moved, vm.SourceSlots[0]);
        Assert.Equal(1, moved.ToggleIndex);
        // The tiles follow the new slot order, and their toggle indices are numbered 1 to 4 again.
        Assert.Equal(vm.SourceSlots.Select(s => s.Nom), vm.Devices.Tiles.Select(t => t.Nom));
        Assert.Equal([1, 2, 3, 4], vm.Devices.Tiles.Select(t => t.ToggleIndex));

        // The first camera source's border, marked by its "input_source" tag, carries the context
        // menu.
        var source = Find<Border>(window, b => b.DataContext == vm.CameraSourcesFromConnections[0] && b.Tag is "input_source");
        source.ContextMenu!.Open(source);
        // Lets the dispatcher run so the opened menu is in place before its items are read.
        Dispatcher.UIThread.RunJobs();
        var items = source.ContextMenu.Items.Cast<MenuItem>().ToList();
        // The second item sets IsEnvelope and ShowInject. The first item puts the source's tile
        // into renaming mode.
        items[1].RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
        Assert.True(vm.CameraSourcesFromConnections[0].IsEnvelope);
        Assert.True(vm.CameraSourcesFromConnections[0].ShowInject);
        items[0].RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
        Assert.True(vm.TileOf(vm.CameraSourcesFromConnections[0]).RenamingTile);
        window.Close();
    }

    [AvaloniaFact]
    public async Task The_mode_button_offers_Maitre_and_Esclave()
    {
        var (vm, _, window) = await agent.OpenAppAsync(null, 1400, 1100);
        // The mode button is found by its tooltip text. Clicking it opens the menu whose "Esclave"
        // item clears ModeMaitre.
        Click(window, Find<Button>(window, b => ToolTip.GetTip(b) is "Choix du mode (Maître / Esclave)"));
        Find<MenuItem>(window, m => m.Header is "Esclave").RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
        Assert.False(vm.ModeMaitre);
        window.Close();
    }

    /// <summary>Paints the X screen one colour; Xvfb resets it when its last client leaves, so the connection is kept.</summary>
    static IntPtr PaintScreen(ulong rgb)
    {
        // Opens the default display, sets the root window's background, clears the window to
        // repaint it, and flushes to send the requests.
        var d = XOpenDisplay(IntPtr.Zero);
        XSetWindowBackground(d, XDefaultRootWindow(d), rgb);
        XClearWindow(d, XDefaultRootWindow(d));
        XFlush(d);
        return d;
    }

    /// <summary>
    /// Native X11 calls, used only by the screen-painting and display-closing steps of the
    /// eyedropper test.
    /// </summary>
    [DllImport("libX11.so.6")] static extern IntPtr XOpenDisplay(IntPtr name);
    [DllImport("libX11.so.6")] static extern IntPtr XDefaultRootWindow(IntPtr display);
    [DllImport("libX11.so.6")] static extern int XSetWindowBackground(IntPtr display, IntPtr window, ulong pixel);
    [DllImport("libX11.so.6")] static extern int XClearWindow(IntPtr display, IntPtr window);
    [DllImport("libX11.so.6")] static extern int XFlush(IntPtr display);
    [DllImport("libX11.so.6")] static extern int XCloseDisplay(IntPtr display);
    /// <summary>
    /// libc calls, used to remove and restore DISPLAY in the native environment.
    /// </summary>
    [DllImport("libc")] static extern int unsetenv(string name);
    [DllImport("libc")] static extern int setenv(string name, string value, int overwrite);
}
