/*
 * Positional records describe one box's whole state as a single aggregate, plus a request that
 * names an action.
 */
using System.Collections.Generic;

namespace Belbero.Contracts;

public record BoxWifi(string Ssid, string Alias, string Band, bool Enabled, bool Hidden, bool RadioOn);

public record BoxInfo(
    BoxWan Wan,
    IReadOnlyList<BoxDevice> Devices,
    BoxDhcp Dhcp,
    IReadOnlyList<BoxPortForward> PortForwards,
    IReadOnlyList<BoxWifi> Wifi
);

/// <summary>
/// Every field except Action is nullable, so one record shape can carry any subset of arguments.
/// </summary>
public record BoxActionRequest(
    string Action,
    string? Mac,
    string? Ip,
    string? Name,
    string? Protocol,
    int? ExternalPort,
    string? InternalIp,
    int? InternalPort,
    string? Id
);
