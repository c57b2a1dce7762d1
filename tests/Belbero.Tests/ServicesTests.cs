// The services, service detail and terminal sections of the real MainView on a real MainViewModel,
// against the agent stand-in: each test works the view's own rows and buttons, then checks what the
// agent's next read and the view show.
#pragma warning disable xUnit1051 // the client calls run with their default tokens, as the app makes them
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Shapes;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Belbero.App.Services;
using Belbero.App.ViewModels;
using Belbero.App.Views;
using Belbero.Contracts;
using static Belbero.Tests.AgentFixture;

namespace Belbero.Tests;

public sealed class ServicesTests(AgentFixture agent) : IClassFixture<AgentFixture>
{
    /// <summary>
    /// A client of its own, used to read the agent's state directly instead of through the app's
    /// view.
    /// </summary>
    readonly BelberoClient _agent = agent.Client();

    /// <summary>The control a list built for the item that matches.</summary>
    static Control Row(MainView view, string list, Func<object?, bool> item) =>
        view.FindControl<ItemsControl>(list)!.GetVisualDescendants().OfType<Control>().First(c => c.GetVisualParent() is ContentPresenter && item(c.DataContext));

    /// <summary>
    /// Single throws when no visible button or more than one has this text, so a hidden copy
    /// elsewhere in the tree cannot be clicked by mistake.
    /// </summary>
    static Button Button(Control root, string content) =>
        root.GetVisualDescendants().OfType<Button>().Single(b => b.Content as string == content && b.IsEffectivelyVisible);

    /// <summary>
    /// The texts come in visual-tree order, which the tests' Take(n) checks rely on to read a row's
    /// first lines.
    /// </summary>
    static IEnumerable<string?> Texts(Control root) => root.GetVisualDescendants().OfType<TextBlock>().Select(t => t.Text);

    /// <summary>
    /// The cast throws if the row's first ellipse is filled with anything but a solid brush.
    /// </summary>
    static Color Dot(Control row) => ((ISolidColorBrush)row.GetVisualDescendants().OfType<Ellipse>().First().Fill!).Color;

    [AvaloniaFact]
    public async Task Row_buttons_stop_start_and_restart_and_the_row_shows_the_new_state()
    {
        var (_, view, _) = await agent.OpenAppAsync("ChipServices", 1200, 800);
        // A function rather than a variable, so each check finds the row the list shows at that
        // moment instead of a control held from before a click.
        Control Samba() => Row(view, "ServicesList", x => x is ServiceItem { Name: "smbd.service" });
        Assert.Equal(["Partage de fichiers (Samba)", "smbd.service", "running"], Texts(Samba()).Take(3));
        Assert.Equal(Color.Parse("#0ca30c"), Dot(Samba()));

        await Click(Button(Samba(), "■"));
        Assert.Equal(ServiceState.Inactive, (await _agent.GetServiceAsync("smbd.service"))!.State);
        // Once stopped, the row shows "dead" instead of "running".
        Assert.Contains("dead", Texts(Samba()));
        // The same color as the unknown state in the next test.
        Assert.Equal(Color.Parse("#8d84b0"), Dot(Samba()));

        await Click(Button(Samba(), "▶"));
        Assert.Equal(ServiceState.Running, (await _agent.GetServiceAsync("smbd.service"))!.State);
        Assert.Equal(Color.Parse("#0ca30c"), Dot(Samba()));

        Control Vpn() => Row(view, "ServicesList", x => x is ServiceItem { Name: "openvpn@client.service" });
        Assert.Equal(Color.Parse("#d03b3b"), Dot(Vpn()));
        // The VPN row starts with the third dot color checked here; after ↻ the agent reports the
        // running substate and the row takes the running color.
        await Click(Button(Vpn(), "↻"));
        Assert.Equal("running", (await _agent.GetServiceAsync("openvpn@client.service"))!.SubState);
        Assert.Equal(Color.Parse("#0ca30c"), Dot(Vpn()));
    }

    [AvaloniaFact]
    public async Task A_row_with_no_web_UI_hides_the_globe_and_an_unknown_state_gets_the_muted_dot()
    {
        var (vm, view, _) = await agent.OpenAppAsync("ChipServices", 1200, 800);
        // Exactly one visible 🌐 button: this row has a web UI.
        Assert.Single(Row(view, "ServicesList", x => x is ServiceItem { Name: "hyperion@kiosk.service" })
            .GetVisualDescendants().OfType<Button>(), b => b.Content as string == "🌐" && b.IsEffectivelyVisible);
        var dns = Row(view, "ServicesList", x => x is ServiceItem { Name: "dnsmasq.service" });
        Assert.DoesNotContain(dns.GetVisualDescendants().OfType<Button>(), b => b.Content as string == "🌐" && b.IsEffectivelyVisible);

        // A state this client does not know (a newer agent's), as a refresh hands it to the row.
        vm.Services.Single(s => s.Name == "dnsmasq.service").Update(new ServiceStatus("dnsmasq.service", "dnsmasq", (ServiceState)9, "maintenance"));
        // Update runs outside any click, so queued UI work is run by hand before the row is read.
        Dispatcher.UIThread.RunJobs();
        Assert.Contains("maintenance", Texts(dns));
        // The out-of-range value 9 falls back to the dot color also used for "dead".
        Assert.Equal(Color.Parse("#8d84b0"), Dot(dns));
    }

