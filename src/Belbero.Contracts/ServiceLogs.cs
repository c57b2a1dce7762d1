namespace Belbero.Contracts;

/// <summary>Logs d'un service.</summary>
public record ServiceLogs(string Name, IReadOnlyList<string> Lines);
