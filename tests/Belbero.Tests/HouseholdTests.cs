// The licences, accounts and streaming sections (J7, J8, J9): the real MainView and MainViewModel
// against the agent stand-in, driven through the cards' own buttons; each test checks what the
// agent's next read gives, on items no other test of this class touches.
#pragma warning disable xUnit1051 // the client calls run with their default tokens, as the app makes them
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using Belbero.App.ViewModels;
using Belbero.App.Views;
using CommunityToolkit.Mvvm.Input;
using static Belbero.Tests.AgentFixture;

namespace Belbero.Tests;

/// <summary>
/// Every test of this class shares one AgentFixture, so changes one test makes to the agent are
/// still there for the tests that run after it. Each test opens its own MainView on a named section
/// through OpenAppAsync and drives it through the cards' own buttons.
/// </summary>
public sealed class HouseholdTests(AgentFixture agent) : IClassFixture<AgentFixture>
{
    /// <summary>
    /// Searches the visual tree, so only realized and templated controls are found, and a card must
    /// be on screen for its inner controls to match.
    /// </summary>
    static IEnumerable<T> All<T>(Visual scope) => scope.GetVisualDescendants().OfType<T>();

    /// <summary>The card (or chip) of the list whose item matches.</summary>
    static Control Card<T>(MainView view, string list, Func<T, bool> pick) =>
        view.FindControl<ItemsControl>(list)!.GetRealizedContainers().Single(c => c.DataContext is T t && pick(t));

    /// <summary>
    /// Compares Content as a string, exactly. Single throws if no button or more than one button
    /// has that text, so an ambiguous label fails the test instead of clicking the wrong button.
    /// </summary>
    static Button Btn(Visual scope, string content) => All<Button>(scope).Single(b => b.Content as string == content);
    /// <summary>
    /// Takes the first button in visual order, which in these cards is the header that opens the
    /// card. If the card template puts another button first, every Header call breaks.
    /// </summary>
    static Button Header(Visual card) => All<Button>(card).First();

    /// <summary>
    /// The text must also be effectively visible. This makes text in the collapsed body of a card
    /// count as not shown, which is how the tests tell an open card from a closed one.
    /// </summary>
    static bool Shows(Visual scope, string text) =>
        All<TextBlock>(scope).Any(t => t.Text == text && t.IsEffectivelyVisible);

    [AvaloniaFact]
    public async Task Licence_cards_expand_revoke_and_the_licRow_creates_one()
    {
        // Only the view is needed here. The tuple's view model and window are discarded.
        var (_, view, _) = await agent.OpenAppAsync("ChipLicences", 1000, 900);
        var tablet = Card<LicenseCardVm>(view, "LicenseList", l => l.Name == "Tablette salon");
        // The device label is in the card's body, so it is hidden until the header is clicked.
        Assert.False(Shows(tablet, "iPad salon"));
        await Click(Header(tablet));
        Assert.True(Shows(tablet, "iPad salon"));
        Assert.True(Shows(tablet, "BLB-7Q2M-K4XD"));

        // After the revoke, the key must be gone from the agent's next read and no container of
        // the rendered list may still carry the card.
        await Click(Btn(tablet, "🗑 Révoquer"));
        Assert.DoesNotContain(await agent.Client().GetLicensesAsync(), l => l.Key == "BLB-7Q2M-K4XD");
        Assert.DoesNotContain(All<Control>(view.FindControl<ItemsControl>("LicenseList")!), c => c.DataContext is LicenseCardVm { Name: "Tablette salon" });

        // These fields fill the creation row: a name, then a role picked from the ComboBox's
        // items. LicBtn then sends the new licence.
        view.FindControl<TextBox>("LicName")!.Text = "Télé chambre";
        view.FindControl<ComboBox>("LicRole")!.SelectedItem = "admin";
        await Click(view.FindControl<Button>("LicBtn")!);
        // Assert.Single with a predicate fails if two licences with that name exist, so a
        // duplicate send is caught here.
        var created = Assert.Single(await agent.Client().GetLicensesAsync(), l => l.Name == "Télé chambre");
        Assert.Equal("admin", created.Role);
        // The new card is open on its key.
        Assert.True(Shows(Card<LicenseCardVm>(view, "LicenseList", l => l.Key == created.Key), created.Key));
    }

    [AvaloniaFact]
    public async Task Account_cards_change_role_switch_guest_access_and_delete()
    {
        var (vm, view, _) = await agent.OpenAppAsync("ChipAccounts", 1000, 900);
        var nina = Card<AccountCardVm>(view, "AccountList", a => a.Username == "nina");
        await Click(Header(nina));
        // The open card holds a single role ComboBox. Picking a role sends nothing until Appliquer
        // is clicked.
        All<ComboBox>(nina).Single().SelectedItem = "admin";
        await Click(Btn(nina, "Appliquer"));
        Assert.Equal("admin", (await agent.Client().GetAccountsAsync()).Single(a => a.Username == "nina").Role);
        // The view model's badge must follow the agent's answer, not only the agent's stored role.
        Assert.Equal("admin", vm.Accounts.Single(a => a.Username == "nina").RoleBadge);

        var sam = Card<AccountCardVm>(view, "AccountList", a => a.Username == "sam");
        await Click(Header(sam));
        // The access toggle is found by its ServiceAccessVm rather than by its text. Two clicks
        // check that it turns on and then off, both in AllowedServices and in the button's "on"
        // class.
        var canal = All<Button>(sam).Single(b => b.DataContext is ServiceAccessVm { Service.Id: "canalplus" });
        await Click(canal);
        Assert.Contains("canalplus", (await agent.Client().GetAccountsAsync()).Single(a => a.Username == "sam").AllowedServices!);
        Assert.Contains("on", canal.Classes);
        await Click(canal);
        Assert.DoesNotContain("canalplus", (await agent.Client().GetAccountsAsync()).Single(a => a.Username == "sam").AllowedServices!);
        Assert.DoesNotContain("on", canal.Classes);

        // The card is looked up again and its header clicked before the delete button is searched
        // for inside it.
        nina = Card<AccountCardVm>(view, "AccountList", a => a.Username == "nina");
        await Click(Header(nina));
        await Click(Btn(nina, "🗑 Supprimer le compte"));
        Assert.DoesNotContain(await agent.Client().GetAccountsAsync(), a => a.Username == "nina");
        Assert.DoesNotContain(vm.Accounts, a => a.Username == "nina");
    }

