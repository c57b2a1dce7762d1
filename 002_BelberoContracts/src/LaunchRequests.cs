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
