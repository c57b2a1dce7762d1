/*
 * Immutable positional records describing a box's WAN link, DHCP reservations and range, and
 * port-forwarding rules, with value-based equality.
 */
using System.Collections.Generic;

namespace Belbero.Contracts;

public record BoxWan(
    bool Online,
    string Ipv4,
    string Ipv6,
    string Ipv6Status,
    long Uptime,
    string ConnType,
    BoxEthLink EthLink);

public record BoxReservation(
    string Mac,
    string Ip,
    string Name,
    string Id);

public record BoxDhcpRange(
    string Start,
    string End,
    string Mask,
    string Gateway,
    string Dns1,
    string Dns2,
    long LeaseTime,
    bool Enabled);

/// <summary>
/// Reservations is exposed as a read-only list, so holders of this record cannot add or remove
/// entries through it.
/// </summary>
public record BoxDhcp(
    IReadOnlyList<BoxReservation> Reservations,
    BoxDhcpRange Range);

public record BoxPortForward(
    string Id,
    string Name,
    string Protocol,
    int ExternalPort,
    string InternalIp,
    int InternalPort,
    bool Enabled);
