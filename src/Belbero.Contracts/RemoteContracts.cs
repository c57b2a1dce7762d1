namespace Belbero.Contracts;

public record AppleTvState(bool On, string? App, string? Title);
public record AppleTvCommand(string Command);
public record PowerRequest(bool On);
public record BambuStatus(string State, int Progress, int RemainingMinutes);
public record BambuCommand(string Command);
public record XgimiState(bool On, int Volume);
public record XgimiCommand(string Key);
