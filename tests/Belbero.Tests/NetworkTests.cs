// The "Réseau" and "Box" sections of the real MainView, on the agent stand-in: each test clicks the
// cards' own controls and checks what the agent's next GET shows.
#pragma warning disable xUnit1051 // the client calls run with their default tokens, as the app makes them
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Belbero.App.Services;
using Belbero.App.ViewModels;
using Belbero.App.Views;
using Belbero.Contracts;
using CommunityToolkit.Mvvm.Input;

namespace Belbero.Tests;

/// <summary>
/// All tests of this class share one AgentFixture. Each test finds a card by its view model and
/// clicks the card's own buttons and text boxes.
/// </summary>
public sealed class NetworkTests(AgentFixture agent) : IClassFixture<AgentFixture>
{
    /// <summary>
    /// A single client reads the agent's state for all the checks of this class.
    /// </summary>
    readonly BelberoClient _agent = agent.Client();

    /// <summary>A mouse click at the button's centre, then its command's run awaited.</summary>
    static async Task Click(Button b)
    {
        var top = TopLevel.GetTopLevel(b)!;
        top.UpdateLayout();
        AvaloniaHeadlessPlatform.ForceRenderTimerTick(); // the pointer's hit test reads the rendered scene
        var p = b.TranslatePoint(new Point(b.Bounds.Width / 2, b.Bounds.Height / 2), top)!.Value;
        top.MouseDown(p, MouseButton.Left);
        top.MouseUp(p, MouseButton.Left);
        // When the command is an async relay command with a running task, Click waits for it. Any
        // other command is not awaited.
        if (b.Command is IAsyncRelayCommand { ExecutionTask: { } run }) await run;
        Dispatcher.UIThread.RunJobs();
    }

    /// <summary>
    /// The card is the first ContentPresenter whose DataContext the predicate accepts, which is how
    /// the lists' item containers are found.
    /// </summary>
    static Control Card(Control view, Func<object?, bool> item) =>
        view.GetVisualDescendants().OfType<ContentPresenter>().First(c => item(c.DataContext));
    /// <summary>
    /// Only effectively visible controls match, so buttons and boxes hidden in another state of the
    /// card are skipped.
    /// </summary>
    static T Of<T>(Control root, Func<T, bool> match) where T : Control =>
        root.GetVisualDescendants().OfType<T>().First(c => c.IsEffectivelyVisible && match(c));
    /// <summary>
    /// Equals also handles a null Content.
    /// </summary>
    static Button Btn(Control root, string content) => Of<Button>(root, b => Equals(b.Content, content));
    static Button Cls(Control root, string cls) => Of<Button>(root, b => b.Classes.Contains(cls));
    static IEnumerable<string?> Texts(Control root) =>
        root.GetVisualDescendants().OfType<TextBlock>().Where(t => t.IsEffectivelyVisible).Select(t => t.Text);

    /// <summary>
    /// The pencil button opens the card's name box, the text is replaced, and the check button
    /// confirms it.
    /// </summary>
    static async Task Rename(Control card, string name)
    {
        await Click(Btn(card, "✎"));
        Of<TextBox>(card, _ => true).Text = name;
        await Click(Btn(card, "✓"));
    }

    [AvaloniaFact]
    public async Task Network_card_renames_switches_adblock_and_shows_the_bars()
    {
        var (vm, view, _) = await agent.OpenAppAsync("ChipNetwork", 1300, 1400);
        var tv = Card(view, d => d is NetDeviceVm { Ip: "10.20.0.30" });

        await Rename(tv, "Apple TV salon");
        // The agent's prefs store the new name under the device's MAC address.
        Assert.Equal("Apple TV salon", (await _agent.GetPrefsAsync())["f0:b3:ec:00:00:30"].Name);
        Assert.Contains("Apple TV salon", Texts(tv));

        // The nc0 switch turns ad blocking on for this device's IP, and its label changes to the
        // enabled text.
        await Click(Cls(tv, "nc0"));
        Assert.Contains("10.20.0.30", (await _agent.GetNetControlAsync())!.Adblock);
        Assert.Equal("Anti-pub activé", Cls(tv, "nc0").Content);

        // The Apple TV receives the most (6 Mo/s) and sends 80 Ko/s against the largest 400 Ko/s.
        Assert.Equal([1.0, 0.2], tv.GetVisualDescendants().OfType<ProgressBar>().Select(p => p.Value));
        // The received and sent rates are shown as text as well as bars.
        Assert.Contains("↓ 6 Mo/s", Texts(tv));
        Assert.Contains("↑ 80 Ko/s", Texts(tv));
    }

