// BelberoClient (the app's own class) against the plain stand-in for the Belbero agent (stubs/agent),
// started in-process on a free loopback port. Each test checks what a change did to the next read,
// on items no other test touches; the tests of one class run one after the other.
#pragma warning disable xUnit1051 // the client calls run with their default tokens, as the app makes them
using System.Net;
using System.Net.Sockets;
using Belbero.Agent;
using Belbero.App.Services;
using Belbero.Contracts;
using Avalonia.Automation.Peers;
using Avalonia.Automation.Provider;
using Avalonia.Controls;
using Avalonia.Threading;
using Belbero.App.ViewModels;
using Belbero.App.Views;
using CommunityToolkit.Mvvm.Input;
using Microsoft.AspNetCore.Builder;

namespace Belbero.Tests;

/// <summary>
/// Started once for the whole AgentTests class and shared by its tests, so items one test changes
/// stay changed for the tests that run after it.
/// </summary>
public sealed class AgentFixture : IAsyncLifetime
{
    public WebApplication App { get; private set; } = null!;
    public string Url => App.Urls.First();

    /// <summary>
    /// Port 0 lets the OS pick a free loopback port; Url is read from App.Urls after start, so it
    /// names the port actually bound.
    /// </summary>
    public async ValueTask InitializeAsync() => App = await AgentHost.StartAsync("--port", "0");
    public ValueTask DisposeAsync() => App.DisposeAsync();

    /// <summary>
    /// A blank key is the owner: AgentState.Identify maps "" to the owner account, so the default
    /// client has every right.
    /// </summary>
    public BelberoClient Client(string key = "")
    {
        var c = new BelberoClient();
        c.Configure(Url, key);
        return c;
    }

    /// <summary>
    /// The app as a user starts it against this stand-in: MainView in a shown window, loaded, on the
    /// section of the chip.
    /// </summary>
    public async Task<(MainViewModel Vm, MainView View, Window Window)> OpenAppAsync(string? chip, double width, double height)
    {
        var vm = new MainViewModel();
        vm.Client.Configure(Url, "");
        var view = new MainView { DataContext = vm };
        var window = new Window { Width = width, Height = height, Content = view };
        // The window is shown before LoadAsync, so the view is attached and its bindings live when
        // the loaded data arrives.
        window.Show();
        await vm.LoadAsync();
        // The chip is the name of a RadioButton in MainView; checking it switches the section, and
        // a wrong name throws here because of the null-forgiving FindControl.
        if (chip is not null) view.FindControl<RadioButton>(chip)!.IsChecked = true;
        // Runs the dispatcher jobs queued by the load and the chip change, so layout and bindings
        // have settled before the caller looks at them.
        Dispatcher.UIThread.RunJobs();
        return (vm, view, window);
    }

    /// <summary>A user's click through the button's automation peer.</summary>
    public static void Invoke(Button b) => ((IInvokeProvider)ControlAutomationPeer.CreatePeerForElement(b)).Invoke();

    /// <summary>A user's click: the button runs its command, awaited to its end.</summary>
    public static async Task Click(Button b)
    {
        Invoke(b);
        // Invoke only starts the command; an IAsyncRelayCommand keeps its running task in
        // ExecutionTask, which is awaited so the click's effect is complete; other commands have
        // run already.
        if (b.Command is IAsyncRelayCommand { ExecutionTask: { } running }) await running;
        // Drains UI work the command posted while it ran.
        Dispatcher.UIThread.RunJobs();
    }
}

public sealed class AgentTests(AgentFixture agent) : IClassFixture<AgentFixture>
{
    /// <summary>
    /// xUnit makes a new AgentTests for each test, so each test gets its own client against the one
    /// shared agent.
    /// </summary>
    readonly BelberoClient _c = agent.Client();

    [Fact]
    public async Task Project_health_follows_a_stop_and_a_restart_and_an_unknown_service_is_refused()
    {
        const string unit = "hyperion@kiosk.service";
        Assert.True((await _c.ApplyActionAsync(unit, ServiceAction.Stop))!.Success);
        // Stopping the Hyperion unit is expected to lower the ambilight project's health from "ok"
        // to "degrade".
        Assert.Equal("degrade", (await _c.GetProjectsAsync()).Single(p => p.Id == "ambilight").Sante.Statut);

        await _c.ApplyActionAsync(unit, ServiceAction.Restart);
        Assert.Equal("ok", (await _c.GetProjectsAsync()).Single(p => p.Id == "ambilight").Sante.Statut);

        // AgentState.Apply finds no unit by that name and returns false without adding a journal
        // line.
        Assert.False((await _c.ApplyActionAsync("nope.service", ServiceAction.Start))!.Success);
        Assert.Null(await _c.GetServiceAsync("nope.service"));
    }

