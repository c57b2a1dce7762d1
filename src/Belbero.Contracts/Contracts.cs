/*
 * Positional records that carry request and response data for password changes, integration
 * status, configuration updates, the user's account and code verification.
 */
using System.Collections.Generic;

namespace Belbero.Contracts;

public record ChangePasswordRequest(string CurrentPassword, string NewPassword);

public record IntegrationStatus(
    bool BambuConfigured, string? BambuHost, string? BambuSerial, string? BambuModel,
    bool TmdbConfigured, bool YoutubeConfigured, bool BrevoConfigured, bool TelegramConfigured);

public record ConfigUpdate(Dictionary<string, string?> Values);

/// <summary>
/// Record equality compares Devices and Services by reference, so two accounts with equal list
/// contents are still unequal.
/// </summary>
public record MyAccount(
    string Name, string Role, bool Verified, bool HasPassword,
    IReadOnlyList<string> Devices, IReadOnlyList<StreamingService> Services);
public record VerifyRequest(string Username, string Code);
public record ResendRequest(string Username);
public record StreamingService(string Id, string Name, string Icon, string Bundle);
