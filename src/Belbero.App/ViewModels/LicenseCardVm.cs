/*
 * Presents one `LicenseInfo` as a licence card whose values are fixed at construction. Revoking
 * posts the key through `BelberoClient` and calls the reload callback only on success.
 */
using CommunityToolkit.Mvvm.Input;
using Belbero.App.Services;
using Belbero.Contracts;

namespace Belbero.App.ViewModels;

/// <summary>One licence card of the licences section (MainView.LicenseCard's BuildLicenseCard).</summary>
public partial class LicenseCardVm : ExpandableCardVm
{
    private readonly BelberoClient _client;
    private readonly Func<Task> _reload;

    public LicenseCardVm(BelberoClient client, LicenseInfo license, Func<Task> reload)
    {
        _client = client;
        _reload = reload;
        Key = license.Key;
        Name = license.Name;
        RoleBadge = license.Role;
        Devices = license.DeviceList ?? Array.Empty<string>();
        // The count comes from the `DeviceList` length; a null list counts as 0, giving "0
        // machines".
        DeviceSummary = Devices.Count == 1 ? "1 machine" : $"{Devices.Count} machines";
    }

    public string Key { get; }
    public string Name { get; }
    public string RoleBadge { get; }
    public string DeviceSummary { get; }
    public IReadOnlyList<string> Devices { get; }
    public bool HasDevices => Devices.Count > 0;

    [RelayCommand]
    private async Task RevokeAsync()
    {
        // A failed revocation leaves the card as it is, with no reload.
        if (await _client.RevokeLicenseAsync(Key)) await _reload();
    }
}
