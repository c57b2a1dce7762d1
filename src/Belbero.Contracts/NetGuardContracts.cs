/*
 * Records reporting three VPN unit states, ad blocking and the outbound remote, plus a request
 * switching one target.
 */
namespace Belbero.Contracts;

public record NetGuardStatus(VpnUnitStatus Server, VpnUnitStatus Wireguard, VpnUnitStatus Client,
    bool AdblockActive, int AdblockBypassCount, string OutboundRemote);

public record NetGuardVpnRequest(string Target, bool On);

public record VpnUnitStatus(string Unit, bool Active);
