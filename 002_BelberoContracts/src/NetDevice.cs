namespace Belbero.Contracts;

/// <summary>
/// Mac and Vendor may be null. Ip is kept as text, not as a parsed address.
/// </summary>
public record NetDevice(string Name, string Ip, string Kind, string? Mac, string? Vendor, string Icon);
