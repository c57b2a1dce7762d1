/*
 * Positional record pairing a license key with a name and a role.
 */
namespace Belbero.Contracts;

public record LicenseCreated(string Key, string Name, string Role);
