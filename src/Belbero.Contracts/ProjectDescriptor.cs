namespace Belbero.Contracts;

/// <summary>
/// Métadonnées d'observation d'un projet-système.
/// </summary>
public record ProjectDescriptor(
    string Id,
    string Nom,
    IReadOnlyList<string> Services,
    HealthCheck Sante,
    IReadOnlyList<string> Actions,
    IReadOnlyList<ProjectMetric> Metriques);

public record HealthCheck(string Statut, string? Detail);
public record ProjectMetric(string Nom, string Valeur);