    [Fact]
    public async Task Vpn_and_adblock_refresh_show_on_the_next_read_and_an_unknown_switch_is_refused()
    {
        // "teleport" is not a switch the agent knows, so the request is refused.
        Assert.False(await _c.PostNetControlAsync(new NetControlRequest("10.20.0.31", "teleport", true)));

        Assert.True(await _c.SetVpnAsync("wireguard", true));
        Assert.True((await _c.GetNetGuardAsync())!.Wireguard.Active);
        Assert.True(await _c.SetVpnAsync("wireguard", false));
        Assert.False((await _c.GetNetGuardAsync())!.Wireguard.Active);

        Assert.True(await _c.RefreshAdblockAsync());
        // Asks for one journal line and expects the refresh to have written it.
        Assert.Contains("refreshed", (await _c.GetLogsAsync("dnsmasq.service", 1))!.Lines[0]);
    }

    [Fact]
    public async Task Licence_keys_and_account_logins_identify_their_holder_until_removed()
    {
        var created = (await _c.CreateLicenseAsync("Tablette test", "invite"))!;
        var byKey = agent.Client(created.Key);
        Assert.Equal((MeStatus.Ok, "Tablette test"), ((await byKey.GetMeStatusAsync()).Status, (await byKey.GetMeAsync())!.Name));
        Assert.True(await _c.RevokeLicenseAsync(created.Key));
        // Once revoked, the key is no longer in the list: Identify's licence lookup gets -1 and
        // returns null, which the client reports as Unauthorized.
        Assert.Equal(MeStatus.Unauthorized, (await byKey.GetMeStatusAsync()).Status);
        // A blank licence name is refused with a null answer.
        Assert.Null(await _c.CreateLicenseAsync("", "invite"));

        Assert.Equal((true, (string?)null), await _c.RegisterAsync(agent.Url, "testeur", "pass-1", "t@example.org"));
        var login = (await _c.LoginAsync(agent.Url, "testeur", "pass-1", "device-1"))!;
        Assert.Equal("invite", login.Role);
        Assert.Null(await _c.LoginAsync(agent.Url, "testeur", "wrong", ""));
        var user = agent.Client(login.Token);
        // Logging in with "device-1" recorded that device on the account.
        Assert.Equal(["device-1"], (await user.GetMyAccountAsync())!.Devices);
        Assert.True(await user.ChangePasswordAsync("pass-1", "pass-2"));
        Assert.NotNull(await _c.LoginAsync(agent.Url, "testeur", "pass-2", ""));

        Assert.True(await _c.DeleteAccountAsync("testeur"));
        // The token still maps to "testeur" in Tokens, but FindAccount no longer finds the account
        // and no licence has that key, so Identify returns null.
        Assert.Equal(MeStatus.Unauthorized, (await user.GetMeStatusAsync()).Status);
    }

    [Fact]
    public async Task Integrations_config_changes_the_next_read()
    {
        Assert.False((await _c.GetConfigAsync())!.BrevoConfigured);
        // ConfigKey turns "brevo_api_key" into "brevoapikey", which starts with "brevo" and has
        // the non-empty value "k", so Configured("brevo") becomes true.
        Assert.True(await _c.SetConfigAsync(new() { ["brevo_api_key"] = "k" }));
        Assert.True((await _c.GetConfigAsync())!.BrevoConfigured);
    }

    [Fact]
    public async Task AppleTv_Xgimi_power_and_Bambu_commands_change_their_state()
    {
        Assert.True(await _c.SetPowerAsync(false));
        Assert.False((await _c.GetAppleTvAsync())!.On);
        Assert.False((await _c.GetXgimiAsync())!.On);
        Assert.True(await _c.SetPowerAsync(true));
        await _c.PostAppleTvCommandAsync(new AppleTvCommand("home"));
        // Two reads: power back on and the "home" command leave the Apple TV on with no app open.
        Assert.Equal((true, (string?)null), ((await _c.GetAppleTvAsync())!.On, (await _c.GetAppleTvAsync())!.App));

        var volume = (await _c.GetXgimiAsync())!.Volume;
        Assert.True(await _c.PostXgimiCommandAsync("voldown"));
        Assert.Equal(volume - 1, (await _c.GetXgimiAsync())!.Volume);
        Assert.False(await _c.PostXgimiCommandAsync("warp"));

        Assert.Equal("RUNNING", (await _c.GetBambuAsync())!.State);
        await _c.PostBambuCommandAsync(new BambuCommand("pause"));
        Assert.Equal("PAUSE", (await _c.GetBambuAsync())!.State);
        await _c.PostBambuCommandAsync(new BambuCommand("resume"));
        Assert.Equal("RUNNING", (await _c.GetBambuAsync())!.State);
        // The camera frame starts with the PNG signature.
        Assert.Equal([0x89, 0x50, 0x4E, 0x47], (await _c.GetBambuCameraAsync())![..4]);
    }

