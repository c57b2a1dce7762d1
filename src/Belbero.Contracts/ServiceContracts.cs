namespace Belbero.Contracts;

public enum ServiceState { Running, Failed, Activating, Deactivating, Inactive }

/// <summary>Its name (ToString) is the last segment of the action URL.</summary>
public enum ServiceAction { Start, Stop, Restart }

public record ServiceStatus(string Name, string Description, ServiceState State, string SubState);
public record ActionResult(bool Success, string Message);