    [AvaloniaFact]
    public async Task Streaming_lists_add_and_remove_household_and_personal_services()
    {
        var (vm, view, _) = await agent.OpenAppAsync("ChipStreaming", 1000, 900);
        // Each card in the addable list holds one button, and that button adds the service.
        await Click(All<Button>(Card<Belbero.Contracts.StreamingService>(view, "HouseholdAddable", s => s.Id == "disneyplus")).Single());
        Assert.Contains((await agent.Client().GetStreamingAsync())!.Household, s => s.Id == "disneyplus");
        // Once added, the service shows in the household list under its display name and leaves
        // the view model's addable list.
        Assert.True(Shows(Card<Belbero.Contracts.StreamingService>(view, "HouseholdServices", s => s.Id == "disneyplus"), "Disney+"));
        Assert.DoesNotContain(vm.HouseholdStreaming.Addable, s => s.Id == "disneyplus");

        await Click(Btn(Card<Belbero.Contracts.StreamingService>(view, "HouseholdServices", s => s.Id == "disneyplus"), "✕"));
        Assert.DoesNotContain((await agent.Client().GetStreamingAsync())!.Household, s => s.Id == "disneyplus");

        // The personal list gains deezer and loses spotify. The exact sequence checks below mean
        // no other personal service remains, in the agent and in the view model alike.
        await Click(All<Button>(Card<Belbero.Contracts.StreamingService>(view, "MineAddable", s => s.Id == "deezer")).Single());
        await Click(Btn(Card<Belbero.Contracts.StreamingService>(view, "MineServices", s => s.Id == "spotify"), "✕"));
        Assert.Equal(["deezer"], (await agent.Client().GetStreamingAsync())!.Mine.Select(s => s.Id));
        Assert.Equal(["deezer"], vm.MineStreaming.Services.Select(s => s.Id));
    }

    [AvaloniaFact]
    public async Task Empty_licence_name_sends_nothing()
    {
        var (vm, view, _) = await agent.OpenAppAsync("ChipLicences", 1000, 900);
        var before = (await agent.Client().GetLicensesAsync()).Count;
        // A name made only of spaces counts as empty.
        view.FindControl<TextBox>("LicName")!.Text = "   ";
        var create = view.FindControl<Button>("LicBtn")!;
        // Invoke, unlike the awaited Click, leaves the command's task to be inspected as it is
        // right after the button fires.
        Invoke(create);
        // The click's command ended at once, without waiting on any answer: nothing was sent.
        Assert.True(((IAsyncRelayCommand)create.Command!).ExecutionTask!.IsCompletedSuccessfully);
        // The count is unchanged both at the agent and in the view model's list.
        Assert.Equal(before, (await agent.Client().GetLicensesAsync()).Count);
        Assert.Equal(before, vm.Licenses.Count);
    }

    [AvaloniaFact]
    public async Task Guest_sees_the_access_block_an_admin_does_not_and_refused_calls_leave_the_list()
    {
        var (vm, view, _) = await agent.OpenAppAsync("ChipAccounts", 1000, 900);
        // Matches the guest access block by its exact heading text.
        static bool ShowsAccess(Visual card) => Shows(card, "Accès aux services du foyer (ce que cet invité peut lancer)");
        var guest = Card<AccountCardVm>(view, "AccountList", a => a.Username == "sam");
        var admin = Card<AccountCardVm>(view, "AccountList", a => a.Username == "lea");
        // Both cards are opened first, so the admin's missing block comes from its role and not
        // from a closed card.
        await Click(Header(guest));
        await Click(Header(admin));
        Assert.True(ShowsAccess(guest));
        Assert.False(ShowsAccess(admin));

        // alex is the last owner: the agent refuses both his demotion and his deletion.
        var owner = Card<AccountCardVm>(view, "AccountList", a => a.Username == "alex");
        await Click(Header(owner));
        // ToList copies the items, so the comparison below checks that the same account objects
        // remain in the same order.
        var before = vm.Accounts.ToList();
        All<ComboBox>(owner).Single().SelectedItem = "admin";
        // The demotion and the deletion are both attempted one after the other. The agent refuses
        // each, so neither may change the view model's list.
        await Click(Btn(owner, "Appliquer"));
        await Click(Btn(owner, "🗑 Supprimer le compte"));
        Assert.Equal(before, vm.Accounts);
        // The agent still holds alex as owner after both refused calls.
        Assert.Equal("owner", (await agent.Client().GetAccountsAsync()).Single(a => a.Username == "alex").Role);
    }
}