    [Fact]
    public async Task Sound_sets_the_Xgimi_volume_refuses_a_level_past_100_and_falls_back_when_unconfigured()
    {
        // Turns the Xgimi on whatever power state the test before left.
        await _c.SetPowerAsync(true);
        Assert.True(await _c.SoundSetAsync(40));
        Assert.Equal(40, (await _c.GetXgimiAsync())!.Volume);
        // A level past 100 is refused.
        Assert.False(await _c.SoundSetAsync(150));

        // A second agent of its own, with sound marked unconfigured, so the shared agent's sound
        // stays configured; it is disposed when the test ends.
        await using var app = await AgentHost.StartAsync("--port", "0", "--unconfigured", "sound");
        var c = new BelberoClient();
        c.Configure(app.Urls.First(), "");
        var volume = (await c.GetXgimiAsync())!.Volume;
        // With sound unconfigured, "up" falls back to the Xgimi and raises its volume by one.
        Assert.True(await c.SoundAsync("up"));
        Assert.Equal(volume + 1, (await c.GetXgimiAsync())!.Volume);
    }

    [Fact]
    public async Task Speed_test_and_metrics_measure_this_machine()
    {
        Assert.True(await _c.PingAsync());
        var s = (await _c.RunSpeedTestAsync())!;
        Assert.True(s.DownloadMbps > 0 && s.UploadMbps > 0 && s.LatencyMs >= 0);
        // An agent whose speed test takes longer than the client's usual 8 s still gives its result.
        await using var slow = WebApplication.CreateSlimBuilder().Build();
        slow.Urls.Add("http://127.0.0.1:0");
        // Waits 9 s, past the client's usual 8 s, then answers with the result measured above.
        slow.MapPost("/api/network/speedtest", async () => { await Task.Delay(TimeSpan.FromSeconds(9)); return s; });
        await slow.StartAsync();
        var c = new BelberoClient();
        c.Configure(slow.Urls.First(), "");
        // The records compare by value, so the same numbers must come back through the slow path.
        Assert.Equal(s, await c.RunSpeedTestAsync());
        var m = (await _c.GetMetricsAsync())!;
        // Each percentage must lie in 0..100; memory in use on this machine is expected to be
        // above zero.
        Assert.True(m.UptimeSeconds > 0 && m.MemoryPercent is > 0 and <= 100 && m.DiskPercent is >= 0 and <= 100 && m.CpuPercent is >= 0 and <= 100);
    }

    [Fact]
    public async Task Keys_no_key_is_the_owner_and_a_rejected_key_is_Unauthorized()
    {
        Assert.Equal((MeStatus.Ok, "owner"), ((await _c.GetMeStatusAsync()).Status, (await _c.GetMeAsync())!.Role));
        // "not-a-key" is neither blank, a configured key, a login token nor a licence key, so
        // Identify returns null.
        Assert.Equal(MeStatus.Unauthorized, (await agent.Client("not-a-key").GetMeStatusAsync()).Status);
    }

    [Fact]
    public async Task A_refused_registration_gives_its_message()
    {
        // "alex" is expected to be taken already, so registration gives the agent's French refusal
        // message.
        Assert.Equal((false, "Identifiant déjà pris ou invalide."), await _c.RegisterAsync(agent.Url, "alex", "whatever", ""));
    }

    [Fact]
    public async Task Unconfigured_Homebridge_and_Govee_answer_501()
    {
        await using var app = await AgentHost.StartAsync("--port", "0", "--unconfigured", "homebridge,govee");
        var c = new BelberoClient();
        c.Configure(app.Urls.First(), "");
        // Unconfigured Homebridge reads as not configured with no devices.
        Assert.Equal((false, 0), ((await c.GetHomebridgeAsync()).Configured, (await c.GetHomebridgeAsync()).Devices.Count));
        Assert.Empty(await c.GetGoveeAsync());
    }

    [Fact]
    public async Task An_unreachable_agent_gives_the_empty_answers()
    {
        // Binding to port 0 and releasing it at once yields a loopback port with nothing behind
        // it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop(); // nothing listens there now
        var c = new BelberoClient();
        c.Configure("127.0.0.1:" + port, "");
        Assert.False(await c.PingAsync());
        Assert.Equal(MeStatus.Unreachable, (await c.GetMeStatusAsync()).Status);
        Assert.Null(await c.GetNetworkAsync());
        Assert.Null(await c.SearchMediaAsync("dune"));
        Assert.Empty(await c.GetLicensesAsync());
        Assert.Empty(await c.GetPrefsAsync());
        // Unlike the unconfigured agent's answer above, an unreachable agent reports Homebridge as
        // configured with no devices.
        Assert.Equal((true, 0), ((await c.GetHomebridgeAsync()).Configured, (await c.GetHomebridgeAsync()).Devices.Count));
        Assert.Equal((false, "Agent injoignable."), await c.RegisterAsync("127.0.0.1:" + port, "x", "y", ""));
        // The command result comes back with exit code -1 when the agent can't be reached.
        Assert.Equal(-1, (await c.ExecAsync("true"))!.ExitCode);
        // The service list is the exception: it throws rather than giving an empty answer.
        await Assert.ThrowsAnyAsync<HttpRequestException>(() => c.GetServicesAsync());
    }
}
