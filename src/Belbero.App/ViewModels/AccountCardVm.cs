/*
 * Turns one `AccountInfo` into fixed display text for an account card, plus one `ServiceAccessVm`
 * per household service. Role changes and deletion go through `BelberoClient`. After a success
 * they run the reload callback, since the card's own values never change after construction.
 * `ServiceAccessVm` posts one service's access switch and flips its state only when the client
 * reports success.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Belbero.App.Services;
using Belbero.Contracts;

namespace Belbero.App.ViewModels;

/// <summary>One account card of the accounts section (MainView.AccountCard's BuildAccountCard).</summary>
public partial class AccountCardVm : ExpandableCardVm
{
    private readonly BelberoClient _client;
    private readonly Func<Task> _reload;

    public AccountCardVm(BelberoClient client, AccountInfo account, IReadOnlyList<StreamingService> household, Func<Task> reload)
    {
        _client = client;
        _reload = reload;
        Username = account.Username;
        Role = account.Role;
        _selectedRole = account.Role;
        // A blank or whitespace phone shows as a dash.
        Phone = string.IsNullOrWhiteSpace(account.Phone) ? "—" : account.Phone;
        VerifiedLabel = account.Verified ? "✓ Vérifié" : "Non vérifié";
        Devices = account.DeviceList ?? Array.Empty<string>();
        // Uses the account's `Devices` count, not the length of `DeviceList`; exactly 1 is
        // singular, and 0 gives "0 appareils".
        DeviceSummary = account.Devices == 1 ? "1 appareil" : $"{account.Devices} appareils";
        Services = account.Services ?? Array.Empty<StreamingService>();
        // A service is allowed only when `AllowedServices` is non-null and contains its id; a null
        // list leaves every service off.
        AccessItems = household
            .Select(s => new ServiceAccessVm(client, account.Username, s, account.AllowedServices?.Contains(s.Id) == true))
            .ToList();
    }

    public string Username { get; }
    public string Role { get; }
    public string RoleBadge => Role;
    public string Phone { get; }
    public string VerifiedLabel { get; }
    public string DeviceSummary { get; }
    public IReadOnlyList<string> Devices { get; }
    public bool HasDevices => Devices.Count > 0;
    public IReadOnlyList<StreamingService> Services { get; }
    public bool HasServices => Services.Count > 0;
    public IReadOnlyList<ServiceAccessVm> AccessItems { get; }
    /// <summary>Only a guest's access is chosen service by service.</summary>
    public bool ShowAccess => Role == "invite";
    public IReadOnlyList<string> RoleChoices { get; } = new[] { "owner", "admin", "invite" };

    /// <summary>
    /// Starts at the current role, so applying it changes nothing until another choice is made.
    /// </summary>
    [ObservableProperty] private string _selectedRole;

    [RelayCommand]
    private async Task ApplyRoleAsync()
    {
        // An unchanged choice posts nothing, and a refused change skips the reload, leaving
        // `SelectedRole` as picked.
        if (SelectedRole != Role && await _client.SetAccountRoleAsync(Username, SelectedRole)) await _reload();
    }

    [RelayCommand]
    private async Task DeleteAsync()
    {
        // The reload runs only when the deletion succeeded.
        if (await _client.DeleteAccountAsync(Username)) await _reload();
    }
}

/// <summary>A household service on a guest's card: allowed or not, a click switches it.</summary>
public partial class ServiceAccessVm : ObservableObject
{
    private readonly BelberoClient _client;
    private readonly string _username;

    public ServiceAccessVm(BelberoClient client, string username, StreamingService service, bool allowed)
    {
        _client = client;
        _username = username;
        Service = service;
        _allowed = allowed;
    }

    public StreamingService Service { get; }
    /// <summary>
    /// Starts from the constructor's value and changes only through `ToggleAsync`.
    /// </summary>
    [ObservableProperty] private bool _allowed;

    [RelayCommand]
    private async Task ToggleAsync()
    {
        // The button follows only what the agent accepted.
        if (await _client.SetStreamingAccessAsync(_username, Service.Id, !Allowed)) Allowed = !Allowed;
    }
}