    [AvaloniaFact]
    public async Task Network_cancel_keeps_the_name_and_the_switches_wait_while_busy()
    {
        var (_, view, _) = await agent.OpenAppAsync("ChipNetwork", 1300, 1400);
        var phone = Card(view, d => d is NetDeviceVm { Ip: "10.20.0.21" });

        // Its name is the one from the prefs; a cancelled rename sends nothing and keeps it.
        await Click(Btn(phone, "✎"));
        Of<TextBox>(phone, _ => true).Text = "Autre nom";
        // The cross button cancels the rename. The name shown and the name stored in the prefs
        // both stay as they were.
        await Click(Btn(phone, "✕"));
        Assert.Contains("Téléphone de Léa", Texts(phone));
        Assert.Equal("Téléphone de Léa", (await _agent.GetPrefsAsync())["3c:22:fb:00:00:21"].Name);

        // While the gateway call runs, Busy disables the other switch too; it is enabled again after.
        var (adblock, gateway) = (Cls(phone, "nc0"), Cls(phone, "nc1"));
        var enabled = new List<bool>();
        // Records every change of the ad-block switch's IsEnabled while the gateway switch is
        // clicked.
        adblock.PropertyChanged += (_, e) => { if (e.Property == InputElement.IsEnabledProperty) enabled.Add(adblock.IsEnabled); };
        await Click(gateway);
        // Exactly one disable and one enable: the switch goes off while the call runs and back on
        // once it ends.
        Assert.Equal([false, true], enabled);
        Assert.Contains("10.20.0.21", (await _agent.GetNetControlAsync())!.Gateway);
        Assert.Equal("Via le Pi", gateway.Content);
    }

    [AvaloniaFact]
    public async Task Box_card_renames_pins_and_unpins_its_device()
    {
        const string mac = "a4:83:e7:00:00:22";
        var (_, view, _) = await agent.OpenAppAsync("ChipBox", 1300, 1400);
        var card = Card(view, d => d is BoxDeviceVm { MacAddress: mac });

        await Rename(card, "Mac d'Alex");
        Assert.Equal("Mac d'Alex", (await _agent.GetBoxAsync())!.Devices.Single(d => d.Mac == mac).Name);
        Assert.Contains("Mac d'Alex", Texts(card));

        // "Modifier" opens the card's edit controls, where the pin button appears.
        await Click(Btn(card, "Modifier"));
        await Click(Btn(card, "📌 Fixer cette IP"));
        Assert.Contains((await _agent.GetBoxAsync())!.Dhcp.Reservations, r => r.Mac == mac && r.Ip == "10.20.0.22");
        Assert.Contains("IP fixe", Texts(card));

        await Click(Btn(card, "Retirer l'IP fixe"));
        Assert.DoesNotContain((await _agent.GetBoxAsync())!.Dhcp.Reservations, r => r.Mac == mac);
        Assert.DoesNotContain("IP fixe", Texts(card));
    }

    static Grid FillAddRow(Control view, string name, string external, string ip, string port)
    {
        // Fills the text boxes of the add row by their classes: pf0 for the name, pf2 for the
        // external port, pf3 for the IP and pf4 for the internal port. The row is returned so the
        // caller can pick the protocol and click pf5 to add the rule.
        var row = Of<Grid>(view, g => g.Classes.Contains("pfRow"));
        foreach (var (cls, text) in new[] { ("pf0", name), ("pf2", external), ("pf3", ip), ("pf4", port) })
            row.Children.OfType<TextBox>().Single(t => t.Classes.Contains(cls)).Text = text;
        return row;
    }

    [AvaloniaFact]
    public async Task Box_port_forward_row_adds_a_rule_and_its_cross_deletes_one()
    {
        var (_, view, _) = await agent.OpenAppAsync("ChipBox", 1300, 1400);
        var row = FillAddRow(view, "Web", "8443", "10.20.0.2", "443");
        row.Children.OfType<ComboBox>().Single().SelectedItem = "UDP";
        await Click(Cls(row, "pf5"));
        // The new rule is found by its external port and checked field by field, with the internal
        // port read as the number 443.
        var added = (await _agent.GetBoxAsync())!.PortForwards.Single(p => p.ExternalPort == 8443);
        Assert.Equal(("Web", "UDP", "10.20.0.2", 443), (added.Name, added.Protocol, added.InternalIp, added.InternalPort));
        Assert.Contains("ext 8443", Texts(Card(view, r => r is BoxPortForward { ExternalPort: 8443 })));

        // Deleting rule pf2 also removes the OpenVPN label from the view.
        await Click(Btn(Card(view, r => r is BoxPortForward { Id: "pf2" }), "✕"));
        Assert.DoesNotContain((await _agent.GetBoxAsync())!.PortForwards, p => p.Id == "pf2");
        Assert.DoesNotContain("OpenVPN", Texts(view));
    }

    [AvaloniaFact]
    public async Task Box_bad_port_sends_nothing_and_an_offline_device_shows_its_state()
    {
        var (_, view, _) = await agent.OpenAppAsync("ChipBox", 1300, 1400);
        // The internal port "27o15" has a letter o, so it is not a number and no rule with
        // external port 27015 reaches the agent.
        var row = FillAddRow(view, "Jeu", "27015", "10.20.0.22", "27o15");
        await Click(Cls(row, "pf5"));
        Assert.DoesNotContain((await _agent.GetBoxAsync())!.PortForwards, p => p.ExternalPort == 27015);

        // One card is checked for the offline label and another for the online label.
        Assert.Contains("Hors ligne", Texts(Card(view, d => d is BoxDeviceVm { MacAddress: "00:1b:a9:00:00:50" })));
        Assert.Contains("En ligne", Texts(Card(view, d => d is BoxDeviceVm { MacAddress: "dc:a6:32:00:00:02" })));
    }
}
