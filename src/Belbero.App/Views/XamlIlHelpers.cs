using System.Windows.Input;
using Avalonia.Data.Core;
using Avalonia.Media;
using Belbero.App.ViewModels;
using Belbero.Contracts;

namespace CompiledAvaloniaXaml;

/// <summary>
/// The property infos that the code-built templates of MainView (ServiceRow, AccountCard, PortForwardRow) hand to their
/// compiled bindings: each names one property of the row's item or of the list's view model.
/// </summary>
internal static class XamlIlHelpers
{
    private static IPropertyInfo Get<T, TValue>(string name, Func<T, TValue> get) =>
        new ClrPropertyInfo(name, o => get((T)o), null, typeof(TValue));

    // MainView.ServiceRow — a ServiceItem row, then the MainViewModel commands of its buttons.
    public static IPropertyInfo ServiceStateBrushInfo() => Get<ServiceItem, IBrush>(nameof(ServiceItem.StateBrush), s => s.StateBrush);
    public static IPropertyInfo ServiceSummaryInfo() => Get<ServiceItem, string>(nameof(ServiceItem.Summary), s => s.Summary);
    public static IPropertyInfo ServiceNameInfo() => Get<ServiceItem, string>(nameof(ServiceItem.Name), s => s.Name);
    public static IPropertyInfo ServiceStateTextInfo() => Get<ServiceItem, string>(nameof(ServiceItem.StateText), s => s.StateText);
    public static IPropertyInfo ServiceHasWebInfo() => Get<ServiceItem, bool>(nameof(ServiceItem.HasWeb), s => s.HasWeb);
    public static IPropertyInfo OpenWebCommandInfo() => Get<MainViewModel, ICommand>(nameof(MainViewModel.OpenWebCommand), m => m.OpenWebCommand);
    public static IPropertyInfo OpenDetailsCommandInfo() => Get<MainViewModel, ICommand>(nameof(MainViewModel.OpenDetailsCommand), m => m.OpenDetailsCommand);
    public static IPropertyInfo StartCommandInfo() => Get<MainViewModel, ICommand>(nameof(MainViewModel.StartCommand), m => m.StartCommand);
    public static IPropertyInfo StopCommandInfo() => Get<MainViewModel, ICommand>(nameof(MainViewModel.StopCommand), m => m.StopCommand);
    public static IPropertyInfo RestartCommandInfo() => Get<MainViewModel, ICommand>(nameof(MainViewModel.RestartCommand), m => m.RestartCommand);

    // MainView.AccountCard — an account card.
    public static IPropertyInfo AccountToggleCommandInfo() => Get<AccountCardVm, ICommand>(nameof(AccountCardVm.ToggleCommand), a => a.ToggleCommand);
    public static IPropertyInfo AccountChevronInfo() => Get<AccountCardVm, string>(nameof(AccountCardVm.Chevron), a => a.Chevron);
    public static IPropertyInfo AccountUsernameInfo() => Get<AccountCardVm, string>(nameof(AccountCardVm.Username), a => a.Username);
    public static IPropertyInfo AccountDeviceSummaryInfo() => Get<AccountCardVm, string>(nameof(AccountCardVm.DeviceSummary), a => a.DeviceSummary);
    public static IPropertyInfo AccountRoleBadgeInfo() => Get<AccountCardVm, string>(nameof(AccountCardVm.RoleBadge), a => a.RoleBadge);
    public static IPropertyInfo AccountIsExpandedInfo() => Get<AccountCardVm, bool>(nameof(AccountCardVm.IsExpanded), a => a.IsExpanded);
    public static IPropertyInfo VerifiedLabelProperty() => Get<AccountCardVm, string>(nameof(AccountCardVm.VerifiedLabel), a => a.VerifiedLabel);
    public static IPropertyInfo AccountCardPhoneProperty() => Get<AccountCardVm, string>(nameof(AccountCardVm.Phone), a => a.Phone);
    public static IPropertyInfo AccountCardRoleChoicesProperty() => Get<AccountCardVm, IReadOnlyList<string>>(nameof(AccountCardVm.RoleChoices), a => a.RoleChoices);
    public static IPropertyInfo AccountCardSelectedRoleProperty() => new ClrPropertyInfo(nameof(AccountCardVm.SelectedRole),
        o => ((AccountCardVm)o).SelectedRole, (o, v) => ((AccountCardVm)o).SelectedRole = (string)v!, typeof(string));
    public static IPropertyInfo AccountCardApplyRoleCommandProperty() => Get<AccountCardVm, ICommand>(nameof(AccountCardVm.ApplyRoleCommand), a => a.ApplyRoleCommand);
    public static IPropertyInfo AccountCardDevicesProperty() => Get<AccountCardVm, IReadOnlyList<string>>(nameof(AccountCardVm.Devices), a => a.Devices);
    public static IPropertyInfo AccountCardHasDevicesProperty() => Get<AccountCardVm, bool>(nameof(AccountCardVm.HasDevices), a => a.HasDevices);
    public static IPropertyInfo AccountCardServicesProperty() => Get<AccountCardVm, IReadOnlyList<StreamingService>>(nameof(AccountCardVm.Services), a => a.Services);
    public static IPropertyInfo AccountCardHasServicesProperty() => Get<AccountCardVm, bool>(nameof(AccountCardVm.HasServices), a => a.HasServices);
    public static IPropertyInfo AccountCardShowAccessProperty() => Get<AccountCardVm, bool>(nameof(AccountCardVm.ShowAccess), a => a.ShowAccess);
    public static IPropertyInfo AccountCardAccessItemsProperty() => Get<AccountCardVm, IReadOnlyList<ServiceAccessVm>>(nameof(AccountCardVm.AccessItems), a => a.AccessItems);
    public static IPropertyInfo AccountCardDeleteCommandProperty() => Get<AccountCardVm, ICommand>(nameof(AccountCardVm.DeleteCommand), a => a.DeleteCommand);

    // MainView.PortForwardRow — a port-forward row, then the BoxViewModel command of its ✕.
    public static IPropertyInfo PortForwardNameInfo() => Get<BoxPortForward, string>(nameof(BoxPortForward.Name), p => p.Name);
    public static IPropertyInfo ProtocolInfo() => Get<BoxPortForward, string>(nameof(BoxPortForward.Protocol), p => p.Protocol);
    public static IPropertyInfo ExternalPortInfo() => Get<BoxPortForward, int>(nameof(BoxPortForward.ExternalPort), p => p.ExternalPort);
    public static IPropertyInfo DeletePortForwardCommandInfo() => Get<BoxViewModel, ICommand>(nameof(BoxViewModel.DeletePortForwardCommand), b => b.DeletePortForwardCommand);
}
