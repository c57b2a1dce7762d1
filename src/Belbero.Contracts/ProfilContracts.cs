/*
 * Records describing the caller, licenses and license creation, plus a three-way status enum.
 */
using System.Collections.Generic;

namespace Belbero.Contracts;

public record MeInfo(string Name, string Role);

/// <summary>
/// DeviceList is null when omitted.
/// </summary>
public record LicenseInfo(string Key, string Name, string Role, IReadOnlyList<string>? DeviceList = null);

public record CreateLicense(string Name, string Role);

public enum MeStatus { Ok, Unauthorized, Unreachable }
