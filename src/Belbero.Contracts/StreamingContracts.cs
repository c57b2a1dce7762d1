/*
 * Records carrying Household and Mine streaming-service lists, an action on one service, and a
 * per-user allow flag.
 */
namespace Belbero.Contracts;

public record StreamingRegistry(
    IReadOnlyList<StreamingService> Household,
    IReadOnlyList<StreamingService> Mine);

public record StreamingRequest(string Action, StreamingService Service);

public record StreamingAccessRequest(string Username, string ServiceId, bool Allow);
