namespace Belbero.Contracts;

/// <summary>Un composant (canal) Hyperion et son état.</summary>
public record HyperionComponent(string Name, bool Enabled);

/// <summary>État de Hyperion.</summary>
public record HyperionInfo(
    bool On,
    bool Immersion,
    int Brightness,
    string CurrentEffect,
    string ActiveSource,
    IReadOnlyList<HyperionComponent> Components,
    IReadOnlyList<string> Effects);

/// <summary>Commande envoyée à Hyperion.</summary>
public record HyperionControl(string Action, string? Value = null);
