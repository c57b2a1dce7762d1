namespace Belbero.Contracts;

/// <summary>Une entrée du journal des actions sensibles.</summary>
public record AuditEntry(
    DateTimeOffset Timestamp,
    string Client,
    string Action,
    string Target,
    bool Success,
    string Detail);