    [AvaloniaFact]
    public async Task Detail_shows_logs_at_their_end_and_runs_Hyperion_and_Homebridge_controls_through_its_rows()
    {
        // A 200-pixel-high window keeps the journal taller than its scroll view, so the scroll
        // position below can be tested.
        var (vm, view, _) = await agent.OpenAppAsync("ChipServices", 700, 200);
        await Click(Button(Row(view, "ServicesList", x => x is ServiceItem { Name: "hyperion@kiosk.service" }), "Détails"));
        // Once Détails is clicked the list is no longer effectively visible, so from here on the
        // Button helper's visibility filter leaves only the detail header's ■ and ▶, not those of
        // every list row.
        Assert.False(view.FindControl<ItemsControl>("ServicesList")!.IsEffectivelyVisible);
        var logs = view.FindControl<SelectableTextBlock>("LogsOutput")!;
        // The view's text must equal the agent's last 150 lines joined with "\n", with no trailing
        // newline.
        Assert.Equal(string.Join("\n", (await _agent.GetLogsAsync("hyperion@kiosk.service", 150))!.Lines), logs.Text);

        // The header's ■ and ▶ act on the unit, refresh the list's row and add journal lines, shown at their end.
        await Click(Button(view, "■"));
        Assert.Equal("dead", vm.Services.Single(s => s.Name == "hyperion@kiosk.service").StateText);
        await Click(Button(view, "▶"));
        Assert.EndsWith("Started Hyperion ambient light (kiosk).", logs.Text);
        var scroll = view.FindControl<ScrollViewer>("LogsScroll")!;
        // Checked before the next assertion: when the text fits, extent minus viewport is zero and
        // a zero offset would pass it without any scrolling.
        Assert.True(scroll.Offset.Y > 0);
        // The view sits at its end when the offset equals the extent minus the viewport, compared
        // to one decimal place.
        Assert.Equal(scroll.Extent.Height - scroll.Viewport.Height, scroll.Offset.Y, 1);

        var audio = () => Row(view, "HyComponentsList", x => x is HyperionComponentVm { Name: "AUDIO" });
        Assert.Contains("désactivé", Texts(audio()));
        await Click(Button(audio(), "Activer"));
        Assert.True((await _agent.GetHyperionAsync())!.Components.Single(c => c.Name == "AUDIO").Enabled);
        // Assert.Contains on the row's texts matches whole strings, so "activé" is not met by the
        // earlier "désactivé".
        Assert.Contains("activé", Texts(audio()));
        await Click(Button(view, "Éteindre"));
        Assert.False((await _agent.GetHyperionAsync())!.On);
        Assert.Contains("Éteint", Texts(view));

        await Click(Button(view, "← Services"));
        await Click(Button(Row(view, "ServicesList", x => x is ServiceItem { Name: "homebridge.service" }), "Détails"));
        var plug = () => Row(view, "HbDevicesList", x => x is HomebridgeDevice { UniqueId: "hb-prise-tv" });
        Assert.Equal(["Prise TV", "éteint"], Texts(plug()).Take(2));
        await Click(Button(plug(), "Allumer / Éteindre"));
        Assert.True((await _agent.GetHomebridgeAsync()).Devices.Single(d => d.UniqueId == "hb-prise-tv").On);
        Assert.Contains("allumé", Texts(plug()));
        // The lamp row, not clicked in this test, shows its on state and 60 % brightness on one
        // line.
        Assert.Contains("allumé · 60 %", Texts(Row(view, "HbDevicesList", x => x is HomebridgeDevice { UniqueId: "hb-lampe-salon" })));
    }

    [AvaloniaFact]
    public async Task Terminal_runs_the_typed_command_on_Enter_and_shows_output_exit_code_and_its_end()
    {
        var (vm, view, _) = await agent.OpenAppAsync("ChipTerminal", 1000, 300);
        var box = view.FindControl<TextBox>("TerminalCommand")!;
        var output = view.FindControl<SelectableTextBlock>("TerminalOutput")!;
        async Task Type(string command)
        {
            // Focus comes first so the Enter key press lands on this box.
            box.Focus();
            // The text is set in one step rather than typed key by key; only Enter is sent as
            // input.
            box.Text = command;
            ((Window)TopLevel.GetTopLevel(view)!).KeyPressQwerty(PhysicalKey.Enter, RawInputModifiers.None);
            // The command's task is awaited when one has started, so the output is complete before
            // it is read.
            if (vm.RunTerminalCommand.ExecutionTask is { } running) await running;
            // Flushes the work the finished command posted to the UI thread, so bindings have
            // reached the controls before any assertion.
            Dispatcher.UIThread.RunJobs();
        }

        await Type("echo hello");
        Assert.Equal("$ echo hello\nhello\n", output.Text);
        // The box is cleared once the command has run.
        Assert.Equal("", box.Text);
        await Click(Button(view, "Exécuter"));
        Assert.Equal("$ echo hello\nhello\n", output.Text); // an empty command sends nothing

        await Type("seq 1 40; ls /nonexistent");
        Assert.Contains("\n40\n", output.Text);
        // The line's exit status is that of its last command, ls, which fails on the missing path
        // with code 2, printed after its error.
        Assert.EndsWith("No such file or directory\n(code de sortie 2)\n", output.Text);
        var scroll = view.FindControl<ScrollViewer>("TermScroll")!;
        Assert.True(scroll.Offset.Y > 0);
        Assert.Equal(scroll.Extent.Height - scroll.Viewport.Height, scroll.Offset.Y, 1);
    }
}
