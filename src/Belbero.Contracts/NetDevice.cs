namespace Belbero.Contracts;

/// <summary>
/// Mac and Vendor may be null. Ip is kept as text, not as a parsed address.
/// </summary>
public record NetDevice(string Name, string Ip, string Kind, string? Mac, string? Vendor, string Icon);

public record NetworkInfo(IReadOnlyList<NetDevice> Devices);

/// <summary>Le nom donné par l'utilisateur à un appareil (réseau ou lampe), null s'il n'en a pas.</summary>
public record DevicePrefs(string? Name);
