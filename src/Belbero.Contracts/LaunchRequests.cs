namespace Belbero.Contracts;

/// <summary>
/// Only Kind and Id are required; Title and Provider default to null when the caller omits them.
/// </summary>
public record MediaLaunchRequest(string Kind, string Id, string? Title = null, string? Provider = null);

/// <summary>
/// Resultat d'un lancement: Success = etait-ce gere ?
/// </summary>
public record MediaLaunchResult(
    bool Success,
    string Message,
    string? App = null,
    string? Bundle = null,
    bool Searched = false,
    string? Query = null);

/// <summary>
/// Une ligne de consommation bande passante par invite.
/// </summary>
public record BwRow(string Ip, long RxBytes, long TxBytes, double RxRate, double TxRate, bool OptedIn);

/// <summary>
/// Adblock and Gateway list the IPs of the devices that have the feature on. Feature is
/// "adblock" or "gateway".
/// </summary>
public record NetControlStatus(IReadOnlyList<string> Adblock, IReadOnlyList<string> Gateway);
public record NetControlRequest(string Ip, string Feature, bool On);
public record NetThroughput(IReadOnlyList<BwRow> Rows);
public record SpeedTestResult(double DownloadMbps, double UploadMbps, double LatencyMs);
